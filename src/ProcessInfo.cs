/*
 * Finds the process owning the foreground window and reads its executable's full path into a stack
 * buffer.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Threading;

namespace Typer;

internal class ProcessInfo
{
    public static unsafe void LoadCurrentWindowName()
    {
        HWND h = PInvoke.GetForegroundWindow();
        uint processId = 0;
        _ = PInvoke.GetWindowThreadProcessId(h, &processId);
        using SafeFileHandle process = PInvoke.OpenProcess_SafeHandle(PROCESS_ACCESS_RIGHTS.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
        // A zero handle means opening failed, so the path query is skipped.
        if (process.DangerousGetHandle() != IntPtr.Zero)
        {
            char* exeNameBuffer = stackalloc char[260];
            // Passed in as capacity; the call overwrites it with the characters written.
            uint bufferSize = 260;
            PInvoke.QueryFullProcessImageName(process, PROCESS_NAME_FORMAT.PROCESS_NAME_WIN32, (PWSTR)exeNameBuffer, ref bufferSize);
        }
    }
}
