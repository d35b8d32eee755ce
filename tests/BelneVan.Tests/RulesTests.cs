/*
 * Checks DraviZa's rules with no controller running: message and TCP frame parsing, bootloader
 * packet escaping and CRC, HEX record layout and extended addresses, refusal of an upload block,
 * and how an info reply is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DraviZa;
using Xunit;

namespace BelneVan.Tests
{
    public class FrameTests
    {
        [Fact]
        public void CommandFrameSplitOverTwoReadsIsValidAndABadCrcIsNot()
        {
            PCMsg cmd = new PCMsgBuilder().create_command(1, 70, new byte[] { 1, 2, 3 });
            byte[] bytes = ((byte[])cmd).Take(cmd.Len).ToArray();

            PCMsgReceiver receiver = new PCMsgReceiver { Message = new PCMsg() };
            // The frame is fed in two parts, 4 bytes then the rest, so the receiver must keep the
            // first part until the rest arrives.
            receiver.parse(bytes, 4);
            receiver.parse(bytes.Skip(4).ToArray(), bytes.Length - 4);
            Assert.True(receiver.IsValid);
            Assert.Equal(70, receiver.Message.Fnc);
            Assert.Equal(3, receiver.Message.getByteFromIdx(3));

            // Flips one bit after the CRC was set; a fresh receiver must then find the frame
            // invalid.
            bytes[8] ^= 1;
            PCMsgReceiver bad = new PCMsgReceiver { Message = new PCMsg() };
            bad.parse(bytes, bytes.Length);
            Assert.False(bad.IsValid);
        }

        [Fact]
        public void TcpFrameIsTakenWhole()
        {
            PCTCPMsg sent = new PCTCPMsg();
            sent.setID("FU");
            sent.addData(new byte[] { 9, 8, 7 }, 3);

            PCTCPMsg received = new PCTCPMsg();
            Assert.Equal(0, new PCTCPMsgReceiver(received).parse(sent, sent.Len));
            Assert.Equal(PCTCPMsg.ID2int("FU"), received.ID);
            Assert.Equal(new byte[] { 9, 8, 7 }, received.getData());
        }

        [Fact]
        public void BootloaderPacketEscapesFramingBytesAndChecksItsCrc()
        {
            BLPacketTools tools = new BLPacketTools();
            byte[] data = { 0x03, 0x01, 0x04, 0x10, 0x55 };
            byte[] packet = new byte[32];
            byte[] decoded = new byte[32];

            int length = tools.PreparePacket(data, data.Length, packet);
            Assert.Equal(new byte[] { 0x01, 0x03, 0x10, 0x01, 0x10, 0x04, 0x10, 0x10, 0x55 }, packet.Take(9));
            Assert.True(tools.DecodePacket(packet, length, decoded));
            Assert.Equal(data, decoded.Take(data.Length));

            // Byte 8 is the 0x55 data byte; it becomes 0x75, so the CRC no longer matches.
            packet[8] ^= 0x20;
            Assert.False(tools.DecodePacket(packet, length, decoded));
        }
    }

    public class FirmwareTests
    {
        [Fact]
        public void HexRecordIsCopiedLengthAddressTypeDataChecksum()
        {
            // Length 4, address 0x0010, type 0, data 01 A2 B3 C4; the byte sum 0x22E has low byte
            // 0x2E, whose complement is 0xD2.
            HEXRecord record = HEXRecord.Parse(":0400100001a2b3c4d2");
            byte[] buffer = new byte[12];

            // 1 + 2 + 1 + 4 + 1 = 9 bytes are written from index 1, leaving bytes 0, 10 and 11 at
            // zero.
            Assert.Equal(9, record.CopyToBuffer(ref buffer, 1, 40));
            Assert.Equal(new byte[] { 0, 4, 0x00, 0x10, 0x00, 1, 0xA2, 0xB3, 0xC4, 0xD2, 0, 0 }, buffer);
            // Assert.Throws needs exactly Exception here, not a subclass.
            Assert.Throws<Exception>(() => record.CopyToBuffer(ref buffer, 0, 8));
        }

        [Fact]
        public void ExtendedLinearAddressIsTheUpperHalf()
        {
            string path = Path.Combine(StandIn.TempFolder(), "fw.hex");
            // Upper half 0x0001 puts the data record at 0x10000; checksums 0xF9 and 0xF2 are the
            // complements of the byte sums 7 and 14.
            File.WriteAllLines(path, new[] { "ACC firmware", ":020000040001F9", ":0400000001020304F2", ":00000001FF" });
            HEXFile file = new HEXFile();
            file.LoadHexFile(path);
            byte[] segment = new byte[64];

            // 0x10000 / 64 = 1024, the 64-byte segment that starts at 0x10000.
            new HEXBuffer(file).CopySegment(ref segment, 0, 0x10000 / 64);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, segment.Take(4));
        }

        [Fact]
        public void RefusedBlockStopsTheUpload()
        {
            FWFileUploader uploader = new FWFileUploader();
            uploader.InitSendFU();
            byte[] reply = new byte[22];
            reply[10] = 1;

            Assert.Throws<FWFileUploaderException>(() => uploader.SendBlockFU(reply));
        }

        [Fact]
        public void FlagsMarkAGccAndOnlySerial9999999AsksForTheSerialId()
        {
            Bootloader bootloader = new Bootloader();
            MethodInfo processInfo = typeof(Bootloader).GetMethod("ProcessMsg13", BindingFlags.NonPublic | BindingFlags.Instance);
            PCMsg info = OneReplyController.Info(20, 9999999);
            info.SetData(0xC0, 96);

            PCMsg next = (PCMsg)processInfo.Invoke(bootloader, new object[] { info });
            Assert.Equal("GCC", bootloader.CtrlType);
            Assert.Equal(70, next.Fnc);

            // Data index 77 is the serial's low byte, so 0x98967F (9999999) becomes 0x989680
            // (10000000). No serial ID is then requested, and null comes back.
            info.SetData(0x80, 77);
            Assert.Null(processInfo.Invoke(bootloader, new object[] { info }));
        }
    }
}
