/*
 * Builds PlcDatas command records and hands each to the scale form's SendPlcData, returning
 * whether that send succeeded. Each record carries a command code in flag_type and '@'-joined
 * fields in location and next_location. Sending a whole process goes in order: the start command,
 * then each node, then a formula node's material lines, stopping at the first send that fails.
 */
using System.Collections;
using DataAccess;

namespace InitGlobalVars
{
    /// <summary>
    /// 线体PLC命令，经NORTATIX网关发给PLC
    /// </summary>
    public static class PlcProcess
    {
        /// <summary>
        /// 线体定位：点亮桶位指示灯/切换阀门
        /// </summary>
        /// <param name="position">桶位/阀门号（三位，如 "007"）</param>
        /// <param name="cmd">线体命令："001" 一号线（指示灯、阀门），"002" 二号线（阀门）</param>
        public static bool LineSendCmd(string position, string cmd)
        {
            IxteTix.PlcDatas data = new IxteTix.PlcDatas();
            data.flag_type = cmd;
            data.location = position;
            // Line commands carry only a position, so next_location is left empty.
            data.next_location = "";
            return WELTADOR.Gui.Form_scale.formScale.SendPlcData(data);
        }
        /// <summary>
        /// 桶位编号经一号线偏移（Line1Offset，按 Line1Total 取模）后的线体位置（三位）；不是数字时原样返回
        /// </summary>
        public static string Line1Position(string position)
        {
            // All three values must be numbers before the offset is applied. For example, position
            // "007" with offset "5" and total "20" gives (7+5)%20 = 12, sent as "012".
            if (InitCommonVars.IsNumber(position) && InitCommonVars.IsNumber(InitCommonVars.g_Line1Offset) && InitCommonVars.IsNumber(InitCommonVars.g_Line1Total))
                return ((int.Parse(position) + int.Parse(InitCommonVars.g_Line1Offset)) % int.Parse(InitCommonVars.g_Line1Total)).ToString().PadLeft(3, '0');
            return position;
        }
        /// <summary>
        /// 投料节点命令（PLC2：不带指令单）
        /// </summary>
        /// <param name="mix">投料工序节点</param>
        /// <param name="cmd">"101" 节点开始，"106" 读节点状态，"105" 着色剂输出</param>
        public static bool MixSendCmd(MixTaskInfo mix, string cmd = "105")
        {
            // With no process, location starts at the node fields, for example "2@X" instead of
            // "P1@2@X".
            return MixSendCmd(null, mix, cmd);
        }

        /// <summary>
        /// 投料节点命令（PLC1：带指令单）；mix 为空时是整个指令单的命令（"004" 取消生产工艺）
        /// </summary>
        public static bool MixSendCmd(ProcessInfo process, MixTaskInfo mix, string cmd)
        {
            IxteTix.PlcDatas data = new IxteTix.PlcDatas();
            data.flag_type = cmd;
            // With mix null, location is only the process id followed by "@", for example "P1@",
            // and next_location is empty.
            data.location = (process == null ? "" : process.process_id + "@") + (mix == null ? "" : mix.interval_order + "@" + mix.MC_Code);
            data.next_location = mix == null ? "" : mix.material_code + "@" + mix.material_weight + "@" + mix.unit;
            return WELTADOR.Gui.Form_scale.formScale.SendPlcData(data);
        }

        /// <summary>
        /// 生产工艺下发PLC："003" 指令单开始，再逐个下发投料节点（"100"）；配方节点下发其配料明细（"102"）
        /// </summary>
        public static bool MixSendCmd(ProcessInfo process, ArrayList mixInfos, ArrayList taskInfos)
        {
            // A null process or a failed "003" returns false before any node is sent.
            if (process == null || !MixSendCmd(process, null, "003")) return false;
            foreach (MixTaskInfo mix in mixInfos)
            {
                // The first failed node send returns false, and the later nodes are not sent;
                // nothing already sent is withdrawn.
                if (!MixSendCmd(process, mix, "100")) return false;
                // Only formula nodes get "102" material lines, and only when taskInfos is not
                // null.
                if (mix.MC_Code != MIX_PROCESS.MP_FORMULA || taskInfos == null) continue;
                foreach (TaskInfo ti in taskInfos)
                {
                    // Matching on MTFTaskBomEid gives each formula node only its own material
                    // lines, in taskInfos order.
                    if (ti.MTFTaskBomEid != mix.MTFTaskBomEid) continue;
                    IxteTix.PlcDatas data = new IxteTix.PlcDatas();
                    data.flag_type = "102";
                    data.location = process.process_id + "@" + mix.interval_order + "@" + mix.MC_Code;
                    data.next_location = ti.material_code + "@" + ti.material_weight + "@" + ti.unit;
                    if (!WELTADOR.Gui.Form_scale.formScale.SendPlcData(data)) return false;
                }
            }
            // Reaching here means every send returned true.
            return true;
        }
    }
}
