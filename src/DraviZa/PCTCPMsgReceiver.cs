namespace DraviZa
{
    public class PCTCPMsgReceiver
    {
        private PCTCPMsg m_tcpmsg;
        private int state = 0;
        private int len = 0;
        private byte id1 = 0, id2 = 0;
        private int c_bytes = 0;

        public PCTCPMsgReceiver(PCTCPMsg msg)
        {
            m_tcpmsg = msg;
        }

        public PCTCPMsg Message
        {
            get { return m_tcpmsg; }
            set { m_tcpmsg = value; }
        }

        // function returns count of used values
        public int parse(byte[] data, int count)
        {
            int rc = 0;
            if (m_tcpmsg == null)
                return count;

            rc = count;

            int i = 0;
            while(i < count)
            {
                rc--;
                if(state == 0)
                {
                    if(data[i] == 0xFE)
                    {
                        state = 1;
                    }
                }
                else if (state == 1)
                {
                    // read bytes
                    len = ((data[i] & 0xFF) << 8);
                    state = 2;
                }
                else if (state == 2)
                {
                    // read bytes
                    len |= (data[i] & 0xFF);
                    // Lengths below the header size, or larger than the buffer, are rejected and
                    // the search restarts at the next 0xFE.
                    if (len < 10 || len > m_tcpmsg.Msg.Length)
                    {
                        len = 0;
                        state = 0;
                    }
                    else
                    {
                        m_tcpmsg.Len = len;
                        state = 3;
                    }
                }
                else if (state == 3)
                {
                    // read id1
                    id1 = data[i];
                    state = 4;
                }
                else if (state == 4)
                {
                    // read id2
                    id2 = data[i];
                    m_tcpmsg.setID((char)id1, (char)id2);
                    state = 5;
                }
                else if (state == 5)
                {
                    m_tcpmsg.State = data[i];
                    state = 6;
                }
                else if(state == 6)
                {
                    // skip four dummy bytes
                    c_bytes++;
                    if (c_bytes >= 4)
                    {
                        c_bytes = 0;
                        state = 7;
                    }
                }
                else if (state == 7)
                {
                    // collect all data bytes
                    m_tcpmsg.setData(data[i], c_bytes++);
                }
                else
                {
                }
                i++;
                // The frame is complete with its last data byte, or with the header when it has
                // none, so the bytes after it are left for the next frame.
                if (state == 7 && c_bytes >= (len - 10))
                {
                    state = 8;
                    c_bytes = 0;
                    // State 8 ignores input until unblock, so the message stays unchanged
                    // while its handler runs.
                    break;
                }
            }
            return rc;
        }

        // forces receiver to set PCTCPMsg message free and getting reseted
        public void unblock()
        {
            state = 0;
            c_bytes = 0;
            len = 0;
            id1 = 0;
            id2 = 0;
        }

        // resets message and forces receiver to set in wait state
        public void reset()
        { 
            m_tcpmsg.init();
            this.unblock();
        }
    }
}
