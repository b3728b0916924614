// Stand-in for Windows: the user32/kernel32 calls of the Windows.Win32 bindings that
// Microsoft.Windows.CsWin32 would generate (that package is not served here). It plays Windows for
// this program's own windows only: every key and mouse message that reaches one of them goes to
// the low-level hooks first, through an Application message filter, and a hook's non-zero result
// swallows the key. SendInput types into the text box that got the last key.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.System.Threading;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

internal static unsafe class PInvoke
{
    internal const uint WM_KEYDOWN = 0x0100;
    internal const uint WM_KEYUP = 0x0101;
    internal const uint WM_SYSKEYDOWN = 0x0104;
    internal const uint WM_SYSKEYUP = 0x0105;
    internal const uint WM_MOUSEMOVE = 0x0200;
    internal const uint WM_LBUTTONDOWN = 0x0201;
    internal const uint WM_RBUTTONDOWN = 0x0204;

    static readonly Dictionary<IntPtr, (WINDOWS_HOOK_ID id, HOOKPROC proc)> hooks = new Dictionary<IntPtr, (WINDOWS_HOOK_ID, HOOKPROC)>();
    static int lastHook;
    static HookFilter filter;
    static TextBoxBase typingTarget;

    internal static UnhookWindowsHookExSafeHandle SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, SafeHandle hmod, uint dwThreadId)
    {
        if (filter == null)
            Application.AddMessageFilter(filter = new HookFilter());
        var handle = new IntPtr(++lastHook);
        hooks[handle] = (idHook, lpfn);
        return new UnhookWindowsHookExSafeHandle(handle);
    }

    internal static bool UnhookWindowsHookEx(IntPtr hhk) => hooks.Remove(hhk);

    // There is no hook after the program's own.
    internal static LRESULT CallNextHookEx(SafeHandle hhk, int nCode, WPARAM wParam, LPARAM lParam) => new LRESULT(IntPtr.Zero);

    static bool CallHooks(WINDOWS_HOOK_ID id, uint message, LPARAM lParam)
    {
        foreach (var hook in hooks.Values.ToList())
            if (hook.id == id && hook.proc(0, message, lParam).Value != IntPtr.Zero)
                return true;
        return false;
    }

    class HookFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            var message = (uint)m.Msg;
            if (message == WM_KEYDOWN || message == WM_KEYUP || message == WM_SYSKEYDOWN || message == WM_SYSKEYUP)
            {
                typingTarget = Control.FromHandle(m.HWnd) as TextBoxBase;
                var key = new KBDLLHOOKSTRUCT { vkCode = (uint)m.WParam.ToInt64() };
                return CallHooks(WINDOWS_HOOK_ID.WH_KEYBOARD_LL, message, new IntPtr(&key));
            }
            if (message == WM_MOUSEMOVE || message == WM_LBUTTONDOWN || message == WM_RBUTTONDOWN)
                return CallHooks(WINDOWS_HOOK_ID.WH_MOUSE_LL, message, IntPtr.Zero);
            return false;
        }
    }

    /// <summary>
    /// Windows feeds these events back through the input stream and its low-level hooks; this stub
    /// ignores cbSize and key-ups and only writes Unicode characters or Backspace into the last
    /// keyed text box.
    /// </summary>
    internal static uint SendInput(INPUT[] pInputs, int cbSize)
    {
        foreach (var input in pInputs)
        {
            var ki = input.Anonymous.ki;
            if (typingTarget == null || typingTarget.IsDisposed || ki.dwFlags.HasFlag(KEYBD_EVENT_FLAGS.KEYEVENTF_KEYUP))
                continue;
            if (ki.dwFlags.HasFlag(KEYBD_EVENT_FLAGS.KEYEVENTF_UNICODE))
                typingTarget.SelectedText = ((char)ki.wScan).ToString();
            else if (ki.wVk == VIRTUAL_KEY.VK_BACK && typingTarget.SelectionStart > 0)
            {
                typingTarget.Select(typingTarget.SelectionStart - 1, 1);
                typingTarget.SelectedText = "";
            }
        }
        return (uint)pInputs.Length;
    }

    internal static BOOL GetCursorPos(out Point lpPoint)
    {
        lpPoint = Cursor.Position;
        return true;
    }

    /// <summary>
    /// Only this program's active form or zero; Windows reports the foreground window of any
    /// process.
    /// </summary>
    internal static HWND GetForegroundWindow() => new HWND(Form.ActiveForm?.Handle ?? IntPtr.Zero);

    /// <summary>
    /// Any non-zero handle gives this process and the managed thread id; Windows gives the window's
    /// owner.
    /// </summary>
    internal static uint GetWindowThreadProcessId(HWND hWnd, uint* lpdwProcessId)
    {
        if (hWnd.Value == IntPtr.Zero)
            return 0;
        *lpdwProcessId = (uint)Process.GetCurrentProcess().Id;
        return (uint)Environment.CurrentManagedThreadId;
    }

    internal static SafeFileHandle OpenProcess_SafeHandle(PROCESS_ACCESS_RIGHTS dwDesiredAccess, BOOL bInheritHandle, uint dwProcessId)
        => new SafeFileHandle(dwProcessId == Process.GetCurrentProcess().Id ? new IntPtr(dwProcessId) : IntPtr.Zero, false);

    internal static BOOL QueryFullProcessImageName(SafeHandle hProcess, PROCESS_NAME_FORMAT dwFlags, PWSTR lpExeName, ref uint lpdwSize)
    {
        var name = Application.ExecutablePath;
        if (name.Length >= lpdwSize)
            return false;
        for (int i = 0; i < name.Length; i++)
            lpExeName.Value[i] = name[i];
        lpExeName.Value[name.Length] = '\0';
        lpdwSize = (uint)name.Length;
        return true;
    }
}
