/*
 * Installs global low-level keyboard and mouse hooks and turns key presses into injected Unicode
 * text taken from an editable per-key map. KeyboardHook tracks modifier keys, toggles Enabled on
 * the chosen hotkey, blocks each mapped key and calls Send, which injects the text and records
 * each character in the short recentChars history. After a typed key, FindReplacement matches the
 * tail of that history against the replacement map and shows autoForm near the mouse pointer; Tab
 * then erases the matched characters with Backspace and sends the replacement. Both maps start
 * from built-in defaults, and only differences from them are saved to and loaded from JSON files.
 * Both hooks use autoForm, so it has to be assigned before SetHooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.WindowsAndMessaging;
using Newtonsoft.Json;
using System.IO;

namespace Typer
{
  internal class Interceptor
  {
    /// <summary>
    /// Zero means the hook did not handle the key, and KeyboardHook then passes it on with
    /// CallNextHookEx; the nonzero BLOCK_RESULT is returned instead to stop the keystroke from
    /// reaching other hooks and the focused app.
    /// </summary>
    private readonly LRESULT EMPTY_RESULT = new LRESULT(IntPtr.Zero);
    private readonly LRESULT BLOCK_RESULT = new LRESULT(new IntPtr(1));
    private UnhookWindowsHookExSafeHandle _keyboardHookHandle;
    private UnhookWindowsHookExSafeHandle _mouseHookHandle;
    private HOOKPROC _keyboardHookProc;
    private HOOKPROC _mouseHookProc;

    /// <summary>
    /// Each value is (unshifted text, shifted text) keyed by virtual-key code. DefaultKeyMap holds
    /// the built-in layout; CurrentKeyMap is what KeyboardHook reads, and it is replaced as a
    /// whole, here by LoadKeyMap.
    /// </summary>
    public readonly ImmutableDictionary<uint, (string, string)> DefaultKeyMap;
    public ImmutableDictionary<uint, (string, string)> CurrentKeyMap;
    public readonly ImmutableList<uint> KeyMapDictOrder;
    /// <summary>
    /// Maps a typed character sequence to (replacement, sequence number). The number is part of the
    /// stored value and is compared by SaveReplacementMap when deciding whether an entry differs
    /// from its default.
    /// </summary>
    public readonly ImmutableDictionary<string, (string, long)> DefaultReplacementMap;
    public ImmutableDictionary<string, (string, long)> CurrentReplacementMap;
    /// <summary>
    /// Per-key functions consulted before CurrentKeyMap when the ContextualKeys preference is on;
    /// each computes its output at key time from the current state.
    /// </summary>
    private readonly Dictionary<uint, Func<string>> ContextualKeyMap;

    private readonly string pathPrefix;
    private readonly string keyMapFile;
    private readonly string replacementMapFile;

    /// <summary>
    /// Modifier flags, updated by KeyboardHook from every event for that key: true after a down or
    /// system-down message, false after any other message.
    /// </summary>
    private bool shiftActive = false;
    private bool ctrlActive = false;
    private bool altActive = false;
    private bool winActive = false;
    /// <summary>
    /// True while Send or Backspace inject keys; KeyboardHook skips key mapping and replacement
    /// lookup while it is set.
    /// </summary>
    private bool lockInput = false;
    /// <summary>
    /// Length of the sequence matched by the last successful FindReplacement; Tab erases this many
    /// characters before sending currentReplacement.
    /// </summary>
    private int currentReplacementKeyLength = 0;

    /// <summary>
    /// Typing history with the newest character at index 0. A space marks an empty slot and ends
    /// the lookup in FindReplacement, and the six slots cap a replacement key at six characters.
    /// </summary>
    private char[] recentChars = new char[]
    {
      ' ', // 0th is Space, because in situations where there are no chars typed before
      ' ', ' ',
      ' ', ' ', ' ',
    };
    private string currentReplacement = "";

    public bool _enabled = true;
    public bool Enabled
    {
      get => _enabled;
      // Every ToggleCallbacks handler runs in list order with the new value, even when it equals
      // the old one.
      set
      {
        _enabled = value;
        foreach (var handler in ToggleCallbacks)
        { // Notify all the listeners
          handler(value);
        }
      }
    }
    public List<Action<bool>> ToggleCallbacks = new List<Action<bool>>();

    /// <summary>
    /// HotkeyIdx selects which entry of Hotkeys toggles Enabled; KeyboardHook compares the selected
    /// string with the four constants below, so an entry that matches none of them toggles nothing.
    /// </summary>
    public string[] Hotkeys;
    public int HotkeyIdx;
    private string CTRL_SPACE = "Ctrl + Spacebar";
    private string CTRL_BACKSLASH = "Ctrl + \\";
    private string KEY_F10 = "F10";
    private string KEY_F12 = "F12";

    public AutocompleteForm autoForm;

    public Interceptor()
    {
      // Default layout in insertion order. A shifted "" falls back to the unshifted text, a
      // shifted "d" lets the shifted key reach the app unchanged, and an unshifted "" swallows the
      // unshifted press without typing anything.
      var keyMap = new Dictionary<uint, (string, string)>()
      {
        { (uint)VIRTUAL_KEY.VK_A, (
          "ᱟ", // a
          "ᱚ" // shift + a
        ) },
        { (uint)VIRTUAL_KEY.VK_B, (
          "ᱵ", // b
          "" // shift + b
        ) },
        { (uint)VIRTUAL_KEY.VK_C, (
          "ᱪ", // c
          "" // shift + c
        ) },
        { (uint)VIRTUAL_KEY.VK_D, (
          "ᱫ", // d
          "ᱰ" // shift + d
        ) },
        { (uint)VIRTUAL_KEY.VK_E, (
          "ᱮ", // e
          "" // shift + e
        ) },
        { (uint)VIRTUAL_KEY.VK_F, (
          "ᱯᱷ", // f
          "" // shift + f
        ) },
        { (uint)VIRTUAL_KEY.VK_G, (
          "ᱜ", // g
          "" // shift + g
        ) },
        { (uint)VIRTUAL_KEY.VK_H, (
          "ᱷ", // h
          "ᱦ" // shift + h
        ) },
        { (uint)VIRTUAL_KEY.VK_I, (
          "ᱤ", // i
          "" // shift + i
        ) },
        { (uint)VIRTUAL_KEY.VK_J, (
          "ᱡ", // j
          "" // shift + j
        ) },
        { (uint)VIRTUAL_KEY.VK_K, (
          "ᱠ", // k
          "" // shift + k
        ) },
        { (uint)VIRTUAL_KEY.VK_L, (
          "ᱞ", // l
          "" // shift + l
        ) },
        { (uint)VIRTUAL_KEY.VK_M, (
          "ᱢ", // m
          "" // shift + m
        ) },
        { (uint)VIRTUAL_KEY.VK_N, (
          "ᱱ", // n
          "ᱬ" // shift + n
        ) },
        { (uint)VIRTUAL_KEY.VK_O, (
          "ᱚ", // o
          "ᱳ" // shift + o
        ) },
        { (uint)VIRTUAL_KEY.VK_P, (
          "ᱯ", // p
          "" // shift + p
        ) },
        { (uint)VIRTUAL_KEY.VK_Q, (
          "ᱧ", // q
          "" // shift + q
        ) },
        { (uint)VIRTUAL_KEY.VK_R, (
          "ᱨ", // r
          "ᱲ" // shift + r
        ) },
        { (uint)VIRTUAL_KEY.VK_S, (
          "ᱥ", // s
          "" // shift + s
        ) },
        { (uint)VIRTUAL_KEY.VK_T, (
          "ᱛ", // t
          "ᱴ" // shift + t
        ) },
        { (uint)VIRTUAL_KEY.VK_U, (
          "ᱩ", // u
          "" // shift + u
        ) },
        { (uint)VIRTUAL_KEY.VK_V, (
          "", // v
          "" // shift + v
        ) },
        { (uint)VIRTUAL_KEY.VK_W, (
          "ᱣ", // w
          "ᱶ" // shift + w
        ) },
        { (uint)VIRTUAL_KEY.VK_X, (
          "", // x
          "" // shift + x
        ) },
        { (uint)VIRTUAL_KEY.VK_Y, (
          "ᱭ", // y
          "" // shift + y
        ) },
        { (uint)VIRTUAL_KEY.VK_Z, (
          "ᱽ", // z
          "" // shift + z
        ) },
        { (uint)VIRTUAL_KEY.VK_OEM_PERIOD, (
          "ᱹ", // .
          "᱾" // shift + .
        ) },
        { (uint)VIRTUAL_KEY.VK_OEM_3, (
          "ᱸ", // ~
          "ᱻ" // shift + ~
        ) },
        { (uint)VIRTUAL_KEY.VK_OEM_MINUS, (
          "ᱼ", // -
          "–" // shift + -
        ) },
        { (uint)VIRTUAL_KEY.VK_0, (
          "᱐", // 0
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_1, (
          "᱑", // 1
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_2, (
          "᱒", // 2
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_3, (
          "᱓", // 3
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_4, (
          "᱔", // 4
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_5, (
          "᱕", // 5
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_6, (
          "᱖", // 6
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_7, (
          "᱗", // 7
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_8, (
          "᱘", // 8
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_9, (
          "᱙", // 9
          "d"
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD0, (
          "᱐", // 0
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD1, (
          "᱑", // 1
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD2, (
          "᱒", // 2
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD3, (
          "᱓", // 3
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD4, (
          "᱔", // 4
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD5, (
          "᱕", // 5
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD6, (
          "᱖", // 6
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD7, (
          "᱗", // 7
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD8, (
          "᱘", // 8
          ""
        ) },
        { (uint)VIRTUAL_KEY.VK_NUMPAD9, (
          "᱙", // 9
          ""
        ) },
      };

      // Captures the keys in this dictionary's enumeration order, which ImmutableDictionary does
      // not promise to keep.
      KeyMapDictOrder = keyMap.Keys.ToImmutableList();
      DefaultKeyMap = keyMap.ToImmutableDictionary();

      var hContexts = "".ToCharArray();
      ContextualKeyMap = new Dictionary<uint, Func<string>>()
      {
        { (uint)VIRTUAL_KEY.VK_H, () => !Array.Exists(hContexts, (x) => x == recentChars[0])
            ? (shiftActive ? "ᱷ" : "ᱦ" ) : "ᱷ" },
      };

      // Gives each default replacement a sequential number, 1 to 5 here, stored as the second
      // tuple item.
      int i = 1;
      DefaultReplacementMap = new Dictionary<string, (string, long)>()
      {
        { "ᱱᱜ", ("ᱝ", i++) },
        { "ᱱᱡ", ("ᱧ", i++) },
        { "ᱹᱹ", ("᱿", i++) },
        { "ᱼᱼ", ("—", i++) },
        { "ᱸᱹ", ("ᱺ", i++) },
      }.ToImmutableDictionary();

      // HotkeyIdx starts at 0, so Ctrl + Spacebar is the toggle until it is changed.
      Hotkeys = new[]
      {
        CTRL_SPACE,
        CTRL_BACKSLASH,
        KEY_F10,
        KEY_F12
      };

      // The JSON files are resolved against the process working directory: "." in debug builds,
      // its parent otherwise.
      pathPrefix = Program.isDebug ? "." : "..";
      keyMapFile = pathPrefix + "/diff_key_map.json";
      replacementMapFile = pathPrefix + "/diff_replacement_map.json";
      // Both loaders read the Default maps, so they must run after those are built.
      LoadKeyMap();
      LoadReplacementMap();
    }

    public void SetHooks()
    {
      // The delegates are kept in fields so the garbage collector does not free them while Windows
      // still holds the native function pointers passed to SetWindowsHookEx.
      _keyboardHookProc = KeyboardHook;
      _mouseHookProc = MouseHook;
      // Low-level hook callbacks are delivered on the installing thread, which therefore needs a
      // running message loop for events to arrive.
      _keyboardHookHandle = PInvoke.SetWindowsHookEx(
          WINDOWS_HOOK_ID.WH_KEYBOARD_LL,
          _keyboardHookProc,
          null, // At the moment, I'm not using this param, skipping
          0 // 0 = Global hook
          );
      _mouseHookHandle = PInvoke.SetWindowsHookEx(
          WINDOWS_HOOK_ID.WH_MOUSE_LL,
          _mouseHookProc,
          null, // At the moment, I'm not using this param, skipping
          0 // 0 = Global hook
          );

      // Both hooks are installed before either handle is checked; on failure the Win32 error code
      // goes into the exception message.
      if (_keyboardHookHandle.IsInvalid)
        throw new Win32Exception($"Failed to attach keyboard hook: {Marshal.GetLastWin32Error()}");
      if (_mouseHookHandle.IsInvalid)
        throw new Win32Exception($"Failed to attach mouse hook: {Marshal.GetLastWin32Error()}");
    }

    /// <summary>
    /// Closing each safe handle removes its hook; nulling the fields makes a second call do
    /// nothing.
    /// </summary>
    public void ReleaseHooks()
    {
      // Just in case
      _keyboardHookHandle?.Close();
      _mouseHookHandle?.Close();
      _keyboardHookHandle = null;
      _mouseHookHandle = null;
    }

    /// <summary>
    /// Writes only keys whose unshifted or shifted text differs from DefaultKeyMap, so keys left at
    /// their defaults are absent from the file and take the built-in values on load.
    /// </summary>
    public void SaveKeyMap() {
      var currState = new Dictionary<uint, (string, string)>();

      foreach (var item in CurrentKeyMap)
      {
        var curr = CurrentKeyMap[item.Key];
        var def = DefaultKeyMap[item.Key];

        if (curr.Item1 != def.Item1 || curr.Item2 != def.Item2)
          currState[item.Key] = CurrentKeyMap[item.Key];
      }

      File.WriteAllText(keyMapFile, JsonConvert.SerializeObject(currState, Formatting.Indented));
    }

    /// <summary>
    /// Rebuilds the map from DefaultKeyMap's keys: a key found in the file takes the file's pair,
    /// any other keeps its default, and file keys not in DefaultKeyMap are ignored. Without the
    /// file, CurrentKeyMap is DefaultKeyMap itself.
    /// </summary>
    public void LoadKeyMap() {
      var keyMap = new Dictionary<uint, (string, string)>();

      if (File.Exists(keyMapFile))
      {
        var loadedJson = JsonConvert.DeserializeObject<Dictionary<uint, (string, string)>>(File.ReadAllText(keyMapFile));
        foreach (var item in DefaultKeyMap)
        {
          if (loadedJson.ContainsKey(item.Key))
            keyMap[item.Key] = loadedJson[item.Key];
          else
            keyMap[item.Key] = DefaultKeyMap[item.Key];
        }
        CurrentKeyMap = keyMap.ToImmutableDictionary();
      }
      else
        CurrentKeyMap = DefaultKeyMap;
    }

    /// <summary>
    /// Writes the difference from the defaults: user-added or changed entries are kept, entries
    /// equal to their default are dropped, and a deleted default is written as an empty replacement
    /// with its original number so LoadReplacementMap removes it again.
    /// </summary>
    public void SaveReplacementMap() {
      var currState = new Dictionary<string, (string, long)>();

      // Add updated items to currState
      foreach (var item in CurrentReplacementMap)
        currState[item.Key] = item.Value;

      // Check if an item was modified or deleted
      // If it is or got set to empty, keep it
      // Else remove it
      foreach (var item in DefaultReplacementMap)
      {
        if (!currState.ContainsKey(item.Key)) // user deleted replacements from json
        {
          currState[item.Key] = ("", item.Value.Item2); // ...keep a placeholder
          continue; // move on
        }

        var def = DefaultReplacementMap[item.Key];
        var curr = currState[item.Key];
        // Equal text with a different number also counts as changed and is kept.
        if (!(def.Item1 == curr.Item1 && def.Item2 == curr.Item2)) // if doesn't match
          continue;

        // Those are the same
        currState.Remove(item.Key); // remove them, we don't need
      }

      File.WriteAllText(replacementMapFile, JsonConvert.SerializeObject(currState, Formatting.Indented));
    }

    /// <summary>
    /// Starts from the file's entries and merges in the defaults: a default key missing from the
    /// file is added back, and a default key whose replacement is empty is removed. Example: saving
    /// after deleting "ᱱᱜ" writes ("", 1); loading that file drops "ᱱᱜ" again.
    /// </summary>
    public void LoadReplacementMap() {
      if (File.Exists(replacementMapFile))
      {
        var loadedReplacementMap = JsonConvert.DeserializeObject<Dictionary<string, (string, long)>>(File.ReadAllText(replacementMapFile));
        foreach (var item in DefaultReplacementMap)
        {
          if (!loadedReplacementMap.ContainsKey(item.Key))
            loadedReplacementMap[item.Key] = item.Value;
          else // exists
          { // user can delete in two ways, by resetting the file or manually adding empty value
            if (loadedReplacementMap[item.Key].Item1.Length == 0) // empty value
              loadedReplacementMap.Remove(item.Key); // just remove the field
          }
        }
        CurrentReplacementMap = loadedReplacementMap.ToImmutableDictionary();
      }
      else
        CurrentReplacementMap = DefaultReplacementMap;
    }

    /// <summary>
    /// Moves every entry one slot towards the old end, dropping the oldest character, then stores
    /// the new one at index 0.
    /// </summary>
    private void AddRecentChar(char _char)
    {
      for (int i = recentChars.Length - 1; i >= 1; i--)
        recentChars[i] = recentChars[i - 1];
      recentChars[0] = _char;
    }

    /// <summary>
    /// Undoes one AddRecentChar for a backspace: index 0 takes the next older character and the
    /// oldest slot becomes an empty space.
    /// </summary>
    private void PopRecentChar()
    {
      for (int i = 0; i < recentChars.Length - 1; i++)
        recentChars[i] = recentChars[i + 1];
      recentChars[recentChars.Length - 1] = ' ';
    }

    /// <summary>
    /// Six spaces, the same length as the initial array, so lookups start from an empty history.
    /// </summary>
    private void ResetRecentChar() => recentChars = Enumerable.Repeat(' ', 6).ToArray();

    /// <summary>
    /// Walks the history from newest to oldest, prepending each character to build ever longer
    /// keys, and stops at the first space. Each hit overwrites the stored result, so the longest
    /// matching key wins. Example: history ['ᱜ','ᱱ',' ',...] tries "ᱜ", then "ᱱᱜ", which matches
    /// and sets currentReplacement to "ᱝ" with key length 2.
    /// </summary>
    private bool FindReplacement()
    {
      string replacementKey = "";
      bool found = false;

      for (int i = 0; i < recentChars.Length; i++)
      {
        if (recentChars[i] == ' ') break; // Exit the loop, when hits a space

        replacementKey = recentChars[i].ToString() + replacementKey;
        if (CurrentReplacementMap.ContainsKey(replacementKey))
        {
          currentReplacement = CurrentReplacementMap[replacementKey].Item1;
          currentReplacementKeyLength = replacementKey.Length;
          found = true;
        }
      }

      return found;
    }

    /// <summary>
    /// Injects count backspace presses, each a key-down then a key-up, with lockInput set for the
    /// whole run; pauses apply only when more than two presses are sent.
    /// </summary>
    private void Backspace(int count)
    {
      lockInput = true;

      var delay = count > 2;
      for (int i = 0; i < count; i++)
      {
        // Both entries start as identical key-downs; the second is then turned into the key-up.
        var inputs = new INPUT[2];

        // Key Down
        for (int j = 0; j < 2; j++)
        {
          inputs[j] = new INPUT
          {
            type = INPUT_TYPE.INPUT_KEYBOARD,
            Anonymous =
            {
              ki = new KEYBDINPUT
              {
                time = 0,
                dwExtraInfo = UIntPtr.Zero,

                wVk = VIRTUAL_KEY.VK_BACK,
                wScan = 0,
                dwFlags = 0
              }
            }
          };
        }

        // Key Up
        inputs[1].Anonymous.ki.dwFlags = KEYBD_EVENT_FLAGS.KEYEVENTF_KEYUP;

        PInvoke.SendInput(
            inputs,
            Marshal.SizeOf(typeof(INPUT))
            );

        // Introduce a small delay between each backspace, or the app could stop the interceptor
        if (delay) Thread.Sleep(10);
      }

      lockInput = false;
    }

    /// <summary>
    /// Types str by injecting each UTF-16 code unit as a Unicode key-down and key-up (virtual key
    /// 0, the unit in wScan), optionally pushing each unit into the history first. An empty string
    /// returns before lockInput is set. Up to two units, such as the two-unit text for F, go out
    /// without pauses; longer strings wait 10 ms after each unit.
    /// </summary>
    public void Send(string str, bool addToRecentChar = true)
    {
      if (str.Length == 0) return;
      lockInput = true;

      var delay = str.Length > 2;
      for (int i = 0; i < str.Length; i++)
      {
        if (addToRecentChar) AddRecentChar(str[i]);
        var inputs = new INPUT[2];

        // Key Down
        for (int j = 0; j < 2; j++)
        {
          inputs[j] = new INPUT
          {
            type = INPUT_TYPE.INPUT_KEYBOARD,
            Anonymous =
            {
              ki = new KEYBDINPUT
              {
                time = 0,
                dwExtraInfo = UIntPtr.Zero,

                wVk = 0,
                wScan = str[i],
                dwFlags = KEYBD_EVENT_FLAGS.KEYEVENTF_UNICODE
              }
            }
          };
        }

        // Key Up
        inputs[1].Anonymous.ki.dwFlags = KEYBD_EVENT_FLAGS.KEYEVENTF_KEYUP | KEYBD_EVENT_FLAGS.KEYEVENTF_UNICODE;

        PInvoke.SendInput(
            inputs,
            Marshal.SizeOf(typeof(INPUT))
            );

        // Introduce a small delay between each key, or the app could stop the interceptor
        if (delay) Thread.Sleep(10);
      }
      lockInput = false;
    }

    /// <summary>
    /// Any mouse move closes the suggestion; a left or right button press also clears the history,
    /// because typing may resume at another spot. The event itself is always passed on.
    /// </summary>
    private LRESULT MouseHook(int nCode, WPARAM wParam, LPARAM lParam)
    {
      if (wParam.Equals((WPARAM)PInvoke.WM_MOUSEMOVE)) {
        autoForm.Open = false;
      } else if (wParam.Equals((WPARAM)PInvoke.WM_LBUTTONDOWN) || wParam.Equals((WPARAM)PInvoke.WM_RBUTTONDOWN)) {
        ResetRecentChar();
        autoForm.Open = false;
      }

      // Call the next hook in the chain
      return PInvoke.CallNextHookEx(_mouseHookHandle, nCode, wParam, lParam);
    }

    /// <summary>
    /// Handles each low-level keyboard event in this order: modifier tracking, the toggle hotkey,
    /// the Enabled check, Tab to accept a suggestion, backspace, per-key mapping, then suggestion
    /// lookup. It returns BLOCK_RESULT when it consumed the key and otherwise hands the event to
    /// the next hook.
    /// </summary>
    private LRESULT KeyboardHook(int nCode, WPARAM wParam, LPARAM lParam)
    {
      // Call the next hook in the chain
      Func<LRESULT> CallNextHook = () => PInvoke.CallNextHookEx(_keyboardHookHandle, nCode, wParam, lParam);

      // Anything other than a down or system-down message, such as a key release, counts as not
      // pressed below.
      var isDown = wParam.Equals((WPARAM)PInvoke.WM_KEYDOWN);
      var isSysDown = wParam.Equals((WPARAM)PInvoke.WM_SYSKEYDOWN);

      // Unmanaged to managed conversion
      var kbLLHookStruct = Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));

      // KBDLLHOOKSTRUCT, vkCode (DWORD)
      var vkCode = ((KBDLLHOOKSTRUCT)kbLLHookStruct).vkCode;

      // Updating the states
      if (Enum.IsDefined(typeof(VIRTUAL_KEY), (ushort)vkCode))
      {
        // The IsDefined check guards this cast: codes with no VIRTUAL_KEY member leave the
        // modifier flags unchanged.
        var vk = (VIRTUAL_KEY)(ushort)vkCode;
        switch (vk)
        {
          case VIRTUAL_KEY.VK_SHIFT: // VK_SHIFT = VK_LSHIFT + VK_RSHIFT
          case VIRTUAL_KEY.VK_LSHIFT:
          case VIRTUAL_KEY.VK_RSHIFT:
            shiftActive = isDown || isSysDown;
            break;
          case VIRTUAL_KEY.VK_CONTROL: // VK_CONTROL = VK_LCONTROL + VK_RCONTROL
          case VIRTUAL_KEY.VK_LCONTROL:
          case VIRTUAL_KEY.VK_RCONTROL:
            ctrlActive = isDown || isSysDown;
            break;
          case VIRTUAL_KEY.VK_MENU: // VK_MENU = VK_LMENU + VK_RMENU
          case VIRTUAL_KEY.VK_LMENU:
          case VIRTUAL_KEY.VK_RMENU:
            altActive = isDown || isSysDown;
            break;
          case VIRTUAL_KEY.VK_LWIN:
          case VIRTUAL_KEY.VK_RWIN:
            winActive = isDown || isSysDown;
            break;
        }
      }

      // Intercept hotkeys
      var hotkey = Hotkeys[HotkeyIdx];
      // The hotkey is checked before Enabled so it can switch interception back on, and it is
      // blocked so the app never sees it. Only the plain down message is tested.
      if (isDown && (
        (hotkey == CTRL_SPACE && ctrlActive && vkCode == (uint)VIRTUAL_KEY.VK_SPACE) ||
        (hotkey == CTRL_BACKSLASH && ctrlActive && vkCode == (uint)VIRTUAL_KEY.VK_OEM_5) ||
        (hotkey == KEY_F10 && vkCode == (uint)VIRTUAL_KEY.VK_F10) ||
        (hotkey == KEY_F12 && vkCode == (uint)VIRTUAL_KEY.VK_F12)
      ))
      {
        Enabled = !Enabled;
        return BLOCK_RESULT;
      }

      // While disabled, all other keys pass straight through, though the modifier flags above keep
      // being tracked.
      if (!Enabled) return CallNextHook();

      // Accept autocomplete
      if (isDown && vkCode == (uint)VIRTUAL_KEY.VK_TAB && autoForm.Open)
      {
        // Erases the matched characters already typed, sends the replacement into the history as
        // well, and swallows the Tab itself.
        Backspace(currentReplacementKeyLength);
        Send(currentReplacement, true);
        autoForm.Open = false;
        return BLOCK_RESULT;
      }

      LRESULT result = EMPTY_RESULT;
      // With Ctrl, Alt or Win held, keys are not remapped, so shortcuts keep working.
      bool isActiveMeta = ctrlActive || altActive || winActive;

      bool typed = false; // Marks if any char is typed by the interceptor
      // Backspace is not blocked; it drops the newest history entry and sets typed so the lookup
      // below re-checks the shortened text.
      if (isDown && vkCode == (uint)VIRTUAL_KEY.VK_BACK && !isActiveMeta) {
        typed = true;
        PopRecentChar();
      }

      if (isDown && !lockInput && !isActiveMeta) { // char based map
        Func<string> func;
        // Contextual entries take precedence over CurrentKeyMap, and their key is always blocked.
        if (Preferences.data.ContextualKeys && ContextualKeyMap.TryGetValue(vkCode, out func))
        {
          Send(func(), true);
          typed = true;
          result = BLOCK_RESULT;
        }
        else if (CurrentKeyMap.TryGetValue(vkCode, out var keymap))
        {
          typed = true;
          (var normal, var shift) = keymap;
          if (shiftActive)
          {
            // The "d" marker leaves result empty, so the shifted key reaches the app as usual;
            // typed is still set.
            if (shift != "d")
            {
              Send(shift.Length > 0 ? shift : normal);
              result = BLOCK_RESULT;
            }
          }
          else
          {
            Send(normal);
            result = BLOCK_RESULT;
          }
        }
      }

      if (isDown && !lockInput) // word based map
      {
        bool found = false;
        // The lookup needs a key handled by this hook and a known mouse position; the popup is
        // placed 16 px right of the mouse pointer, not the text caret.
        if (typed && PInvoke.GetCursorPos(out var cursorPos) && FindReplacement())
        {
          found = true;
          autoForm.Location = new Point(cursorPos.X + 16, cursorPos.Y);
          autoForm.Text = currentReplacement;
          autoForm.Open = true;
        }

        // When no suggestion was shown, any key but Shift or Ctrl closes the popup, and a key this
        // hook did not handle also clears the history, so a replacement does not join text typed
        // before keys such as arrows or Enter.
        if (!(found && typed))
        {
          switch ((VIRTUAL_KEY)(ushort)vkCode)
          {
            case VIRTUAL_KEY.VK_SHIFT:
            case VIRTUAL_KEY.VK_LSHIFT:
            case VIRTUAL_KEY.VK_RSHIFT:
            case VIRTUAL_KEY.VK_CONTROL:
            case VIRTUAL_KEY.VK_LCONTROL:
            case VIRTUAL_KEY.VK_RCONTROL:
              break;

            default:
              autoForm.Open = false;
              if (!typed) // reset the recent chars, if random key was pressed
                ResetRecentChar();
              break;
          }
        }
      }

      // BLOCK_RESULT is returned only when text was sent in place of the key; otherwise the event
      // continues down the hook chain.
      if (result != EMPTY_RESULT) return result;
      return CallNextHook();
    }
  }
}
