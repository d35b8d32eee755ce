/*
 * Sends a hex firmware file over a serial port, one buffer segment per write, and raises
 * UploadEndEvent with success after the port is closed. An exception while loading or writing
 * still closes the port but propagates, so no event is raised. Version query, failure report and
 * jump to application do nothing here.
 */
using System.IO.Ports;
using System.Windows.Forms;

namespace BelneVan
{
    class FWUploaderACC : FWUploader
    {
        public FWUploaderACC ()
        {
        }

        #region FWUploader Members

        public override event UploadEndEventHandler UploadEndEvent;

        public override void SetAddress(string ipa)
        {
            m_address = ipa;
        }

        public override string GetBLVersion()
        {
            return "Bootloader version is not available.";
        }

        public override void Upload ()
        {
            UploadEndEventArgs upload_args;
            HEXFile hexFile;
            HEXBuffer hexBuffer;
            int addr;

            byte[] send_buf = new byte[0x400];
            
            // For this uploader, the stored address is used as the serial port name.
            SerialPort sp = new SerialPort(m_address);
            sp.Open();

            try
            {
                hexFile = new HEXFile ();
                hexFile.LoadHexFile(hexfname);

                // create hexBuffer
                hexBuffer = new HEXBuffer (hexFile);

                for(int i=0; i<hexBuffer.SegmentsNum; i++)
                {
                	send_buf[0] = 0x00;
                        // Big-endian 24-bit address in bytes 1–3; segment 3 with segment size 64 gives
                        // 192 = 00 00 C0.
                        addr = i * hexBuffer.SegmentSize;
                        send_buf[1] = (byte)((addr >> 16) & 0xFF);
                        send_buf[2] = (byte)((addr >> 8) & 0xFF);
                        send_buf[3] = (byte)(addr & 0xFF);

                        // packet data from byte 5, and its checksum in byte 4
                        send_buf[4] = (byte)(hexBuffer.CopySegment(ref send_buf, 5, i));

                        // Each write sends 69 bytes: the five header bytes plus 64 bytes from byte
                        // 5 on.
                        sp.Write(send_buf, 0, 69);
                }
            }
            finally
            {
                // The port is freed also when the file cannot be loaded or a write fails.
                sp.Close();
            }

            upload_args = new UploadEndEventArgs ("Updated succesfully!", true, "ACC");
            UploadEndEvent (this, upload_args);
        }

        public override void UploadFail(string message)
        {
        }

        public override void JumpToApp()
        {
        }

        #endregion
}
}
