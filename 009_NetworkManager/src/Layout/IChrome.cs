/*
 * Declares one navigation call that receives the previously shown Windows Forms control.
 */
using System.Windows.Forms;

namespace NetworkManager.Layout
{
    public interface IChrome
    {
        void Navigate(Control previous);
    }
}
