/*
 * Receives the weighed packages of one task batch. The base class fills ViewDataTable with the
 * unreceived rows, the scan soft key reads a barcode through Form_input, and Receive matches it to
 * a row, posts the receipt to the server, logs it and removes the row. When the last row is gone
 * the form closes with DialogResult.Yes, and a batch with no rows closes during construction.
 */
using System;
using System.Data;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 投料前接收物料：列出任务批次未接收的称量包，逐包扫描称量条码接收，全部接收后关闭。
    /// 没有未接收的物料时构造后即关闭(IsDisposed)。
    /// </summary>
    public class Form_receive : Form_unreceivelist
    {
        private String task_id;
        private String batch_no;

        public Form_receive(String task, String batchno) : base(task, batchno)
        {
            task_id = task;
            batch_no = batchno;
            AppFormSetSoftKeys("关闭.PNG", "扫描.PNG");
            // Form_popup.Show with 1.0 blocks for one second before Close runs, and the caller
            // receives a form that is already closed.
            if (ViewDataTable.Rows.Count == 0)
            {
                Form_popup.Show("该批次物料已全部接收", 1.0);
                Close();
            }
        }

        public override void Button1_Func()
        {
            // Cancelling the input, or confirming an empty string, does nothing.
            if (Form_input.ShowDialog("请扫描称量条码", true) == DialogResult.Yes && Form_input.ReturnString != "")
                Receive(Form_input.ReturnString);
        }

        /// <summary>
        /// 接收一包：称量条码须为本批次未接收的物料
        /// </summary>
        public bool Receive(String barcode)
        {
            // The barcode is turned into a serial and compared without regard to case. If several
            // rows match, the last one is used.
            String serial = InitCommonVars.GetMaterialSerialFromBarcode(barcode);
            DataRow row = null;
            foreach (DataRow r in ViewDataTable.Rows)
                if (String.Compare(r["serial"].ToString(), serial, true) == 0) row = r;
            if (row == null)
            {
                Form_popup.ShowDialog("该物料不属于本批次或已接收", POPUP_BUTTONS.OK);
                return false;
            }
            // The query id w01_receive plus the serial, task, batch, terminal code and user form
            // the body of the POST request.
            String parameters = String.Format("id_qry={0}&serial={1}&taskid={2}&batch={3}&var_mac={4}&id_user={5}",
                "w01_receive", row["serial"], task_id, batch_no, DataAccess.database.TerminalCode, InitCommonVars.g_Select_User);
            WELTADOR.Server.RetResult result = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(
                WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", parameters));
            // A null result, from an empty or unparseable reply, or a nonzero int_result counts as
            // failure. The row stays in the list so the package can be scanned again.
            if (result == null || result.int_result != 0)
            {
                Form_popup.ShowDialog("物料接收失败:" + (result == null ? "" : result.var_result), POPUP_BUTTONS.OK);
                return false;
            }
            DataAccess.log_info.Insert(new DataAccess.LogInfo("物料接收", String.Format("{0}批次{1}接收{2}", task_id, batch_no, row["serial"]),
                InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                true, InitCommonVars.g_OnOffLine == ONOFFLINE.LINE_ON && InitCommonVars.g_OnOffLineFlag);
            // The row is removed only after the server accepts the receipt, and UpdateView then
            // refreshes the list.
            ViewDataTable.Rows.Remove(row);
            UpdateView();
            // After the last package the form returns Yes, which marks the batch as fully
            // received.
            if (ViewDataTable.Rows.Count == 0)
            {
                Form_popup.Show("物料接收完成", 1.0);
                DialogResult = DialogResult.Yes;
                Close();
            }
            return true;
        }
    }
}
