/*
 * Integer virtual-key codes for the function keys F4, F8 and F9.
 */
namespace WELTADOR.Gui
{
    /// <summary>
    /// 虚拟键码
    /// </summary>
    public class Constants
    {
        public const int VK_F4 = 0x73;
        public const int VK_F8 = 0x77;
        public const int VK_F9 = 0x78;
    }
}
