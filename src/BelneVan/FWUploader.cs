using System;
using System.Net.Sockets;
using System.Text;

namespace BelneVan
{
    // This class stores firmware file header information, It has to be converted
    // to buffer of byes before writing it to the file stream
    class FWFileHeader
    {
        private byte[] m_buffer = new byte[46];
        public FWFileHeader()
        {
        }

        public static implicit operator byte[](FWFileHeader fwf)
        {
            return (fwf.m_buffer);
        }

        public int
        MAXLength
        {
            get { return (m_buffer.Length); }
        }

        public string
        Controller
        {
            get 
            { 
                ASCIIEncoding ascii = new ASCIIEncoding();
                return (ascii.GetString(m_buffer,0, 3));
            }
                
            set
            {
                byte[] buf = new ASCIIEncoding().GetBytes(value);
                // Only the first three characters are stored, followed by a zero terminator. A
                // value shorter than three characters throws.
                m_buffer[0] = buf[0]; m_buffer[1] = buf[1]; m_buffer[2] = buf[2]; m_buffer[3] = 0; 
            }
        }

        // Firmware file type
        public UInt16
        Type
        {
            get { return ((ushort)((m_buffer[4] << 8) | m_buffer[5])); }
            // Only the low byte is kept, so type values above 255 are cut to 8 bits.
            set { m_buffer[4] = 0; m_buffer[5] = (byte)value; }
        }


    }

    /// <summary>
    /// Base class for firmware uploader, implements almost everything that is
    /// needed for file upload
    /// </summary>
    abstract class FWUploader
    {
        // Class members
        protected string m_address;
        protected string hexfname;

        public abstract event UploadEndEventHandler UploadEndEvent;

        // Class methods
        public abstract void SetAddress(string ipa);
        public abstract string GetBLVersion();
        public abstract void Upload();
        public abstract void UploadFail(string message);
        public abstract void JumpToApp();

        // Delegate for progress
        public delegate void D_UpdateProgress(int val, string info);
        public D_UpdateProgress d_progressCallBack = null;

        // End event handler
        public delegate void UploadEndEventHandler(object sender, UploadEndEventArgs fe);

        // Init method
        protected
        FWUploader()
        {
        }

        public void
        SetProgressCallBack(D_UpdateProgress dpcb)
        {
            // Callbacks are added, not replaced, so setting it twice calls both callbacks.
            d_progressCallBack += dpcb;
        }

        public void
        setHexFile(string fname)
        {
            hexfname = fname;
        }
    }

}
