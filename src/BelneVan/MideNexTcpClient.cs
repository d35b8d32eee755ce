using System;
using System.Net;
using System.Net.Sockets;

using DraviZa;

namespace BelneVan
{
    /// <summary>
    /// Client for one power-supply link. CommMain runs the send/receive loop, and the Send methods
    /// stage one outgoing frame in wr_buffer, which CommMain writes.
    /// </summary>
    class MideNexTcpClient
    {
        private IPAddress _address = null;
        private int _port = 0;
        private TcpClient _client = null;
        private IPEndPoint _endPoint = null;

        private NetworkStream ns;
        private PCTCPMsg m_message;
        private PCTCPMsgReceiver m_mesrec;

        private int _timeout = 0;
        /// <summary>
        /// Set from other threads to end CommMain. It is volatile so the loop sees the change
        /// without locking.
        /// </summary>
        volatile private bool _stopme = false;
        /// <summary>
        /// Set true when wr_buffer holds a frame not yet written. CommMain writes it and clears the
        /// flag, so only one frame is staged at a time. Staging and the resend take the lock on
        /// wr_buffer, so a frame is never staged half-copied or by two threads at once.
        /// </summary>
        volatile private bool _fWriteReady = false;

        private byte[] wr_buffer = new byte[4096];
        private int wr_count = 0;

        D_strOutput strOut = null;    // method of form to add text in debug output field
        D_ProcessPCMSG ProcessPCMSG;  // methode to process received powercom msg (from PwrSupply)
        D_ProcessFUMSG ProcessFUMSG;  // methode to process received firmware update msg (from PwrSupply)
        D_CallReconn d_CallReconn;    // methode to call reconnection to power supply
        
        public MideNexTcpClient(IPAddress address, int port)
        {
            _address = address;
            _port = port;

            _endPoint = new IPEndPoint(_address, _port);


            m_message = new PCTCPMsg();
            m_mesrec = new PCTCPMsgReceiver(m_message);
        }

        public void setOutput(D_strOutput so)
        {
            strOut = so;
        }

        public void setReconnCall(D_CallReconn rc)
        {
            d_CallReconn = rc;
        }

        /// <summary>
        /// Copies a frame into the shared send buffer. It returns silently, and the data is
        /// dropped, when not connected, when the buffer stays busy for about 20 ms, or when cnt is
        /// larger than 4096.
        /// </summary>
        public void WritePrep(byte[] data, int cnt)
        { 
            int i = 0;

            if (_client.Connected == false) return;

            lock (wr_buffer)
            {
                // Wait for CommMain to send the previous frame so it is not overwritten halfway
                // through.
                while (_fWriteReady)
                {
                    System.Threading.Thread.Sleep(1);
                    if (i++ >= 20) return;
                }

                if (cnt > wr_buffer.Length)
                { 
                    return;
                }

                wr_count = cnt;

                for (int j = 0; j < wr_count; j++)
                {
                    wr_buffer[j] = data[j];
                }

                _fWriteReady = true;
            }
        }
        
        
        // send power com message to power supply
        public void SendMideNexMsg(PCMsg msg, D_ProcessPCMSG processFnc)
        {
            // Wraps the PowerCom frame in a TCP frame with ID "SW" and state 1. The handler
            // replaces any earlier one and receives the reply.
            PCTCPMsg tcp = new PCTCPMsg();

            tcp.setID('S', 'W');
            // msg.Len is the PowerCom frame length, header and CRC included, so the whole 256-byte
            // buffer is not sent.
            tcp.addData(msg, msg.Len);
            tcp.State = 0x01;

            ProcessPCMSG = processFnc;

            WritePrep(tcp, tcp.Len);
        }

        // send firmware update message to power supply
        public void SendFUMsg(byte[] msg, D_ProcessFUMSG processFnc)
        {
            // Same as SendMideNexMsg, but with ID "FU" and raw firmware-update bytes as the
            // payload.
            PCTCPMsg tcp = new PCTCPMsg();

            tcp.setID('F', 'U');

            tcp.addData(msg, msg.Length);
     
            tcp.State = 0x01;

            ProcessFUMSG = processFnc;

            WritePrep(tcp, tcp.Len);
        }

        public void CancelComm()
        {
             _stopme = true;
        }

        public void ConnectToServer()
        {
            try
            {
                _client = new TcpClient();
                // Both timeouts are 1000 ms, so a stalled Write or Read throws instead of blocking
                // the loop indefinitely.
                _client.SendTimeout = 1000;
                _client.ReceiveTimeout = 1000;

                _client.Connect(_endPoint);
                ns = _client.GetStream();
            }
            catch (SocketException e)
            {
                throw new BootloaderException("TCP connection cannot be established!", BootloaderException.CODES.TCPConnectFail, e);
            }
        }

        public void CloseConnection()
        {
            if (_client != null)
            {
                _stopme = true;
                _client.Close();
            }
        }
        
