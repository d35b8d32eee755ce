using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace BelneVan
{
    class BootloaderException : Exception
    {
        public enum CODES { TCPConnectFail = 1, TCPCommunicationFail, 
            UDPConnectFail, UDPCommunicationFail, BLGetVersion };

        CODES code = 0;

        public BootloaderException()
        {

        }

        public
        BootloaderException(
            string messageStr,
            CODES code,
            Exception innerException)
            : base(messageStr, innerException)
        {
            this.code = code;
        }

        public CODES
        Code { get { return (code); } }

        /// <summary>
        /// Lets a BootloaderException be used directly as its numeric CODES value.
        /// </summary>
        public static implicit operator int(BootloaderException bex)
        {
            return ((int)bex.code);
        }
    }

    /// <summary>
    /// This class handles all the communication with target controller
    /// In a single "shot". Open the class, set parameters and process
    /// will get all the information
    /// </summary>
    class Bootloader
    {
        MideNexTcpClient tcpClient;
        DraviZa.PCMsg pcMsg;
        System.Threading.Thread commThread;
        System.Threading.ThreadStart commStart;


        string m_strIPAddress = string.Empty;
        string m_strPassword = string.Empty;
        string m_strFilePath = string.Empty;
        public string m_strMainVersion = string.Empty;
        public string m_strBLVersion = string.Empty;

        // Set on the communication thread and waited for on the caller's.
        volatile int m_CTRLType = 0;
        int m_CTRLFWver = 0;
        int m_CTRLFWbuild = 0;
        uint m_CTRLserialn = 0;
        volatile string m_CTRLserialid = "";

        DraviZa.PCMsgBuilder pcMsgBuilder = new DraviZa.PCMsgBuilder();

        // A class to upload the firmware
        FWUploader fwu = null;
        FWFileUploader flUpload = null;

        FWUploader.D_UpdateProgress m_delUplFnc = null;


        public
        Bootloader()
        {
            m_strMainVersion = string.Empty;
            m_strBLVersion = string.Empty;
        }

        public string IPAddr
        {
            get { return m_strIPAddress; }
            set { m_strIPAddress = value; }
        }

        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }

        public string FilePath
        {
            get { return m_strFilePath; }
            set { m_strFilePath = value; }
        }

        public string CtrlType
        {
            get 
            { 
                switch (m_CTRLType)
                {
                    case  55:
                        return ("GCC");
                    case  22:
                        return ("HLX");
                    case 21:
                        return ("HCX");
                    case 20:
                        return ("ACX");
                    case 19:
                        return ("HCL");
                    case 18:
                        return ("HCC");
                    case 17:
                        return ("ACC");
                    case 16:
                        return ("PCC");
                    case 15:
                        return ("IXRORIO");
                    default:
                        break;
                }

                return ("Unknown");
            }
        }

        public string CtrlFwVer
        {
            get
            {
                // The firmware version is sent in hundredths, for example 123 with build 4 shows
                // as 1.23.4, with a dot in any culture.
                return ((m_CTRLFWver / 100.0).ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "." + m_CTRLFWbuild.ToString());
            }
        }

        public string BLFwVer
        {
            // Throws if the bootloader version string is 20 characters or fewer, including when it
            // is empty.
            get { return m_strBLVersion.Substring(20); }
        }

        public string SerialID
        {
            get { return m_CTRLserialid; }
        }

        public FWUploader.D_UpdateProgress UploadPrgFnc
        {
            get { return m_delUplFnc; }
            set { m_delUplFnc = value; }
        }

        public FWUploader.UploadEndEventHandler UploadEndEvent
        {
            set
            {
                if (fwu != null)
                    fwu.UploadEndEvent += value;
                if (flUpload != null)
                    flUpload.UploadEndEvent += value;
            }
        }

        public bool StartBootloaderACX()
        {
            bool NeedsRecovery = false;
            bool StartBootloader = false;

            // Set IP address 
            if (m_strIPAddress == String.Empty)
            {
                throw new Exception("IP address not defined!");
            }

            try
            {
                // Connect to controller and check FW version to get the limit
                // Is command press required in recovery mode?

                if (m_CTRLType == 20)
                {
                    // Only type 20 can be sent the boot command over TCP. Any other type, or a
                    // failed TCP connect, is treated as needing recovery.
                    BootCommand();
                    StartBootloader = true;

                    // Disconnect
                    TCPDisconnect();

                }
                else
                    NeedsRecovery = true;
            }
            catch (BootloaderException ex)
            {
                // This exception has to be a TCP error
                if (ex.Code != BootloaderException.CODES.TCPConnectFail)
                    throw (ex);

                // We did not connect to controller, let's check if we can force it
                // into bootloader
                NeedsRecovery = true;
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            // Check the bootloader version and if compatible, upload the firmware
            try
            {
                if (StartBootloader || NeedsRecovery)
                {
                    // Connected to controller, let's start bootloader...
                    fwu = new FWUploaderACX();

                    fwu.SetAddress(m_strIPAddress);

                    GetBLVersion();

                    // An empty bootloader version means the bootloader did not answer.
                    if (m_strBLVersion == string.Empty)
                        StartBootloader = false;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            if (NeedsRecovery)
            {
                // At this point, we can assume that controller FW
                // is very old. Option is to ask user to put controller
                // into recovery mode manually...

                m_strMainVersion = "Recovery mode - controller info is not available!";
                // In recovery mode the method always returns true, even when no bootloader version
                // was read.
                StartBootloader = true;
            }

            return (StartBootloader);
        }

        public bool
        StartBootloaderNET()
        {
            if (m_CTRLType == 55)
            {
                flUpload = new FWFileUploader();
                return (true);
            }
            else
            {
                return (StartBootloaderACX());
            }
        }



        /// <summary>
        /// Ping the controller by setting an address
        /// </summary>
        public bool ConnectController()
        {
            bool connected = false;

            if (m_strIPAddress == String.Empty)
            {
                throw new Exception("IP address not defined!");
            }

            // Connect to controller and check FW version to get the limit
            try
            {
                TCPconnect();
                // Waits for ProcessMsg13, which runs on the communication thread, to set the type.
                // A controller that gives no reply within 5 s, resends included, is not reachable.
                DateTime timeout = DateTime.Now.AddSeconds(5);
                while (m_CTRLType == 0)
                {
                    if (DateTime.Now > timeout)
                    {
                        TCPDisconnect();
                        throw new BootloaderException("Controller does not answer!", BootloaderException.CODES.TCPCommunicationFail, null);
                    }
                    Thread.Sleep(1);
                }

                if (m_CTRLType == 20 || m_CTRLType == 21 || m_CTRLType == 22 || m_CTRLType == 55)
                    connected = true;
                else
                {
                    MessageBox.Show("This controller type is not supported by this IXRORIOBurn version!",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    connected = false;
                }
            }
            catch (BootloaderException ex)
            {
                // This exception has to be a TCP error
                if (ex.Code != BootloaderException.CODES.TCPConnectFail)
                    throw (ex);

                // We did not connect to controller, let's check if we can force it
                // into bootloader
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return(connected);
        }


        /// <summary>
        /// TCP connect 
        /// </summary>
        private void
        TCPconnect()
        {
            IPAddress ipa;
            int tport;

            // Close previous connections
            if (tcpClient != null )
            {
                tcpClient.CancelComm();
                tcpClient.CloseConnection();
            }

            try
            {
                // Controllers are reached over TCP on port 9000.
                tport = 9000;
                ipa = IPAddress.Parse(m_strIPAddress);
                
                // Start communication
                tcpClient = new MideNexTcpClient(ipa, tport);
                tcpClient.ConnectToServer();
                commStart = new ThreadStart(tcpClient.CommMain);
                commThread = new Thread(commStart);
                commThread.Name = "Communication";
                commThread.Start();

                // Wait till connect is processed
                System.Threading.Thread.Sleep(300);

                // Get the info
                pcMsg = pcMsgBuilder.create_command(1, 11);

                // Send the message and process reply
                tcpClient.SendMideNexMsg(pcMsg, new MideNexTcpClient.D_ProcessPCMSG(this.ProcessMsg13));

            }
            catch (BootloaderException ex)
            {
                throw (ex);
            }
            catch (Exception ex)
            {
                // Connection to host is not available..
                throw new Exception(
                    "Connection is not available!",
                    ex);
            }
        }

        public void
        BootCommand()
        {
            DraviZa.PCMsg cmd = new DraviZa.PCMsg();
            DraviZa.PCTCPMsg tcpCmd = new DraviZa.PCTCPMsg();

            cmd.Fnc = 36;
            cmd.Stat = 0;
            cmd.Addr = 1;
            cmd.AllocDataSpace(24);

            // The password must have at least four characters, or indexing throws
            // IndexOutOfRangeException.
            byte value = System.Convert.ToByte(m_strPassword[0]);

            // Write password
            cmd.SetData(value, 0);
            value = System.Convert.ToByte(m_strPassword[1]);
            cmd.SetData(value, 1);
            value = System.Convert.ToByte(m_strPassword[2]);
            cmd.SetData(value, 2);
            value = System.Convert.ToByte(m_strPassword[3]);
            cmd.SetData(value, 3);

            cmd.SetData(1, 18);

            cmd.SetCRC();

            // Set the header
            tcpCmd.setID('S', 'W');
            tcpCmd.addData(cmd, cmd.Len);
            tcpCmd.State = 0;


            tcpClient.WritePrep(tcpCmd, tcpCmd.Len);
            // The pauses give the controller time to take the command before the link is cancelled
            // and closed, because it drops the connection as it restarts into the bootloader.
            System.Threading.Thread.Sleep(2000);
            tcpClient.CancelComm();
            System.Threading.Thread.Sleep(300);
            tcpClient.CloseConnection();
        }

        private void
        TCPDisconnect()
        {
            tcpClient.CloseConnection();
        }



        public void FWFlashACX()
        {
            // Set the callback for the progress
            fwu.SetProgressCallBack(m_delUplFnc);

            // Set the HEX file to the uploader
            fwu.setHexFile(this.m_strFilePath);

            fwu.SetAddress(this.m_strIPAddress);

            // Start the upload, which is a blocking ... so it has to be
            // done in a thread
            try
            {
                commStart = new ThreadStart(fwu.Upload);
                commThread = new Thread(commStart);
                commThread.Name = "Uploader";
                commThread.Start();
            }
            catch (Exception ex)
            {
                fwu.UploadFail("Thread error: " + ex.Message);
            }
        }

        public void
        FWFlashGCC()
        {
            // Set the callback for the progress
            flUpload.SetProgressCallBack(m_delUplFnc);

            // Open the firmware file
            flUpload.loadFWFile(m_strFilePath);

            // Send initial message to download file to controller, 
            // We can't start the thread, as this has to be done before
            // other requests are sent
            byte[] msg = flUpload.InitSendFU();
            tcpClient.SendFUMsg(msg, new MideNexTcpClient.D_ProcessFUMSG(this.flUpload.SendBlockFU));
        }

        public void 
        FWFlash()
        {
            if (m_CTRLType == 20)
            {
                FWFlashACX();
            }

            if (m_CTRLType == 55)
            {
                FWFlashGCC();
            }
        } 

        public void
        FWUInit()
        {
            fwu = new FWUploaderACX();

            fwu.SetAddress(this.m_strIPAddress);
        }

        public string GetBLVersion()
        {
            m_strBLVersion = fwu.GetBLVersion();

            return (m_strBLVersion);
        }

        // This function is used when we don't want to (can't) store
        // new FW into the flash, but just start the FW
        public void SendReset()
        {
            if ( fwu == null )
                return;

            fwu.JumpToApp();
        }

        private DraviZa.PCMsg
        ProcessMsg13(DraviZa.PCMsg msg)
        {
            DraviZa.PCMsg retMsg = null;

            if (msg.Fnc == 13)
            {
                // Extract controller info
                m_CTRLType = msg.Msg[77];
                // When both top flag bits are set, the controller is treated as GCC whatever type
                // byte it reported.
                if ( (msg.Msg[103] & 0xC0) == 0xC0)
                {
                    // Flags equal GCC
                    m_CTRLType = 55;
                }

                m_CTRLFWver = (msg.Msg[92] << 8 | msg.Msg[93]);
                m_CTRLserialn = (((uint)msg.Msg[81] << 24) | ((uint)msg.Msg[82] << 16)
                    | ((uint)msg.Msg[83] << 8) | (msg.Msg[84]));

                if (m_CTRLType >= 15 && m_CTRLType <= 22 || m_CTRLType == 55)
                {
                    // Formatting FW version number
                    m_strMainVersion =
                        "Controller: " + CtrlType + "     Firmware version: " 
                        + ((m_CTRLFWver / 100.0).ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    m_strMainVersion = "Controller: Unknown";
                }


                // This serial value makes the code ask for command 70, whose reply carries the
                // serial ID and the build number.
                if (m_CTRLserialn == 9999999)
                {
                    retMsg = pcMsgBuilder.create_command(1, 70);
                }
            }
            else if (msg.Fnc == 70)
            {
                 // Command 70 is only requested after a function 13 reply, so the version text
                 // from that reply already exists here.
                 m_CTRLserialid = msg.getStringIdx(9, 9);
                 m_CTRLFWbuild = msg.getByteFromIdx(4);

                if (m_CTRLType >= 20 && m_CTRLType <= 22 || m_CTRLType == 55)
                {
                
                
                    m_strMainVersion =
                        m_strMainVersion
                            + "." + m_CTRLFWbuild.ToString();

                }

            }

            return (retMsg);
        }

        // Process for below
        private DraviZa.PCMsg
        StartFileUpload(DraviZa.PCMsg msg)
        {
            DraviZa.PCMsg retMsg = new DraviZa.PCMsg();
            DraviZa.PCTCPMsg tcpretMsg = new DraviZa.PCTCPMsg();

            retMsg.Fnc = 61;    // set operation
            retMsg.Stat = 1;    // request
            retMsg.Addr = 1;

            // In MideNex 3.0, one can set path on any local drive 
            // Default is APP00 != "APP";
            retMsg.AppendData((byte)1);
            // ASCIZ filename and filesize in next 4 bytes
            retMsg.AppendData(0);
            retMsg.AppendData((byte)0);
            retMsg.AppendStrData("FW00UPD0.GCC", 13);
            retMsg.SetCRC();

            return (retMsg);
        }

        private DraviZa.PCMsg
        ProcessMsgFileUpload(DraviZa.PCMsg msg)
        {
            DraviZa.PCMsg retMsg = null;

            if (msg.Fnc == 61)
            {
                // Extract controller info
                m_CTRLType = msg.Msg[77];
                m_CTRLFWver = (msg.Msg[92] << 8 | msg.Msg[93]);
                m_CTRLserialn = (((uint)msg.Msg[81] << 24) | 
                                    ((uint)msg.Msg[82] << 16) |
                                 ((uint)msg.Msg[83] << 8) | (msg.Msg[84]));

                if (m_CTRLType >= 15 && m_CTRLType <= 22)
                {
                    // Formatting FW version number
                    m_strMainVersion =
                        "Controller: " + CtrlType + "     Firmware version: " + ((m_CTRLFWver / 100.0).ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture))
                            + "." + m_CTRLFWbuild.ToString();
                }
                else
                {
                    m_strMainVersion = "Controller: Unknown";
                }


                if (m_CTRLserialn == 9999999)
                {
                    retMsg = pcMsgBuilder.create_command(1, 70);
                }
            }
            else if (msg.Fnc == 70)
            {
                m_CTRLserialid = msg.getStringIdx(9, 9);

            }

            return (retMsg);
        }

        public bool
        VerifyFirmwareFile(string fname)
        {
            System.IO.StreamReader sr;
            string readline;
            bool ok_fw = false;

            // A path with no file behind it, such as a mistyped one, is no firmware file.
            if (!File.Exists(fname))
                return (false);

            sr = new System.IO.StreamReader(fname);

            if ((readline = sr.ReadLine()) != null)
            {
                // A first line shorter than three characters matches no type.
                string tmpS = readline.Substring(0, Math.Min(3, readline.Length));

                if (m_CTRLType == 20 && tmpS == "ACX")
                {
                    ok_fw = true;
                }

                if (m_CTRLType == 55 && tmpS == "GCC")
                {
                    ok_fw = true;
                }


            }
            else
            {
                ok_fw = false;
            }

            sr.Close();

            return (ok_fw);
        }
    }
}
