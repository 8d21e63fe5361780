/*
 * Collects the data for a supplementary task for one batch of a task bill in an edit form with
 * nine fields, where only the weight and the reason are editable. If no material code was passed,
 * OnLoad first opens the recipe-material picker and copies the chosen code and name. Save
 * (Button2_Func) checks the material and a positive weight, requires administrator authorization
 * through Form_select, converts the weight to kg and inserts the task, closing with Yes on
 * success.
 */
using System;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 调整：为任务单的一个批次新建补料任务单(pr06)，成功时返回 DialogResult.Yes。
    /// 没有给出物料时，打开时先从该任务单的配方物料(Form_processmaterial_info，按 task_bill)中选择。
    /// </summary>
    public class Form_task_temp : Form_edit
    {
        // 选择配方物料的任务单号
        public static string task_bill = "";

        /// <summary>
        /// An empty unit defaults to "kg".
        /// </summary>
        public Form_task_temp(string task_id, string product_qry, string product_batch, string weight_serial, string material_code, string material_name, string act_unit)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            task_bill = task_id;

            string[] labels = { "任务单号", "批次号", "产品批号", "称重流水号", "物料编码", "物料名称", "补料重量", "单位", "补料原因" };
            string[] values = { task_id, product_qry, product_batch, weight_serial, material_code, material_name, "", string.IsNullOrEmpty(act_unit) ? "kg" : act_unit, "" };
            EditData = new edit_struct[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                EditData[i].label = labels[i];
                EditData[i].edit = values[i];
                // Only index 6 (weight) and index 8 (reason) stay editable; the rest are
                // display-only.
                EditData[i].edit_disable = i != 6 && i != 8;
            }

            FormInfo = "补料调整";
            FormTip = "输入补料重量后按保存创建补料任务单";
        }

        protected override void OnLoad(EventArgs e)
        {
            // If the picker is cancelled, the code stays "" and Button2_Func later refuses to
            // save.
            if (EditData[4].edit == "")
            {
                Form_processmaterial_info f = new Form_processmaterial_info(true);
                if (f.ShowDialog() == DialogResult.Yes && f.selectedMaterial != null)
                {
                    EditData[4].edit = f.selectedMaterial.Material_Code;
                    EditData[5].edit = f.selectedMaterial.Material_Name;
                }
            }
            // The picked values are written into EditData before base.OnLoad runs.
            base.OnLoad(e);
        }

        public override void Button2_Func()
        {
            // This runs before the checks below, which all read EditData.
            UpdateEditData();
            if (EditData[4].edit == "")
            {
                Form_popup.ShowDialog("请先选择补料物料", POPUP_BUTTONS.OK);
                return;
            }
            // IsNumber is checked before double.Parse, and values such as "0" or "-2" are
            // rejected.
            if (!InitCommonVars.IsNumber(EditData[6].edit) || double.Parse(EditData[6].edit) <= 0)
            {
                Form_popup.ShowDialog("请输入正确的补料重量", POPUP_BUTTONS.OK);
                return;
            }
            // The parameterless Form_select is administrator authorization; cancelling or a failed
            // check ends the save silently.
            if (new Form_select().ShowDialog() != DialogResult.Yes)
                return;

            // The weight is converted from the unit in field 7 to "kg" before it is stored.
            string weight = InitCommonVars.ConvertWeight(EditData[6].edit, EditData[7].edit, "kg").ToString();
            if (DataAccess.task_info.InsertTask(EditData[0].edit, EditData[1].edit, EditData[4].edit, weight, EditData[8].edit, 1, 0))
            {
                Form_popup.ShowDialog("创建补料任务单成功", POPUP_BUTTONS.OK);
                DialogResult = DialogResult.Yes;
                Close();
            }
            else
            {
                Form_popup.ShowDialog("创建补料任务单失败", POPUP_BUTTONS.OK);
            }
        }
    }
}
