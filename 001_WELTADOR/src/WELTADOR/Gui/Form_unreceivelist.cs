/*
 * Shows a read-only list of items not yet received for one task and batch. The list comes from a
 * server query over HTTP POST, and the raw column names serve as headers. Only the close key is
 * labelled.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui
{
    public class Form_unreceivelist : Form_view
    {
        
        private DataTable myDataTable = null;

        public Form_unreceivelist(String task, String batchno)
        {
            
            AppFormSetSoftKeys(new string[5] {
                "关闭.PNG",
                "",
                "",
                "",
                ""
            });

            // GetUnreceivedTable stores its table in myDataTable, which the column styling below
            // reads; its return value is not used.
            GetUnreceivedTable(task, batchno);
            //初始化列值,columnstyle主要用于列展示
            DataGridTableStyle tablestyle = new DataGridTableStyle();
            tablestyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn columnstyle = new DataGridTextBoxColumn();
                if (i == 0)
                    columnstyle.Width = 40;
                else
                    columnstyle.Width = 260;
                columnstyle.MappingName = myDataTable.Columns[i].ColumnName;
                columnstyle.HeaderText = myDataTable.Columns[i].ColumnName;
                tablestyle.GridColumnStyles.Add(columnstyle);
            }
            SetTableStyle(tablestyle);
            ViewDataTable = myDataTable;
        }

        /// <summary>
        /// Always returns a table with the four columns. It has rows only when the server reports
        /// int_result 0.
        /// </summary>
        private DataTable GetUnreceivedTable(String task, String batchno)
        {
            myDataTable = new DataTable();
            myDataTable.Columns.Add("id");
            myDataTable.Columns.Add("material_code");
            myDataTable.Columns.Add("material_name");
            myDataTable.Columns.Add("serial");

            // For task "T1" and batch "B2" this gives
            // "id_qry=w01_receive_uncheck&taskid=T1&batch=B2".
            String parameters = String.Format("id_qry={0}&taskid={1}&batch={2}", "w01_receive_uncheck", task, batchno);
            String HttpResult = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", parameters);
            WELTADOR.Server.RetResult resultdata = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(HttpResult);
            if (resultdata.int_result == 0)
            {
                int i = 0;
                // data is read as a JSON array. Each element becomes one row numbered from 1, and
                // any missing field becomes an empty string.
                foreach (Newtonsoft.Json.Linq.JToken tok in resultdata.data as Newtonsoft.Json.Linq.JArray)
                {
                    DataRow myDataRow = myDataTable.NewRow();
                    myDataRow[0] = i + 1;
                    myDataRow[1] = tok["w01_id_item"] == null ? "" : tok["w01_id_item"].ToString();
                    myDataRow[2] = tok["c102_var_item"] == null ? "" : tok["c102_var_item"].ToString();
                    myDataRow[3] = tok["w01_var_serial"] == null ? "" : tok["w01_var_serial"].ToString();
                    myDataTable.Rows.Add(myDataRow);
                    i++;
                }
                return myDataTable;
            }
            else
                return myDataTable;
        }

    }
}
