/*
 * Shows the detail lines of one task bill. A blue header holds the bill number, the product name
 * and the standard-weight totals for each material attribute, and a grid below lists each material
 * code with its attribute. The attribute label is the name text when present and otherwise the
 * numeric attribute; that rule both groups the totals and fills the grid column.
 */
namespace WELTADOR.Gui
{

using WELTADOR.DataObject.weighTask;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

/// <summary>
/// 领料任务明细查看页，显示指定任务单的明细列表，并按物料属性汇总显示合计重量
/// </summary>
public class Form_task_detail : Form_view
{
    public Form_task_detail(string taskBillNo, string productName, List<TaskWeighDetailDO> details)
    {
        this.AppFormSetSoftKeys(new string[] { "关闭.PNG" });
        if (details == null)
            details = new List<TaskWeighDetailDO>();

       // Every total uses the unit of the first detail, or "kg" when the list is empty or that
       // detail has no standard unit.
       string unit = details.FirstOrDefault()?.strStdUnit ?? "kg";
        // Example: details with name "A", with only attr 2, and with neither form the groups "A",
        // "2" and "未分类". Each stdWeight sum prints with at most two decimals, so 12.500 shows as
        // 12.5.
        var summary = details
            .GroupBy(d => string.IsNullOrEmpty(d.strAttr) ? (d.attr?.ToString() ?? "未分类") : d.strAttr)
            .Select(g => new { Attr = g.Key, Sum = g.Sum(d => d.stdWeight) })
            .ToList();
        string summaryText = summary.Count > 0
            ? string.Join("\u3000", summary.Select(g => $"{g.Attr}汇总: {g.Sum:0.##}{unit}"))
            : "暂无明细";

        Panel headerPanel = new Panel();
        headerPanel.Dock = DockStyle.Top;
        headerPanel.Height = 90;
        headerPanel.BackColor = Color.FromArgb(9, 95, 168);
        Label labelTask = new Label();
        labelTask.Text = $"{taskBillNo}\u3000{productName}";
        labelTask.Font = fontRegular18;
        labelTask.ForeColor = Color.White;
        labelTask.AutoSize = true;
        labelTask.Location = new Point(20, 12);
        headerPanel.Controls.Add(labelTask);
        Label labelSummary = new Label();
        labelSummary.Text = summaryText;
        labelSummary.Font = fontRegular18;
        labelSummary.ForeColor = Color.White;
        labelSummary.AutoSize = true;
        labelSummary.Location = new Point(20, 52);
        headerPanel.Controls.Add(labelSummary);
        this.Controls.Add(headerPanel);

        DataTable table = new DataTable();
        table.Columns.Add("物料编码");
        table.Columns.Add("属性");
        foreach (TaskWeighDetailDO d in details)
        {
            DataRow row = table.NewRow();
            row["物料编码"] = d.materialCode;
            // Unlike the summary, a detail with neither name nor attribute gets an empty cell here
            // rather than "未分类".
            row["属性"] = string.IsNullOrEmpty(d.strAttr) ? (d.attr?.ToString() ?? "") : d.strAttr;
            table.Rows.Add(row);
        }

        DataGridTableStyle tableStyle = new DataGridTableStyle();
        tableStyle.MappingName = table.TableName;
        // Widths are read by column position, so each added column needs an entry here.
        int[] widths = { 420, 320 };
        for (int i = 0; i < table.Columns.Count; i++)
        {
            DataGridTextBoxColumn col = new DataGridTextBoxColumn();
            col.Width = widths[i];
            col.MappingName = table.Columns[i].ColumnName;
            col.HeaderText = table.Columns[i].ColumnName;
            tableStyle.GridColumnStyles.Add(col);
        }

        this.SetTableStyle(tableStyle);
        this.ViewDataTable = table;
    }
}
}
