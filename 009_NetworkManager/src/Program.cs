using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace NetworkManager
{
    static class Program
    {
        private const string AppId = "Talvavan.QUARALOR.NetworkManager";

        /// <summary>
        /// The message a second start sends to the running instance, whose frame then shows
        /// itself. Where there is no user32 it is a private WM_APP message that never arrives.
        /// </summary>
        public static readonly int WM_ACTIVATEAPP = RegisterActivateMessage();

        [STAThread]
        static void Main()
        {
            bool bFirst;
            using (Mutex kInstance = new Mutex(true, AppId, out bFirst))
            {
                if (!bFirst)
                {
                    // Another instance owns the mutex: it is asked to show itself.
                    try { PostMessage((IntPtr)0xffff, WM_ACTIVATEAPP, IntPtr.Zero, IntPtr.Zero); }
                    catch (DllNotFoundException) { }
                    catch (EntryPointNotFoundException) { }
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new CNetworkManagerFrame());
            }
        }

        private static int RegisterActivateMessage()
        {
            try
            {
                return (int)RegisterWindowMessage(AppId + ".Activate");
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            return 0x8000 + 0x1C;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string _sName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr _hWnd, int _iMsg, IntPtr _wParam, IntPtr _lParam);
    }
}