        // communication main method, handles receiving and sending between tool and power supply
        public void CommMain()
        {
            int n = 0;
            byte[] buffer = new byte[2048];

            // 1 means a frame was sent and no reply has arrived yet. A timeout then uses this flag
            // to resend the frame.
            byte fWritten = 0x00;

            bool fReconn = false;
                        
            try
            {
                if (_client.Connected == false)
                {  // ERROR no connection is established!
                    return;
                }

                while (_stopme == false)
                {
                    if(_fWriteReady && ns.CanWrite)
                    {
                        try
                        {
                            ns.Write(this.wr_buffer, 0, wr_count);
                        }
                        catch(SocketException e)
                        {
                            System.Diagnostics.Debug.WriteLine(e);
                        }
                        catch(System.IO.IOException)
                        {
                            // An IOException on write means the peer closed the socket. The loop
                            // stops and the reconnect callback takes over.
                            strOut("Connection forcibly closed!");
                            _stopme = true;
                            d_CallReconn();
                        }

                        // Cleared even when the write failed, so a failed frame is not sent again
                        // unless the timeout below resends it.
                        _fWriteReady = false;

                        fWritten = 0x01; 
                        _timeout = 0;
                    }

                    if (ns.CanRead && ns.DataAvailable)
                    {
                        n = ns.Read(buffer, 0, buffer.Length);
                        fWritten = 0x00;
                        _timeout = 0;
                    }
                    else
                    {
                        // Each idle pass counts 5 ms of sleep. Reaching 2000 is about 400 idle
                        // passes, roughly 2 s plus loop overhead.
                        _timeout += 5;
                        System.Threading.Thread.Sleep(5);
                        if (_timeout >= 2000)
                        {
                            if (_client.Connected)
                            {
                                if(fWritten == 0x01)
                                {
                                    // There has been no reply for about 2 s after a send, so the
                                    // last frame in wr_buffer is staged again.
                                    lock (wr_buffer) _fWriteReady = true;
                                }
                                _timeout = 0;
                            }
                            else
                            {
                                _stopme = true;                            
                            }
                        }
                    }

                    while (n > 0)
                    {
                        int rcv;
                        // parsing bytes with receiver
                        rcv = m_mesrec.parse(buffer, n);

                        if (m_message.ID == PCTCPMsg.ID2int('S', 'W'))
                        {
                            ProcessSWPacket();
                        }
                        else if (m_message.ID == PCTCPMsg.ID2int('F', 'U'))
                        {
                            ProcessFUPacket();
                        }
                        // The handler has already run and may have staged a reply, so the
                        // parser is reset for the next frame.
                        m_mesrec.unblock();

                        // The parser stops at the end of a frame, so the rcv bytes it leaves are
                        // the start of the next one, parsed in the next pass.
                        Array.Copy(buffer, n - rcv, buffer, 0, rcv);
                        n = rcv;
                    }

                    if (fReconn)
                    {
                        fReconn = false;
                        System.Threading.Thread.Sleep(3000);
                        try
                        {
                            _client.Connect(_endPoint);
                            ns = _client.GetStream();
                        }
                        catch (SocketException)
                        {
                            _stopme = true;
                        }
                    }
                }// while
            }
            catch (Exception e)
            {
                e.ToString();
            }
            finally
            {
                // Reset, also when a read or write threw, so that a later CommMain call on the
                // same object runs the loop again.
                _stopme = false;
            }
        }

        // callback function for processing receiving MideNex messages
        // sends the response message to power supply
        public void ProcessSWPacket()
        {
            PCMsg msg = new PCMsg();
            PCMsgReceiver mrec = new PCMsgReceiver();
            mrec.Message = msg;

            // The payload length is the TCP frame length minus its 10-byte header.
            mrec.parse(m_message.getData(), (m_message.Len - 10));

            if(ProcessPCMSG != null)
            {
                // The handler returns the next message to send, or null to end the exchange. On
                // null the handler is cleared and later SW frames are ignored.
                msg = ProcessPCMSG(msg);

                if (msg != null)
                {
                    PCTCPMsg pct = new PCTCPMsg();

                    pct.setID('S', 'W');
                    pct.addData(msg, msg.Len);
                    pct.State = 0x01;

                    WritePrep(pct, pct.Len);
                }
                else
                {
                    ProcessPCMSG = null;
                }
            }
        }

        // callback function for processing receiving firmware update messages
        // sends the response message to power supply
        public void ProcessFUPacket()
        { 
            byte[] fu_dt_out;
            byte[] data;
            
            data = m_message.getData();
            
            if(ProcessFUMSG != null)
            {
                // Same rule as for SW frames: a non-null result is sent as the next FU frame, and
                // null clears the handler.
                fu_dt_out = ProcessFUMSG(data);

                if (fu_dt_out != null)
                {
                    PCTCPMsg pct = new PCTCPMsg();
                    pct.setID('F', 'U');
                    pct.addData(fu_dt_out, fu_dt_out.Length);
                    pct.State = 0x01;
                    WritePrep(pct, pct.Len);
                }
                else
                {
                    ProcessFUMSG = null;
                }
            }
        }

        public delegate void D_strOutput(string txt);

        public delegate PCMsg D_ProcessPCMSG(PCMsg msg);

        public delegate byte[] D_ProcessFUMSG(byte[] msg);
        
        public delegate void D_CallReconn();
    }
}
