// Stand-in for Windows: the Windows.Win32 types that Microsoft.Windows.CsWin32 would generate
// for the calls in PInvoke.cs (that package is not served here). Only the members the program
// uses are here.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.Foundation
{
    internal record struct HWND(IntPtr Value);

    internal record struct LRESULT(IntPtr Value);

    internal record struct WPARAM(UIntPtr Value)
    {
        public static implicit operator WPARAM(nuint value) => new WPARAM(value);
    }

    internal record struct LPARAM(IntPtr Value)
    {
        public static implicit operator IntPtr(LPARAM value) => value.Value;
        public static implicit operator LPARAM(IntPtr value) => new LPARAM(value);
    }

    internal record struct BOOL(int Value)
    {
        public static implicit operator bool(BOOL value) => value.Value != 0;
        public static implicit operator BOOL(bool value) => new BOOL(value ? 1 : 0);
    }

    internal unsafe struct PWSTR
    {
        internal char* Value;

        public static implicit operator PWSTR(char* value) => new PWSTR { Value = value };
    }
}

namespace Windows.Win32
{
    internal class UnhookWindowsHookExSafeHandle : SafeHandle
    {
        internal UnhookWindowsHookExSafeHandle(IntPtr handle) : base(IntPtr.Zero, true) => SetHandle(handle);

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle() => PInvoke.UnhookWindowsHookEx(handle);
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    internal delegate LRESULT HOOKPROC(int code, WPARAM wParam, LPARAM lParam);

    internal enum WINDOWS_HOOK_ID
    {
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14,
    }

    internal struct KBDLLHOOKSTRUCT
    {
        internal uint vkCode;
    }
}

namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    internal enum VIRTUAL_KEY : ushort
    {
        VK_BACK = 0x08, VK_TAB = 0x09, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_SPACE = 0x20,
        VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
        VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M,
        VK_N, VK_O, VK_P, VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
        VK_LWIN = 0x5B, VK_RWIN = 0x5C,
        VK_NUMPAD0 = 0x60, VK_NUMPAD1, VK_NUMPAD2, VK_NUMPAD3, VK_NUMPAD4, VK_NUMPAD5, VK_NUMPAD6, VK_NUMPAD7, VK_NUMPAD8, VK_NUMPAD9,
        VK_F10 = 0x79, VK_F12 = 0x7B,
        VK_LSHIFT = 0xA0, VK_RSHIFT = 0xA1, VK_LCONTROL = 0xA2, VK_RCONTROL = 0xA3, VK_LMENU = 0xA4, VK_RMENU = 0xA5,
        VK_OEM_MINUS = 0xBD, VK_OEM_PERIOD = 0xBE, VK_OEM_3 = 0xC0, VK_OEM_5 = 0xDC,
    }

    internal enum INPUT_TYPE : uint
    {
        INPUT_KEYBOARD = 1,
    }

    [Flags]
    internal enum KEYBD_EVENT_FLAGS : uint
    {
        KEYEVENTF_KEYUP = 0x2,
        KEYEVENTF_UNICODE = 0x4,
    }

    internal struct KEYBDINPUT
    {
        internal VIRTUAL_KEY wVk;
        internal ushort wScan;
        internal KEYBD_EVENT_FLAGS dwFlags;
        internal uint time;
        internal UIntPtr dwExtraInfo;
    }

    /// <summary>
    /// Only the keyboard member is in the union, so this INPUT is smaller than the Windows one,
    /// whose union also holds mouse and hardware input.
    /// </summary>
    internal struct INPUT
    {
        internal INPUT_TYPE type;
        internal _Anonymous_e__Union Anonymous;

        [StructLayout(LayoutKind.Explicit)]
        internal struct _Anonymous_e__Union
        {
            [FieldOffset(0)]
            internal KEYBDINPUT ki;
        }
    }
}

namespace Windows.Win32.System.Threading
{
    internal enum PROCESS_ACCESS_RIGHTS : uint
    {
        PROCESS_QUERY_LIMITED_INFORMATION = 0x1000,
    }

    internal enum PROCESS_NAME_FORMAT : uint
    {
        PROCESS_NAME_WIN32 = 0,
    }
}
