/*
 * Maps keys to the text they produce and gives each key a display name derived from its Windows
 * virtual-key code. It also keeps user preferences in shared static state, saved as indented JSON,
 * and provides a label that shows the hand cursor on hover. Preferences.Load must run before Save,
 * because Load is what sets the file path that Save writes to.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Windows.Win32.UI.Input.KeyboardAndMouse;

namespace Typer {
    internal class KeyData {
        public uint Code;
        /// <summary>
        /// For letter and digit keys the virtual-key code equals the uppercase ASCII character, so
        /// code 65 gives "A".
        /// </summary>
        public string Key {
            get {
                // The punctuation keys' codes are not their characters, and the numpad digits are
                // named by their digit, so VK_NUMPAD3 gives "Numpad 3".
                if (Code == (uint)VIRTUAL_KEY.VK_OEM_PERIOD)
                    return "Period";
                else if (Code == (uint)VIRTUAL_KEY.VK_OEM_3)
                    return "Backquote";
                else if (Code == (uint)VIRTUAL_KEY.VK_OEM_MINUS)
                    return "Dash";
                else if (Code >= (uint)VIRTUAL_KEY.VK_NUMPAD0 && Code <= (uint)VIRTUAL_KEY.VK_NUMPAD9)
                    return "Numpad " + (Code - (uint)VIRTUAL_KEY.VK_NUMPAD0);
                else
                    return ((char)Code).ToString();
            }
        }
        public string Normal { get; set; }
        public string Shift { get; set; }
    }

    internal class PreferencesData {
        public bool Enabled { get; set; } = true;
        public bool MinimizeToTray { get; set; } = true;
        public bool ShowTrayTip { get; set; } = true;
        public bool ContextualKeys { get; set; } = true;
        public bool CustomHotkey { get; set; } = false;
        public int HotkeyIdx { get; set; } = 0;
    }

    internal static class Preferences {
        public static PreferencesData data;
        private static string filePath;

        public static void Save() {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
        }
        public static void Load() {
            // The path is relative, so it resolves against the current directory: that directory
            // itself in debug builds, otherwise its parent.
            filePath = (Program.isDebug ? "." : "..") + "/preferences.json";
            if (File.Exists(filePath))
                data = JsonConvert.DeserializeObject<PreferencesData>(File.ReadAllText(filePath));
            else
                data = new PreferencesData();
        }
    }

    public class LabelEx : Label {
        private const int WM_SETCURSOR = 0x0020;
        private const int IDC_HAND = 32649;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetCursor(IntPtr hCursor);

        protected override void WndProc(ref Message m) {
            // This message is not passed to the base procedure, so the default handling never
            // resets the cursor to the arrow while the pointer is over the label.
            if (m.Msg == WM_SETCURSOR) {
                SetCursor(LoadCursor(IntPtr.Zero, IDC_HAND));
                m.Result = IntPtr.Zero;
            }
            else {
                base.WndProc(ref m);
            }
        }
    }
}
