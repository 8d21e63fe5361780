/*
 * Feeding screen for the selected mixing batch. It passes the batch's task and batch numbers to
 * the base process form, then loads the local data that scanning looks up.
 */
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 投料(混料模式开始，MixStart 打开)：投当前选中的投料指令单批次(g_cur_MixTask)，即 Form_mix_process
    /// </summary>
    public class Form_mix : Form_mix_process
    {
        public Form_mix()
            : base(InitCommonVars.g_cur_MixTask.w01_var_task, InitCommonVars.g_cur_MixTask.w01_var_batch)
        {
            // 本批次的配料袋：按其中一袋的流水号下载本批次的称量数据(同按流水号选任务)，扫码投料时在本地查到
            MixTaskDetail bag = InitCommonVars.g_cur_mixtaskdetail.Find(d => d.w01_var_serial != "");
            // Downloads only when no weighing data for that bag's serial is stored locally; with
            // no serial-bearing bag, nothing is downloaded.
            if (bag != null && weight_info_m.Get(bag.w01_var_serial) == null)
                weight_info_m.Download(bag.w01_var_serial);
            // 按任务单号取本批次的投料工艺(每个投料物料一行)，扫码投料按物料对应
            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(InitCommonVars.g_cur_MixTask.w01_var_task, InitCommonVars.g_cur_MixTask.w01_var_batch, InitCommonVars.g_cur_MixTask.w01_var_task);
        }
    }
}
