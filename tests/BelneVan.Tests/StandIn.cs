using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DraviZa;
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

        /// <summary>
        /// Each instance gets a fresh folder, so one test's flash.hex and uploads never meet
        /// another's.
        /// </summary>
        public readonly string Folder = TempFolder();

        public StandIn(string ctrlType)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + ctrlType + " \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The handler runs on another thread while tests read Lines, hence the lock; a null
            // Data marks the end of the output.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Wait.For(() => Lines.Length > 0, 20);
        }

        public string[] Lines
        {
            // Returns a copy, so callers can read it while new lines keep arriving.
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
            // Waiting for the exit makes sure the process is gone before the next test binds the
            // same ports.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A controller on 127.0.0.1 TCP 9000 for one connection: it answers the first frame with the
    /// given bytes in one write, and nothing after that.
    /// </summary>
    sealed class OneReplyController : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 9000);
        TcpClient client;

        public OneReplyController(params PCMsg[] replies)
        {
            byte[] bytes = replies.SelectMany(Frame).ToArray();
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    client = listener.AcceptTcpClient();
                    NetworkStream ns = client.GetStream();
                    byte[] buffer = new byte[4096];
                    // One read stands in for the first frame; its content is never looked at.
                    ns.Read(buffer, 0, buffer.Length);
                    // All replies go out in one write, so two frames can reach the client in a
                    // single read; with no replies, nothing is sent.
                    ns.Write(bytes, 0, bytes.Length);
                    // Reads until the peer closes, which keeps the connection open with no further
                    // answer.
                    while (ns.Read(buffer, 0, buffer.Length) > 0) { }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        static byte[] Frame(PCMsg msg)
        {
            msg.SetCRC();
            PCTCPMsg tcp = new PCTCPMsg();
            tcp.setID("SW");
            tcp.addData(msg, msg.Len);
            // The cast buffer can be longer than the frame, so only Len bytes are kept.
            return ((byte[])tcp).Take(tcp.Len).ToArray();
        }

        /// <summary>The function 13 info reply, laid out as Bootloader.ProcessMsg13 reads it.</summary>
        public static PCMsg Info(byte ctrlType, uint serial)
        {
            PCMsg info = new PCMsg(13, 2);
            info.AllocDataSpace(100);
            info.SetData(ctrlType, 70);
            info.SetData(new byte[] { (byte)(serial >> 24), (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial }, 74, 4);
            return info;
        }

        public static PCMsg SerialId(string id)
        {
            PCMsg reply = new PCMsg(70, 2);
            reply.AllocDataSpace(17);
            reply.SetData(System.Text.Encoding.ASCII.GetBytes(id), 8, id.Length);
            return reply;
        }

        public void Dispose()
        {
            listener.Stop();
            if (client != null)
                client.Close();
        }
    }

    static class Wait
    {
        public static void For(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before each 20 ms sleep, so even a zero timeout tries it
            // once; past the deadline the test fails with "timed out".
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
            // OnClick is protected; calling it runs the Click handlers without the form being
            // shown.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        public Control Find(string name)
        {
            // Searches all nested controls and takes the first match; if nothing matches, it
            // throws.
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
            Page(0).Controls.Find("cbIP", false)[0].Text = address;
            Page(0).Controls.Find("tbPassword", false)[0].Text = password;
            // On timeout the click keeps running in the background; only the assertion fails.
            Assert.True(Task.Run(() => Click(Page(0).NavigateNext)).Wait(TimeSpan.FromSeconds(30)), "Connect hangs");
        }
    }
}
