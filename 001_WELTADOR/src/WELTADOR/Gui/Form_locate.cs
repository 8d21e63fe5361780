/*
 * Chooses a storage position for the current task's material and shares it with every task in
 * g_TaskInfoArray that has the same material code. Buttons 1 and 2 both ask position_info.Next for
 * the position after the current one, starting from "000" when none is set. Button 2 also marks
 * the old position through Set before moving on. On closing, the form checks that every task has a
 * position and, if so, sends the current task's position to the line-1 PLC. Buttons 3 and 4 open
 * the position and formula-location dialogs.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 物料定位界面
    /// </summary>
    public class Form_locate : Form_func
    {
        //当前称重的物料
        private DataAccess.TaskInfo CurrentTask;
        /// <summary>
        /// If any task in the shared array still lacks a position, a warning is shown and the
        /// method returns before the PLC command. e.Cancel is left unchanged, so closing proceeds
        /// either way.
        /// </summary>
        private void Form_locate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (DataAccess.TaskInfo pTask in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
            {
                if (pTask.position == null)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONNONE_CAPTION, POPUP_BUTTONS.OK);
                    return;
                }
            }
            if (CurrentTask.position != null)
                InitGlobalVars.PlcProcess.LineSendCmd(InitGlobalVars.PlcProcess.Line1Position(CurrentTask.position.position_id),"001");
        }
        
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="task"></param>
        public Form_locate(DataAccess.TaskInfo task)
        {
            // The handler and CurrentTask are both used later without null checks, so the caller
            // must pass a non-null task.
            Closing += new CancelEventHandler(Form_locate_Closing);
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_CAPTION);
            MenuData = new menu_struct[4];
            MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON1_TEXT);
            MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON2_TEXT);
            MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON3_TEXT);
            MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON4_TEXT);
            MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON1_TIP);
            MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON2_TIP);
            MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON3_TIP);
            MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOCATE_BUTTON4_TIP);
            CurrentTask = task;
        }

        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button1_Func()
        {
            // g_Line1Total is passed as an argument to Next alongside the current position id. A
            // null result shows the invalid-position message and leaves every task's position
            // unchanged.
            DataAccess.PositionInfo pPosition = null;
            if (CurrentTask.position == null)
                pPosition = DataAccess.position_info.Next("000", CurrentTask.material_code, InitGlobalVars.InitCommonVars.g_Line1Total);
            else
                pPosition = DataAccess.position_info.Next(CurrentTask.position.position_id, CurrentTask.material_code, InitGlobalVars.InitCommonVars.g_Line1Total);
            if (pPosition == null)
            {
                Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + CurrentTask.material_code + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALID_CAPTION), POPUP_BUTTONS.OK);
            }
            else
            {
                Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + CurrentTask.material_code + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONVALID_CAPTION) + pPosition.position_id);
                // Every task with the same material code receives the same PositionInfo reference,
                // so they always share one position.
                foreach (DataAccess.TaskInfo pTask in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
                {
                    if (pTask.material_code == CurrentTask.material_code)
                        pTask.position = pPosition;
                }
                Form_popup.ShowClose(1);
            }
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button2_Func()
        {
            // Next is computed from the old position before Set marks that old position with this
            // material's code, name and "1".
            DataAccess.PositionInfo pPosition = null;
            if (CurrentTask.position == null)
                pPosition = DataAccess.position_info.Next("000", CurrentTask.material_code, InitGlobalVars.InitCommonVars.g_Line1Total);
            else
            {
                pPosition = DataAccess.position_info.Next(CurrentTask.position.position_id, CurrentTask.material_code, InitGlobalVars.InitCommonVars.g_Line1Total);
                DataAccess.position_info.Set(CurrentTask.position.position_id, CurrentTask.material_code, CurrentTask.material_name, "1");
            }
            // Unlike button 1, this assignment happens even when Next returned null. Matching
            // tasks then lose their position, and closing will warn.
            foreach (DataAccess.TaskInfo pTask in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
            {
                if (pTask.material_code == CurrentTask.material_code)
                    pTask.position = pPosition;
            }
            if (pPosition == null)
            {
                Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + CurrentTask.material_code + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALID_CAPTION), POPUP_BUTTONS.OK);
            }
            else
            {
                Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + CurrentTask.material_code + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONVALID_CAPTION) + pPosition.position_id, 1);
            }
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button3_Func()
        {
            // A Form_position_info whose DialogResult is already Abort after construction is not
            // shown.
            Form f = new Form_position_info();
            if(f.DialogResult != System.Windows.Forms.DialogResult.Abort)
                f.ShowDialog();
        }

        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button4_Func()
        {
            Form f = new Form_formula_locate();
            f.ShowDialog();
        }
    }
}
