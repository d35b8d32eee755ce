/*
 * Creates command messages with status 1 and a matching checksum, with or without payload.
 */
namespace DraviZa
{
    public class PCMsgBuilder
    {
        public PCMsg create_command(int addr, int cmd, byte[] data)
        {
            PCMsg ret = new PCMsg();

            // The cast keeps the low byte, and the Addr setter drops results above 127, leaving 0.
            ret.Addr = (byte)addr;
            ret.Fnc = (byte)cmd;
            ret.Stat = 1;

            ret.FillData(data, data.Length);

            return ret;
        }

        public PCMsg create_command(int addr, int cmd)
        {
            PCMsg ret = new PCMsg();

            ret.Addr = (byte)addr;
            ret.Fnc = (byte)cmd;
            ret.Stat = 1;
            ret.Crc = ret.CalcCRC();

            return ret;
        }
    }
}
