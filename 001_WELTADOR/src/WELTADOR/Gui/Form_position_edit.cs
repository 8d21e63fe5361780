/*
 * Edits the four float parameters of one bucket position. The constructor reads them with
 * position_info.Get and shows five edit rows, where the first is the read-only bucket id. The save
 * key validates the four values and writes them back with position_info.Set.
 */
using System.Windows.Forms;
using DataAccess;

namespace WELTADOR.Gui
{
    public class Form_position_edit : Form_edit
    {
        /// <summary>
        /// Keeps the id passed to the constructor so the save key writes to the same bucket.
        /// </summary>
        private string position_id = "";
        public Form_position_edit(string id)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            float[] array = new float[4];
            // Each array element is passed by ref so Get fills the four values in order.
            position_info.Get(id, ref array[0], ref array[1], ref array[2], ref array[3]);

            EditData = new edit_struct[5];
            EditData[0].label = "当前桶号";
            EditData[0].edit = id;
            // The id row is disabled, so the save always targets the bucket this form was opened
            // for.
            EditData[0].edit_disable = true;

            EditData[1].label = "参数1";
            EditData[1].edit = array[0].ToString();
            EditData[1].edit_disable = false;

            EditData[2].label = "参数2";
            EditData[2].edit = array[1].ToString();
            EditData[2].edit_disable = false;

            EditData[3].label = "参数3";
            EditData[3].edit = array[2].ToString();
            EditData[3].edit_disable = false;

            EditData[4].label = "参数4";
            EditData[4].edit = array[3].ToString();
            EditData[4].edit_disable = false;

            FormInfo = "自动配料参数设置";
            FormTip = "";
            position_id = id;
        }

        /// <summary>
        /// The select key only moves the focus to the next edit field.
        /// </summary>
        public override void Button1_Func()
        {            
            MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            // Pulls the current field texts into EditData before they are checked.
            UpdateEditData();
            // All four values must pass IsNumber. If any fails, nothing is saved and the form
            // stays open.
            if (InitGlobalVars.InitCommonVars.IsNumber(EditData[1].edit) && InitGlobalVars.InitCommonVars.IsNumber(EditData[2].edit) && InitGlobalVars.InitCommonVars.IsNumber(EditData[3].edit) && InitGlobalVars.InitCommonVars.IsNumber(EditData[4].edit))
            {
                position_info.Set(position_id, float.Parse(EditData[1].edit), float.Parse(EditData[2].edit), float.Parse(EditData[3].edit), float.Parse(EditData[4].edit));               
                Close();
            }
        }
    }

}
