/*
 * Finishes the weighing task: returns Yes, deleting the current task record when its finish flag
 * calls for it, and returns No if deletion fails.
 */
using System.Windows.Forms;

using Alignment = System.Windows.Forms.HorizontalAlignment;


namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        protected void Task_Comp()
        {
            DialogResult = DialogResult.Yes;

            bool needclear = false;
            // "0" clears at once, "2" asks first, other values keep the task.
            if (InitGlobalVars.InitCommonVars.g_WeightFinished == "0")
            {
                needclear = true;
            }
            else if (InitGlobalVars.InitCommonVars.g_WeightFinished == "2")
            {
                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETETASK_CAPTION, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
                {
                    needclear = true;
                }
            }

            if (needclear)
            {
                int retry = 3;
                // Pre-decrement allows two Clear attempts: retry goes 3, 2, 1, then 0 ends the
                // loop.
                while ((--retry) > 0)
                {
                    if (DataAccess.task_info.Clear(InitGlobalVars.InitCommonVars.g_TaskId))
                    {
                        break;
                    }
                }

                // Only two failures reach 0; a success leaves 2 or 1.
                if (retry == 0)
                {
                    Form_popup.Show("删除任务失败:" + DataAccess.database.ErrorMessage, 1d);
                    DialogResult = DialogResult.No;
                }
            }
        }
    }
}
