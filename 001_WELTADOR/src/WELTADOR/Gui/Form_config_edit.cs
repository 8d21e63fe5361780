/*
 * Edits one system parameter. Positions 0 to 4 of the passed row become five labelled fields, and
 * only the value field can be changed. On confirm, a few named parameters are checked, the value
 * is written into sysCfg.xml and then stored through DataAccess.fsys.Set. The dialog closes, logs
 * the change, refreshes the global variables and updates the shared row only when Set returns
 * true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using InitGlobalVars;
using System.Xml.Linq;
using WELTADOR.Server;

namespace WELTADOR.Gui
{

/// <summary>
/// 系统参数编辑页，修改指定参数值并保存到配置文件和数据库
/// </summary>
public class Form_config_edit: Form_edit
{
    private DataRow EditRow;
    public Form_config_edit(DataRow row)
    {
        //按钮
        this.AppFormSetSoftKeys("关闭.PNG", "确定.PNG", "", "", "");

        //编辑框数据
        var labelrowtitle = LangString.Get(LANG_ID.FORM_FSYS_TABLE_CAPTION, 5);
        EditRow = row;
        // The layout follows Form_config's table: 0 index, 1 code, 2 name, 3 value, 4 description.
        EditData = new Form_edit.edit_struct[5];
        //只有第四列（参数值可以修改）
        for (int i = 0; i < 5; i++)
        {
            EditData[i].label = labelrowtitle[i];
            EditData[i].edit = row[i].ToString();
            EditData[i].edit_disable = true;
        }
        EditData[3].edit_disable = false;

        //标题和提示
        FormInfo = LangString.Get(LANG_ID.FORM_FSYS_EDIT_TITLE);
        FormTip = LangString.Get(LANG_ID.FORM_FSYS_EDIT_TIP) + row[row.Table.Columns.Count - 1].ToString();
    }

    public override void Button1_Func()
    {
        // Returns without saving when the name field at position 2 is blank.
        if (string.IsNullOrWhiteSpace(EditData[2].edit.Trim()))
            return;
        UpdateEditData();
        // PrintBaud must match one of these strings exactly, so "4800" or "9600 " with a trailing
        // space is rejected before anything is written.
        List<string> bauds = new List<string>() { "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
        if (EditData[1].edit== "PrintBaud" && bauds.IndexOf(EditData[3].edit) < 0)
        {
            Form_popup.ShowDialog("参数错误,请重新输入", POPUP_BUTTONS.OK);
            return;
        }
        // This only warns; a non-zero Line1Setup is still saved when the barcode format has no
        // "C".
        if (EditData[1].edit == "Line1Setup" && EditData[3].edit != "0" && InitCommonVars.g_BarcodeType.IndexOf("C") < 0)
        {
            Form_popup.ShowDialog("配置传送带,条码格式需配置物料编码", POPUP_BUTTONS.OK);
        }
        // The cfg element is looked up by the index field; when none has that id, nothing is
        // saved.
        var myXML = XDocument.Load("sysCfg.xml");
        var element = myXML.Descendants("cfg").FirstOrDefault(b => b.Attribute("id")?.Value ==
                         EditData[0].edit);
        if (element == null)
        {
            return;
        }

        element.Element("value").Value = EditData[3].edit.Trim();
        myXML.Save("sysCfg.xml");
        // The file is already written at this point; when Set returns false the dialog stays open
        // and no log, global update or row change happens.
        if (DataAccess.fsys.Set(EditData[1].edit, EditData[3].edit))
        {
            this.Close();
            DataAccess.log_info.Insert(new DataAccess.LogInfo("参数修改",
                string.Format("参数:{0}由{1}改为{2}", EditData[1].edit,
                EditRow[3].ToString(),
                EditData[3].edit),
                InitCommonVars.g_cur_supper.userName,InitCommonVars.g_cur_supper.userName), true);
            InitCommonVars.UpdateCommonVars(EditData[1].edit, EditData[3].edit);
            EditRow[3] = EditData[3].edit;
            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_FSYSSAVE_CAPTION, POPUP_BUTTONS.OK, null);
            
        }
      
    }
}
}
