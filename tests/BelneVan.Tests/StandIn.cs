using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVan.Tests
{
    /// <summary>
    /// Runs the controller stand-in (stubs/Controller) in its own process for one test, with a
    /// folder of its own, and keeps the lines it prints.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public readonly string Folder = TempFolder();

        public StandIn(string ctrlType)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + ctrlType + " \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Wait.For(() => Lines.Length > 0, 20);
        }

        public string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ctrlburn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    static class Wait
    {
        public static void For(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The start window and its wizard, driven through the controls' own Click handlers.
    /// </summary>
    sealed class Window
    {
        public readonly Main Main = new Main();

        public void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        public Control Find(string name)
        {
            return Main.Controls.Find(name, true)[0];
        }

        public Classes.WizardController Wizard
        {
            get { return (Classes.WizardController)typeof(Main).GetField("wctrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main); }
        }

        public Classes.WizardTab Page(int index)
        {
            return (Classes.WizardTab)Wizard.Dialogs[index];
        }

        public TabControl Pages
        {
            get { return (TabControl)Find("wizardPages1"); }
        }

        /// <summary>
        /// Start, then Connect with the given address and password. A connect that hangs fails
        /// the test instead of stopping the run.
        /// </summary>
        public void Connect(string address, string password)
        {
            Click(Find("bt_ethernet"));
            Page(0).Controls.Find("tbIP", false)[0].Text = address;
            Page(0).Controls.Find("tbPassword", false)[0].Text = password;
            Assert.True(Task.Run(() => Click(Page(0).NavigateNext)).Wait(TimeSpan.FromSeconds(30)), "Connect hangs");
        }
    }
}
