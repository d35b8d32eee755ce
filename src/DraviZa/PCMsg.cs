/*
 * Builds, reads and checks frames held in a 256-byte buffer whose fields sit at PWCB offsets: a
 * header, a length byte that counts the whole frame, address, id, status, frame and function
 * bytes, a data area and a trailing checksum. Data are added in one of two ways. Appending grows
 * the length byte and the data count together. Alternatively, Len or AllocDataSpace first sizes
 * the data area, and AddData then fills it through a write cursor, which is how PCMsgReceiver
 * fills a message. CalcCRC, VerifyMsg, Crc and the index readers all take the frame size from the
 * length byte, so it must be set before checksums are computed or data are read.
 */
using System;
using System.Text;

namespace DraviZa
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Sets every element to defaultValue in place, and a null array is left alone instead of
        /// throwing; initMSG uses it to zero the whole buffer before writing the fixed fields.
        /// </summary>
        public static void Init<T>(this T[] array, T defaultValue)
        {
            if (array == null)
                return;

            for (var i = 0; i < array.Length; ++i)
                array[i] = defaultValue;
        }
    }

    public class PCMsg
    {
        private DateTime m_tStamp;

        /// <summary>
        /// Write cursor shared by AddData, which counts it from the start of the data area, and
        /// AddNVData, which counts it from the start of the buffer; only initMSG resets it, and
        /// ToString prints this many raw bytes when the message is not marked valid.
        /// </summary>
        private int m_tmpPos;
        /// <summary>
        /// Number of data bytes, kept equal to the length byte minus 8 by Len, FillData and the
        /// appenders; the checksum byte sits right after them.
        /// </summary>
        private int m_dataCount;
        /// <summary>
        /// Nonzero once a parser has accepted the frame; ToString chooses between field view and
        /// raw bytes on it.
        /// </summary>
        private int m_flagValid;

        private byte[] m_buffer = new byte[256];

        public PCMsg()
        {
            initMSG();
        }

        public PCMsg(byte sFnc)
        {
            initMSG();
            Fnc = sFnc;
        }

        public PCMsg(byte sFnc, byte sStat)
        {
            initMSG();
            Fnc = sFnc;
            Stat = sStat;
        }

        /// <summary>
        /// Hands out the internal buffer itself, not a copy, so writes through the array change
        /// this message; the array is 256 bytes long whatever the frame size, so the length byte
        /// tells how much of it is the frame.
        /// </summary>
        public static implicit operator byte[](PCMsg msg)
        {
            return msg.m_buffer;
        }

        #region Properties
        public byte[] Msg
        {
            get { return m_buffer; }
        }

        public byte[] Data
        {
            get 
            { 
                // The result is 248 bytes long; only the first Len - 8 are copied from the data
                // area and the rest stay zero, so with length 12 four bytes are copied.
                byte[] ret = new byte[248];
                for (int i = 0; i < (m_buffer[(int)PWCB.PWC_LENGTH] - 8); i++)
                { 
                    ret[i] = m_buffer[i + (int)PWCB.PWC_DATA_START];
                }
                return ret;
            }
        }

        public DateTime TimeStamp
        {
            get { return m_tStamp; }
            set { m_tStamp = value; } 
        }

        public int Valid
        {
            get { return m_flagValid; }
            set{ m_flagValid = value; }
        }

        public byte Len
        {
            get { return m_buffer[(int)PWCB.PWC_LENGTH]; }
            set
            {
                // Values below 8 are ignored, since 8 bytes are the fixed part of every frame; a
                // length of 12 sets the data count to 4, which also moves where Crc reads and
                // writes.
                if (value >= 8)
                {
                    m_buffer[(int)PWCB.PWC_LENGTH] = value;
                    m_dataCount = m_buffer[(int)PWCB.PWC_LENGTH] - 8;
                }
            }
        }

        public byte Addr
        {
            get { return m_buffer[(int)PWCB.PWC_ADDRESS]; }
            set 
            {
                // Only 0 to 127 are stored; a larger value leaves the field unchanged.
                if ((value >= 0) && (value < 128))
                    m_buffer[(int)PWCB.PWC_ADDRESS] = value;
            }
        }

        public byte Id
        {
            get { return m_buffer[(int)PWCB.PWC_ID]; }
            set 
            {
                // Same 0 to 127 range as Addr.
                if ((value >= 0) && (value < 128))
                    m_buffer[(int)PWCB.PWC_ID] = value;
            }
        }

        public byte Stat
        {
            get { return m_buffer[(int)PWCB.PWC_STATUS]; }
            set
            {
                // Only 0, 1 and 2 are stored.
                if ((value >= 0) && (value <= 2))
                    m_buffer[(int)PWCB.PWC_STATUS] = value;
            }
        }

        public byte Frame
        { 
            get { return m_buffer[(int)PWCB.PWC_FRAME]; }
            set
            {
                // Only 1 is stored, so the frame byte keeps the 1 that initMSG writes.
                if (value == 1)
                    m_buffer[(int)PWCB.PWC_FRAME] = value; 
            }
        }

        public byte Fnc
        {
            get { return m_buffer[(int)PWCB.PWC_FUNCTION]; }
            set
            {
                if(value >= 0)
                m_buffer[(int)PWCB.PWC_FUNCTION] = value; 
            }
        }

        public byte Crc
        {
            // The checksum has no fixed offset: it follows the m_dataCount data bytes, so Len,
            // FillData or the appenders must set the count before it is read or written.
            get { return m_buffer[m_dataCount + (int)PWCB.PWC_DATA_START]; }
            set
            {
                if (value >= 0)
                    m_buffer[m_dataCount + (int)PWCB.PWC_DATA_START] = value;
            }
        }
        #endregion

        #region Methods
        public void initMSG()
        {
            m_dataCount = 0;
            m_tmpPos = 0;
            m_flagValid = 0;

            // Clear the whole buffer so bytes from an earlier frame cannot show up in the data
            // area or checksum.
            this.m_buffer.Init<byte>(0);

            m_buffer[(int)PWCB.PWC_HEADER] = 0xff;
            // Length 8 means an empty data area, matching m_dataCount 0.
            m_buffer[(int)PWCB.PWC_LENGTH] = 8;
            m_buffer[(int)PWCB.PWC_ID] = 0;
            m_buffer[(int)PWCB.PWC_FRAME] = 1;
        }
        #endregion

        #region Data Management
        public void AppendData(byte val)
        {
            // Each appender stores at the end of the data area and bumps both the data count and
            // the length byte, keeping the two in step.
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = val;
            m_buffer[(int)PWCB.PWC_LENGTH]++;
        }

        public void AppendData(byte[] val)
        {
            for (int i = 0; i < val.Length; i++)
            {
                m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = val[i];
                m_buffer[(int)PWCB.PWC_LENGTH]++;
            }
        }

        public void AppendData(Int16 val)
        {
            // Big-endian: 0x1234 is stored as 0x12 then 0x34.
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val >> 8 & 0xFF);
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val & 0xFF);
            m_buffer[(int)PWCB.PWC_LENGTH] += 2;
        }

        public void AppendData(int val)
        {
            // Big-endian over four bytes: 0x01020304 is stored as 01 02 03 04, the order
            // getLngFromIdx reads back.
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val >> 24 & 0xFF);
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val >> 16 & 0xFF);
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val >> 8 & 0xFF);
            m_buffer[(int)PWCB.PWC_DATA_START + m_dataCount++] = (byte)(val & 0xFF);
            m_buffer[(int)PWCB.PWC_LENGTH] += 4;
        }

        public void AppendStrData(string str, int max_str_len)
        {
            int i;
            byte[] ascii = System.Text.Encoding.ASCII.GetBytes(str);

            // Takes at most max_str_len characters: "HELLO" with a limit of 3 stores "HEL" and
            // grows the length by 3, and no terminating zero is written.
            if (str.Length < max_str_len)
                i = str.Length;
            else
                i = max_str_len;

            Encoding.ASCII.GetBytes(str, 0, i, m_buffer, 7 + m_dataCount);

            m_dataCount += i;
            m_buffer[(int)PWCB.PWC_LENGTH] += (byte)i;
        }

        public void AddData(byte val)
        {
            // Fills space already counted in m_dataCount, as sized by Len or AllocDataSpace; once
            // the cursor reaches the count, further bytes are dropped.
            if (m_tmpPos < m_dataCount)
            {
                m_buffer[(int)PWCB.PWC_DATA_START + m_tmpPos++] = val;
            }
        }

        public void AllocDataSpace(int count)
        {
            // Reserves space without writing bytes: with 10 data bytes, counts 0 to 237 are
            // accepted and anything else is ignored, and the reserved bytes keep whatever the
            // buffer held until AddData or SetData fills them.
            if ((count >= 0) && (count < (248 - m_dataCount)))
            {
                m_buffer[(int)PWCB.PWC_LENGTH] += (byte)count;
                m_dataCount += count;
            }
        }

        public void SetData(byte val, int pos)
        {
            // Positions at or past the data count are ignored.
            if (pos < m_dataCount)
                m_buffer[(int)PWCB.PWC_DATA_START + pos] = val;
        }

        public void SetData(byte[] vals, int start, int count)
        {
            // The whole range must end within the data count, else nothing is written; vals is
            // read from its index 0, not from start.
            if ((start+count) <= m_dataCount)
            {
                for (int i = 0; i < count; i++)
                {
                    m_buffer[(int)PWCB.PWC_DATA_START + start + i] = vals[i];
                }
            }
        }

        public void FillData(byte[] vals, int count)
        {
            // Replaces the data area instead of appending. Length and count are set before the
            // checksum because CalcCRC sums up to the length byte and Crc writes after the data
            // count; count 3 gives length 11 and a checksum right after the third data byte.
            for (int i = 0; i < count; i++)
            {
                m_buffer[(int)PWCB.PWC_DATA_START + i] = vals[i];
            }

            m_buffer[(int)PWCB.PWC_LENGTH] = (byte)(count + 8);
            m_dataCount = count;

            this.Crc = this.CalcCRC();
        }

        public int AddNVData(byte[] vals, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Writes raw bytes from the start of the buffer, over header and fields, advancing
                // the cursor that AddData also uses; the return is the room left in the 256-byte
                // buffer, so after 10 bytes it is 246.
                m_buffer[m_tmpPos++] = vals[i];
            }
            return (256 - m_tmpPos);
        }

        public int AddNVData(byte val)
        {
            m_buffer[m_tmpPos++] = val;
            return (256 - m_tmpPos);
        }
        #endregion

        #region CRC Calculation Methods
        public byte CalcCRC()
        {
            int sum = 0;

            // Adds every byte before the checksum, header included: a length byte L covers L - 1
            // bytes, and the sum is taken modulo 256, so bytes adding up to 300 give 44.
            for (int i = 0; i < m_buffer[(int)PWCB.PWC_LENGTH] - 1; i++)
            {
                sum += m_buffer[i];
            }

            return (byte)(sum % 256);
        }

        public void SetCRC()
        {
            this.Crc = this.CalcCRC();
        }
        #endregion

        #region Message Handling

        public bool VerifyMsg()
        {
            // A frame passes only when the stored checksum equals a fresh CalcCRC and the frame
            // byte is 1.
            if ((this.CalcCRC() == this.Crc) && (this.Frame == 0x01))
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region Output Message
        public byte[] getDataFromIdx(int idx)
        {
            // Index 0 refers to the function byte, and Len - 7 bytes from there count as readable;
            // the copy goes into a 248-byte array, and an index at or past that bound returns
            // null.
            byte[] rval = new byte[248];

            if (idx < (m_buffer[(int)PWCB.PWC_LENGTH] - 7))
            {
                for (int i = 0; i < (m_buffer[(int)PWCB.PWC_LENGTH] - 7) - idx; i++)
                {
                    rval[i] = m_buffer[i + (int)PWCB.PWC_FUNCTION + idx];
                }
                return rval;
            }
            else
                return null;
        }

        public int getLngFromIdx(int idx)
        {
            // Needs four readable bytes from idx: with length 16 there are 9, so idx may be 0 to
            // 5. An index out of range returns 0, the same as four stored zero bytes.
            if (idx <= ((m_buffer[(int)PWCB.PWC_LENGTH] - 7) - 4))
            {
                return ((m_buffer[(int)PWCB.PWC_FUNCTION + idx] << 24)
                        | (m_buffer[(int)PWCB.PWC_FUNCTION + idx + 1] << 16)
                        | (m_buffer[(int)PWCB.PWC_FUNCTION + idx + 2] << 8)
                        | (m_buffer[(int)PWCB.PWC_FUNCTION + idx + 3]));
            }
            else
                return 0;
        }

        public int getIntFromIdx(int idx)
        {
            // Same bounds rule with two bytes, so the largest index is Len - 9.
            if (idx <= ((m_buffer[(int)PWCB.PWC_LENGTH] - 7) - 2))
            {
                return ((m_buffer[(int)PWCB.PWC_FUNCTION + idx] << 8)
                        | (m_buffer[(int)PWCB.PWC_FUNCTION + idx + 1]));
            }
            else
                return 0;
        }

        public byte getByteFromIdx(int idx)
        {
            // Returns 0 past the readable bytes, so the string readers get zero characters there
            // instead of an exception.
            if (idx <= (m_buffer[(int)PWCB.PWC_LENGTH] - 7) - 1)
            {
                return m_buffer[(int)PWCB.PWC_FUNCTION + idx];
            }
            else
                return 0;
        }

        public string getAlarmStringIdx(int idx)
        {
            StringBuilder buffer = new StringBuilder();

            // Eight slots, 0 to 7, of 16 bytes each; 15 characters are read starting one byte into
            // the slot, so slot 2 reads indices 33 to 47, and bytes past the frame are added as
            // NUL characters.
            if (idx > 7 || idx < 0)
                return null;

            for (int i = 0; i < 15; i++)
            {
                buffer.Append(Convert.ToChar((getByteFromIdx(i + (idx * 16) + 1))));
            }
            return buffer.ToString();
        }

        public string getStringIdx(int idx, int max_len)
        {
            StringBuilder buffer = new StringBuilder();

            // The whole max_len window must lie within the readable bytes, else the result is
            // empty; with length 20 and max_len 10, idx may be 0 to 3, and reading stops early at
            // the first zero byte.
            if (idx <= ((m_buffer[(int)PWCB.PWC_LENGTH] - 7) - max_len))
            {
                byte tmp;
                for (int i = 0; i < max_len; i++)
                {
                    tmp = getByteFromIdx(i + idx);
                    if (tmp == 0)
                    {
                        break;
                    }
                    buffer.Append(Convert.ToChar(tmp));
                }
                return buffer.ToString();
            }
            else
                return "";
        }
        #endregion

        #region Overrides Methods
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder("<");

            buffer.Append(m_tStamp.ToString("yyyy.MM.dd HH:mm:ss.fff") + ">");

            // A valid message is shown field by field with its data bytes in decimal; otherwise
            // the raw bytes written through the shared cursor are listed.
            if (m_flagValid != 0)
            {
                buffer.Append(" ");
                buffer.Append(m_buffer[(int)PWCB.PWC_LENGTH]);
                buffer.Append(" A=");
                buffer.Append(m_buffer[(int)PWCB.PWC_ADDRESS]);
                buffer.Append(" I=");
                buffer.Append(m_buffer[(int)PWCB.PWC_ID]);
                buffer.Append(" s=");
                buffer.Append(m_buffer[(int)PWCB.PWC_STATUS]);
                buffer.Append(" f=");
                buffer.Append(m_buffer[(int)PWCB.PWC_FRAME]);
                buffer.Append(" F=");
                buffer.Append(m_buffer[(int)PWCB.PWC_FUNCTION]);
                buffer.Append(" [");

                for (int i = 0; i < m_dataCount; i++)
                {
                    buffer.Append(m_buffer[i + (int)PWCB.PWC_DATA_START]);
                    if (i < (m_dataCount - 1))
                    {
                        buffer.Append(" ");
                    }
                }
                buffer.Append("] CRC=");
                buffer.Append(Crc);
            }
            else
            {
                for (int i = 0; i < m_tmpPos; i++)
                {
                    buffer.Append(" ");
                    buffer.Append(m_buffer[i]);
                }
            }

            return buffer.ToString();
        }
        #endregion
    }
}
