/*
 * Passes a window message to SendMessageW, recasting each argument to that call's integer types,
 * and returns its result as IntPtr.
 */
using System;

namespace NativeAdapter
{
    public partial class MethodStub
    {
        unsafe public MethodStub()
        {
        }

        unsafe public static IntPtr ForwordMsg(IntPtr hwnd,int msg, IntPtr wParam,IntPtr lParam) 
        {
            return (IntPtr)SendMessageW((int)hwnd, (uint)msg, (ulong)(long)wParam, (long)lParam);
        }
    }
}
