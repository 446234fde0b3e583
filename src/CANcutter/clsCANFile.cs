/*
 * Turns raw 16-byte CAN log records into ASC text lines and keeps tallies of the good and rejected
 * records. Init clears the tallies and the clock count, then reloads the settings that give the
 * clock-message ID and the per-channel ID shift. ByteToStr then checks each record's CRC with the
 * table that the static constructor builds. The tallies and the clock count carry over between
 * ByteToStr calls until Init runs again, so a file can be fed in chunks.
 */
using System;
using System.Globalization;
using System.Text;

namespace CANcutter
{
    class clsCANFile
    {
        /// <summary>
        /// Index 0 counts records that pass both the CRC and DLC checks; index 1 counts CRC
        /// failures.
        /// </summary>
        public long[] CRC8_counter = new long[2];
        public long DLCerr_counter;
        clsSettings clsSettings = new clsSettings();
        /// <summary>
        /// The number of clock messages seen since Init; the time of a frame is one second less.
        /// </summary>
        int sec = 0;
        static byte[] CRC8_table = new byte[256];

        static clsCANFile()
        {
            // CRC-8 with polynomial 0x1D, most significant bit first.
            for (int i = 0; i < 256; i++)
            {
                byte crc = (byte)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x1D : crc << 1);
                }
                CRC8_table[i] = crc;
            }
        }

        public byte CalculateCRC8_TAB(ref byte[] data, byte crc, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                // The start value is a parameter, so a CRC can be continued across calls; the
                // index crc ^ data[i] always stays within 0..255.
                crc = CRC8_table[crc ^ data[i]];
            }
            return crc;
        }

        public void Init()
        {
            CRC8_counter[0] = 0;
            CRC8_counter[1] = 0;
            DLCerr_counter = 0;
            sec = 0;
            clsSettings.LoadSettings();
        }

        /// <summary>
        /// Turns each whole 16-byte record of the chunk into one ASC frame line. Records with a bad
        /// CRC or a DLC over 8 are only counted.
        /// </summary>
        public string ByteToStr(byte[] arr)
        {
            StringBuilder mystr = new StringBuilder();
            // The setting holds the ID shifted left by 3, so the default 0x2FCD0 gives 0x5F9A,
            // which is compared below with the first two bytes of the ID word.
            uint idtimemess = Convert.ToUInt32(clsSettings.IDTimeMess) >> 3;
            // A trailing piece shorter than 16 bytes is skipped and is not counted anywhere.
            for (int i = 0; i + 16 <= arr.Length; i += 16)
            {
                if (arr[i] != CalculateCRC8_TAB(ref arr, 0, i + 1, 15))
                {
                    CRC8_counter[1]++;
                    continue;
                }
                int mdlc = arr[i + 3] >> 4;
                if (mdlc > 8)
                {
                    DLCerr_counter++;
                    continue;
                }
                CRC8_counter[0]++;

                // A clock frame is only recognised with DLC 8; direction, channel and the upper ID
                // bits are not checked.
                if (BitConverter.ToUInt16(arr, i + 4) == idtimemess && mdlc == 8)
                {
                    sec++;
                }

                uint num = BitConverter.ToUInt32(arr, i);
                uint id = BitConverter.ToUInt32(arr, i + 4);
                bool extended = (id >> 31 & 1) != 0;
                string direction = (id >> 29 & 1) == 1 ? "Tx" : "Rx";
                // Bits 16..17 give objects 1..4, and an extended frame with bit 15 set moves to
                // 5..8; for example, bits 2 plus bit 15 give 7.
                int ObjID = (int)((num >> 16) & 3) + 1;
                if (extended && (num >> 15 & 1) == 1)
                {
                    ObjID += 4;
                }

                if (clsSettings.convert_OBJ_ID && clsSettings.LShift3[ObjID - 1])
                {
                    // For example, 0x123 becomes 0x918; bits shifted past bit 31 are dropped.
                    id = (id & 0x1FFFFFFF) << 3;
                }
                else
                {
                    id &= 0x1FFFFFFF;
                }

                // The time is the clock count less one, so frames before the first clock and the
                // first clock itself print 0.000000, and the second clock prints 1.000000.
                mystr.AppendFormat("{0,11} {1}  {2,-15} {3}   d {4}", Math.Max(sec - 1, 0).ToString("0.000000", CultureInfo.InvariantCulture), ObjID,
                    id.ToString("X") + (extended ? "x" : ""), direction, mdlc);
                for (int j = 0; j < mdlc; j++)
                {
                    mystr.Append(" " + arr[i + 8 + j].ToString("X2"));
                }
                mystr.Append(Environment.NewLine);
            }
            return mystr.ToString();
        }
    }
}
