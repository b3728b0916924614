/*
 * Checks the program's windows and saved files. Saved preferences must come back in the main
 * window and its F10 hotkey, and a failed update must reach the log. The virtual keyboard must
 * stay one window, the editors must save only what differs from the defaults and load it back, and
 * the About box must show the name and version. The base constructor removes the saved files
 * before each test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Typer.Tests
{
    public class WindowTests : ProgramStart
    {
        /// <summary>
        /// Each child comes before its own descendants, so a form holding panel P with label L
        /// gives [P, L]; this reaches labels nested inside keyboard tiles.
        /// </summary>
        static Control[] AllControls(Control parent)
            => parent.Controls.Cast<Control>().SelectMany(c => AllControls(c).Prepend(c)).ToArray();

        [Fact]
        public void StartRestoresPreferences()
        {
            // The file is written and loaded before the main window opens, so the window reads
            // these values when it starts.
            File.WriteAllText("preferences.json", "{ \"ContextualKeys\": false, \"CustomHotkey\": true, \"HotkeyIdx\": 2 }");
            Preferences.Load();
            StartMainForm();
            Assert.False(Find<CheckBox>(mainForm, c => c.Text == "Switch keys based on context").Checked);
            Assert.Equal("F10", Find<ComboBox>(mainForm, c => true).SelectedItem);

            // A real F10 from the X server: SendKeys under Mono gives function keys other codes.
            var enableCheck = Find<CheckBox>(mainForm, c => c.Text == "Enable keyboard");
            System.Diagnostics.Process.Start("xdotool", "key F10").WaitForExit();
            // Waits up to 50 rounds of 20 ms, about one second, for the key to untick the box, and
            // stops as soon as it does.
            for (var i = 0; i < 50 && enableCheck.Checked; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.False(enableCheck.Checked);
        }

        [Fact]
        public async Task FailedUpdateIsLogged()
        {
            // Deleting the log first means the final check can only find this run's message.
            File.Delete("../log.txt");
            Program.isDebug = false;
            // The flag is restored in finally so that a failing assertion cannot leave it off for
            // the tests that follow.
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(Program.UpdateApp);
            }
            finally
            {
                Program.isDebug = true;
            }
            Assert.Contains("Update failed", File.ReadAllText("../log.txt"));
        }

        [Fact]
        public void VirtualKeyboardIsOneWindowShowingTheCurrentMap()
        {
            // SetItem returns a new map, so it is assigned back to take effect; the two ShowOne
            // calls must still give one window.
            Program.interceptor.CurrentKeyMap = Program.interceptor.CurrentKeyMap.SetItem('A', ("ᱚᱹ", ""));
            VirtualKeyboard.ShowOne();
            VirtualKeyboard.ShowOne();
            var keyboard = Application.OpenForms.OfType<VirtualKeyboard>().Single();
            Assert.Contains(AllControls(keyboard), c => c.Text == "ᱚᱹ");

            VirtualKeyboard.CloseOne();
            Assert.Empty(Application.OpenForms.OfType<VirtualKeyboard>());
        }

        [Fact]
        public void KeyEditorSavesOnlyChangedKeys()
        {
            var editor = new KeyEditor();
            editor.Show();
            var rows = (BindingList<KeyData>)Find<DataGridView>(editor, c => true).DataSource;
            rows.Single(k => k.Key == "V").Normal = "ᱣ";
            Find<Button>(editor, b => b.Text == "Save").PerformClick();

            Assert.Equal(("ᱣ", ""), Program.interceptor.CurrentKeyMap['V']);
            // The file holds a single entry, the changed key, and a fresh Interceptor reads it
            // back.
            Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText("diff_key_map.json")));
            Assert.Equal(("ᱣ", ""), new Interceptor().CurrentKeyMap['V']);
            Assert.Single(Application.OpenForms.OfType<VirtualKeyboard>());
        }

        [Fact]
        public void ReplacementsEditorSaves()
        {
            var editor = new ReplacementsEditor();
            editor.Show();
            var rows = (BindingList<ReplacementData>)Find<DataGridView>(editor, c => true).DataSource;
            var addBtn = Find<Button>(editor, b => b.Text == "Add");
            addBtn.PerformClick();
            rows.Last().ToReplace = "ᱟᱟ";
            rows.Last().ReplaceWith = "ᱟᱹ";
            // This blank row must not reach the file: it is absent from the expected names.
            addBtn.PerformClick(); // left blank
            rows.Remove(rows.Single(r => r.ToReplace == "ᱼᱼ"));
            rows.Single(r => r.ToReplace == "ᱹᱹ").ReplaceWith = "ᱹ";
            Find<Button>(editor, b => b.Text == "Save").PerformClick();

            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText("diff_replacement_map.json"));
            // Only the differences, the deleted default kept as an empty placeholder.
            Assert.Equal(new[] { "ᱟᱟ", "ᱹᱹ", "ᱼᱼ" }.OrderBy(n => n, System.StringComparer.Ordinal), saved.Properties().Select(p => p.Name).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal("", (string)saved["ᱼᱼ"]["Item1"]);
            var loaded = new Interceptor().CurrentReplacementMap;
            Assert.Equal(("ᱟᱹ", 6L), loaded["ᱟᱟ"]);
            Assert.Equal("ᱹ", loaded["ᱹᱹ"].Item1);
            // The empty placeholder removes the deleted default when the file is loaded, rather
            // than becoming a rule itself.
            Assert.False(loaded.ContainsKey("ᱼᱼ"));
            Assert.Equal(loaded, Program.interceptor.CurrentReplacementMap);
        }

        [Fact]
        public void AboutBoxShowsNameAndVersion()
        {
            var about = new AboutForm();
            about.Show();
            var texts = AllControls(about).Select(c => c.Text).ToList();
            Assert.Contains(Info.Name, texts);
            Assert.Contains(texts, t => t.Contains(Info.Version));
            Find<Button>(about, b => b.Text == "OK").PerformClick();
            // Closing a form shown with Show disposes it.
            Assert.True(about.IsDisposed);
        }
    }
}
