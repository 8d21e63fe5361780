/*
 * Browses saved weighing records and acts on the selected one: query, delete, label reprint,
 * upload, reweigh, opening a temporary task form and flipping the sort order. The parameterless
 * constructor loads records with QueryString and QueryASC, which Button1_Func and Button8_Func
 * reuse to reload. The serial constructor downloads the records for one weighing serial and can
 * trim them to that serial. Actions read the selected row of myDataTable by column name or
 * position, so the table layout must match those names and the WeightInfo.info order. Reweighing
 * passes its work to the weighing form through InitGlobalVars.InitCommonVars globals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

namespace WELTADOR.Gui
{
    public class Form_weight_info : Form_view
    {
        protected System.Windows.Forms.Form Form_tmp = null;
        private System.Data.DataTable myDataTable = null;
        private List<QueryColumn> QueryColumnList = new List<QueryColumn>();
        /// <summary>
        /// Current condition passed to weight_info.Load. "id &gt; 0" is the starting query; each
        /// non-serial query from Button1_Func replaces it, and it is reused when the sort order
        /// flips.
        /// </summary>
        private string QueryString = "id > 0";
        /// <summary>
        /// Sort direction passed to Load: true at start, toggled by Button8_Func.
        /// </summary>
        private bool QueryASC = true;

        public Form_weight_info()
        {
            AppFormSetSoftKeys(new String[] { "关闭.PNG", "查看.png", "删除.png", "补打.PNG", "上传.png", "", "调整.png", "", "排序.PNG" });

            QueryColumnList.Add(new QueryColumn("称量时间", "weight_time", "DateTime"));
            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            QueryColumnList.Add(new QueryColumn("称量人员", "w_user"));
            QueryColumnList.Add(new QueryColumn("称重流水", "weight_serial"));

            DataAccess.weight_info.Load(ref myDataTable, QueryString, QueryASC);
            // The table style is built only when Load returned columns; otherwise no style is set
            // before binding.
            if (myDataTable.Columns.Count > 0)
            {
                List<string> temp = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle tab_style = new DataGridTableStyle();
                tab_style.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; ++i)
                {
                    DataGridTextBoxColumn col_style = new DataGridTextBoxColumn();
                    // Columns 0 and 1 get 100 and column 2 gets 200. g_HideWeight "2" or "4" gives
                    // 物料名称 a width of -1, and "4" does the same for 标准重量 and 称重重量. These name
                    // checks only apply from index 3 on, because the earlier branches win first.
                    if (i == 0 || i == 1)
                        col_style.Width = 100;
                    else if (i == 2)
                        col_style.Width = 200;
                    else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2" || InitGlobalVars.InitCommonVars.g_HideWeight == "4") && myDataTable.Columns[i].ColumnName == "物料名称")
                        col_style.Width = -1;
                    else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "4") && (myDataTable.Columns[i].ColumnName == "标准重量" || myDataTable.Columns[i].ColumnName == "称重重量"))
                        col_style.Width = -1;
                    else
                        col_style.Width = 160;
                    col_style.MappingName = myDataTable.Columns[i].ColumnName;
                    if (temp != null && i < temp.Count)
                        col_style.HeaderText = temp[i];
                    else
                        col_style.HeaderText = col_style.MappingName;
                    tab_style.GridColumnStyles.Add(col_style);
                }
                SetTableStyle(tab_style);
            }

            ViewDataTable = myDataTable;
        }

        //查看调用构造函数
        public Form_weight_info(string weight_serial)
        {
            AppFormSetSoftKeys(new String[] { "关闭.PNG", "", "", "补打.PNG",  "", "重称.png", "" });

            // Fills myDataTable with whatever Download returns for this serial; the popup below
            // decides whether rows for other serials stay.
            DataAccess.weight_info.Download(ref myDataTable, weight_serial);
            if (myDataTable.Columns.Count > 0)
            {
                List<string> temp = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle tab_style = new DataGridTableStyle();
                tab_style.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; ++i)
                {
                    DataGridTextBoxColumn col_style = new DataGridTextBoxColumn();
                    if (i == 0 || i == 1)
                        col_style.Width = 100;
                    else if (i == 2)
                        col_style.Width = 200;
                    else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2" || InitGlobalVars.InitCommonVars.g_HideWeight == "4") && myDataTable.Columns[i].ColumnName == "物料名称")
                        col_style.Width = -1;
                    else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "4") && (myDataTable.Columns[i].ColumnName == "标准重量" || myDataTable.Columns[i].ColumnName == "称重重量"))
                        col_style.Width = -1;
                    else
                        col_style.Width = 160;
                    col_style.MappingName = myDataTable.Columns[i].ColumnName;
                    if (temp != null && i < temp.Count)
                        col_style.HeaderText = temp[i];
                    else
                        col_style.HeaderText = col_style.MappingName;
                    tab_style.GridColumnStyles.Add(col_style);
                }
                SetTableStyle(tab_style);
            }
            
            // Yes keeps only rows whose 称重流水号 equals the serial, ignoring case; any other answer
            // shows everything downloaded.
            if (Form_popup.ShowDialog("'确定'显示单笔数据,'取消'显示任务单全部数据?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                for (int i = 0; i < myDataTable.Rows.Count; ++i)
                {
                    if (String.Compare(myDataTable.Rows[i]["称重流水号"].ToString(), weight_serial, true) != 0)
                    {
                        // Stepping i back keeps the loop on the row that moved into the removed
                        // slot. With rows A, B, C and only B matching, A and C are removed and B
                        // ends at index 0.
                        myDataTable.Rows.RemoveAt(i--);
                    }
                }
                UpdateView(myDataTable);
            }
            else
            {
                UpdateView(myDataTable);
            }
        }

        //重写父类Form_view的button1_Func()
        public override void Button1_Func()
        {
            Form_query f = new Form_query(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_QUERY_CAPTION), QueryColumnList);
            f.ShowDialog();
            if (f.QueryString != "")
            {
                // A query on weight_serial becomes a lookup: the serial is the text between the
                // first and last '%' of the query string, so '%W01%' yields W01. Downloading and
                // selecting happen only when Test_Network succeeds; otherwise the view stays as it
                // was.
                if (f.QueryString.IndexOf("weight_serial") >= 0)
                {
                    String strweight = f.QueryString.Substring(f.QueryString.IndexOf("%") + 1);
                    if (InitGlobalVars.NetProcess.Test_Network())
                    {
                        DataAccess.weight_info.Download(ref myDataTable, strweight.Substring(0, strweight.LastIndexOf("%")));
                        for (int i = 0; i < myDataTable.Rows.Count; ++i)
                        {
                            if (String.Compare(myDataTable.Rows[i]["称重流水号"].ToString(), strweight.Substring(0, strweight.LastIndexOf("%")), true) == 0)
                            {
                                // Shows the downloaded records with the queried serial's row
                                // selected. If no row matches, the view is not refreshed.
                                UpdateView(myDataTable, i);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Other queries replace QueryString, so later sort flips keep the same filter.
                    QueryString = f.QueryString;
                    DataAccess.weight_info.Load(ref myDataTable, QueryString, QueryASC);
                    UpdateView(myDataTable);
                }
            }
        }

        //重写父类Form_view的button2_Func()
        public override void Button2_Func()
        {
            if (myDataTable == null || myDataTable.Rows.Count <= 0 || GetCurrentRow() < 0)
                return;

            // Yes here means delete all and No means delete the selected record. The choice is
            // asked before Form_select and acted on only if Form_select also returns Yes.
            DialogResult dr = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
            Form f1 = new Form_select();
            if (f1.ShowDialog() == DialogResult.Yes)
            {
                if (dr == DialogResult.Yes)
                {
                    // Clears the stored records (no argument) and empties the grid to match.
                    DataAccess.weight_info.Clear();
                    myDataTable.Rows.Clear();
                    UpdateView(myDataTable);
                }
                else if (dr == DialogResult.No)
                {
                    // Deletes by the row's weighing serial, then removes the same row from the
                    // grid.
                    DataAccess.weight_info.Clear(myDataTable.Rows[GetCurrentRow()]["称重流水号"].ToString());
                    myDataTable.Rows.RemoveAt(GetCurrentRow());
                    UpdateView(myDataTable);
                }
            }
        }

        //重写父类Form_view的button3_Func()
        public override void Button3_Func()
        {
            if (myDataTable == null || myDataTable.Rows.Count <= 0 || GetCurrentRow() < 0)
                return;
            
            // Nothing is printed unless the reason dialog returns Yes; the entered reason goes
            // into the log entry.
            if (Form_input.ShowDialog("请输入补打原因", "", true) == DialogResult.Yes)
            {
                String reasoin = Form_input.ReturnString;

                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                // serial_no starts as the grid row index and is passed by ref to weight_info.Load.
                // The returned list is indexed with the value Load leaves in it.
                int serial_no = GetCurrentRow();
                string v = "";
                string q = "";
                ArrayList temp = null;
                //包装移料重打
                if (myDataTable.Rows[GetCurrentRow()]["容器号"].ToString() != "0")
                {
                    // A record whose container number is not "0" is reprinted together with every
                    // record Load returned for the same container. serial_no keeps the value from
                    // Load and goes to the printer with the whole group.
                    temp = DataAccess.weight_info.Load(myDataTable, ref serial_no);
                    DataAccess.WeightInfo wi = (DataAccess.WeightInfo)temp[serial_no];
                    ArrayList temp1 = new ArrayList();
                    for (int i = 0; i < temp.Count; i++)
                    {

                        DataAccess.WeightInfo wi1 = (DataAccess.WeightInfo)temp[i];
                        if( wi1.container == wi.container)
                        {
                            temp1.Add( ( (DataAccess.WeightInfo)temp[i]) );
                        }
                    }
                    temp = temp1;
                }
                else
                {
                    
                    // Weighing mode "4" loads with the package unit and quantity and prints only
                    // the selected record, so serial_no becomes 0, its index in the one-item list.
                    if (myDataTable.Rows[GetCurrentRow()]["称重方式"].ToString() == "4")
                    {
                        v = myDataTable.Rows[GetCurrentRow()]["包装单位"].ToString();
                        q = myDataTable.Rows[GetCurrentRow()]["包装数量"].ToString();
                        temp = DataAccess.weight_info.Load( myDataTable ,v, q, ref serial_no);
                        DataAccess.WeightInfo wii = (DataAccess.WeightInfo)temp[serial_no];
                        temp = new ArrayList();
                        temp.Add(wii);
                        serial_no = 0;
                    }
                    else
                    {
                       
                        temp = DataAccess.weight_info.Load(myDataTable, ref serial_no);
                        DataAccess.WeightInfo wi = (DataAccess.WeightInfo)temp[serial_no];

                        // Only this branch puts the weighing serial into v. In mode 4, v holds
                        // 包装单位, and for container records it stays empty; v is what the log
                        // records as 流水号.
                        v = myDataTable.Rows[GetCurrentRow()]["称重流水号"].ToString();

                        temp = new ArrayList();
                        temp.Add(wi);
                        serial_no = 0;
                    }
                }
                // The list, the true flag and the index within the list are handed to the print
                // queue.
                InitGlobalVars.PrintProcess.printProcess.AddPrintData(temp, true, serial_no);
                // The log entry records the selected user and the checking user. The last argument
                // is true only when g_OnOffLine is "Online" and g_OnOffLineFlag is set.
                DataAccess.log_info.Insert(new DataAccess.LogInfo("标签补打", string.Format("流水号:{0},补打原因:{1}", v, reasoin), InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User), true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                // Closes the progress popup opened by Form_popup.Show above.
                Form_popup.ShowClose();
            }
        }

        //重写父类Form_view的button4_Func()
        public override void Button4_Func()
        {
            // Upload runs only when CheckUnupload reports pending records; otherwise the popup
            // says there is nothing to upload.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_CAPTION);
            if (!DataAccess.weight_info.CheckUnupload())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_NONE, POPUP_BUTTONS.OK);
            }
            else
            {
                DataAccess.weight_info.Upload();
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_OK, POPUP_BUTTONS.OK);
            }
        }

        //重写父类Form_view的button5_Func()
        public override void Button5_Func()
        {
            if (myDataTable == null || myDataTable.Rows.Count <= 0 || GetCurrentRow() < 0)
                return;
            //调整配方依据称重重量与标准重量的偏差范围
            DataAccess.WeightInfo weight_info = new DataAccess.WeightInfo();
            // Copies the row into WeightInfo.info by column position. Fields such as container and
            // process_id are right only if the table's column order matches info.
            for (int i = 0; i < myDataTable.Columns.Count; i++)
                weight_info.info[i] = myDataTable.Rows[GetCurrentRow()][i].ToString();
            ArrayList weightArray = new ArrayList();
            // Containers "0" and "-1" mean a single record is reweighed. Any other container pulls
            // in every grid row with the same process_id and container.
            if (weight_info.container != "0" && weight_info.container != "-1")
            {//找到要调整的容器编号的所有称量记录
                for (int i = 0; i < myDataTable.Rows.Count; i++)
                {
                    DataAccess.WeightInfo wi = new DataAccess.WeightInfo();
                    for (int j = 0; j < myDataTable.Columns.Count; j++)
                        wi.info[j] = myDataTable.Rows[i][j].ToString();
                    if (weight_info.process_id == wi.process_id && weight_info.container == wi.container)
                        weightArray.Add(wi);
                }
            }
            else
            {
                weightArray.Add(weight_info);
            }
            // Replaced with one TaskInfo per record, which is the work list for the reweigh.
            InitGlobalVars.InitCommonVars.g_TaskInfoArray = new ArrayList();
            for (int i = 0; i < weightArray.Count; ++i)
            {
                weight_info = (DataAccess.WeightInfo)weightArray[i];
                DataAccess.TaskInfo task = new DataAccess.TaskInfo();
                DataAccess.MaterialInfo material = DataAccess.material_info.Download(weight_info.material_code);
                task.id_num = weight_info.id_num;
                task.task_id = weight_info.task_id;
                task.process_code = weight_info.process_code;
                task.process_name = weight_info.process_name;
                task.peifang_code = weight_info.peifang_code;
                task.peifang_name = weight_info.peifang_name;
                task.material_code = weight_info.material_code;
                task.material_name = weight_info.material_name;
                task.position_name = weight_info.position_name;
                task.material_batch = weight_info.material_batch;
                task.box_weight = weight_info.box_weight;
                // Unless g_ReweighType is "2", a record that passed keeps its standard target, and
                // a failed one takes its measured weight as the target. With standard 10, negative
                // error 0.5 and positive error 0.3, weights 9.5 to 10.3 pass; 9.4 fails and
                // becomes the new target.
                if (InitGlobalVars.InitCommonVars.g_ReweighType != "2")
                {
                    if (((decimal)double.Parse(weight_info.material_weight) >= (decimal)(double.Parse(weight_info.standar_weight) - double.Parse(weight_info.standar_n_err))) &&
                        ((decimal)double.Parse(weight_info.material_weight) <= (decimal)(double.Parse(weight_info.standar_weight) + double.Parse(weight_info.standar_p_err))))
                    {   //当称重通过时，以标准重量称重
                        task.material_weight = weight_info.standar_weight;
                        task.material_error_pos = weight_info.standar_p_err;
                        task.material_error_neg = weight_info.standar_n_err;
                    }
                    else
                    {   //当称重未通过时，取称重重量作为标准重量称重
                        String temp_weight = weight_info.material_weight;
                        // With g_ReweighType "1" the user can edit that target, prefilled with the
                        // measured weight. Cancelling or entering a non-number leaves the method
                        // before any reweigh starts.
                        if (InitGlobalVars.InitCommonVars.g_ReweighType == "1")
                        {
                            Form_input.ReturnString = temp_weight;
                            if ((Form_input.ShowDialog("输入补料重量", false, POPUP_BUTTONS.NO) != DialogResult.Yes) || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString)) return;
                            temp_weight = Form_input.ReturnString;
                        }
                        task.material_weight = temp_weight;
                        task.material_error_pos = weight_info.standar_p_err;
                        task.material_error_neg = weight_info.standar_n_err;
                    }
                    // Only weigh mode "1" is carried over; every other mode becomes "0".
                    if (weight_info.weigh_mode == "1")
                        task.weigh_mode = "1";
                    else
                        task.weigh_mode = "0";
                }
                else
                {
                    // g_ReweighType "2" reweighs with target 0 and weigh mode "6".
                    task.material_weight = "0";
                    task.material_error_pos = weight_info.standar_p_err;
                    task.material_error_neg = weight_info.standar_n_err;
                    task.weigh_mode = "6";
                }
                task.unit = weight_info.unit;
                task.terminal_ip = weight_info.terminal_ip;
                task.terminal_name = weight_info.terminal_name;
                task.used_scale = weight_info.used_scale;
                task.material_prop = weight_info.material_prop;
                task.material_phase = weight_info.material_phase;
                task.product_qry = weight_info.product_qry;
                task.product_batch = weight_info.product_batch;
                task.process_prop = weight_info.process_prop;
                task.status = "0";
                task.closed = "0";
                // mlevel comes from the downloaded material record, or is "0" when Download
                // returned null.
                if (material != null)
                    task.mlevel = material.MLevel;
                else
                    task.mlevel = "0";
                task.remark = weight_info.remark;
                task.MTFTaskBomEid = weight_info.MTFTaskBomEid;
                task.MTFTaskMaterialEid = weight_info.MTFTaskMaterialEid;
                // Renew_Serial links each new task to the weighing serial it replaces. Renew_type
                // starts at "0" and becomes "1" below if the material is kept.
                task.Renew_Serial = weight_info.weight_serial;
                task.Renew_type = "0";
                InitGlobalVars.InitCommonVars.g_TaskInfoArray.Add(task);
            }
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_REFORMULA_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                Form f2 = new Form_select();
                if (f2.ShowDialog() != DialogResult.Yes)
                    return;
                //物料盒处理
                if (!String.IsNullOrEmpty(weight_info.material_serial))
                {
                    // weight_info here is the last record from the loop. When it has a material
                    // serial, choosing 使用 marks every task Renew_type "1"; 报废 leaves them at "0".
                    if (Form_popup.ShowDialog("原料是否继续使用还是报废?", "使用", "报废") == DialogResult.Yes)
                    {
                        foreach (DataAccess.TaskInfo t in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
                            t.Renew_type = "1";
                    }
                }
                //重置全局参数
                InitGlobalVars.InitCommonVars.g_WeightInfoArray = new ArrayList();
                // Starts a fresh weighing context: an empty weight list, a new process id, the
                // task and process of the last record, and one batch at rate "1".
                InitGlobalVars.InitCommonVars.g_ProcessId = InitGlobalVars.InitCommonVars.GetNewProcessId();
                InitGlobalVars.InitCommonVars.g_TaskId = weight_info.task_id;
                InitGlobalVars.InitCommonVars.g_ProcessCode = weight_info.process_code;
                InitGlobalVars.InitCommonVars.g_ProcessName = weight_info.process_name;
                InitGlobalVars.InitCommonVars.g_TaskTotalBatch = 1;
                InitGlobalVars.InitCommonVars.g_SettedRate = "1";
                // The form is hidden while the weighing form runs modally, and closed after that
                // form returns.
                this.Hide();

                // The weighing form type can be configured under "FormWeight". It is created by
                // full type name from this assembly and cast to Form_weight, so a configured type
                // must exist there and derive from Form_weight.
                String s = InitGlobalVars.MFSConfig.Get("FormWeight");
                if (String.IsNullOrEmpty(s))
                    s = typeof(Form_weight).FullName;
                f2 = (Form)Assembly.GetExecutingAssembly().CreateInstance(s);                
                ((Form_weight)f2).FormulaType = InitGlobalVars.FORMULA.RENEW;
                f2.ShowDialog();
                this.Close();
            }

        }

        //重写父类Form_view的button6_Func()
        public override void Button6_Func()
        {
            if (myDataTable == null || myDataTable.Rows.Count <= 0 || GetCurrentRow() < 0)
                return;
            // Passes the selected row's task number, batch number, product batch, weighing serial,
            // material code, material name and actual unit. Each named column must exist in the
            // table, or the row indexer throws.
            Form f = new Form_task_temp(myDataTable.Rows[GetCurrentRow()]["任务单号"].ToString(), myDataTable.Rows[GetCurrentRow()]["批次号"].ToString(), myDataTable.Rows[GetCurrentRow()]["产品批号"].ToString(), myDataTable.Rows[GetCurrentRow()]["称重流水号"].ToString(), myDataTable.Rows[GetCurrentRow()]["物料编码"].ToString(), myDataTable.Rows[GetCurrentRow()]["物料名称"].ToString(), myDataTable.Rows[GetCurrentRow()]["实际单位"].ToString());
            f.ShowDialog();
        }

        //重写父类Form_view的button7_Func()
        public override void Button7_Func()
        {
            
        }

        //重写父类Form_view的button8_Func()
        public override void Button8_Func()
        {
            // Flips the sort order and reloads with the current QueryString, so a serial lookup
            // view is replaced by the last general query.
            QueryASC = !QueryASC;
            DataAccess.weight_info.Load(ref myDataTable, QueryString, QueryASC);
            UpdateView(myDataTable);
        }
    }
}
