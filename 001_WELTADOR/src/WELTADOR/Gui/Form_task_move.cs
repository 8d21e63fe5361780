/*
 * Lists tasks that can be moved and sends the selected one to another terminal through the server.
 * Button2_Func raises the static move_flag, lets the user pick a target in Form_cb, and posts the
 * request to sys/queryInterface. It then reads result codes from the returned JSON array. On code
 * 1 the task is deleted locally, logged and removed from the grid; codes -1 and -2 only show a
 * message.
 */
using InitGlobalVars;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Newtonsoft.Json.Linq;

using DataAccess;
using WELTADOR.Server;
using WELTADOR.Utils;
using Newtonsoft.Json;

namespace WELTADOR.Gui
{
    public class Form_task_move : Form_view
    {
        /// <summary>
        /// Static, so other code can read it while Form_cb is open. It is set before that dialog
        /// opens and cleared only when no handled result code ends the method early.
        /// </summary>
        public static bool move_flag;
        /// <summary>
        /// Filled by Load_task_move at start-up; Button1_Func refills it through the general
        /// task_info.Load query instead.
        /// </summary>
        DataTable myDataTable = null;
        List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_task_move()
        {
            AppFormSetSoftKeys(new String[] { "关闭", "查看", "移动" });          
            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("配方名称", "process_name"));
            QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            QueryColumnList.Add(new QueryColumn("物料名称", "material_name"));
            // Columns is read right after this call, so the code relies on the load assigning a
            // table.
            DataAccess.task_info.Load_task_move(ref myDataTable);

            if (myDataTable.Columns.Count > 0)
            {
                // Reuses the task-info captions; columns beyond the caption list show their own
                // names.
                List<String> strList = LangString.Get(LANG_ID.FORM_TASK_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle myGridTableStyle = new DataGridTableStyle();
                myGridTableStyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn myDataGridTextBoxColumn = new DataGridTextBoxColumn();
                    // The first three columns get width 200; later columns follow the same
                    // g_HideWeight rules as the task list.
                    if (i == 0)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (i == 1)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (i == 2)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (((InitCommonVars.g_HideWeight == "2") || (InitCommonVars.g_HideWeight == "4")) && (myDataTable.Columns[i].ColumnName == "物料名称"))
                        myDataGridTextBoxColumn.Width = -1;
                    else if (InitCommonVars.g_HideWeight == "4" && myDataTable.Columns[i].ColumnName == "物料重量")
                        myDataGridTextBoxColumn.Width = -1;
                    else
                        myDataGridTextBoxColumn.Width = 160;
                    myDataGridTextBoxColumn.MappingName = myDataTable.Columns[i].ColumnName;
                    if ((strList != null) && (i < strList.Count))
                        myDataGridTextBoxColumn.HeaderText = strList[i];
                    else
                        myDataGridTextBoxColumn.HeaderText = myDataGridTextBoxColumn.MappingName;
                    myGridTableStyle.GridColumnStyles.Add(myDataGridTextBoxColumn);
                }
                SetTableStyle(myGridTableStyle);
            }
            ViewDataTable = myDataTable;
        }


        public override void Button1_Func()
        {
            Form_query QueryForm = new Form_query(LangString.Get(LANG_ID.FORM_TASK_QUERY_CAPTION), QueryColumnList);
            QueryForm.ShowDialog();
            if (QueryForm.QueryString != "")
            {
                DataAccess.task_info.Load(ref myDataTable, QueryForm.QueryString);
                UpdateView(myDataTable);
            }
        }

        public override void Button2_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() < 0)
                    return;
                move_flag = true;
                Form_cb tmp = new Form_cb();
                tmp.ShowDialog();
                if (tmp.DialogResult == DialogResult.Yes)
                {
                    // Form_cb returns the chosen target through its static ReturnString, which is
                    // sent as the target IP.
                    String ip = Form_cb.ReturnString;
                    string id = myDataTable.Rows[GetCurrentRow()][0].ToString();
                    string moveType = InitCommonVars.g_TaskMove;
                    float rate = float.Parse(InitCommonVars.g_TaskMoveRate);
                    // Builds a form-encoded body. For task T01 and rate 1, it reads
                    // id_qry=proc_task_move&bill_no=T01&var_ip=<target>&rate=1&move=<type>.
                    String xml = String.Format("id_qry={0}&bill_no={1}&var_ip={2}&rate={3}&move={4}", "proc_task_move", id, ip, rate, moveType);
                    String retString = HttpUtils.HttpPost("sys/queryInterface", xml);
                    RetResult retResult = JsonConvert.DeserializeObject<RetResult>(retString);
                    // The reply's data field is cast to a JSON array. The first element whose
                    // result_code is -1, -2 or 1 decides the outcome and ends the method.
                    JArray ja = (JArray)retResult.data;
                    foreach (JToken jo in ja)
                    {
                        if (jo["result_code"].ToString() == "-1")
                        {                      
                            Form_popup.ShowDialog("任务单已开始", POPUP_BUTTONS.OK);
                            return;
                        }
                        
                        if (jo["result_code"].ToString() == "-2")
                        {
                            Form_popup.ShowDialog("目标终端秤量程不匹配", POPUP_BUTTONS.OK);
                            return;
                        }

                        if (jo["result_code"].ToString() == "1")
                        {
                            //把调动的记录先本地删除
                            //主要为的是防止网络延时或者中断，造成还是本终端在操作
                            DataAccess.task_info.move_del(id);
                            Form_popup.ShowDialog("任务单调动成功", POPUP_BUTTONS.OK);
                            // The log entry records the task, this device and the target. The last
                            // argument is true only when online and g_OnOffLineFlag is set.
                            DataAccess.log_info.Insert(new DataAccess.LogInfo("任务单转移", string.Format("{0}从{1}转移到{2}", id, InitCommonVars.g_DevieId, ip), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            // The row is removed locally rather than reloading the table, matching
                            // the local delete above.
                            myDataTable.Rows.RemoveAt(GetCurrentRow());
                            UpdateView();
                            return;
                        }
                    }
                }
                // Reached when the target dialog is not confirmed or no array element carries a
                // handled code.
                move_flag = false;
            }
        }
    }
}
