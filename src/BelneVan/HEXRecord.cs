using System;
using System.Text;

namespace BelneVan
{
    /// <summary>
    /// This class holds the HEX record and performs parsing
    /// </summary>
    class HEXRecord
    {
        public UInt32 len;
        public UInt32 type;
        public UInt32 address;
        public UInt32 checksum;
        public byte[] data;

        public HEXRecord()
        {
            data = new byte[32];

            len = 0;
            type = 0;
            address = 0;
            checksum = 0;
        }

        public HEXRecord(string line)
        {
            data = new byte[32];

            len = 0;
            type = 0;
            address = 0;
            checksum = 0;

            Set(line);
        }

        public static HEXRecord
        Parse(string line)
        {
            HEXRecord rec = new HEXRecord();

            // Take the string and put it into HEX struct
            line = line.ToUpper();
            // Fixed offsets into an Intel HEX line: index 0 is the ':' mark, then LL AAAA TT, then
            // the data bytes and the checksum.
            byte[] txt = System.Text.ASCIIEncoding.ASCII.GetBytes(line);

            rec.len = txt2byte(txt[1], txt[2]);
            rec.address = ((UInt32)txt2byte(txt[3], txt[4]) << 8) | txt2byte(txt[5], txt[6]);
            rec.type = txt2byte(txt[7], txt[8]);
            int j = 0;
            // The data array holds 32 bytes, so a record longer than 32 bytes throws
            // IndexOutOfRangeException.
            for (; j < rec.len; j++)
            {
                rec.data[j] = txt2byte(txt[j * 2 + 9], txt[j * 2 + 10]);
            }

            // After the loop j equals len, so the checksum is read from the two characters after
            // the data.
            rec.checksum = txt2byte(txt[j * 2 + 9], txt[j * 2 + 10]);

            return (rec);
        }

        public void Set(string line)
        {
            // Take the string and put it into HEX struct
            line = line.ToUpper();
            byte[] txt = System.Text.ASCIIEncoding.ASCII.GetBytes(line);

            len = txt2byte(txt[1], txt[2]);
            address = ((UInt32)txt2byte(txt[3], txt[4]) << 8) | txt2byte(txt[5], txt[6]);
            type = txt2byte(txt[7], txt[8]);
            int j = 0;
            for (; j < len; j++)
            {
                data[j] = txt2byte(txt[j * 2 + 9], txt[j * 2 + 10]);
            }

            checksum = txt2byte(txt[j * 2 + 9], txt[j * 2 + 10]);
        }

        private static byte txt2byte(byte b1, byte b2)
        {
            byte b;

            if (b1 >= '0' && b1 <= '9')
            {
                b = (byte)(b1 - '0');
            }
            else
            {
                // Hex letters must be upper case, which is why the line is upper-cased before
                // parsing. Other characters give wrong values without any error.
                b = (byte)(b1 - 'A' + 10);
            }

            b <<= 4;

            if (b2 >= '0' && b2 <= '9')
            {
                b |= (byte)(b2 - '0');
            }
            else
            {
                b |= (byte)(b2 - 'A' + 10);
            }

            return (b);
        }

        public int CopyToBuffer(ref byte[] buffer, int from, int maxCount)
        {
            // Needs len + 5 bytes: length, two address bytes, type, the data, and the checksum.
            if (maxCount < len + 5U)
            {
                throw new Exception("HEXRecord: Buffer size is insufficient!");
            }

            buffer[from] = (byte)(len & 0xFF);
            // The address is written high byte first, the same order the HEX text uses.
            buffer[1 + from] = (byte)(address >> 8);
            buffer[2 + from] = (byte)(address & 0xFF);
            buffer[3 + from] = (byte)(type & 0xFF);

            for (int j = 0; j < len; j++)
            {
                buffer[j + 4 + from] = data[j];
            }

            buffer[4 + len + from] = (byte)checksum;

            return ((int)len + 5);
        }


        public override string ToString()
        {
            StringBuilder builder;

            builder = new StringBuilder(":");
            builder.AppendFormat("{0:X2}", (byte)len);

            return (builder.ToString());
        }
    }

    /// <summary>
    /// This class holds the whole HEX file, not the binary data
    /// </summary>
    class HEXFile
    {
        private System.Collections.ArrayList hexLines;

        public void
        LoadHexFile(string hexfname)
        {
            System.IO.StreamReader sr;
            string readline;

            using (sr = new System.IO.StreamReader(hexfname))
            {
                hexLines = new System.Collections.ArrayList();

                // Read first line which is line counter and skip it
                if ((readline = sr.ReadLine()) == null)
                {
                    throw new Exception("Wrong file!");
                }

                // Read and parse all lines
                while ((readline = sr.ReadLine()) != null)
                {
                    // Every remaining line must be a valid record; any other line throws.
                    hexLines.Add(HEXRecord.Parse(readline));
                }
            }
        }

