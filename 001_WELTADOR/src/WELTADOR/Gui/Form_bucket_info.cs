/*
 * Shows and maintains container records in grids. It also has a scan mode that collects containers
 * and sets their status. Form_bucket_info runs in one of two modes chosen by its constructor. The
 * parameterless one loads the stored table and offers edit, add, delete, release, download and
 * upload. The status one starts an empty three-column table, fills it by looking up typed codes
 * and writes the chosen status to every collected row. Form_bucket_edit and Form_bucket_add
 * receive the list's own DataRow or DataTable and write into it, so the list only needs UpdateView
 * after their dialogs close. Form_inventory_location applies the same list-and-edit pattern to
 * inventory locations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public class Form_bucket_info : Form_view
    {
        /// <summary>
        /// Status code written by Button8_Func and used to pick the status text in Button7_Func; it
        /// stays 0 unless the status constructor sets it.
        /// </summary>
        private int BucketStatus = 0;
        /// <summary>
        /// Grid source shared by every button handler; both constructors assign it before any
        /// handler can run.
        /// </summary>
        DataTable myDataTable = null;

        /// <summary>
        /// List mode: loads all stored containers and builds one text column style per loaded
        /// column.
        /// </summary>
        public Form_bucket_info()
        {
            AppFormSetSoftKeys("关闭.PNG", "编辑.png", "新建.png", "删除.png", "", "下载.PNG", "上传.png");

            //form load
            DataAccess.bucket_info.Load(ref myDataTable);

            // If the load yields no columns, no style is set, but the table is still handed to the
            // view below.
            if (myDataTable.Columns.Count > 0)
            {
                // Captions are requested for the exact column count; a null or shorter list falls
                // back to column names further down.
                List<string> table_caption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_BUCKET_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle ts1 = new DataGridTableStyle();
                // A DataGrid applies a table style only when its MappingName equals the bound
                // table's name, so it is copied from the table itself.
                ts1.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    // Create text box on anonymous object in GridColumnStyle  
                    DataGridTextBoxColumn col1 = new DataGridTextBoxColumn();
                    // The first column gets 60 and every other column 150; for six columns that
                    // gives 60,150,150,150,150,150.
                    if (i == 0)
                        col1.Width = 60;
                    else
                        col1.Width = 150;
                    col1.MappingName = myDataTable.Columns[i].ColumnName;

                    // Example: with 6 columns and 4 captions, columns 0–3 use the captions and
                    // columns 4 and 5 show their raw column names.
                    if (table_caption != null && i < table_caption.Count)
                        col1.HeaderText = table_caption[i];
                    else
                        col1.HeaderText = col1.MappingName;

                    ts1.GridColumnStyles.Add(col1);
                }

                SetTableStyle(ts1);
            }

            // The table is assigned after the style is set, so the style can match when the grid
            // binds.
            ViewDataTable = myDataTable;
        }

        /// <summary>
        /// Scan mode: starts an empty table that Button7_Func fills and Button8_Func writes back;
        /// nothing is loaded from storage.
        /// </summary>
        public Form_bucket_info(int status)
        {
            AppFormSetSoftKeys("EXIT.PNG", "", "", "", "", "", "", "FILL.PNG", "SAVE.PNG");

            BucketStatus = status;
            //form load
            myDataTable = new DataTable();

            // The three columns hold code, name and status text; Button7_Func writes the scanned
            // code into both of the first two.
            myDataTable.Columns.Add("容器编码");
            myDataTable.Columns.Add("容器名称");
            myDataTable.Columns.Add("容器状态");

            if (myDataTable.Columns.Count > 0)
            {
                DataGridTableStyle ts1 = new DataGridTableStyle();
                ts1.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    // Create text box on anonymous object in GridColumnStyle  
                    DataGridTextBoxColumn col1 = new DataGridTextBoxColumn();
                    col1.Width = 150;
                    col1.MappingName = myDataTable.Columns[i].ColumnName;
                    // Headers here are the column names themselves; no language lookup is done in
                    // this mode.
                    col1.HeaderText = col1.MappingName;

                    ts1.GridColumnStyles.Add(col1);
                }
                SetTableStyle(ts1);
            }

            ViewDataTable = myDataTable;
        }

        public override void Button1_Func()
        {
            // Guards against an empty table or no selected row, because GetCurrentRow() indexes
            // Rows directly.
            if(myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                Form f = new Form_bucket_edit(myDataTable.Rows[GetCurrentRow()]);
                f.ShowDialog();
                // The edit form writes any saved values straight into the passed DataRow, so a
                // redraw is enough and no reload is needed.
                UpdateView(myDataTable);
            }
        }

        public override void Button2_Func()
        {
            // The add form appends to this same table instance, so the refresh after the dialog
            // shows the new row.
            Form f = new Form_bucket_add(myDataTable);
            f.ShowDialog();

            UpdateView(myDataTable);
        }
         

        public override void Button3_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                // The first popup's result picks the scope: Yes deletes everything and No deletes
                // only the selected row. Any other result, or a non-Yes answer from Form_select,
                // deletes nothing.
                DialogResult res = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form f = new Form_select();
                
                if(f.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                {
                    if (res == DialogResult.Yes)
                    {
                        DataAccess.bucket_info.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else if (res == DialogResult.No)
                    {
                        // The store is cleared by the code in column 1 before the local row is
                        // removed, while GetCurrentRow() still points at that row.
                        DataAccess.bucket_info.Clear(myDataTable.Rows[GetCurrentRow()][1].ToString());
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected container to status 0 after confirmation, and only when the network
        /// test passes.
        /// </summary>
        public override void Button4_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                if (Form_popup.ShowDialog("是否确认该容器可以使用?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    // The progress popup is closed after the if-block whether or not the network
                    // test or SetStatus succeeded.
                    Form_popup.Show("正在更新容器信息,请稍候...");
                    if (InitGlobalVars.NetProcess.Test_Network())
                    {
                        string BCODE = myDataTable.Rows[GetCurrentRow()][1].ToString();

                        if (DataAccess.bucket_info.SetStatus(BCODE, 0) == true)
                        {
                            // On success the table is reloaded from storage rather than patched
                            // locally, so it picks up whatever SetStatus wrote.
                            DataAccess.bucket_info.Load(ref myDataTable);
                            UpdateView(myDataTable);
                        }
                    }

                    Form_popup.ShowClose();
                }
            }
        }

        public override void Button5_Func()
        {
            if (Form_popup.ShowDialog("是否确定下载容器信息?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                Form_popup.Show("正在下载容器信息,请稍候...");
                if (InitGlobalVars.NetProcess.Test_Network())
                {
                    // A result of 0 or more counts as success and triggers a reload; a negative
                    // result leaves the table as it was.
                    if (DataAccess.bucket_info.Download() >= 0)
                    {
                        DataAccess.bucket_info.Load(ref myDataTable);
                        UpdateView(myDataTable);
                    }
                }

                Form_popup.ShowClose();
            }
        }

        public override void Button6_Func()
        {
            if (Form_popup.ShowDialog("是否确定上传容器信息?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                Form_popup.Show("正在上传容器信息,请稍候...");
                    
                if (DataAccess.bucket_info.Upload() == true)
                    Form_popup.Show("上传容器信息成功", 0.5f);
                else
                    Form_popup.Show("上传容器信息失败", 0.5f);
             }
        }

        public override void Button7_Func()
        {
            // Keeps prompting for codes until the input dialog returns anything other than Yes;
            // each valid code adds one row.
            while (true)
            {
                DialogResult res = Form_input.ShowDialog("请输入容器编码", true, POPUP_BUTTONS.NO);
                if (res == DialogResult.Yes)
                {
                    DataAccess.BucketInfo bucket_info;
                    // A null lookup shows an error and prompts again without adding a row.
                    bucket_info = DataAccess.bucket_info.Download(Form_input.ReturnString);
                    if (bucket_info == null)
                    {
                        Form_popup.ShowDialog("无法适配其容器,请检查...", POPUP_BUTTONS.OK);
                        continue;
                    }
                    // NewRow comes from ViewDataTable, which in scan mode is the three-column
                    // table built by the status constructor.
                    DataRow NewRow = ViewDataTable.NewRow();
                    NewRow[0] = bucket_info.BCode;
                    NewRow[1] = bucket_info.BCode;
                    // The status text comes from BucketStatus. If it matches none of the three
                    // enum values, column 2 is left unset.
                    if (BucketStatus == (int)DataAccess.BucketStatus.Dirty)
                        NewRow[2] = "未清洗";
                    else if (BucketStatus == (int)DataAccess.BucketStatus.Clean)
                        NewRow[2] = "已清洗";
                    else if (BucketStatus == (int)DataAccess.BucketStatus.Abandon)
                        NewRow[2] = "关闭";
                    // The row exists only in memory; nothing is stored until Button8_Func runs.
                    ViewDataTable.Rows.Add(NewRow);
                    continue;
                }
                else
                {
                    break;
                }
            }
        }

        public override void Button8_Func()
        {
            // Every collected row gets the same BucketStatus, keyed by the code in column 0.
            // SetStatus results are not checked and the rows stay in the table afterwards.
            if (ViewDataTable != null && ViewDataTable.Rows.Count > 0)
            {
                Form_popup.Show("正在更新容器状态....");
                foreach (DataRow row in ViewDataTable.Rows)
                {
                    DataAccess.bucket_info.SetStatus(row[0].ToString(), BucketStatus);
                }
                Form_popup.ShowClose();
            }
        }
    }

    /// <summary>
    /// Edits one container's four numeric limits; the code field is shown but locked.
    /// </summary>
    public class Form_bucket_edit : Form_edit
    {
        /// <summary>
        /// The list form's live row; a successful save writes into it directly.
        /// </summary>
        private DataRow EditRow;

        public Form_bucket_edit( DataRow row)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.PNG", "", "");

            EditRow = row;
            // The five fields map to columns 1–5 of the row's table, so that table needs at least
            // six columns or the column indexer throws.
            EditData = new edit_struct[5];
            for (int i = 0; i < EditData.GetLength(0); i++)
            {
                EditData[i].label = EditRow.Table.Columns[i+1].ColumnName;
                EditData[i].edit = row[i + 1].ToString();
                EditData[i].edit_disable = false;
            }

            // The code is read-only because it is the key sent to Update.
            EditData[0].edit_disable = true;

            FormInfo = "容器信息编辑";
            FormTip = "提示:用于修改基本容器信息";
        }

        public override void Button1_Func()
        {
            MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            UpdateEditData();

            // All four limit fields must pass IsNumber; the code needs no check because it cannot
            // be edited.
            if(!InitGlobalVars.InitCommonVars.IsNumber(EditData[1].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[2].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[3].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[4].edit)
                )
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                // Fields 1–4 map in order to MinTare, MaxTare, MinNet and MaxNet, matching columns
                // 2–5 of the row.
                DataAccess.BucketInfo bucket_info = new DataAccess.BucketInfo();
                bucket_info.BCode = EditData[0].edit;
                bucket_info.MinTare = EditData[1].edit;
                bucket_info.MaxTare = EditData[2].edit;
                bucket_info.MinNet = EditData[3].edit;
                bucket_info.MaxNet = EditData[4].edit;

                //修改容器信息
                if (DataAccess.bucket_info.Update(bucket_info) == true)
                {
                    // The row changes only when Update returns true, but the form closes after any
                    // numerically valid input.
                    EditRow[1] = EditData[0].edit;
                    EditRow[2] = EditData[1].edit;
                    EditRow[3] = EditData[2].edit;
                    EditRow[4] = EditData[3].edit;
                    EditRow[5] = EditData[4].edit;
                }

                this.Close();
            }
        }
    }

    /// <summary>
    /// Collects a new container's code and limits, stores it, and appends it to the list form's
    /// table.
    /// </summary>
    public class Form_bucket_add : Form_edit
    {
        DataTable myDataTable = null;

        public Form_bucket_add( DataTable table)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            // Keeps the caller's table so an inserted row shows up in the list without a reload.
            myDataTable = table;
            EditData = new edit_struct[5];
            for (int i = 0; i < EditData.GetLength(0); i++)
            {
                EditData[i].label = myDataTable.Columns[i + 1].ColumnName;
                EditData[i].edit = "";
                EditData[i].edit_disable = false;
            }

            // When GetScaleCount() is non-zero, both tare bounds start as the current gross
            // reading and both net bounds start as "0".
            if (GetScaleCount() != 0)
            {
                EditData[1].edit = EditData[2].edit = GetScaleDisplayGross();
                EditData[3].edit = EditData[4].edit = "0";
            }
            FormInfo = "容器信息增加";
            FormTip = "提示:用于增加基本容器信息";
        }

        public override void Button1_Func()
        {
            MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            UpdateEditData();

            // Checks run in order: empty code, then non-numeric limits, then a duplicate code. The
            // first failure shows its message and the form stays open.
            if(EditData[0].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_EMPTY, POPUP_BUTTONS.OK);
            }
            else if (!InitGlobalVars.InitCommonVars.IsNumber(EditData[1].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[2].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[3].edit)
                || !InitGlobalVars.InitCommonVars.IsNumber(EditData[4].edit)
                )
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
            }
            //查重
            else if (DataAccess.bucket_info.Exist(EditData[0].edit))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_EXIST, POPUP_BUTTONS.OK);
            }
            else
            {
                DataAccess.BucketInfo bucket_info = new DataAccess.BucketInfo();
                bucket_info.BCode = EditData[0].edit;
                bucket_info.MinTare = EditData[1].edit;
                bucket_info.MaxTare = EditData[2].edit;
                bucket_info.MinNet = EditData[3].edit;
                bucket_info.MaxNet = EditData[4].edit;

                // The row is appended only after Insert succeeds. Column 0 gets Rows.Count+1 as
                // text, so with 3 rows the new row shows "4". The form closes either way.
                if(DataAccess.bucket_info.Insert(bucket_info) == true)
                    myDataTable.Rows.Add(new object[] { (myDataTable.Rows.Count + 1).ToString(), EditData[0].edit, EditData[1].edit, EditData[2].edit, EditData[3].edit, EditData[4].edit });

                this.Close();
            }

        }

    }

    /// <summary>
    /// Lists inventory locations and lets them be edited, added, deleted and downloaded, in the
    /// same pattern as the container list.
    /// </summary>
    public class Form_inventory_location : Form_view
    {
        DataTable myDataTable = null;

        public Form_inventory_location()
        {
            AppFormSetSoftKeys("关闭.PNG", "编辑.png", "新建.png", "删除.png", "下载.PNG");

            DataAccess.material_inventory_location.Load(ref myDataTable);

            if (myDataTable.Columns.Count > 0)
            {
                List<string> table_caption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TARE_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle ts1 = new DataGridTableStyle();
                ts1.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    // Create text box on anonymous object in GridColumnStyle  
                    DataGridTextBoxColumn col1 = new DataGridTextBoxColumn();
                        // Every column gets width 150; unlike the container list, the first column
                        // is not narrowed.
                        col1.Width = 150;
                    col1.MappingName = myDataTable.Columns[i].ColumnName;

                    if (table_caption != null && i < table_caption.Count)
                        col1.HeaderText = table_caption[i];
                    else
                        col1.HeaderText = col1.MappingName;

                    ts1.GridColumnStyles.Add(col1);
                }

                SetTableStyle(ts1);
            }

            ViewDataTable = myDataTable;
        }


        public override void Button1_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                // The input dialog is pre-filled with the current value from column 1. An empty
                // entry or a non-Yes result changes nothing.
                Form_input.ReturnString = myDataTable.Rows[GetCurrentRow()][1].ToString();
                if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_EDITVALUE_CAPTION, false) == DialogResult.Yes && Form_input.ReturnString != "")
                {
                    // The old value is read before the row is updated, because Set needs it to
                    // find the stored entry.
                    string pos = myDataTable.Rows[GetCurrentRow()][1].ToString();

                    // The grid cell changes only when the store reports success.
                    if (DataAccess.material_inventory_location.Set(pos, Form_input.ReturnString) == true)
                    {
                        myDataTable.Rows[GetCurrentRow()][1] = Form_input.ReturnString;
                        UpdateView(myDataTable);
                    }
                }
            }
        }


        public override void Button2_Func()
        {

            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_ADDVALUE_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
            {
                // The new row is added only after Insert succeeds; column 0 is numbered
                // Rows.Count+1, continuing the visible sequence.
                if (DataAccess.material_inventory_location.Insert(Form_input.ReturnString) == true)
                {
                    DataRow row = myDataTable.NewRow();
                    row[0] = myDataTable.Rows.Count + 1;
                    row[1] = Form_input.ReturnString;

                    myDataTable.Rows.Add(row);
                    UpdateView(myDataTable);
                }
            }

        }

        public override void Button3_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                // Same two-step confirmation as the container delete: Yes clears all, No removes
                // the selected row keyed by column 1.
                DialogResult res = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form f = new Form_select();

                if (f.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                {
                    if (res == DialogResult.Yes)
                    {
                        DataAccess.material_inventory_location.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else if (res == DialogResult.No)
                    {
                        DataAccess.material_inventory_location.Clear(myDataTable.Rows[GetCurrentRow()][1].ToString());
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }

        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADPOS_CONFIRM, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADPOS_CAPTION);
                if (InitGlobalVars.NetProcess.Test_Network())
                {
                    // Download is given the current IP setting. On success the grid is reloaded
                    // and, in STORE mode, the global location list is refreshed from the same
                    // store.
                    if (DataAccess.material_inventory_location.Download(InitGlobalVars.InitCommonVars.g_CurrentIP) == true)
                    {
                        DataAccess.material_inventory_location.Load(ref myDataTable);
                        UpdateView(myDataTable);
                        if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
                            InitGlobalVars.InitCommonVars.g_LocationList = DataAccess.material_inventory_location.Load();
                    }
                }

                // Closed whatever the network test or download returned.
                Form_popup.ShowClose();
            }
        }
    }
}
