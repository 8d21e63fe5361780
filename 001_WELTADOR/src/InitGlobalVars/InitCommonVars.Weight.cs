/*
 * Shared weighing-screen state: a record-completion flag string and three arrow bitmaps, loaded
 * through LoadBitmap when the class is first used, for below, within and above target.
 */
using System.Drawing;

namespace InitGlobalVars
{
    /// <summary>
    /// 全局变量：配方称量使用的部分
    /// </summary>
    public static partial class InitCommonVars
    {
        //批次称量完成后生成生产记录(fsys TaskComplete)
        public static string g_TaskComplete = "0";

        //称量进度箭头：未到目标、在误差范围内、超过目标
        public static Bitmap ArrowBlueImg = LoadBitmap("ARROW_BLUE.png");
        public static Bitmap ArrowGreenImg = LoadBitmap("ARROW_GREEN.png");
        public static Bitmap ArrowRedImg = LoadBitmap("ARROW_RED.png");
    }
}
