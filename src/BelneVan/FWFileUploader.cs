/*
 * Reads a firmware file into memory, computes its CRC-16 and builds the messages of a bootloader
 * upload dialogue one reply at a time. loadFWFile loads the data, and InitSend or InitSendFU
 * starts the exchange in state 1. Each device reply then goes to SendBlock (PCMsg frames) or
 * SendBlockFU (raw byte buffers). That method checks the reply, takes the next chunk through
 * getNextBlock, returns the next outgoing message and reports progress through the optional
 * callback. Both paths share the read offset, packet counter and state, and no method here resets
 * the offset or counter.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace BelneVan
{
    class FWFileUploader
    {
        private byte[] m_fwData = null;
        private int offset = 0;
        /// <summary>
        /// Upload state: 0 before InitSend or InitSendFU, 1 while blocks are sent, 2 after the
        /// end-of-write message, 3 for the verification exchange in SendBlock, and 4 when finished.
        /// </summary>
        private int upload_state = 0;
        /// <summary>
        /// Incremented before each data block is reported, so the first block shows 2.
        /// </summary>
        private int m_packet_count = 1;
        /// <summary>
        /// CRC set by loadFWFile and sent as a short in the verification message.
        /// </summary>
        private int file_crc = 0;
        private int last_block_size;
        /// <summary>
        /// Outgoing buffer for the FU path, with the header in bytes 0–8 and the payload from byte
        /// 22. The same array is returned on every call, so each call overwrites what the previous
        /// one handed out.
        /// </summary>
        private byte[] m_transfer_block = new byte[1280];
        FWUploader.D_UpdateProgress d_progressCallBack = null;

        static int[] crc_table = {
                0x0000,	0x1021,	0x2042,	0x3063,	0x4084,	0x50a5,	0x60c6,	0x70e7,
                0x8108,	0x9129,	0xa14a,	0xb16b,	0xc18c,	0xd1ad,	0xe1ce,	0xf1ef,
                };

        public delegate void D_UpdateProgress(int val, string info);

        public FWFileUploader()
        {
        }

        public event FWUploader.UploadEndEventHandler UploadEndEvent;

        /// <summary>
        /// Each byte is processed as two 4-bit steps, high nibble first. In each step, the top four
        /// bits of the running value XOR the nibble to pick a table entry, and that entry is XORed
        /// with the value shifted left by four. Higher bits never reach the index and are cut off
        /// at the end. Example with init 0 and byte 0x10: the first step gives 0x1021, then index
        /// (1 ^ 0x10) &amp; 0x0F = 1 gives 0x1021 ^ 0x10210 = 0x11231, returned as 0x1231.
        /// </summary>
        private int Crc16 (int init_crc, byte[] data, long len)
        {
            int temp;
            int crc = init_crc;
            int data_index = 0;

            while(len-- > 0)
            {
                byte newbyte = data[data_index++];
                temp = (crc >> 12) ^ (newbyte >> 4);
                crc = crc_table[temp & 0x0F] ^ (crc << 4);	
                temp = (crc >> 12) ^ newbyte;
                crc = crc_table[temp & 0x0F] ^ (crc << 4);	
            }

            crc &= 0xffff;

            return crc;
        }

        /// <summary>
        /// Returns the file length in bytes, and errors from opening the file propagate. The CRC is
        /// seeded with the CRC of a fixed 12-character ASCII string before the file contents are
        /// run through it.
        /// </summary>
        public int loadFWFile (string fname)
        {
            int res = 0;
            
            int crc = Crc16(0,
                Encoding.ASCII.GetBytes("JMHCXJKUPWBL"), 12);

            using (FileStream file = new System.IO.FileStream (fname, FileMode.Open, FileAccess.Read))
            {
                m_fwData = new byte [file.Length];
                file.Read(m_fwData, 0, m_fwData.Length);
                res = m_fwData.Length;
            }
            
            file_crc = Crc16(crc, m_fwData, m_fwData.Length);

            return res;
        }
        
        public void SetProgressCallBack (FWUploader.D_UpdateProgress dpcb)
        {
            d_progressCallBack = dpcb;
        }

        /// <summary>
        /// Returns up to block_size bytes starting at offset and advances offset by that length. It
        /// returns null when nothing is loaded or all data has been taken. Example with a 500-byte
        /// file and size 235: bytes 0–234, then 235–469, then 470–499, then null.
        /// </summary>
        public byte [] getNextBlock (int block_size)
        {
            if (m_fwData == null || offset >= m_fwData.Length)
                return null;

            int msize;

            if (offset + block_size > m_fwData.Length)
            {
                msize = m_fwData.Length - offset;
            }
            else
            {
                msize = block_size;
            }

            byte[] data = new byte[msize];

            for (int i = 0; i < msize; i++)
            {
                data[i] = m_fwData[offset + i];
            }

            offset += msize;

            return data;
        }

        /// <summary>
        /// Takes the device's reply and returns the next message, or null when nothing is to be
        /// sent. In state 1, only a reply with function 0x3D and Msg[7] equal to 0 counts as an
        /// acknowledgment; any other reply throws FWFileUploaderException.
        /// </summary>
        public DraviZa.PCMsg SendBlock(DraviZa.PCMsg msg)
        {
            DraviZa.PCMsg sndMsg = null;
            byte[] data = null;
            int coeff = 0;
            string stepInfo;

            if (upload_state == 1)
            {
                if (msg.Fnc == 0x3D && msg.Msg[7] == 0x00)
                {
                    sndMsg = new DraviZa.PCMsg (0x3D, 0x01);
                    sndMsg.Addr = 1;
                    
                    data = getNextBlock (235);

                    if (data != null)
                    {
                        sndMsg.AppendData ((byte) 0x04);
                        // getNextBlock has already advanced offset, so offset minus the chunk
                        // length is where this chunk starts.
                        sndMsg.AppendData (offset - data.Length);
                        sndMsg.AppendData ((byte) 0x00);
                        sndMsg.AppendData (data);

                        // Percentage is computed in long so offset*100 cannot overflow; 470 of
                        // 1000 bytes gives 47. Later stages report 101.
                        coeff = (int) (offset *100L / m_fwData.Length);

                        if (coeff > 100)
                            coeff = 100;
                        
                        if (coeff < 0)
                            coeff = 0;

                        ++m_packet_count;

                        stepInfo = "Packets processed: " + m_packet_count.ToString();
                    }
                    else
                    {
                        // With no data left, message 0x05 ends the write and the state moves to 2.
                        sndMsg.AppendData ((byte) 0x05);
                        sndMsg.AppendData (0);
                        sndMsg.AppendData ((byte) 0x00);

                        upload_state = 2;

                        coeff = 101;

                        stepInfo = "Upload done!";
                    }

                    sndMsg.SetCRC();

                    if (d_progressCallBack != null)
                    {
                        d_progressCallBack (coeff, stepInfo);
                    }
                }
                else
                {
                    throw new FWFileUploaderException ("Upload failed!");
                }
            }
            else if (upload_state == 2)
            {
                // After the end-of-write message, the next reply only marks the upload finished
                // and no message is returned.
                upload_state = 4;
                coeff = 101;
                stepInfo = "Finished!";
                if (d_progressCallBack != null)
                {
                    d_progressCallBack (coeff, stepInfo);
                }
            }
            else if (upload_state == 3)
            {

                // A reply status of 0x6A gets a 0x06 message carrying the file CRC after a 200 ms
                // pause, and the state stays 3. Any other reply ends the upload, with status 0
                // reported as "Finished!".
                if (msg.Fnc == 0x3D && msg.Msg[7] == 0x6A)
                {
                    System.Threading.Thread.Sleep (200);
                    sndMsg = new DraviZa.PCMsg (0x3D, 0x01);
                    sndMsg.Addr = 1;
                    sndMsg.AppendData ((byte) 0x06);
                    sndMsg.AppendData (0);
                    sndMsg.AppendData ((byte) 0x00);
                    sndMsg.AppendData ((short) file_crc);
                    sndMsg.SetCRC();

                    upload_state = 3;

                    coeff = 101;
                    stepInfo = "Verification in progress!";
                    
                    if (d_progressCallBack != null)
                    {
                        d_progressCallBack (coeff, stepInfo);
                    }
                }
                else
                {
                    upload_state = 4;
                    coeff = 101;
                    if (msg.Msg[7] == 0x00)
                    {
                        stepInfo = "Finished!";
                    }
                    else
                    {
                        stepInfo = "Finished with fail!";
                    }

                    if (d_progressCallBack != null)
                    {
                        d_progressCallBack (coeff, stepInfo);
                    }
                }
            }

            return sndMsg;
        }

        /// <summary>
        /// Builds the first message, containing command byte 0x01, a zero offset, a zero byte and
        /// the ASCII file name. It enters state 1 so that SendBlock accepts the reply.
        /// </summary>
        public DraviZa.PCMsg InitSend ()
        {
            DraviZa.PCMsg sndMsg = new DraviZa.PCMsg (0x3D, 0x01);
            sndMsg.Addr = 1;
            
            sndMsg.AppendData ((byte) 0x01);
            sndMsg.AppendData (0);
            sndMsg.AppendData ((byte) 0x00);
            
            byte[] upd_file = Encoding.ASCII.GetBytes ("FW00UPD0.GCC");

            sndMsg.AppendData (upd_file);
            
            sndMsg.SetCRC();

            upload_state = 1;

            return sndMsg;
        }

        /// <summary>
        /// The 12-byte name fills bytes 22–33 and is followed by zeros in bytes 34–37; bytes 6–21
        /// keep their previous contents.
        /// </summary>
        public byte[] InitSendFU()
        {
            byte[] upd_file = Encoding.ASCII.GetBytes("FW00UPD0.GCC");
            m_transfer_block[0] = 0x01;	// 01 = inicializace zapisu
            // ostatni pozadovane registry: offset, size
            m_transfer_block[1] = 0x00;
            m_transfer_block[2] = 0x00;
            m_transfer_block[3] = 0x00;
            m_transfer_block[4] = 0x00;
            m_transfer_block[5] = 0x00;
            // vlastni obsah se musi priradit zde presne od pozice 22
            int i;
            for (i = 0; i < upd_file.Length; i++)
                m_transfer_block[22 + i] = upd_file[i];
            // doplneni pomoci crc prenesenych dat ( 4 byte=32bit )
            m_transfer_block[22 + i] = 0x00;
            m_transfer_block[22 + i + 1] = 0x00;
            m_transfer_block[22 + i + 2] = 0x00;
            m_transfer_block[22 + i + 3] = 0x00;

            upload_state = 1;
            return m_transfer_block;
        }

        /// <summary>
        /// Here an acknowledgment is a zero at inData[10]. Chunks are 1152 bytes, which fit the
        /// 1280-byte buffer after its 22-byte header.
        /// </summary>
        public byte[] SendBlockFU(byte[] inData)
        {
            byte[] data = null;
            int coeff = 0;
            string stepInfo;
            int i;

            if (upload_state == 1)
            {
                if (inData[10] == 0x00)
                {
                    // obsluha fw updatu
                    data = getNextBlock(1152);

                    if (data != null)
                    {
                        m_transfer_block[0] = 0x04;	// 04 = postup zapisu
                        // Offset and length are stored big-endian in four bytes each. For the
                        // second 1152-byte chunk, both are 1152, stored as 00 00 04 80.
                        m_transfer_block[1] = (byte)(((offset - data.Length) >> 24) & 0xff);	// offset
                        m_transfer_block[2] = (byte)(((offset - data.Length) >> 16) & 0xff);	// offset
                        m_transfer_block[3] = (byte)(((offset - data.Length) >> 8) & 0xff);	// offset
                        m_transfer_block[4] = (byte)((offset - data.Length) & 0xff);
                        m_transfer_block[5] = (byte)((data.Length >> 24) & 0xff);		// pocet Byte dat v bloku
                        m_transfer_block[6] = (byte)((data.Length >> 16) & 0xff);		// pocet Byte dat v bloku
                        m_transfer_block[7] = (byte)((data.Length >> 8) & 0xff);		// pocet Byte dat v bloku
                        m_transfer_block[8] = (byte)(data.Length & 0xff);		// pocet Byte dat v bloku

                        for (i = 0; i < data.Length; i++)
                            m_transfer_block[22 + i] = data[i];
                        coeff = (int)(offset * 100L / m_fwData.Length);

                        if (coeff > 100)
                            coeff = 100;
                        
                        if (coeff < 0)
                            coeff = 0;

                        ++m_packet_count;

                        stepInfo = "Packets processed: " + m_packet_count.ToString();
                    }
                    else
                    {
                        m_transfer_block[0] = 0x05;	// 05 = konec zapisu
                        m_transfer_block[1] = 0x00;	// offset
                        m_transfer_block[2] = 0x00;	// offset
                        m_transfer_block[3] = 0x00;	// offset
                        m_transfer_block[4] = 0x00;	// offset
                        m_transfer_block[5] = 0x00;	// pocet Byte dat v bloku
                        m_transfer_block[6] = 0x00;
                        m_transfer_block[7] = 0x00;
                        m_transfer_block[8] = 0x00;

                        upload_state = 2;

                        coeff = 101;

                        stepInfo = "Upload done!";
                    }

                    if (d_progressCallBack != null)
                    {
                        d_progressCallBack(coeff, stepInfo);
                    }
                    return m_transfer_block;
                }
                else
                {
                    throw new FWFileUploaderException("Upload failed!");
                }
            }
            else if (upload_state == 2)
            {
                // Raises UploadEndEvent with success and type "GCC"; like every state except 1,
                // this branch returns null.
                upload_state = 4;
                coeff = 101;
                stepInfo = "Finished!";
                if (d_progressCallBack != null)
                {
                    d_progressCallBack(coeff, stepInfo);
                }

                UploadEndEventArgs args = new UploadEndEventArgs ("Updated succesfully!", true, "GCC");

                UploadEndEvent (this, args);	
           }
            return null;
        }
    }

    /// <summary>
    /// Thrown by SendBlock and SendBlockFU when a reply in state 1 is not an acknowledgment.
    /// </summary>
    class FWFileUploaderException : Exception
    {
        public FWFileUploaderException ()
        {
        }

        public FWFileUploaderException (string messageStr)
            : base (messageStr)
        {
        }
    }
}
