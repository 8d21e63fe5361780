/*
 * Container confirmation menu. It builds three labelled buttons unless the config supplies its own
 * menu, then maps the clicked label to a modal Form_bucket_info opened with the mode number 0, 2
 * or -1.
 */
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 收货箱子操作确认界面
    /// </summary>
    public class Form_bucket : Form_func
    {  
        /// <summary>
        /// 构造
        /// </summary>
        public Form_bucket()
        {
            MenuInfo = "容器确认菜单";
            MenuData = GetConfigMenus("Form_bucket:Menu");
            // A non-empty config menu replaces the defaults entirely. A missing or empty one falls
            // through to the three hard-coded labels.
            if (MenuData != null && MenuData.Length > 0) return;//配置文件有设置菜单参数，直接返回

            MenuData = new menu_struct[3];
            MenuData[0].info = "清洗确认";
            MenuData[1].info = "未清确认";
            MenuData[2].info = "关闭确认";
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        /// <param name="btn_id"></param>
        public override void Button_Func(int btn_id)
        {
            // Indices at or beyond the menu length are ignored. Dispatch compares label text, so a
            // config entry whose label differs from all three strings below does nothing.
            if (btn_id >= MenuData.Length) return;
            string info = MenuData[btn_id].info;
            if (info == "清洗确认")
            {
                Form f = new Form_bucket_info(0);
                f.ShowDialog();
            }
            else if (info == "未清确认")
            {
                Form f = new Form_bucket_info(2);
                f.ShowDialog();
            }
            else if (info == "关闭确认")
            {
                Form f = new Form_bucket_info(-1);
                f.ShowDialog();
            }
        }
    }
}
