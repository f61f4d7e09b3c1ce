/*
 * Shows the hot key setting dialog. If a top-level window titled "Hot key setting" already exists,
 * it brings that window to the front instead of opening a second one. ShowDialog blocks until the
 * new dialog closes.
 */
using System;
using System.Windows;
using ValteNor.Infrastructure;
using CommApiInterop;


namespace ValteNor.Commands
{
    /// <summary>
    /// this is the command of to show the hid setting dialog
    /// </summary>
    internal sealed class HidSettingCommand : IAppCommand
    {
        public HidSettingCommand()
        {

        }

        public void Execute()
        {
            string hidSettingWndTitle = "Hot key setting";
            IntPtr hWnd = Win32.FindWindow(null, hidSettingWndTitle);
            if (hWnd != IntPtr.Zero)
            {
                Win32.SetForegroundWindow(hWnd);
                Win32.SetActiveWindow(hWnd);
            }
            else
            {
                HidSetting hidSetting = new HidSetting();
                hidSetting.ShowDialog();
            }
        }
    }
}
