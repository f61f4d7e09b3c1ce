using System;
using System.Diagnostics;

namespace NetworkManager.Log
{
    /// <summary>
    /// The program's debug trace: each message goes to the trace listeners with the time and the
    /// thread that wrote it.
    /// </summary>
    public static class QUARALORTrace
    {
        public static void DMsg(string _sMessage)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " + _sMessage);
        }
    }
}
