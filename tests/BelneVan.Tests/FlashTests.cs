using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BelneVan.Tests
{
    public class FlashTests
    {
        /// <summary>An ACX firmware file: its first line, then Intel HEX records.</summary>
        static string AcxFirmware()
        {
            // The first line is a header, not a record; the flash check compares only what follows
            // it.
            StringBuilder file = new StringBuilder("ACX firmware 1.24\r\n");
            // An extended linear address record with upper half 0, so the data records below start
            // at address 0.
            file.Append(":020000040000FA\r\n");
            Random random = new Random(7);
            // Builds 60 records of 32 bytes at addresses 0, 32, ..., 1888; seed 7 makes every run
            // build the same file.
            for (int address = 0; address < 60 * 32; address += 32)
            {
                // Record bytes: length, address high and low, type (left 0 for data), 32 data
                // bytes, checksum.
                byte[] record = new byte[37];
                record[0] = 32;
                record[1] = (byte)(address >> 8);
                record[2] = (byte)address;
                for (int i = 4; i < 36; i++)
                    record[i] = (byte)random.Next(256);
                // The checksum is the two's complement of the byte sum, kept to its low byte; the
                // end record below shows it: sum 0x01 gives 0xFF.
                record[36] = (byte)-record.Take(36).Sum(b => b);
                file.Append(":" + BitConverter.ToString(record).Replace("-", "") + "\r\n");
            }
            file.Append(":00000001FF\r\n");
            return Write("fw.acx", Encoding.ASCII.GetBytes(file.ToString()));
        }

        static string GccFirmware()
        {
            byte[] body = new byte[3000];
            // Seed 8 keeps the 3000 bytes the same on every run; the ASCII header line goes before
            // them.
            new Random(8).NextBytes(body);
            return Write("fw.gcc", Encoding.ASCII.GetBytes("GCC firmware 2.00\n").Concat(body).ToArray());
        }

        static string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(StandIn.TempFolder(), name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static Bootloader Connected()
        {
            Bootloader bootloader = new Bootloader { IPAddr = "127.0.0.1", Password = "1234" };
            Assert.True(bootloader.ConnectController());
            // The serial ID may arrive after ConnectController returns, so it is polled for up to
            // 10 s.
            Wait.For(() => bootloader.SerialID != "", 10);
            return bootloader;
        }

        [Fact]
        public void AcxIsFlashedThroughTheWizardAndLogged()
        {
            using (StandIn standIn = new StandIn("ACX"))
            {
                string firmware = AcxFirmware();
                // The day's log sits in the working folder; its earlier lines are read first, so
                // the check needs just one new line.
                string log = "CTRL_log_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
                string[] logged = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
                Window window = new Window();

                window.Connect("127.0.0.1", "1234");
                window.Page(1).Controls.Find("tbFilePath", false)[0].Text = firmware;
                window.Click(window.Page(1).NavigateNext);
                window.Click(window.Page(2).NavigateNext);
                Wait.For(() => window.Pages.SelectedIndex == 5, 60);

                Assert.Contains(window.Page(4).Controls.OfType<Label>(), label => label.Text == "Updated succesfully!");
                // This passes only if every line after the header, the extended address and end
                // records included, reached flash.hex in file order.
                Assert.Equal(File.ReadAllLines(firmware).Skip(1), File.ReadAllLines(Path.Combine(standIn.Folder, "flash.hex")));
                Assert.Equal(logged.Concat(new[] { "ACX000001;Updated succesfully!" }), File.ReadAllLines(log));
            }
        }

        [Fact]
        public void SerialIdIsKnownBeforeTheBootCommand()
        {
            using (StandIn standIn = new StandIn("ACX"))
            {
                for (int i = 0; i < 3; i++)
                {
                    Window window = new Window();
                    window.Connect("127.0.0.1", "1234");
                    Assert.Equal("File selection", window.Pages.SelectedTab.Text);
                    Assert.Contains(window.Page(1).Controls.OfType<Label>(), label => label.Text.EndsWith("SN:ACX000001"));
                }

                // Splitting on "TCP connection" gives the startup output first, then one piece per
                // connection: 1 + 3 = 4.
                string[] connections = string.Join("\n", standIn.Lines).Split(new[] { "TCP connection" }, StringSplitOptions.None);
                Assert.Equal(4, connections.Length);
                foreach (string connection in connections.Skip(1))
                {
                    // The "\n" ends the match at the end of the line. IndexOf gives -1 when a line
                    // is absent, and InRange(x, 0, -1) fails, so both commands must appear, with
                    // 70 first.
                    int serialId = connection.IndexOf("TCP SW command 70\n");
                    Assert.InRange(serialId, 0, connection.IndexOf("TCP SW command 36"));
                }
            }
        }

        [Fact]
        public void GccTakesTheFileInBlocks()
        {
            using (StandIn standIn = new StandIn("GCC"))
            {
                string firmware = GccFirmware();
                Bootloader bootloader = Connected();
                Assert.True(bootloader.StartBootloaderNET());
                Assert.True(bootloader.VerifyFirmwareFile(firmware));
                bootloader.FilePath = firmware;
                UploadEndEventArgs end = null;
                bootloader.UploadEndEvent = (sender, e) => end = e;

                bootloader.FWFlash();
                Wait.For(() => end != null, 30);

                Assert.True(end.fOK);
                Assert.Equal("GCC", end.strType);
                Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(Path.Combine(standIn.Folder, "FW00UPD0.GCC")));

                // As Wizard_UploadEnd goes on: connect again and send the boot command.
                bootloader.ConnectController();
                bootloader.BootCommand();
                // Skips to the upload's end, then on to the next connection, so command 36 must
                // arrive on the new connection.
                Assert.Contains("TCP SW command 36", standIn.Lines.SkipWhile(line => !line.StartsWith("TCP FU end")).SkipWhile(line => line != "TCP connection"));
            }
        }

        [Fact]
        public void ConnectStepThrowsWithNoController()
        {
            Bootloader bootloader = new Bootloader { IPAddr = "127.0.0.1", Password = "1234" };

            Assert.False(bootloader.ConnectController());
            BootloaderException ex = Assert.Throws<BootloaderException>(() => bootloader.StartBootloaderNET());
            Assert.Equal(BootloaderException.CODES.BLGetVersion, ex.Code);
        }

        [Fact]
        public void ControllerThatNeverAnswersIsNotWaitedForEver()
        {
            // With no replies given, the controller reads the first frame, sends nothing and keeps
            // the connection open.
            using (new OneReplyController())
            {
                Bootloader bootloader = new Bootloader { IPAddr = "127.0.0.1", Password = "1234" };
                BootloaderException ex = null;

                // The connect runs in a task, so a hang fails the test after 30 s instead of
                // stopping the run.
                Assert.True(Task.Run(() => ex = Assert.Throws<BootloaderException>(() => bootloader.ConnectController()))
                    .Wait(TimeSpan.FromSeconds(30)), "Connect hangs");
                Assert.Equal(BootloaderException.CODES.TCPCommunicationFail, ex.Code);
            }
        }

        [Fact]
        public void ControllerWithoutSerialIdIsShownWithoutIt()
        {
            // Only serial 9999999 makes the program ask for the serial ID.
            using (new OneReplyController(OneReplyController.Info(55, 1234567)))
            {
                Window window = new Window();
                window.Connect("127.0.0.1", "1234");

                Assert.Equal("File selection", window.Pages.SelectedTab.Text);
                Assert.Contains(window.Page(1).Controls.OfType<Label>(), label => label.Text.StartsWith("Controller: GCC") && label.Text.EndsWith("SN:"));
            }
        }

        [Fact]
        public void RepliesThatArriveInOneReadAreBothTaken()
        {
            // Both frames go out in one write before command 70 is even sent, so the serial ID is
            // set only if the second frame in that buffer is parsed too.
            using (new OneReplyController(OneReplyController.Info(20, 9999999), OneReplyController.SerialId("ACX000002")))
            {
                Bootloader bootloader = new Bootloader { IPAddr = "127.0.0.1", Password = "1234" };

                Assert.True(bootloader.ConnectController());
                Wait.For(() => bootloader.SerialID == "ACX000002", 10);
            }
        }

        [Fact]
        public void FileOfTheOtherTypeIsRefused()
        {
            using (new StandIn("ACX"))
            {
                Bootloader bootloader = Connected();
                Assert.True(bootloader.StartBootloaderNET());

                // A GCC file is refused on an ACX controller, and a file that does not exist gives
                // false rather than an exception.
                Assert.False(bootloader.VerifyFirmwareFile(GccFirmware()));
                Assert.False(bootloader.VerifyFirmwareFile(Path.Combine(StandIn.TempFolder(), "missing.acx")));
            }
        }
    }
}
