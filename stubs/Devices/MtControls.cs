// Stand-in for MtControls, Mettler-Toledo's UI controls, which can't be had here: the button Form_cb
// places, an ordinary Button with the BStat state property.
namespace MtControls
{
    public enum BStat { Normal }

    public class MtButton : System.Windows.Forms.Button
    {
        public BStat BStat { get; set; }
    }
}
