/*
 * Parses one captured line of space-separated hex text into a CaptureMessage. CreateMessage picks
 * the protocol by where the first space falls and passes the whole line to CreateGmlanMessage or
 * CreateClass2Message. It returns null for lines it cannot place, and the two builders can also be
 * called directly.
 */
using System;

namespace VELVIRIO.BES
{
    public class CaptureMessageFactory
    {
        public static CaptureMessage CreateGmlanMessage(string message)
        {
            // Only the first space splits, so "7E8 02 10" gives id "7E8" and data "02 10". A line
            // with no space yields only the id.
            string[] bits = message.Split(new[] {' '}, 2);
            // Any id that is not three characters long is taken as 29-bit.
            BesProtocolType type = bits[0].Length == 3 ? BesProtocolType.Gmlan11 : BesProtocolType.Gmlan29;
            CaptureMessage m;
            if (bits.Length == 2)
            {
                m = new CaptureMessage(type, bits[0], bits[1]);
            }
            else
            {
                m = new CaptureMessage(type, bits[0]);
            }
            return m;
        }

        public static CaptureMessage CreateMessage(string message)
        {
            int firstSpaceIndex = message.IndexOf(' ');
            if (firstSpaceIndex == -1)
                return null;

            // A three-character id means 11-bit GMLAN, eight characters means 29-bit, and two (one
            // byte) means Class 2.
            switch (firstSpaceIndex)
            {
                case 3:
                case 8:
                    return CreateGmlanMessage(message);
                case 2:
                    return CreateClass2Message(message);
            }

            return null;
        }

        public static CaptureMessage CreateClass2Message(string message)
        {
            // The first three fields stay separate, and everything after them, data plus crc,
            // lands in bits[3].
            string[] bits = message.Split(new[] {' '}, 4);
            CaptureMessage m;
            if (bits.Length == 4)
            {
                int idx = bits[3].LastIndexOf(' ');
                string dataBytes = String.Empty;
                string crc = String.Empty;
                // With one trailing byte there is no space: that byte is the crc, and data stays
                // empty.
                if (idx > 0)
                {
                    dataBytes = bits[3].Substring(0, idx);
                    crc = bits[3].Substring(idx, bits[3].Length - idx);
                }
                else
                {
                    crc = bits[3];
                }
                m = new CaptureMessage(BesProtocolType.Class2, bits[0], bits[1], bits[2], dataBytes, crc);
            }
            else
            {
                m = new CaptureMessage(BesProtocolType.Class2, bits[0]);
            }
            return m;
        }
    }
}
