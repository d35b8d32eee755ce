/*
 * Turns a byte stream into a PCMsg one byte at a time with a state machine whose state survives
 * between parse calls, so a frame may arrive split over several calls. It waits for a 0xFF header,
 * then reads the length, the five field bytes, any data and the checksum, and marks the message
 * valid when VerifyMsg passes. After the checksum it stays in a finished state and ignores further
 * input until unblock or reset.
 */
using System;

namespace DraviZa
{
    public class PCMsgReceiver
    {
        PCMsg m_message;
        private int state;
        int dataLen;
        /// <summary>
        /// Counts bytes dropped while waiting for a header.
        /// </summary>
        private long skipped = 0;

        public PCMsg Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        public bool IsValid
        {
            get { return m_message.Valid == 1; }
        }

        public void parse(byte[] data, int count)
        {
            if (m_message == null)
                return;

            int i = 0;
            while(i < count)
            {
                if(state == 0)
                {
                    if(data[i] == 0xFF)
                    {
                        m_message.TimeStamp = System.DateTime.Now;
                        state = 1;
                    }
                    else skipped++;
                }
                else if (state == 1)
                {
                    // The Len setter sizes the data area, which AddData in state 7 then fills
                    // through the message's own cursor.
                    m_message.Len = data[i];
                    dataLen = m_message.Len - 8;
                    if (dataLen < 0) 
                        state = 0;
                    else state = 2;
                }
                else if (state == 2)
                {
                    // Setters drop out-of-range bytes, leaving that field's prior value.
                    m_message.Addr = data[i];
                    state = 3;
                }
                else if (state == 3)
                {
                    m_message.Id = data[i];
                    state = 4;
                }
                else if (state == 4)
                {
                    m_message.Stat = data[i];
                    state = 5;
                }
                else if (state == 5)
                {
                    m_message.Frame = data[i];
                    state = 6;
                }
                else if (state == 6)
                {
                    m_message.Fnc = data[i];
                    // With length 8 there are no data bytes, so the checksum comes next.
                    if (dataLen > 0)
                    {
                        state = 7;
                    }
                    else
                    {
                        state = 8;
                    }
                }
                else if (state == 7)
                {
                    m_message.AddData(data[i]);
                    if (--dataLen == 0)
                    {
                        state = 8;
                    }
                }
                else if (state == 8)
                {
                    m_message.Crc = data[i];
                    state = 9;
                    // Just finished the specific function message, so check if message is valid
                    if (m_message.VerifyMsg())
                    {
                        // Valid is cleared only by initMSG, so a reused message needs reset
                        // between frames.
                        m_message.Valid = 1;
                    }
                }
                i++;
            }
        }

        // forces parser to get in waiting state
        public void unblock()
        { 
            // Only the state is cleared; the message keeps its fields, data cursor and valid flag.
            state = 0;
        }

        // resets PCMsg message
        public void reset()
        {
            m_message.initMSG();
            this.unblock();
        }
    }
}
