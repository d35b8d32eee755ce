// Controller stand-in: a plain replacement for the controller device that CTRL Burn flashes. It is
// not the device: it answers, on 127.0.0.1 only, what the program sends. TCP port 9000 takes the
// "SW" info, serial-ID and boot commands and the "FU" file upload of a GCC controller; UDP port
// 9001 is the bootloader that takes an ACX controller's HEX records. What it receives is written
// into the folder given: flash.hex for the records, the uploaded file under its own name.
// Start: mono Controller.exe ACX|GCC <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviZa;

namespace Controller
{
    class Program
    {
        const uint SerialNumber = 9999999;    // makes the program ask for the serial ID (command 70)
        const int FirmwareVersion = 123;      // shown as 1.23
        const byte FirmwareBuild = 4;
        const byte SOH = 0x01, EOT = 0x04, DLE = 0x10;

        static string ctrlType;
        static string folder;
        static string uploadName;
        static MemoryStream upload;

        static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "ACX" && args[0] != "GCC"))
            {
                Console.Error.WriteLine("Usage: Controller.exe ACX|GCC <folder>");
                return 1;
            }
            ctrlType = args[0];
            folder = args[1];
            Directory.CreateDirectory(folder);

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9001));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 9000);
            listener.Start();
            new Thread(() => ServeBootloader(udp)) { IsBackground = true }.Start();
            Console.WriteLine(ctrlType + " controller on 127.0.0.1, TCP 9000 and UDP 9001");

            // Each connection is served in turn.
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("TCP connection");
                    ServeConnection(client.GetStream());
                }
            }
        }

        static void ServeConnection(NetworkStream ns)
        {
            byte[] frame;
            while ((frame = ReadFrame(ns)) != null)
            {
                string id = Encoding.ASCII.GetString(frame, 3, 2);
                byte[] payload = new byte[frame.Length - 10];
                Array.Copy(frame, 10, payload, 0, payload.Length);

                byte[] reply = null;
                if (id == "SW")
                    reply = AnswerCommand(payload);
                else if (id == "FU")
                    reply = AnswerUpload(payload);
                else
                    Console.WriteLine("TCP frame " + id + " ignored");

                if (reply != null)
                {
                    PCTCPMsg tcp = new PCTCPMsg();
                    tcp.setID(id);
                    tcp.addData(reply, reply.Length);
                    tcp.State = 2;
                    ns.Write(tcp, 0, tcp.Len);
                }
            }
        }

        // A TCP frame: 0xFE, a 16-bit big-endian length of the whole frame, then the rest.
        static byte[] ReadFrame(NetworkStream ns)
        {
            byte[] head = new byte[3];
            do
            {
                if (!ReadAll(ns, head, 0, 1))
                    return null;
            } while (head[0] != 0xFE);
            if (!ReadAll(ns, head, 1, 2))
                return null;

            int len = head[1] << 8 | head[2];
            if (len < 10)
                return null;
            byte[] frame = new byte[len];
            Array.Copy(head, frame, 3);
            return ReadAll(ns, frame, 3, len - 3) ? frame : null;
        }

        static bool ReadAll(Stream s, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n;
                try { n = s.Read(buffer, offset, count); }
                catch (IOException) { return false; }
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        static byte[] AnswerCommand(byte[] payload)
        {
            PCMsgReceiver receiver = new PCMsgReceiver();
            receiver.Message = new PCMsg();
            receiver.parse(payload, payload.Length);
            PCMsg cmd = receiver.Message;
            if (!receiver.IsValid)
            {
                Console.WriteLine("TCP SW frame with a bad CRC ignored");
                return null;
            }
            Console.WriteLine("TCP SW command " + cmd.Fnc);

            PCMsg reply = new PCMsg(cmd.Fnc, 2);
            reply.Addr = cmd.Addr;
            if (cmd.Fnc == 11)
            {
                // Controller info, answered as function 13. Data index n is Msg[7 + n].
                reply.Fnc = 13;
                reply.AllocDataSpace(100);
                reply.SetData((byte)(ctrlType == "ACX" ? 20 : 55), 70);
                for (int i = 0; i < 4; i++)
                    reply.SetData((byte)(SerialNumber >> (24 - 8 * i)), 74 + i);
                reply.SetData((byte)(FirmwareVersion >> 8), 85);
                reply.SetData((byte)FirmwareVersion, 86);
            }
            else if (cmd.Fnc == 70)
            {
                // Build at data index 3, serial ID from data index 8.
                reply.AllocDataSpace(17);
                reply.SetData(FirmwareBuild, 3);
                byte[] serialId = Encoding.ASCII.GetBytes(ctrlType + "000001");
                reply.SetData(serialId, 8, serialId.Length);
            }
            else
            {
                // The boot command (36) and any other command get no reply.
                return null;
            }
            reply.SetCRC();

            byte[] bytes = new byte[reply.Len];
            Array.Copy(reply, bytes, bytes.Length);
            return bytes;
        }

        // A file upload block: subcommand at 0, big-endian offset at 1..4 and length at 5..8, data
        // (or the file name) from 22. The reply's byte 10 is 0 when the block is accepted.
        static byte[] AnswerUpload(byte[] block)
        {
            byte[] reply = new byte[22];
            reply[0] = block[0];

            if (block[0] == 0x01)
            {
                int end = Array.IndexOf(block, (byte)0, 22);
                uploadName = Encoding.ASCII.GetString(block, 22, end - 22);
                upload = new MemoryStream();
                Console.WriteLine("TCP FU start " + uploadName);
            }
            else if (block[0] == 0x04 && upload != null)
            {
                int offset = BigEndian(block, 1);
                int length = BigEndian(block, 5);
                upload.Position = offset;
                upload.Write(block, 22, length);
                Console.WriteLine("TCP FU data at " + offset + ", " + length + " bytes");
            }
            else if (block[0] == 0x05 && upload != null)
            {
                string path = Path.Combine(folder, uploadName);
                File.WriteAllBytes(path, upload.ToArray());
                upload = null;
                Console.WriteLine("TCP FU end, wrote " + path);
            }
            else
            {
                Console.WriteLine("TCP FU subcommand " + block[0] + " refused");
                reply[10] = 1;
            }
            return reply;
        }

        static int BigEndian(byte[] data, int index)
        {
            return data[index] << 24 | data[index + 1] << 16 | data[index + 2] << 8 | data[index + 3];
        }

        static void ServeBootloader(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet = udp.Receive(ref from);
                byte[] cmd = Unframe(packet);
                if (cmd == null || cmd.Length == 0)
                {
                    Console.WriteLine("UDP packet with bad framing ignored");
                    continue;
                }

                byte[] reply = AnswerBootloader(cmd);
                if (reply != null)
                {
                    byte[] framed = Frame(reply);
                    udp.Send(framed, framed.Length, from);
                }
            }
        }

        static byte[] AnswerBootloader(byte[] cmd)
        {
            string flash = Path.Combine(folder, "flash.hex");
            switch (cmd[0])
            {
                case 0x01:
                    Console.WriteLine("UDP version");
                    return new byte[] { 0x01, 2, 5 };
                case 0x02:
                    Console.WriteLine("UDP erase");
                    File.WriteAllText(flash, "");
                    return new byte[] { 0x02 };
                case 0x03:
                    // Records as HEXRecord.CopyToBuffer lays them out: length, address high and
                    // low, type, the data, the checksum; written back as Intel HEX lines.
                    StringBuilder lines = new StringBuilder();
                    int count = 0;
                    for (int i = 1; i < cmd.Length; i += cmd[i] + 5, count++)
                    {
                        lines.Append(':');
                        for (int j = i; j < i + cmd[i] + 5; j++)
                            lines.Append(cmd[j].ToString("X2"));
                        lines.AppendLine();
                    }
                    File.AppendAllText(flash, lines.ToString());
                    Console.WriteLine("UDP write " + count + " records");
                    return new byte[] { 0x03 };
                case 0x05:
                    Console.WriteLine("UDP end");
                    return null;
                default:
                    Console.WriteLine("UDP command " + cmd[0] + " ignored");
                    return null;
            }
        }

        // SOH, the data and its CRC-16 (low byte first) with each SOH, EOT and DLE escaped by DLE,
        // then EOT.
        static byte[] Frame(byte[] data)
        {
            ushort crc = Crc16(data, data.Length);
            MemoryStream output = new MemoryStream();
            output.WriteByte(SOH);
            foreach (byte b in data)
                WriteEscaped(output, b);
            WriteEscaped(output, (byte)crc);
            WriteEscaped(output, (byte)(crc >> 8));
            output.WriteByte(EOT);
            return output.ToArray();
        }

        static void WriteEscaped(Stream output, byte b)
        {
            if (b == SOH || b == EOT || b == DLE)
                output.WriteByte(DLE);
            output.WriteByte(b);
        }

        static byte[] Unframe(byte[] packet)
        {
            if (packet.Length < 4 || packet[0] != SOH || packet[packet.Length - 1] != EOT)
                return null;

            MemoryStream data = new MemoryStream();
            for (int i = 1; i < packet.Length - 1; i++)
            {
                if (packet[i] == DLE)
                    i++;
                data.WriteByte(packet[i]);
            }

            byte[] bytes = data.ToArray();
            int len = bytes.Length - 2;
            if (len < 0 || Crc16(bytes, len) != (bytes[len] | bytes[len + 1] << 8))
                return null;
            Array.Resize(ref bytes, len);
            return bytes;
        }

        // CRC-16 with polynomial 0x1021, starting from 0, most significant bit first.
        static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
