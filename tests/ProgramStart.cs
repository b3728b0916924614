using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Typer.Tests
{
    // Starts Typer as Program.Main does, in a Debug build (files in the test's folder), with no
    // saved preferences or maps. The settings window's Load also opens the Test Text window.
    public abstract class ProgramStart : IDisposable
    {
        protected MainForm mainForm;
        protected TextBox textBox;

        protected ProgramStart()
        {
            File.Delete("preferences.json");
            File.Delete("diff_key_map.json");
            File.Delete("diff_replacement_map.json");
            Preferences.Load();
            Fonts.Load();
            Program.interceptor = new Interceptor();
        }

        protected void StartMainForm()
        {
            mainForm = new MainForm();
            mainForm.Show();
            var textForm = Application.OpenForms.OfType<TestTextForm>().Single();
            textForm.Activate();
            Application.DoEvents();
            textBox = textForm.Controls.OfType<TextBox>().Single();
            textBox.Focus();
        }

        protected static T Find<T>(Control parent, Func<T, bool> match) where T : Control
            => parent.Controls.OfType<T>().Single(match);

        public void Dispose()
        {
            Program.interceptor.ReleaseHooks();
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }
    }
}