        public int
        Records
        {
            get
            { return (hexLines.Count); }
        }


        /// <summary>
        /// Get the HEXRecord at specific index
        /// </summary>
        public HEXRecord
        GetRecord(int idx)
        {
            return (hexLines[idx] as HEXRecord);
        }


        /// <summary>
        /// Load the whole binary to the memory
        /// </summary>
        /// <param name="fname">Filename with path</param>
        public void
        LoadP1FWFile(string fname)
        {
            using (System.IO.FileStream sr = System.IO.File.OpenRead(fname))
            {
                FWFileHeader fwh = new FWFileHeader();
                byte[] buffer = new byte[1024];

                sr.Read(fwh, 0, fwh.MAXLength);

                // Read the lines into hexLines
                hexLines = new System.Collections.ArrayList();


                // Read written file into HexLines for comparison
                while (sr.Read(buffer, 0, 24) > 0)
                {
                    // Each entry gets its own copy, as the buffer is read into again.
                    hexLines.Add(buffer.Clone());
                }
            }
        }

        public void
        SaveP1FWFile(string fname) 
        { 
        }
    }

    /// <summary>
    /// This class holds the binary data loaded from a HEX file and has functions
    /// to manipulate it.
    /// Can load any size of HEX file as long as memory is available and
    /// the address doesn't go through 16 bit boundary with one command.
    /// Address has to be in increasing order.
    /// </summary>
    class HEXBuffer
    {
        /// <summary>
        /// 512K bytes split into 8192 segments of 64 bytes each, 8192 * 64 = 0x80000.
        /// </summary>
        private const int constBUFFER_SIZE = 0x80000;   // 512K - max supported size
        private const int constSEGMENT_SIZE = 0x40;     // 64
        private const int constSEGMENT_COUNT = 0x2000;  // 8192

        private byte[] m_buffer;
        private byte[] m_segments;

        public
        HEXBuffer(HEXFile hf)
        {
            m_buffer = new byte[constBUFFER_SIZE];
            m_segments = new byte[constSEGMENT_COUNT];

            Convert(hf);
        }

        public int SegmentsNum
        {
            get { return constSEGMENT_COUNT; }
        }

        public int SegmentSize
        {
            get { return constSEGMENT_SIZE; }
        }

        public void
        Convert(HEXFile hf)
        {
            uint address_H = 0;
            uint address = 0;
            uint max_segment = 0;


            for (int i = 0; i < hf.Records; i++)
            {
                HEXRecord rec = hf.GetRecord(i);

                switch (rec.type)
                {
                    case 0x00:
                        // A type 04 record supplies address_H as the high bits, combined with the
                        // record's 16-bit offset. Data at or above 512K is dropped silently.
                        address = address_H | (rec.address & 0xFFFF);

                        for (int j = 0; j < rec.len; j++)
                        {
                            if (address < constBUFFER_SIZE)
                            {
                                // The mark array is indexed in blocks of 0x800 bytes, not in
                                // 64-byte segments. Only the first 256 marks can ever be set.
                                if ((address / 0x800) > max_segment)
                                    max_segment = (address / 0x800);

                                m_segments[address / 0x800] = 1;
                                m_buffer[address++] = rec.data[j];
                            }
                        }

                        break;

                    case 0x04:
                        // Extended linear address: the two data bytes are the upper 16 bits, so
                        // the value is shifted into the high half.
                        address_H = ((uint)rec.data[0] << 24) | ((uint)rec.data[1] << 16);
                        break;

                    case 0x01:
                        // Ignore this command

                        break;
                }
            }
            
        }

        public int
        FillData(ref byte[] buffer, int start_offset, int hex_offset, int count)
        {
            int i = 0;

            // There is no bounds check; the caller must keep both ranges inside the arrays.
            for (; i < count; i++ )
                buffer[start_offset + i] = m_buffer[hex_offset + i];

            return (i);
        }

        public int
        CopySegment(ref byte[] buffer, int start_offset, int segNum)
        {
            if (!(segNum < constSEGMENT_COUNT))
                throw new ArgumentOutOfRangeException("segNum","No such segment exists!");

            int chksum = 0;

            for (int i = 0; i < constSEGMENT_SIZE; i++)
            {
                buffer[start_offset + i] = m_buffer[segNum * constSEGMENT_SIZE + i];
                chksum += buffer[start_offset + i];
            }

            // The checksum is the plain 8-bit sum of the 64 bytes in the segment.
            return (chksum & 0xFF);
        }
    }
}
