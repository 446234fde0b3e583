/*
 * Checks clsCANFile against hand-built records, with each test starting from the default settings
 * in a fresh folder. Record and Clock assemble records with a valid CRC. The tests then pin the
 * CRC check value, the lines and tallies that ByteToStr produces for a mixed chunk, and the ID
 * shift switched by convert_OBJ_ID.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace CANcutter.Tests
{
    public class clsCANFileTests : SettingsFolder
    {
        /// <summary>
        /// Splitting with this keeps the empty string after the last line break, which is why the
        /// expected lines end with an empty entry.
        /// </summary>
        static readonly string[] NewLine = { Environment.NewLine };

        /// <summary>
        /// One 16-byte record: channel bits 16..17, header bit 15, DLC in the high nibble of
        /// byte 3, the ID word, the data, and byte 0 the CRC of bytes 1..15.
        /// </summary>
        static byte[] Record(uint channelBits, bool bit15, uint idWord, int dlc, params byte[] data)
        {
            byte[] record = new byte[16];
            // On a little-endian machine the DLC shifted to bit 28 lands in the high nibble of
            // byte 3; more than 8 data bytes make CopyTo throw.
            BitConverter.GetBytes(channelBits << 16 | (bit15 ? 0x8000u : 0) | (uint)dlc << 28).CopyTo(record, 0);
            BitConverter.GetBytes(idWord).CopyTo(record, 4);
            data.CopyTo(record, 8);
            // This is set last because byte 0 lies outside the CRC span and the header copy above
            // wrote over it.
            record[0] = new clsCANFile().CalculateCRC8_TAB(ref record, 0, 1, 15);
            return record;
        }

        static byte[] Clock(byte second)
        {
            // Bit 29 marks Tx, and the low 16 bits 0x5F9A match the default clock ID.
            return Record(1, false, 0x20005F9A, 8, 0, second, 0x01, 0x10, 0, 0x13, 0x12, 0x26);
        }

        [Fact]
        public void CRC8_gives_the_check_value()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x37, new clsCANFile().CalculateCRC8_TAB(ref data, 0, 0, 9));
        }

        [Fact]
        public void ByteToStr_writes_good_frames_and_counts_the_rest()
        {
            byte[] badCRC = Record(1, false, 0x124, 8, 1, 2, 3, 4, 5, 6, 7, 8);
            badCRC[0] ^= 0xFF;
            // The bad-CRC record and the DLC-9 record are only counted, and the final 8 zero bytes
            // are skipped, which leaves five lines. The last record has channel bits 2 plus bit 15
            // and an extended Tx ID, so it is object 7.
            byte[] chunk = Record(1, false, 0x7FF, 2, 0xAA, 0xBB)
                .Concat(Clock(0x00))
                .Concat(Record(1, false, 0x123, 8, 0, 1, 2, 3, 4, 5, 6, 7))
                .Concat(badCRC)
                .Concat(Record(1, false, 0x5F5E100, 9))
                .Concat(Clock(0x01))
                .Concat(Record(2, true, 0xA0000000 | 0x18FEF100, 3, 0x10, 0x20, 0x30))
                .Concat(new byte[8])
                .ToArray();

            clsCANFile clsCANFile = new clsCANFile();
            clsCANFile.Init();
            string[] lines = clsCANFile.ByteToStr(chunk).Split(NewLine, StringSplitOptions.None);

            Assert.Equal(new[]
            {
                "   0.000000 2  7FF             Rx   d 2 AA BB",
                "   0.000000 2  5F9A            Tx   d 8 00 00 01 10 00 13 12 26",
                "   0.000000 2  123             Rx   d 8 00 01 02 03 04 05 06 07",
                "   1.000000 2  5F9A            Tx   d 8 00 01 01 10 00 13 12 26",
                "   1.000000 7  18FEF100x       Tx   d 3 10 20 30",
                "",
            }, lines);
            Assert.Equal(5, clsCANFile.CRC8_counter[0]);
            Assert.Equal(1, clsCANFile.CRC8_counter[1]);
            Assert.Equal(1, clsCANFile.DLCerr_counter);
        }

        [Fact]
        public void ByteToStr_shifts_the_ID_only_with_convert_OBJ_ID()
        {
            // The default settings set LShift-3 on channel 1 and convert_OBJ_ID on.
            byte[] frame = Record(0, false, 0x123, 1, 0x55);
            clsCANFile clsCANFile = new clsCANFile();
            clsCANFile.Init();
            Assert.StartsWith("   0.000000 1  918 ", clsCANFile.ByteToStr(frame));

            clsSettings clsSettings = new clsSettings();
            clsSettings.xdoc.Element("Table").Element("Element_Converter").Element("convert_OBJ_ID").Value = "False";
            clsSettings.SaveSettings();
            clsCANFile.Init();
            Assert.StartsWith("   0.000000 1  123 ", clsCANFile.ByteToStr(frame));
        }
    }
}
