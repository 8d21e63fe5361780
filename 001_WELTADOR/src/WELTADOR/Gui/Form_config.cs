/*
 * Lists the configuration entries whose type is "system" in a grid and opens an editor for the
 * selected row. The constructor fills the table through initTableData, styles its columns with
 * localized headers and binds it to the view. Button1_Func hands the selected DataRow itself to
 * Form_config_edit, then refreshes the grid after the modal dialog closes, so a value the editor
 * writes back into that row appears without rebuilding the table.
 */
using InitGlobalVars;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace WELTADOR.Gui
{

/// <summary>
/// 系统参数配置页，加载系统类参数列表并支持打开参数编辑页
/// </summary>
public class Form_config : Form_view
{
    private DataTable myDataTable = null;

    public Form_config()
        {
            //软按键
            this.AppFormSetSoftKeys(new string[] { "关闭.PNG", "编辑.png"});
            //获取数据，生成DataTable
            this.initTableData(ref myDataTable);
            if (myDataTable.Columns.Count > 0)
            {
                //设置列格式
                var labelrowtitle = LangString.Get(LANG_ID.FORM_FSYS_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle MyGridTableStyle = new DataGridTableStyle();
                // MappingName must equal the table's TableName, or the grid does not apply these
                // column styles.
                MyGridTableStyle.MappingName = myDataTable.TableName;
                // Width goes by position: the first column 100, the last (description) 400 and the
                // rest 160, so the five columns built here get 100, 160, 160, 160 and 400.
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn TBoxDepartment = new DataGridTextBoxColumn();
                    //设置列宽
                    if (i == 0) TBoxDepartment.Width = 100;
                    //最后列是备注，需要大列宽
                    else if (i == myDataTable.Columns.Count - 1) TBoxDepartment.Width = 400;
                    else TBoxDepartment.Width = 160;
                    //绑定数据
                    TBoxDepartment.MappingName = myDataTable.Columns[i].ColumnName;
                    //标题行显示
                    if (labelrowtitle != null && i < labelrowtitle.Count)
                    {
                        // A caption is used only when the localized list has an entry for this
                        // position; otherwise the raw column name, such as "code", is shown.
                        TBoxDepartment.HeaderText = labelrowtitle[i];
                    }
                    else
                    {
                        TBoxDepartment.HeaderText = TBoxDepartment.MappingName;
                    }
                    //添加列格式
                    MyGridTableStyle.GridColumnStyles.Add(TBoxDepartment);
                }

                //显示表格
                this.SetTableStyle(MyGridTableStyle);
            }
            //调个读取数据函数。
            this.ViewDataTable = myDataTable;
        }

        /// <summary>
        /// 生成DataTable
        /// </summary>
        private void initTableData(ref DataTable Table)
        {
            // Column order matters because Form_config_edit reads and writes the row by position,
            // with position 3 as the value.
            Table = new DataTable();
            Table.Columns.Add("index");
            Table.Columns.Add("code");
            Table.Columns.Add("name");
            Table.Columns.Add("value");
            Table.Columns.Add("description");

            // The match on "system" is exact and case-sensitive; no match gives a table with
            // columns but no rows.
            var showConfigList = InitCommonVars.g_configs.Where(a => a.type =="system").ToList();
            foreach (var item in showConfigList)
            {
                DataRow row = Table.NewRow();
                row["index"] = item.index;
                row["code"] = item.code;
                row["name"] = item.name;
                row["value"] = item.value;
                row["description"] = item.description;
                Table.Rows.Add(row);
            }
        }

        public override void Button1_Func()
        {
            //编辑信息 判断行数
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                Form frm = new Form_config_edit(myDataTable.Rows[GetCurrentRow()]);
                frm.ShowDialog();
                this.UpdateView(myDataTable);
            }
        }

        // 参数配置
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // Form_config
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(1024, 733);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Form_config";
            this.ResumeLayout(false);

        }
    }
}
