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
            data.next_location = "";
            return WELTADOR.Gui.Form_scale.formScale.SendPlcData(data);
        }
    }
}
