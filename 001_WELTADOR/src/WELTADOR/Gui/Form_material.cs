using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public class Form_material_info : Form_view
    {
        private DataTable myDataTable = null;
        public MaterialInfo selectedMaterial = null;

        public Form_material_info()
        {
            this.AppFormSetSoftKeys("关闭.PNG", "修改.png", "新建.png", "删除.png", "下载.png");

            DataAccess.material_info.Load(ref this.myDataTable);

            if (this.myDataTable.Columns.Count > 0)
            {
                List<string> sCaption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_INFO_TABLE_CAPTION, this.myDataTable.Columns.Count);

                DataGridTableStyle ts = new DataGridTableStyle();
                ts.MappingName = this.myDataTable.TableName;
                for (int i = 0; i < this.myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn dgtbc = new DataGridTextBoxColumn();
                    if (i == 0)
                        dgtbc.Width = 60;
                    else if (i == 2)
                    {
                        if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2") || (InitGlobalVars.InitCommonVars.g_HideWeight == "4"))
                        {
                            dgtbc.Width = -10;
                        }
                        else
                            dgtbc.Width = 200;
                    }
                    else
                        dgtbc.Width = 120;
                    dgtbc.MappingName = this.myDataTable.Columns[i].ColumnName;
                    if (sCaption != null && i < sCaption.Count)
                        dgtbc.HeaderText = sCaption[i];
                    else
                        dgtbc.HeaderText = dgtbc.MappingName;
                    ts.GridColumnStyles.Add(dgtbc);
                }
                this.SetTableStyle(ts);
            }

            this.ViewDataTable = this.myDataTable;
        }

        public Form_material_info(bool isSelect)
            : this()
        {
            this.AppFormSetSoftKeys("关闭.PNG", "", "", "", "", "查看.PNG", "选择.PNG", "查找", "", "");
        }

        public override void Button1_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        Form f = new Form_material_edit(this.myDataTable.Rows[this.GetCurrentRow()]);
                        f.ShowDialog();

                        this.UpdateView(this.myDataTable);
                    }
                }
            }
        }

        public override void Button2_Func()
        {
            Form f = new Form_material_add(this.myDataTable);
            f.ShowDialog();

            this.UpdateView(this.myDataTable);
        }

        public override void Button3_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        DialogResult dlgRes_1 = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                        Form f = new Form_select();
                        if (f.ShowDialog() == DialogResult.Yes)
                        {
                            if (dlgRes_1 == DialogResult.Yes)
                            {
                                DataAccess.material_info.Clear();
                                this.myDataTable.Rows.Clear();

                                this.UpdateView(this.myDataTable);
                            }
                            else if (dlgRes_1 == DialogResult.No)
                            {
                                DataAccess.material_info.Clear(this.myDataTable.Rows[this.GetCurrentRow()][1].ToString());
                                this.myDataTable.Rows.RemoveAt(this.GetCurrentRow());

                                this.UpdateView(this.myDataTable);
                            }
                        }
                    }
                }

            }
        }


        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_CONFIRM,
                POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_CAPTION);

                if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online")
                {
                    if (InitGlobalVars.NetProcess.Test_Network())
                    {
                        if (DataAccess.material_info.Download() >= 0)
                        {
                            DataAccess.material_info.Load(ref this.myDataTable);
                            this.UpdateView(this.myDataTable);

                            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
                                InitGlobalVars.InitCommonVars.g_MaterialList = DataAccess.material_info.Load();

                        }
                    }
                }

                Form_popup.ShowClose();
            }
        }

        public override void Button5_Func()
        {
            if (Form_input.ShowDialog("请输入物料编码:", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
            {
                if (Form_input.ReturnString != "")
                {
                    DataAccess.material_info.Load(ref this.myDataTable, "Material_Code Like '%" + Form_input.ReturnString.Replace("'", "''") + "%'");
                    this.UpdateView(this.myDataTable);
                }
            }

        }

        public override void Button6_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        this.selectedMaterial = DataAccess.material_info.Get(this.myDataTable.Rows[this.GetCurrentRow()][1].ToString());
                        this.DialogResult = DialogResult.Yes;

                        this.Close();
                    }
                }
            }
           
        }

        public override void Button7_Func()
        {
            if (Form_input.ShowDialog("请输入物料编码:", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
            {
                if (Form_input.ReturnString != "")
                {
                    this.selectedMaterial = DataAccess.material_info.Download(Form_input.ReturnString);
                    if (this.selectedMaterial != null)
                    {
                        this.DialogResult = DialogResult.Yes;

                        this.Close();
                    }
                }
            }
        }

        

    }

    public class Form_processmaterial_info : Form_view
    {
        private DataTable myDataTable = null;
        public MaterialInfo selectedMaterial = null;
        
        public Form_processmaterial_info()
        {
            this.AppFormSetSoftKeys("关闭.PNG", "修改.png", "新建.png", "删除.png", "下载.png");
     
            DataAccess.material_info.Load_pro_material(ref this.myDataTable,Form_task_temp.task_bill);
            if (this.myDataTable.Columns.Count > 0)
            {
                List<string> sCaption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_INFO_TABLE_CAPTION,this.myDataTable.Columns.Count);

                DataGridTableStyle ts = new DataGridTableStyle();
                ts.MappingName = this.myDataTable.TableName;
                for (int i = 0; i < this.myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn dgtbc = new DataGridTextBoxColumn();
                    if(i==0)                        
                        dgtbc.Width = 60;
                    else if (i == 2)
                    {
                        if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2") || (InitGlobalVars.InitCommonVars.g_HideWeight == "4"))
                        {
                            dgtbc.Width = -10;
                        }
                        else
                            dgtbc.Width = 200;
                    }
                    else
                        dgtbc.Width = 120;
                    dgtbc.MappingName = this.myDataTable.Columns[i].ColumnName;
                    if (sCaption != null && i < sCaption.Count)
                        dgtbc.HeaderText = sCaption[i];
                    else
                        dgtbc.HeaderText = dgtbc.MappingName;
                    ts.GridColumnStyles.Add(dgtbc);
                }
                this.SetTableStyle(ts);
            }

            this.ViewDataTable = this.myDataTable;
        }

        public Form_processmaterial_info(bool isSelect)
            : this()
        {
            this.AppFormSetSoftKeys("关闭.PNG", "", "", "", "", "查看.PNG", "选择.PNG", "查找", "", "");
        }


        public override void Button1_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        Form f = new Form_material_edit(this.myDataTable.Rows[this.GetCurrentRow()]);
                        f.ShowDialog();

                        this.UpdateView(this.myDataTable);
                    }
                }
            }
        }

        public override void Button2_Func()
        {
            Form f = new Form_material_add(this.myDataTable);
            f.ShowDialog();

            this.UpdateView(this.myDataTable);
        }

        public override void Button3_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        DialogResult dlgRes_1 = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                        Form f = new Form_select();
                        if (f.ShowDialog() == DialogResult.Yes)
                        {
                            if (dlgRes_1 == DialogResult.Yes)
                            {
                                DataAccess.material_info.Clear();
                                this.myDataTable.Rows.Clear();

                                this.UpdateView(this.myDataTable);
                            }
                            else if (dlgRes_1 == DialogResult.No)
                            {
                                DataAccess.material_info.Clear(this.myDataTable.Rows[this.GetCurrentRow()][1].ToString());
                                this.myDataTable.Rows.RemoveAt(this.GetCurrentRow());

                                this.UpdateView(this.myDataTable);
                            }
                        }
                    }
                }

            }
        }


        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_CONFIRM,
                POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_CAPTION);

                if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online")
                {
                    if (InitGlobalVars.NetProcess.Test_Network())
                    {
                        if (DataAccess.material_info.Download() >= 0)
                        {
                            DataAccess.material_info.Load_pro_material(ref this.myDataTable, Form_task_temp.task_bill);
                            this.UpdateView(this.myDataTable);

                            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
                                InitGlobalVars.InitCommonVars.g_MaterialList = DataAccess.material_info.Load();

                        }
                    }
                }

                Form_popup.ShowClose();
            }
        }

        public override void Button5_Func()
        {
            if (Form_input.ShowDialog("请输入物料编码:", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
            {
                if (Form_input.ReturnString != "")
                {
                    DataAccess.material_info.Load_pro_material(ref this.myDataTable, Form_task_temp.task_bill);
                    for (int i = this.myDataTable.Rows.Count - 1; i >= 0; i--)
                        if (this.myDataTable.Rows[i][1].ToString().IndexOf(Form_input.ReturnString, StringComparison.OrdinalIgnoreCase) < 0)
                            this.myDataTable.Rows.RemoveAt(i);
                    this.UpdateView(this.myDataTable);
                }
            }

        }

        public override void Button6_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        this.selectedMaterial = DataAccess.material_info.Download(this.myDataTable.Rows[this.GetCurrentRow()][1].ToString());
                        if (this.selectedMaterial == null)
                            return;
                        this.selectedMaterial.MInfo1 = this.myDataTable.Rows[this.GetCurrentRow()][10].ToString();
                        this.selectedMaterial.MInfo2 = this.myDataTable.Rows[this.GetCurrentRow()][11].ToString();
                        this.DialogResult = DialogResult.Yes;

                        this.Close();
                    }
                }
            }

        }

        public override void Button7_Func()
        {
            if (Form_input.ShowDialog("请输入物料编码:", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
            {
                if (Form_input.ReturnString != "")
                {
                    this.selectedMaterial = DataAccess.material_info.Download(Form_input.ReturnString);
                    if (this.selectedMaterial != null)
                    {
                        this.DialogResult = DialogResult.Yes;

                        this.Close();
                    }
                }
            }
        }





    }

    public class Form_material_edit : Form_edit
    {
        private DataRow EditRow;

        public Form_material_edit(DataRow row)
        {
            this.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            this.EditRow = row;

            this.EditData = new edit_struct[5];
            this.EditData[0].label = EditRow.Table.Columns[1].ColumnName;
            this.EditData[0].edit = row[1].ToString();
            EditData[0].edit_disable = true;
            this.EditData[1].label = EditRow.Table.Columns[2].ColumnName;
            if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2") || (InitGlobalVars.InitCommonVars.g_HideWeight == "4"))
                this.EditData[1].edit = "";
            else
                this.EditData[1].edit = row[2].ToString();
            EditData[1].edit_disable = false;
            this.EditData[2].label = EditRow.Table.Columns[3].ColumnName;
            this.EditData[2].edit = row[3].ToString();
            EditData[2].edit_disable = false;
            this.EditData[3].label = EditRow.Table.Columns[4].ColumnName;
            this.EditData[3].edit = row[4].ToString();
            EditData[3].edit_disable = false;
            this.EditData[4].label = EditRow.Table.Columns[5].ColumnName;
            this.EditData[4].edit = row[5].ToString();
            EditData[4].edit_disable = false;


            this.FormInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_EDIT_TITLE);
            this.FormTip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_EDIT_TIP);
        }

        public override void Button1_Func()
        {
            this.MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            this.UpdateEditData();

            if (this.EditData[1].edit == "" && InitGlobalVars.InitCommonVars.g_HideWeight != "2" && InitGlobalVars.InitCommonVars.g_HideWeight != "4")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALNAME_NONE);
                return;
            }

            MaterialInfo tInfo = new MaterialInfo();
            tInfo.Material_Code = this.EditData[0].edit;
            if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2") || (InitGlobalVars.InitCommonVars.g_HideWeight == "4"))
                tInfo.Material_Name = EditRow[2].ToString();
            else
                tInfo.Material_Name = this.EditData[1].edit;


            tInfo.Position_Name = this.EditData[2].edit;
            tInfo.Box_Weight = this.EditData[3].edit;
            tInfo.Box_Tare = this.EditData[4].edit;

            if (DataAccess.material_info.Update(tInfo))
            {
                this.EditRow[1] = this.EditData[0].edit;
                this.EditRow[2] = tInfo.Material_Name;
                this.EditRow[3] = this.EditData[2].edit;

                this.EditRow[4] = this.EditData[3].edit;
                this.EditRow[5] = this.EditData[4].edit;
            }

            this.Close();

        }

    }

    public class Form_material_add : Form_edit
    {
        private DataTable myDataTable;

        public Form_material_add(DataTable table)
        {
            this.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            this.myDataTable = table;

            this.EditData = new edit_struct[5];
            this.EditData[0].label = myDataTable.Columns[1].ColumnName;
            EditData[0].edit_disable = false;
            this.EditData[1].label = myDataTable.Columns[2].ColumnName;
            EditData[1].edit_disable = false;
            this.EditData[2].label = myDataTable.Columns[3].ColumnName;
            EditData[2].edit_disable = false;
            this.EditData[3].label = myDataTable.Columns[4].ColumnName;
            EditData[3].edit_disable = false;
            this.EditData[4].label = myDataTable.Columns[5].ColumnName;
            EditData[4].edit_disable = false;

            

            this.FormInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_ADD_TITLE);
            this.FormTip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_ADD_TIP);
        }

        public override void Button1_Func()
        {
            this.MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            this.UpdateEditData();

            if (this.EditData[0].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALCODE_NONE);
                return;
            }

            if (this.EditData[1].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALNAME_NONE);
                return;
            }

            MaterialInfo tInfo = new MaterialInfo();
            tInfo.Material_Code = this.EditData[0].edit;
            tInfo.Material_Name = this.EditData[1].edit;
            tInfo.Position_Name = this.EditData[2].edit;
            tInfo.Box_Weight = this.EditData[3].edit;
            tInfo.Box_Tare = this.EditData[4].edit;

            if (DataAccess.material_info.Insert(tInfo))
                this.myDataTable.Rows.Add(((this.myDataTable.Rows.Count + 1).ToString()), this.EditData[0].edit, this.EditData[1].edit, this.EditData[2].edit, this.EditData[3].edit, this.EditData[4].edit);

            this.Close();
        }

    }

    public class Form_supplier_info : Form_view
    {
        private DataTable myDataTable = null;

        public Form_supplier_info()
        {
            this.AppFormSetSoftKeys("关闭.PNG", "编辑.png", "新建.png", "删除.png", "下载.png");

            DataAccess.supplier_info.Load(ref this.myDataTable);

            if (this.myDataTable.Columns.Count > 0)
            {
                List<string> sCaption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SUPPLIER_INFO_TABLE_CAPTION, this.myDataTable.Columns.Count);

                DataGridTableStyle ts = new DataGridTableStyle();
                ts.MappingName = this.myDataTable.TableName;
                for (int i = 0; i < this.myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn dgtbc = new DataGridTextBoxColumn();
                    if (i == 0)
                        dgtbc.Width = 100;
                    else if (i == 2)
                        dgtbc.Width = 200;
                    else
                        dgtbc.Width = 160;
                    dgtbc.MappingName = this.myDataTable.Columns[i].ColumnName;
                    if (sCaption != null && i < sCaption.Count)
                        dgtbc.HeaderText = sCaption[i];
                    else
                        dgtbc.HeaderText = dgtbc.MappingName;
                    ts.GridColumnStyles.Add(dgtbc);
                }
                this.SetTableStyle(ts);
            }

            this.ViewDataTable = this.myDataTable;
        }

       


        public override void Button1_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        Form f = new Form_supplier_edit(this.myDataTable.Rows[this.GetCurrentRow()]);
                        f.ShowDialog();

                        this.UpdateView(this.myDataTable);
                    }
                }
            }
        }

        public override void Button2_Func()
        {
            Form f = new Form_supplier_add(this.myDataTable);
            f.ShowDialog();

            this.UpdateView(this.myDataTable);
        }

        public override void Button3_Func()
        {
            if (this.myDataTable != null)
            {
                if (this.myDataTable.Rows.Count > 0)
                {
                    if (this.GetCurrentRow() >= 0)
                    {
                        DialogResult dlgRes_1 = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                        Form f = new Form_select();
                        if (f.ShowDialog() == DialogResult.Yes)
                        {
                            if (dlgRes_1 == DialogResult.Yes)
                            {

                                DataAccess.supplier_info.Clear();
                                this.myDataTable.Rows.Clear();
                                this.UpdateView(this.myDataTable);
                            }
                            else if (dlgRes_1 == DialogResult.No)
                            {
                                DataAccess.supplier_info.Clear(this.myDataTable.Rows[this.GetCurrentRow()][1].ToString());
                                this.myDataTable.Rows.RemoveAt(this.GetCurrentRow());
                                this.UpdateView(this.myDataTable);
                            }
                        }
                    }
                }

            }
        }


        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADSUPPLIER_CONFIRM,
                POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADSUPPLIER_CAPTION);

                if (InitGlobalVars.NetProcess.Test_Network())
                {
                    if (DataAccess.supplier_info.Download() > 0)
                    {
                        DataAccess.supplier_info.Load(ref this.myDataTable);
                        this.UpdateView(this.myDataTable);

                        if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
                            InitGlobalVars.InitCommonVars.g_SupplierList = DataAccess.supplier_info.Load();
                    }
                }

                Form_popup.ShowClose();
            }
        }

    }

    public class Form_supplier_edit : Form_edit
    {
        DataRow EditRow = null;

        public Form_supplier_edit(DataRow row)
        {
            this.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            EditRow = row;

            this.EditData = new edit_struct[3];
            for (int i = 0; i < this.EditData.GetLength(0); i++)
            {
                this.EditData[i].label = EditRow.Table.Columns[i + 1].ColumnName;
                this.EditData[i].edit = row[i + 1].ToString();
                EditData[i].edit_disable = false;
            }
            this.EditData[0].edit_disable = true;

            this.FormInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SUPPLIER_EDIT_TITLE);
            this.FormTip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SUPPLIER_EDIT_TIP);

        }

        public override void Button1_Func()
        {
            this.MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            this.UpdateEditData();

            if (this.EditData[1].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUPPLIERNAME_NONE);
                return;
            }
            
            SupplierInfo tInfo = new SupplierInfo();
            tInfo.Supplier_Code = this.EditData[0].edit;
            tInfo.Supplier_Name = this.EditData[1].edit;

            if (DataAccess.supplier_info.Update(tInfo))
            {
                this.EditRow[1] = this.EditData[0].edit;
                this.EditRow[2] = this.EditData[1].edit;
            }

            this.Close();

        }


    }

    public class Form_supplier_add : Form_edit
    {
        private DataTable myDataTable = null;

        public Form_supplier_add(DataTable table)
        {
            this.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            this.myDataTable = table;

            this.EditData = new edit_struct[3];
            for (int i = 0; i < this.EditData.GetLength(0); i++)
            {
                this.EditData[i].label = myDataTable.Columns[i + 1].ColumnName;
                this.EditData[i].edit = "";
                EditData[i].edit_disable = false;
            }

            this.FormInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SUPPLIER_ADD_TITLE);
            this.FormTip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SUPPLIER_ADD_TIP);
        }

        public override void Button1_Func()
        {
            this.MoveToNextFocus();
        }

        public override void Button2_Func()
        {

            this.UpdateEditData();


            if (this.EditData[0].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUPPLIERCODE_NONE);
                return;
            }

            if (this.EditData[1].edit == "")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUPPLIERNAME_NONE);
                return;
            }

            if (DataAccess.supplier_info.Exist(this.EditData[0].edit))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUPPLIERCODE_EXIST);
                return;
            }

            SupplierInfo tInfo = new SupplierInfo();
            tInfo.Supplier_Code = this.EditData[0].edit;
            tInfo.Supplier_Name = this.EditData[1].edit;

            if (DataAccess.supplier_info.Insert(tInfo))
                this.myDataTable.Rows.Add(((this.myDataTable.Rows.Count + 1).ToString()), this.EditData[0].edit, this.EditData[1].edit);

            this.Close();
        }




    }

}
