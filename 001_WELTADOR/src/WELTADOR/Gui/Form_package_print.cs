/*
 * Package label screen built on the edit form. It fetches this terminal's packing task and shows
 * the task and product fields read-only, with batch, quantity and bag type editable. Printing
 * first checks the task and the quantity. It then builds a package record from the fields and the
 * current scale reading and tries to upload it. The record is stored locally and in the production
 * record table, and the label is printed while a popup is shown.
 */
using System;
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 包装标签：本终端当前的包装任务，称重后上传包装记录并打印成品包装标签
    /// </summary>
    public class Form_package_print : Form_edit
    {
        private PackTask CurrentPackTask = null;

        public Form_package_print()
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "打印.PNG", "", "");
            // A new PackTask is used when the download returns null; Button2_Func refuses to print
            // while Eid is null.
            CurrentPackTask = pack_info.Download() ?? new PackTask();
            string[] labels = { "包装任务", "成品编码", "成品名称", "成品批号", "包装数量", "包装规格" };
            string[] values = { CurrentPackTask.Task_Name, CurrentPackTask.Product_Code, CurrentPackTask.Product_Name, CurrentPackTask.ProductNo, "1", CurrentPackTask.BagType };
            EditData = new edit_struct[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                EditData[i].label = labels[i];
                EditData[i].edit = values[i] ?? "";
                // The first three fields (task, product code, product name) are read-only; batch,
                // quantity and bag type can be edited.
                EditData[i].edit_disable = i < 3;
            }
            FormInfo = "包装标签打印";
            AddTestScaleKey();
            FormTip = CurrentPackTask.Eid == null ? "提示:没有本终端的包装任务" : "提示:放上包装后按打印,称重记录上传服务器并打印标签";
        }

        public override void Button2_Func()
        {
            UpdateEditData();
            if (CurrentPackTask.Eid == null)
            {
                Form_popup.ShowDialog("没有本终端的包装任务", POPUP_BUTTONS.OK);
                return;
            }
            // Quantity is field 4 and must be an integer.
            if (!InitCommonVars.IsInteger(EditData[4].edit))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            PackInfo info = new PackInfo();
            info.Eid = CurrentPackTask.Eid;
            info.Task_Name = CurrentPackTask.Task_Name;
            info.Product_Code = CurrentPackTask.Product_Code;
            info.Product_Name = CurrentPackTask.Product_Name;
            // The edited batch number fills both BatchNo and ProductNo.
            info.BatchNo = info.ProductNo = EditData[3].edit;
            info.BagQty = EditData[4].edit;
            info.BagType = EditData[5].edit;
            info.W_Data = GetScaleDisplayNet();
            info.W_Tare = GetScaleDisplayTare();
            info.unit = GetScaleDisplayUint();
            info.used_scale = GetActiveScaleNo().ToString();
            info.W_User = InitCommonVars.g_Select_User;
            info.W_Date = InitCommonVars.GetCurrentTime();
            // A failed upload is recorded as "0" and reported, but the record is still saved and
            // the label still printed.
            info.Upload = pack_info.Upload(info) ? "1" : "0";
            if (info.Upload == "0")
                Form_popup.ShowDialog("包装记录上传失败:" + database.ErrorMessage, POPUP_BUTTONS.OK);
            pack_info.Insert(info);
            // 包装记录记入prod041(未上传)，包装信息中列出、补打和上传
            pr041s.save(new pr041
            {
                pr041_id = info.Container_Code, pr041_id_main = info.Eid, pr041_bill_no = info.Task_Name, pr041_id_item = info.Product_Code,
                pr041_var_item = info.Product_Name, pr041_var_prod_batch = info.ProductNo, pr041_var_material_batch = info.BatchNo,
                pr041_dec_net = weight_info_m.ChangeDataToD(info.W_Data), pr041_dec_tare = weight_info_m.ChangeDataToD(info.W_Tare),
                pr041_var_unit = info.unit, pr041_used_scacle = info.used_scale, pr041_id_creater = info.W_User, pr041_date_create = DateTime.Parse(info.W_Date),
                pr041_var_terminal_ip = InitCommonVars.g_CurrentIP, pr041_flag_upload = "N", pr041_flag_state = ""
            });
            // The popup stays up while printing and is closed afterwards.
            Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
            PrintProcess.ProcessPrintData(info, false);
            Form_popup.ShowClose();
        }
    }
}
