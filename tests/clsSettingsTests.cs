/*
 * Checks clsSettings in a fresh folder. Construction writes CCSettings.xml with the defaults.
 * Edits made to xdoc the way the settings window makes them, once passed to SaveSettings, show
 * both in the same instance and in a new one reading the saved file.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CANcutter.Tests
{
    public class clsSettingsTests : SettingsFolder
    {
        [Fact]
        public void A_missing_file_is_written_with_the_defaults()
        {
            clsSettings clsSettings = new clsSettings();

            Assert.True(File.Exists("CCSettings.xml"));
            Assert.Equal(0x2FCD0, clsSettings.IDTimeMess);
        }

        [Fact]
        public void An_emptied_ID_box_is_saved_and_keeps_the_clock_ID()
        {
            clsSettings clsSettings = new clsSettings();
            // As the settings window saves the ID box on KeyUp once it is cleared.
            foreach (XElement element in clsSettings.xdoc.Element("Table").Elements("Element_CAN"))
                element.Element("ID_TimeMess").Value = "";
            clsSettings.SaveSettings();

            // The emptied ID keeps the default 0x2FCD0, both in memory and after reloading.
            Assert.Equal(0x2FCD0, clsSettings.IDTimeMess);
            Assert.Equal(0x2FCD0, new clsSettings().IDTimeMess);
        }

        [Fact]
        public void A_channel_named_as_in_the_window_is_saved_and_read_back()
        {
            clsSettings clsSettings = new clsSettings();
            // As the settings window finds the channel for the item or Tag "CAN3".
            XElement element = clsSettings.xdoc.Element("Table").Elements("Element_CAN").Single(e => "CAN" + e.Element("CAN").Value == "CAN3");
            element.Element("LShift-3").Value = true.ToString();
            element.Element("Cut").Value = false.ToString();
            clsSettings.SaveSettings();

            // The defaults have LShift-3 only on channel 1 and Cut on all eight, so the expected
            // arrays differ from them only at index 2.
            bool[] LShift3 = { true, false, true, false, false, false, false, false };
            bool[] Cut = { true, true, false, true, true, true, true, true };
            Assert.Equal(LShift3, clsSettings.LShift3);
            Assert.Equal(Cut, clsSettings.Cut);
            clsSettings reloaded = new clsSettings();
            Assert.Equal(LShift3, reloaded.LShift3);
            Assert.Equal(Cut, reloaded.Cut);
        }
    }
}
