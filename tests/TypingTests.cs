/*
 * Types into the Test Text window's box with SendKeys, so each key goes through the interceptor's
 * hooks, and checks the text that the default key and replacement maps produce. The base
 * constructor clears the saved files, and this constructor opens a fresh main window for every
 * test.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Typer.Tests
{
    public class TypingTests : ProgramStart
    {
        public TypingTests() => StartMainForm();

        [Fact]
        public void KeyTypesItsOutput()
        {
            SendKeys.SendWait("n");
            Assert.Equal("ᱱ", textBox.Text);
        }

        [Fact]
        public void ShiftAndModifierRules()
        {
            SendKeys.SendWait("+o"); // shift output
            SendKeys.SendWait("+b"); // empty shift output: the normal one
            SendKeys.SendWait("+1"); // "d": the key itself
            Assert.Equal("ᱳᱵ!", textBox.Text);

            textBox.Text = "";
            SendKeys.SendWait("^a"); // Ctrl combinations pass through
            Assert.Equal("", textBox.Text);
        }

        [Fact]
        public void HotkeyTogglesAndIsSaved()
        {
            var enableCheck = Find<CheckBox>(mainForm, c => c.Text == "Enable keyboard");
            // Ctrl+Space is the toggle hotkey here; while the keyboard is disabled, "a" reaches
            // the box unchanged.
            SendKeys.SendWait("^ ");
            SendKeys.SendWait("a");
            Assert.Equal("a", textBox.Text);
            Assert.False(enableCheck.Checked);
            // Reloading from disk shows the switch was saved, not only ticked.
            Preferences.Load();
            Assert.False(Preferences.data.Enabled);

            SendKeys.SendWait("^ ");
            SendKeys.SendWait("a");
            Assert.Equal("aᱟ", textBox.Text);
            Assert.True(enableCheck.Checked);
        }

        [Fact]
        public void ReplacementOnTab()
        {
            var autoForm = Program.interceptor.autoForm;
            SendKeys.SendWait("ng");
            // The pop-up opens after the second letter and offers the replacement; Tab swaps the
            // typed letters for it, leaving only the replacement in the box.
            Assert.True(autoForm.Open);
            Assert.Equal("ᱝ", autoForm.Text);
            SendKeys.SendWait("{TAB}");
            Assert.Equal("ᱝ", textBox.Text);
            Assert.False(autoForm.Open);

            SendKeys.SendWait("ng ");  // another key closes it
            Assert.False(autoForm.Open);
            SendKeys.SendWait("n{BACKSPACE}g"); // Backspace forgets the last letter
            Assert.False(autoForm.Open);
        }

        [Fact]
        public void CtrlBackspaceDeletesLastWord()
        {
            textBox.Text = "one two";
            // With the caret at the end only "two" is deleted; the space before it stays.
            textBox.SelectionStart = textBox.Text.Length;
            SendKeys.SendWait("^{BACKSPACE}");
            Assert.Equal("one ", textBox.Text);
        }
    }
}
