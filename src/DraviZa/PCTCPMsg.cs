/*
 * Holds a frame in a 4098-byte buffer: 0xFE at byte 0, the total length big-endian in bytes 1 and
 * 2, a two-byte ID in bytes 3 and 4, a state byte at 5, four zero bytes at 6 to 9 and data from
 * byte 10. Len counts the 10-byte header too, and every length change rewrites bytes 1 and 2. The
 * byte[] conversion returns the buffer itself, so callers pair it with Len to know how many bytes
 * form the frame.
 */
using System.Text;

namespace DraviZa
{
    public class PCTCPMsg
    { 
        private byte[] m_buffer = new byte[4098];
        private int m_len = 0;

        public PCTCPMsg()
        {
            init();
        }

        public byte[] Msg
        {
            get { return m_buffer; }
        }

        /// <summary>
        /// Setting 300 stores 0x01 and 0x2C; only the low 16 bits reach the buffer, while m_len
        /// keeps the full value.
        /// </summary>
        public int Len
        {
            get { return m_len; }
            set 
            { 
                m_len = value;
                m_buffer[1] = (byte)((m_len & 0xFF00) >> 8);
                m_buffer[2] = (byte)(m_len & 0x00FF);
            }
        }

        public byte State
        {
            get { return m_buffer[5]; }
            set 
            {
                // prepare message for sending, since we are supplier
                if ((value >= 0) && (value <= 2))
                {
                    m_buffer[5] = value;
                }
            }
        }

        public int ID
        {
            // Big-endian, so the ID for 'S', 'W' reads as 0x5357, the same value ID2int('S', 'W')
            // gives.
            get { return ((m_buffer[3] & 0xFF) << 8) | (m_buffer[4] & 0xFF); }
            set 
            {
                setID(value);
            }
        }

        private void updateLength(int len)
        {
            // Adds to m_len rather than setting it, so each call grows the current length.
            m_len += len;
            m_buffer[1] = (byte)((m_len & 0xFF00) >> 8);
            m_buffer[2] = (byte)(m_len & 0x00FF);
        }

        public static implicit operator byte[](PCTCPMsg msg)
        {
            return msg.m_buffer;
        }

        /// <summary>
        /// Construct ID from 2 chars
        /// </summary>
        public static int ID2int(char id1, char id2)
        {
            return ((id1 & 0xFF) << 8) | (id2 & 0xFF);
        }

        /// <summary>
        /// Construct ID from string
        /// </summary>
        public static int ID2int(string sid)
        {
            // Needs at least two characters; a shorter string makes the indexing throw.
            byte id1 = Encoding.ASCII.GetBytes(sid)[0];
            byte id2 = Encoding.ASCII.GetBytes(sid)[1];
            return ((id1 & 0xFF) << 8) | (id2 & 0xFF);
        }

        // prepares tcp message for sending
        // this function has to be called at first after initalization of PCTCPMsg message
        public void init()
        {
            // m_len starts at 0, so a new message ends up with length 10: header only, no data.
            this.updateLength(10);
            m_buffer[0] = 0xFE;
            m_buffer[6] = 0x00;
            m_buffer[7] = 0x00;
            m_buffer[8] = 0x00;
            m_buffer[9] = 0x00;
        }

        // add data to PCTCPMsg with given parameters
        public void addData(byte[] bdt, int len)
        {
            // adding data to message
            for (int i = 0; i < len; i++)
            { 
                // Data always start at byte 10, overwriting earlier data, while the length still
                // grows by len.
                m_buffer[10 + i] = bdt[i];
            }
            // update message length
            updateLength(len);
        }

        public void addData(byte bdt)
        {
            // Writes just past the current end: a fresh message puts the byte at 10 and moves Len
            // to 11.
            int cd = m_len;
            m_buffer[cd++] = bdt;
            updateLength(1);
        }

        public void setData(byte bdt, int pos)
        {
            // pos is bounded by the total length rather than the data count, and by the buffer
            // size.
            if (pos >= 0 && pos < m_len && (10 + pos) < m_buffer.Length)
                m_buffer[10 + pos] = bdt;
        }

        /// <summary>
        /// Sets two byte ID
        /// </summary>
        public void setID(int id)
        {
            // Only the low 16 bits count: 0x15357 is stored as 0x53, 0x57.
            id &= 0xFFFF;
            m_buffer[3] = (byte)((id & 0xFF00) >> 8);
            m_buffer[4] = (byte)(id & 0xFF);
        }

        /// <summary>
        /// Sets two byte ID
        /// </summary>
        public void setID(char id1, char id2)
        {
            m_buffer[3] = (byte)id1;
            m_buffer[4] = (byte)id2;
        }

        /// <summary>
        /// Sets two byte ID in string representation
        /// </summary>
        public void setID(string sid)
        {
            if (sid.Length < 2)
            { 
                return;
            }
            m_buffer[3] = System.Text.Encoding.ASCII.GetBytes(sid)[0];
            m_buffer[4] = System.Text.Encoding.ASCII.GetBytes(sid)[1];  
        }

        public byte[] getData()
        {
            // Clamped to 0 through 4088 bytes; a length of 14 returns a new 4-byte copy of the
            // data.
            int count = m_len - 10;
            if (count < 0)
                count = 0;
            if (count > m_buffer.Length - 10)
                count = m_buffer.Length - 10;
            byte[] ret = new byte[count];
            for(int i = 0;i < count;i++)
            {
                ret[i] = m_buffer[10 + i];
            }
            return ret; 
        }
    }
}
