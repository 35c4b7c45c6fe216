/*
 * Imports Win32 PostMessage, which queues a message to a window without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace Puppy;

internal static class NativeMethods
{
    [DllImport("user32.dll", EntryPoint = "PostMessage")]
    public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
}
