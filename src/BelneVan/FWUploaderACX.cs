/*
 * Talks to a bootloader over UDP port 9001 at the stored IP address. Each exchange puts a command
 * byte at send_buf[0], lets BLPacketTools.PreparePacket frame it into rcv_buf and sends that. It
 * then waits for a reply that DecodePacket accepts into the same rcv_buf, retrying on socket
 * timeouts. Upload runs erase (0x02), record transfer (0x03) and close (0x05) in that order and
 * reports every outcome through UploadEndEvent. GetBLVersion and JumpToApp instead return a value
 * or throw BootloaderException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;

namespace BelneVan
{
    class FWUploaderACX : FWUploader
    {
        public FWUploaderACX ()
        {
        }
        byte[] addr = new byte[]{203, 0, 113, 10}; //964 (25.8.2010)

        #region FWUploader Members

        public override event UploadEndEventHandler UploadEndEvent;

        public override void SetAddress(string ipa)
        {
            m_address = ipa;
        }

        /// <summary>
        /// Converts two ASCII hex digits to one byte, with the first digit as the high nibble; for
        /// example, '3' and 'F' give 0x3F. Only '0'–'9' and upper-case 'A'–'F' map to digit values.
        /// </summary>
        private byte txt2byte (byte b1, byte b2)
        {
            byte val;
            
            if (b1 >= '0' && b1 <= '9')
            {
                val = (byte) (b1 - '0');
            }
            else
            {
                val = (byte) (b1 - 'A' + 10);
            }            

            val <<= 4;

            if (b2 >= '0' && b2 <= '9')
            {
                val |= (byte) (b2 - '0');
            }
            else
            {
                val |= (byte) (b2 - 'A' + 10);
            }

            return val;
        }

        /// <summary>
        /// Sends command 0x01 with a 1-second receive timeout and allows three timeouts. A
        /// connection failure returns an empty string, and three timeouts throw
        /// BootloaderException. The version comes from decoded bytes 1 and 2; for example, 2 and 5
        /// give "Bootloader version: 2.5".
        /// </summary>
        public override string GetBLVersion()
        {
            UdpClient sendClient = null;
            BLPacketTools pt = new BLPacketTools();
            byte[] send_buf = new byte[1024];
            byte[] rcv_buf = new byte[1024];
            int bytes_out;
            byte[] rcv_data = null;
            int retry_count = 0;
                        
            IPAddress ip = IPAddress.Parse(m_address);
            IPEndPoint ep = new IPEndPoint(ip, 9001);
                        
            try
            {
                sendClient = new UdpClient();

                sendClient.Client.ReceiveTimeout = 1000;
                sendClient.Client.SendTimeout = 1000;
                
                sendClient.Connect (m_address, 9001);
                sendClient.DontFragment = true;			
            }
            catch (SocketException)
            {
                return string.Empty;
            }

            send_buf[0] = 0x01;
            // PreparePacket writes the framed packet into rcv_buf and returns its length, and
            // rcv_buf is later reused for the decoded reply.
            bytes_out = pt.PreparePacket (send_buf, 1, rcv_buf);

            retry_count = 3;

            while (retry_count > 0)
            {
                // A reply that DecodePacket rejects is not counted as a retry; the request is
                // simply sent again.
                sendClient.Send (rcv_buf, bytes_out);
                System.Threading.Thread.Sleep (20);
                
                try 
                {
                    rcv_data = sendClient.Receive(ref ep);
                    
                    if (pt.DecodePacket (rcv_data, rcv_data.Length, rcv_buf))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    --retry_count;
                }
            }
            
            sendClient.Close();
            if (retry_count == 0)
            {
                throw new BootloaderException("BL Get version failed!", BootloaderException.CODES.BLGetVersion, null);
            }

            return "Bootloader version: " + rcv_buf[1].ToString() + "." + rcv_buf[2].ToString();
        }

        /// <summary>
        /// A connection failure, a failed erase, an unreadable hex file or a fifth timeout on any
        /// packet each raise UploadEndEvent with failure and return. Success is reported only after
        /// the close command is sent.
        /// </summary>
        public override void Upload ()
        {
            UdpClient sendClient = null;
            BLPacketTools pt = new BLPacketTools();
            byte[] send_buf = new byte[2048];
            byte[] rcv_buf = new byte[2048];
            int bytes_out;
            byte[] rcv_data = null;
            UploadEndEventArgs upload_args;
            int retry_count = 0;
            
            IPAddress ip = IPAddress.Parse (m_address);
            IPEndPoint ep = new IPEndPoint(ip, 9001);

            try
            {
                sendClient = new UdpClient();

                sendClient.Client.ReceiveTimeout = 5000;
                sendClient.Client.SendTimeout = 5000;
                
                sendClient.Connect (m_address, 9001);
                sendClient.DontFragment = true;			
            }
            catch (SocketException)
            {
                upload_args = new UploadEndEventArgs ("BL UDP connection failed!", false, "ACX");
                UploadEndEvent (this, upload_args);
                return;
            }
					
            if (d_progressCallBack != null)
                d_progressCallBack (0, "Erasing memory...");

            send_buf[0] = 0x02;
            bytes_out = pt.PreparePacket(send_buf, 1, rcv_buf);

            retry_count = 3;

            while (retry_count > 0)
            {
                sendClient.Send (rcv_buf, bytes_out);
                // The erase reply is read after a 2-second pause, with a 5-second receive timeout
                // and three timeouts allowed.
                System.Threading.Thread.Sleep (2000);
                
                try 
                {
                    rcv_data = sendClient.Receive(ref ep);
                    
                    if (pt.DecodePacket (rcv_data, rcv_data.Length, rcv_buf))
                    {
                        if (d_progressCallBack != null)
                            d_progressCallBack (100, "Memory erased!");

                        break;
                    }
                }
                catch (SocketException)
                {
                    --retry_count;
                }
            }

            if (retry_count == 0)
            {
                sendClient.Close();
                upload_args = new UploadEndEventArgs ("Bootloader communication failed (Flash erase)!", false, "ACX");
                UploadEndEvent (this, upload_args);
            }
            else
            {
                // Any exception while loading is reported as an incorrect firmware file.
                HEXFile hex = new HEXFile ();

                try
                {
                    hex.LoadHexFile (hexfname);
                }
                catch (Exception)
                {
                    upload_args = new UploadEndEventArgs ("File is not correct firmware file!", false, "ACX");
                    UploadEndEvent (this, upload_args);
                    
                    sendClient.Close();
                    return;
                }

                if (d_progressCallBack != null)
                {
                    d_progressCallBack (0, "");
                }

                int addr_size = 0;

                // Records are appended after the command byte until at least 720 data bytes are
                // collected, so a packet can exceed 720 bytes by up to one record. The index i
                // carries over into the next packet.
                for (int i = 0; i < hex.Records; ) 
                {
                    //for GCC_964, cca 725 hex records, bytes_out_max = 720
                    send_buf[0] = 0x03;
                    addr_size = 0;

                    for (; addr_size < 720 && i < hex.Records; ++i) 
                    {
                        addr_size += hex.GetRecord(i).CopyToBuffer (ref send_buf, addr_size + 1, 40);
                    }
                    
                    bytes_out = pt.PreparePacket(send_buf, addr_size + 1, rcv_buf);
                    
                    if (d_progressCallBack != null)
                    {
                        // Percentage of records sent, rounded by adding 0.5: 363 of 725 gives
                        // 50.07 + 0.5, which converts to 51.
                        int coeff = Convert.ToInt32 ((i * 100.0) / hex.Records + 0.5);
                        if (coeff < 0) coeff = 0; else if (coeff > 100) coeff = 100;
                        d_progressCallBack (coeff, "Upload: " + i.ToString() + " from " + hex.Records.ToString());
                    }

                    // Each packet allows five timeouts. The pause before reading starts at 30 ms
                    // and doubles after each timeout (30, 60, 120, 240, 480 ms), and the same
                    // framed packet is sent again each time.
                    int read_delay = 30;
                    int safety_timeout = 0;
                    retry_count = 5;

                    while (retry_count > 0)
                    {                            
                        sendClient.Send (rcv_buf, bytes_out);
                        System.Threading.Thread.Sleep (read_delay);
                                            
                        try 
                        {
                            rcv_data = sendClient.Receive (ref ep);
                            
                            if (pt.DecodePacket (rcv_data, rcv_data.Length, rcv_buf))
                            {
                                if (safety_timeout > 0)
                                {
                                    --safety_timeout;
                                }

                                break;
                            }
                        }
                        catch (SocketException)
                        {
                            --retry_count;
                            read_delay <<= 1;

                            safety_timeout = 30;
                                        
                            if (retry_count == 0)
                            {
                                upload_args = new UploadEndEventArgs ("FW Programming failed!", false, "ACX");
                                UploadEndEvent (this, upload_args);               
        
                                sendClient.Close(); 
                                return;
                            }
                        }
                    }
                }
						
				if (d_progressCallBack != null)
				{
					d_progressCallBack (100, "");
				}

                 // CLOSE BL CYCLE
                send_buf[0] = 0x05; //closing cycle
                // The close command is sent once, and no reply is awaited before the success
                // event.
                bytes_out = pt.PreparePacket(send_buf, 1, rcv_buf);
                sendClient.Send (rcv_buf, bytes_out);

                sendClient.Close();

                upload_args = new UploadEndEventArgs ("Updated succesfully!", true, "ACX");
                UploadEndEvent (this, upload_args);
            }
        }

        /// <summary>
        /// Reports a failure raised elsewhere through UploadEndEvent, prefixing the given message.
        /// </summary>
        public override void UploadFail (string message)
        {
            UploadEndEventArgs upload_args = new UploadEndEventArgs ("Upload failed with error " + message, false, "ACX");
            UploadEndEvent (this, upload_args);               
        }

        /// <summary>
        /// Sends only the close-cycle command 0x05, as Upload does at its end, and pauses 100 ms
        /// before closing the socket. A connection failure is wrapped in BootloaderException with
        /// code UDPConnectFail.
        /// </summary>
        public override void JumpToApp ()
        {
            UdpClient sendClient = null;
            BLPacketTools pt = new BLPacketTools();
            byte[] send_buf = new byte[32];
            byte[] rcv_buf = new byte[32];
            int bytes_out;
                        
            try
            {
                sendClient = new UdpClient();
                sendClient.Client.ReceiveTimeout = 5000;
                sendClient.Client.SendTimeout = 5000;
                
                sendClient.Connect (m_address, 9001);
                sendClient.DontFragment = true;			
            }
            catch (SocketException se)
            {
                throw new BootloaderException ("BL UDP connection failed (Jump to App)!", BootloaderException.CODES.UDPConnectFail, se);
            }

            send_buf[0] = 0x05; //closing cycle
            bytes_out = pt.PreparePacket(send_buf, 1, rcv_buf);

            sendClient.Send(rcv_buf, bytes_out);
            System.Threading.Thread.Sleep(100);
            sendClient.Close();
        }
        #endregion
    }
}
