/*
 * Frames a byte payload into a packet and checks such packets. PreparePacket computes a 16-bit CRC
 * over the payload and wraps the payload and CRC between 0x01 and 0x04 markers, putting a 0x10
 * before any 0x01, 0x04 or 0x10 byte. DecodePacket reverses the framing and rechecks the CRC.
 * CallbackDelegate only holds a progress delegate.
 */
using System;

namespace BelneVan
{
    class CallbackDelegate
    {
        public FWUploader.D_UpdateProgress dUpdateProgress;

        public
        CallbackDelegate(FWUploader.D_UpdateProgress cup)
        {
            dUpdateProgress = cup;
        }
    }

    class BLPacketTools
    {
        private UInt16
        CalculateCrc(byte[] data, int len)
        {
            uint temp0, index;
            UInt16 crc = 0;
            UInt16[] crc_table = { 0x0000, 0x1021, 0x2042, 0x3063,
     	        0x4084, 0x50A5, 0x60C6, 0x70E7,
		        0x8108, 0x9129, 0xA14A, 0xB16B,
       	        0xC18C, 0xD1AD, 0xE1CE, 0xF1EF, };

            index = 0;
            // Each byte takes two 4-bit steps, high nibble first: the top 4 bits of crc are XORed
            // with the nibble to index the 16-entry table, and crc is shifted left by 4. The CRC
            // starts at 0, so empty input gives 0.
            while (len-- != 0)
            {
                temp0 = (((uint)crc >> 12) ^ ((uint)data[index] >> 4));
                crc = (UInt16)(crc_table[temp0 & 0x0F] ^ (crc << 4));

                temp0 = (((uint)crc >> 12) ^ data[index]);
                crc = (UInt16)(crc_table[temp0 & 0x0F] ^ (crc << 4));
                index++;
            }

            return (crc);
        }

        public int
        PreparePacket(byte[] datain, int lenin, byte[] dataout)
        {
            int j, i;
            ushort crc;

            crc = CalculateCrc(datain, lenin);

            dataout[0] = 0x01;  // Add SOH
            // j starts at 1, past the SOH. In the worst case dataout needs 2*lenin+6 bytes: every
            // payload and CRC byte escaped, plus both markers.
            for (i = 0, j = 1; i < lenin; i++, j++)
            {
                if (datain[i] == 0x01 || datain[i] == 0x04 || datain[i] == 0x10)
                {
                    dataout[j] = 0x10;
                    j++;
                }

                dataout[j] = datain[i];
            }

            byte crcb;
            // The CRC is written low byte first, each byte escaped like the payload.
            crcb = (byte)(crc & 0xFF);
            if (crcb == 0x01 || crcb == 0x04 || crcb == 0x10)
            {
                dataout[j] = 0x10;
                j++;
            }
            dataout[j] = crcb;
            j++;

            crcb = (byte)((crc >> 8) & 0xFF);
            if (crcb == 0x01 || crcb == 0x04 || crcb == 0x10)
            {
                dataout[j] = 0x10;
                j++;
            }
            dataout[j] = crcb;
            j++;

            dataout[j] = 0x04;
            j++;

            return (j);  // return length of packet
        }

        public bool
        DecodePacket(byte[] datain, int lenin, byte[] dataout)
        {
            if (datain[0] != 0x01 || datain[lenin - 1] != 0x04)
            {
                return (false);
            }

            int j, i;

            // After a 0x10 the next byte is copied as is, so escaped markers survive. When the
            // loop ends, i is the unescaped length: the payload plus two CRC bytes.
            for (i = 0, j = 1; j < lenin - 1; i++, j++)
            {
                if (datain[j] == 0x10)
                {
                    j++;
                }
                dataout[i] = datain[j];
            }

            ushort crc;
            crc = CalculateCrc(dataout, i - 2);
            // The low CRC byte is at i-2 and the high byte at i-1, matching PreparePacket's order.
            if (crc != ((dataout[i - 1] << 8) | dataout[i - 2]))
            {
                return (false);
            }

            return (true);
        }
    }
}
