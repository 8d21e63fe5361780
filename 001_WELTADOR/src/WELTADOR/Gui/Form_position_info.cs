using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using DataAccess;

namespace WELTADOR.Gui
{
    public class Form_position_info : Form_view
    {
        /// <summary>
        /// Stays null when no materials exist, because the position table is then never loaded. The
        /// handlers that test for null then do nothing.
        /// </summary>
        private DataTable myDataTable = null;
        /// <summary>
        /// Lookup source for GetMaterialName and GetMaterialWeight, loaded once in the constructor.
        /// </summary>
        private ArrayList MaterialList = new ArrayList();

        public Form_position_info()
        {
            AppFormSetSoftKeys(new string[] { "关闭.PNG", "替换.png", "所有.png", "复核.png", "增加.png", "", "修改.png" });
           
            MaterialList = material_info.Load();
            // With an empty material list the form reports it and sets DialogResult to Abort
            // without loading positions.
            if (MaterialList.Count == 0)
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALINFO_NONE, POPUP_BUTTONS.OK);
                DialogResult = DialogResult.Abort;                
            }
            else
            {
                position_info.Load(ref myDataTable);               
                if (myDataTable.Columns.Count > 0)
                {
                    List<string> strArray = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POSITION_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                    // Extra rows are trimmed so the grid never lists more buckets than
                    // g_Line1Total. The inner loop does not advance i, because RemoveAt shifts the
                    // next row into index i. For example, a total of 10 with 12 rows removes index
                    // 10 twice.
                    if (myDataTable.Rows.Count > int.Parse(InitGlobalVars.InitCommonVars.g_Line1Total))
                    {
                        // 如果第1条产线桶位超出配置的桶位数，则删除后面的桶位
                        for (int i = int.Parse(InitGlobalVars.InitCommonVars.g_Line1Total); i < myDataTable.Rows.Count; )
                            myDataTable.Rows.RemoveAt(i);
                    }
                    for (int i = 0; i < myDataTable.Rows.Count; i++)
                    {
                        // Rows with an empty name in column 3 get the name for the code in column
                        // 2. A code not in the list gives "".
                        if (myDataTable.Rows[i][3].ToString() == "") // 如果标签数据中，物料名称为空 
                            myDataTable.Rows[i][3] = GetMaterialName(myDataTable.Rows[i][2].ToString());  // 增加物料名称
                    }
                    DataGridTableStyle tabStyle = new DataGridTableStyle();
                    tabStyle.MappingName = myDataTable.TableName;
                    for (int i = 0; i < myDataTable.Columns.Count; i++)
                    {
                        DataGridTextBoxColumn colStyle = new DataGridTextBoxColumn();
                        // Column 0 is -10 wide, and so is column 3 when g_HideWeight is not "0".
                        // Column 1 is 100 wide and the rest are 160 wide.
                        if (i == 0)                          
                            colStyle.Width = -10;  // 桶位
                        else if (i == 1)
                            colStyle.Width = 100;
                        else if (i == 3 && InitGlobalVars.InitCommonVars.g_HideWeight != "0")
                            colStyle.Width = -10;
                        else
                            colStyle.Width = 160;

                        colStyle.MappingName = myDataTable.Columns[i].ColumnName;
                        if (strArray != null && i < strArray.Count) colStyle.HeaderText = strArray[i];
                        else colStyle.HeaderText = colStyle.MappingName;
                        tabStyle.GridColumnStyles.Add(colStyle);
                    }
                    SetTableStyle(tabStyle);
                }
                ViewDataTable = myDataTable;
            }
        }
        //替换
        public override void Button1_Func()
        {          
            // Replace: rescans the material of the selected bucket only.
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                int curr_row = GetCurrentRow();
                if (curr_row >= 0)
                {
                    string tw_position = myDataTable.Rows[curr_row][1].ToString();   // 获取桶位编号
                    // The bucket's position is sent to the PLC before the scan prompt, so the
                    // operator can see which bucket to fill.
                    InitGlobalVars.PlcProcess.LineSendCmd(InitGlobalVars.PlcProcess.Line1Position(tw_position), "001");  // 通过PLC函数控制指示灯
                    if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        string serial_text = Form_input.ReturnString;    
                       
                        // The barcode is resolved into a material batch. A null result means the
                        // scan is not a known item and leads to the invalid-item popup.
                        MaterialInventoryState aMaterialBatch = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcodes(serial_text);
                        if (aMaterialBatch != null)
                        {                            
                            string material_batch = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcode(serial_text);
                            string expire = aMaterialBatch.Expire;
                            // A false return from Set shows the position-exists popup and leaves
                            // the grid unchanged. The name here is looked up from the code the row
                            // held before the scan.
                            if (!position_info.Set(myDataTable.Rows[curr_row][1].ToString(), aMaterialBatch.Material_Code, GetMaterialName(myDataTable.Rows[curr_row][2].ToString()), "0",aMaterialBatch.Material_Batch, expire))
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONEXIST_CAPTION, POPUP_BUTTONS.OK);
                            }
                            else
                            {
                                // On success the row takes the new code, its name, state "0" and
                                // the new batch. It is then written again, so the stored name
                                // matches the scanned code.
                                myDataTable.Rows[curr_row][2] = aMaterialBatch.Material_Code;
                                myDataTable.Rows[curr_row][3] = GetMaterialName(myDataTable.Rows[curr_row][2].ToString());
                                myDataTable.Rows[curr_row][4] = "0";
                                myDataTable.Rows[curr_row][5] = aMaterialBatch.Material_Batch;
                                position_info.Set(myDataTable.Rows[curr_row][1].ToString(), myDataTable.Rows[curr_row][2].ToString(),myDataTable.Rows[curr_row][3].ToString(), myDataTable.Rows[curr_row][4].ToString(),myDataTable.Rows[curr_row][5].ToString(), expire);
                                // Column 6 is reset to "0" in the grid only, since it is not part
                                // of the Set call.
                                myDataTable.Rows[curr_row][6] = "0";                                
                                UpdateView(myDataTable, curr_row);
                            }
                        }
                        else
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALIDITEM_CAPTION, POPUP_BUTTONS.OK);
                        }
                    }
                }
            }
        }
        //所有
        public override void Button2_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                int curr_row = GetCurrentRow();
                if (curr_row >= 0)
                {
                    UpdateView(myDataTable, 0); // 跳转至底层桶       
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONSTUDY_CAPTION, 1);
                    for (int i = 0; i < int.Parse(InitGlobalVars.InitCommonVars.g_Line1Total) && i < myDataTable.Rows.Count; i++)
                    {
                        // Selecting row i is what the rest of the pass relies on, because the
                        // bucket number and the Set call read GetCurrentRow().
                        UpdateView(myDataTable, i);
                        string tw_position = myDataTable.Rows[GetCurrentRow()][1].ToString();   // 获取桶位编号
                        InitGlobalVars.PlcProcess.LineSendCmd(InitGlobalVars.PlcProcess.Line1Position(tw_position), "001");  // 通过PLC函数控制指示灯
                        DialogResult result = Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true);
                        if (result == DialogResult.Yes && Form_input.ReturnString != "")
                        {
                            string serial_text = Form_input.ReturnString;                                                   
                            MaterialInventoryState aMaterialBatch = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcodes(serial_text);
                            if (aMaterialBatch != null)
                            {
                                string expire = aMaterialBatch.Expire;
                                if (!position_info.Set(myDataTable.Rows[GetCurrentRow()][1].ToString(), aMaterialBatch.Material_Code, GetMaterialName(myDataTable.Rows[GetCurrentRow()][2].ToString()), "0", aMaterialBatch.Material_Batch, expire))   // 更新桶位信息
                                {
                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONEXIST_CAPTION, POPUP_BUTTONS.OK);
                                    i--;  // 相同桶位号重扫
                                }
                                else
                                {
                                    myDataTable.Rows[i][2] = aMaterialBatch.Material_Code;
                                    myDataTable.Rows[i][3] = GetMaterialName(myDataTable.Rows[GetCurrentRow()][2].ToString());
                                    myDataTable.Rows[i][4] = "0";
                                    myDataTable.Rows[i][5] = aMaterialBatch.Material_Batch;
                                    position_info.Set(myDataTable.Rows[i][1].ToString(), myDataTable.Rows[i][2].ToString(), myDataTable.Rows[i][3].ToString(), myDataTable.Rows[i][4].ToString(), myDataTable.Rows[i][5].ToString(), expire);
                                    UpdateView(myDataTable, GetCurrentRow());
                                    // Pauses one second after each stored bucket, so the indicator
                                    // light can follow.
                                    Thread.Sleep(1000);  // 等待1秒，以免太快导致指示灯无法点亮
                                }
                            }
                            else
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALIDITEM_CAPTION, POPUP_BUTTONS.OK);
                                i--;
                            }
                            // Highlights the next row before the loop continues.
                            UpdateView(myDataTable, i + 1);
                        }
                        else if (result == DialogResult.Cancel) // 提前退出
                        {
                            break;
                        }
                    }                   
                }
            }
        }
        //复核
        public override void Button3_Func()
        {
            // Check: walks the same rows as the All key but stores nothing. It only compares each
            // scanned material code with column 2.
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                int curr_row = GetCurrentRow();
                if (curr_row >= 0)
                {
                    UpdateView(myDataTable, 0); // 跳转至底层桶
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONCHECK_CAPTION, 1);
                    for (int i = 0; i < int.Parse(InitGlobalVars.InitCommonVars.g_Line1Total) && i < myDataTable.Rows.Count; i++)
                    {
                        UpdateView(myDataTable, i);
                        string tw_position = myDataTable.Rows[GetCurrentRow()][1].ToString();   // 获取桶位编号
                        InitGlobalVars.PlcProcess.LineSendCmd(InitGlobalVars.PlcProcess.Line1Position(tw_position), "001"); // PLC提示灯
                        DialogResult result = Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true);
                        if (result == DialogResult.Yes && Form_input.ReturnString != "")
                        {
                            string serial_text = Form_input.ReturnString;                                   
                            MaterialInventoryState aBatch = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcodes(serial_text);
                            if (aBatch != null)
                            {
                                // On a mismatch, Yes in the confirm popup rescans the same bucket
                                // through i--. Any other answer stops the whole pass.
                                if (myDataTable.Rows[i][2].ToString() != aBatch.Material_Code)
                                {
                                    result = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONCHECK_CONFIRM, POPUP_BUTTONS.OKCancel);
                                    if (result == DialogResult.Yes)
                                        i--; // 重扫
                                    else
                                        break; // 暂停
                                }
                                // A matching or confirmed bucket waits one second before the next
                                // light is sent.
                                Thread.Sleep(1000);  // 等待1秒，以免太快导致指示灯无法点亮
                            }
                            else
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALIDITEM_CAPTION, POPUP_BUTTONS.OK);
                                i--;
                            }
                            UpdateView(myDataTable, i + 1);
                        }
                        else if (result == DialogResult.Cancel) // 提前退出
                        {
                            break;
                        }
                    }                    
                }
            }
        }
        //增加
        public override void Button4_Func()
        {
            // Add: needs two scans, a bucket barcode and then an item barcode. Both must resolve
            // and both must match the selected row's material code, otherwise a popup is shown and
            // the handler returns.
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                int curr_row = GetCurrentRow();
                if (curr_row >= 0)
                {
                    string tw_position = myDataTable.Rows[curr_row][1].ToString();   // 获取桶位编号
                    InitGlobalVars.PlcProcess.LineSendCmd(InitGlobalVars.PlcProcess.Line1Position(tw_position), "001"); // PLC提示灯
                    if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONCURRBUCKECT_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        string serial_text = Form_input.ReturnString;
                        MaterialInventoryState bucket_info = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcodes(serial_text);
                        if (bucket_info == null)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALIDITEM_CAPTION, POPUP_BUTTONS.OK);
                            return;
                        }
                        string material_code = bucket_info.Material_Code;
                        string material_name =  bucket_info.Material_Name;
                        string state = "0";  
                        string box_weight = bucket_info.Tag_Weight;
                        if (myDataTable.Rows[curr_row][2].ToString() != material_code)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONADD_YES, POPUP_BUTTONS.OK);
                            return;
                        }            
                        if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONCURRITEM_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                        {                                               
                            string serial_text2 = Form_input.ReturnString;
                            MaterialInventoryState aBatch = InitGlobalVars.InitCommonVars.GetMaterialBatchFromBarcodes(serial_text2);
                            if (aBatch == null)
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONINVALIDITEM_CAPTION, POPUP_BUTTONS.OK);
                                return;
                            }
                            if (myDataTable.Rows[curr_row][2].ToString() != aBatch.Material_Code)
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONADD_YES, POPUP_BUTTONS.OK);
                                return;
                            }
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONADD_NO, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                            {
                                // Weight is only added when g_line_bucket is "1". Otherwise the
                                // confirmation has no effect.
                                if (InitGlobalVars.InitCommonVars.g_line_bucket == "1") // 增加重量单位：公斤，kg。
                                {
                                    string bk_number = myDataTable.Rows[curr_row][1].ToString();
                                    try
                                    {
                                        // Set stores the item's Bal_Weight for the bucket before
                                        // the grid changes. Column 6 is then raised by the same
                                        // amount with two decimals, so "12.50" plus "3.2" becomes
                                        // "15.70". A parse exception is swallowed without a
                                        // message.
                                        position_info.Set(bk_number, float.Parse(aBatch.Bal_Weight));
                                        myDataTable.Rows[curr_row][6] = (float.Parse(myDataTable.Rows[curr_row][6].ToString()) + float.Parse(aBatch.Bal_Weight)).ToString("f2");
                                        UpdateView(myDataTable, curr_row);
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }                           
                        }
                    }
                }
            }
        }
        //修改
        public override void Button5_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                int curr_row = GetCurrentRow();
                if (curr_row >= 0)
                {
                    // Opens the parameter editor for the selected bucket number modally. The grid
                    // is not reloaded afterwards.
                    Form form = new Form_position_edit(myDataTable.Rows[curr_row][1].ToString());
                    form.ShowDialog();
                }
            }
        }
        //使能/不使能
        public override void Button6_Func()
        {
            // Column 4 is treated as the use state of the selected row.
            string cur_use_state = myDataTable.Rows[GetCurrentRow()][4].ToString();
            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_POSITIONMODIFY_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                // Toggles the state: "0" becomes "1", and any other value becomes "0". It is
                // written through SetUse first and then to the grid.
                cur_use_state = (cur_use_state == "0") ? "1" : "0";
                string bucket_id = myDataTable.Rows[GetCurrentRow()][1].ToString(); // 获取桶位编号
                position_info.SetUse(bucket_id, cur_use_state);
                myDataTable.Rows[GetCurrentRow()][4] = cur_use_state;
                UpdateView(myDataTable, GetCurrentRow());
            }
        }

        /// <summary>
        /// Linear search of MaterialList that returns the first matching name, or "" when no
        /// material has the code.
        /// </summary>
        private string GetMaterialName(string material_code)
        {
            foreach (MaterialInfo ms in MaterialList)
            {
                if (ms.Material_Code == material_code)
                    return ms.Material_Name;
            }
            return "";
        }

        /// <summary>
        /// Same search as GetMaterialName, but returns the matching Box_Weight, or "" when none
        /// matches.
        /// </summary>
        private string GetMaterialWeight(string material_code)
        {
            foreach (MaterialInfo ms in MaterialList)
            {
                if (ms.Material_Code == material_code)
                    return ms.Box_Weight;
            }
            return "";
        }
       
    }
}
