/*
 * A WPF settings window that loads values from a clsSettings instance into its controls and writes
 * each user change back into that instance's xdoc XML tree. Each change is saved at once with
 * SaveSettings. The selected comboBox entry picks which channel's Element_CAN the shift checkbox
 * reads and writes. The cut-enable checkbox decides whether the eight per-channel cut checkboxes
 * are shown and usable, both at load and whenever it is clicked.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace CANcutter
{
    /// <summary>
    /// Логика взаимодействия для windowSettings.xaml
    /// </summary>
    public partial class windowSettings : Window
    {
        /// <summary>
        /// One settings object per window; every handler edits its xdoc and then calls its
        /// SaveSettings, so all edits go through this instance.
        /// </summary>
        private clsSettings clsSettings = new clsSettings();
        public windowSettings()
        {
            InitializeComponent();

            // "X4" gives four uppercase hex digits with leading zeros, e.g. 26 becomes "001A",
            // matching the hex-only input the text box accepts.
            txtBoxTimeMessageID.Text = clsSettings.IDTimeMess.ToString("X4");
            // SelectedIndex is used directly as the LShift3 index, so combo entry order must match
            // the LShift3 order.
            chBShift3bit.IsChecked = clsSettings.LShift3[comboBox.SelectedIndex];
            chbOBJidConvert.IsChecked = clsSettings.convert_OBJ_ID;
            chbEnableCutCAN.IsChecked = clsSettings.enable_cut;

            chbCutCAN1.IsChecked = clsSettings.Cut[0];
            chbCutCAN2.IsChecked = clsSettings.Cut[1];
            chbCutCAN3.IsChecked = clsSettings.Cut[2];
            chbCutCAN4.IsChecked = clsSettings.Cut[3];
            chbCutCAN5.IsChecked = clsSettings.Cut[4];
            chbCutCAN6.IsChecked = clsSettings.Cut[5];
            chbCutCAN7.IsChecked = clsSettings.Cut[6];
            chbCutCAN8.IsChecked = clsSettings.Cut[7];

            // Visibility and IsEnabled are set together so hidden cut checkboxes cannot take input
            // either; the same block runs again in chbEnableCutCAN_Click.
            if (chbEnableCutCAN.IsChecked.Value == true)
            {
                lblSelectCAN.Visibility = Visibility.Visible;
                chbCutCAN1.Visibility = Visibility.Visible;
                chbCutCAN2.Visibility = Visibility.Visible;
                chbCutCAN3.Visibility = Visibility.Visible;
                chbCutCAN4.Visibility = Visibility.Visible;
                chbCutCAN5.Visibility = Visibility.Visible;
                chbCutCAN6.Visibility = Visibility.Visible;
                chbCutCAN7.Visibility = Visibility.Visible;
                chbCutCAN8.Visibility = Visibility.Visible;

                lblSelectCAN.IsEnabled = true;
                chbCutCAN1.IsEnabled = true;
                chbCutCAN2.IsEnabled = true;
                chbCutCAN3.IsEnabled = true;
                chbCutCAN4.IsEnabled = true;
                chbCutCAN5.IsEnabled = true;
                chbCutCAN6.IsEnabled = true;
                chbCutCAN7.IsEnabled = true;
                chbCutCAN8.IsEnabled = true;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the controls' layout space, so the window does
                // not resize when cutting is toggled.
                lblSelectCAN.Visibility = Visibility.Hidden;
                chbCutCAN1.Visibility = Visibility.Hidden;
                chbCutCAN2.Visibility = Visibility.Hidden;
                chbCutCAN3.Visibility = Visibility.Hidden;
                chbCutCAN4.Visibility = Visibility.Hidden;
                chbCutCAN5.Visibility = Visibility.Hidden;
                chbCutCAN6.Visibility = Visibility.Hidden;
                chbCutCAN7.Visibility = Visibility.Hidden;
                chbCutCAN8.Visibility = Visibility.Hidden;

                lblSelectCAN.IsEnabled = false;
                chbCutCAN1.IsEnabled = false;
                chbCutCAN2.IsEnabled = false;
                chbCutCAN3.IsEnabled = false;
                chbCutCAN4.IsEnabled = false;
                chbCutCAN5.IsEnabled = false;
                chbCutCAN6.IsEnabled = false;
                chbCutCAN7.IsEnabled = false;
                chbCutCAN8.IsEnabled = false;
            }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before these controls exist, so the null checks avoid a crash at load.
            if (chBShift3bit != null)
                chBShift3bit.IsChecked = clsSettings.LShift3[comboBox.SelectedIndex];
            if (txtBoxTimeMessageID != null)
                txtBoxTimeMessageID.Text = clsSettings.IDTimeMess.ToString("X4");
        }

        private void txtBoxTimeMessageID_KeyUp(object sender, KeyEventArgs e)
        {
            // The same ID_TimeMess text is written into every Element_CAN, so all channels share
            // one time message ID.
            foreach (XElement element in clsSettings.xdoc.Element("Table").Elements("Element_CAN"))
            {
                element.Element("ID_TimeMess").Value = txtBoxTimeMessageID.Text;
            }

            // Saving on each key release stores partial text as it is typed, e.g. typing "1A"
            // saves "1" and then "1A".
            clsSettings.SaveSettings();
        }

        private void chBShift3bit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (XElement element in clsSettings.xdoc.Element("Table").Elements("Element_CAN"))
            {
                // comboBox.Text is the selected item's content, such as "CAN1", which names the
                // Element_CAN whose CAN text is "1".
                if ("CAN" + element.Element("CAN").Value == comboBox.Text)
                {
                    // bool? ToString writes "True" or "False" into the XML for the selected
                    // channel only.
                    element.Element("LShift-3").Value = chBShift3bit.IsChecked.ToString();
                }
            }
            clsSettings.SaveSettings();
        }

        private void chbOBJidConvert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // First() throws InvalidOperationException if the XML has no convert_OBJ_ID under
            // Element_Converter.
            clsSettings.xdoc.Element("Table").Elements("Element_Converter").Elements("convert_OBJ_ID").First().Value = chbOBJidConvert.IsChecked.ToString();
            clsSettings.SaveSettings();
        }

        /// <summary>
        /// Matches one or more non-hex characters, so any input containing such a character is
        /// rejected as a whole.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9a-fA-F]+"); //regex that matches disallowed text
        private void txtBoxTimeMessageID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true stops the typed text from reaching the box, e.g. "g" matches
            // the regex and is dropped, while "F" is inserted.
            e.Handled = !IsTextAllowed(e.Text);
        }
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        private void chbEnableCutCAN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag is saved before the controls are updated, so the stored value follows the
            // click even though the visibility logic comes after it.
            clsSettings.xdoc.Element("Table").Elements("Element_Cut").Elements("Enable_CAN_cut").First().Value = chbEnableCutCAN.IsChecked.ToString();
            clsSettings.SaveSettings();

            if (chbEnableCutCAN.IsChecked.Value == true)
            {
                lblSelectCAN.Visibility = Visibility.Visible;
                chbCutCAN1.Visibility = Visibility.Visible;
                chbCutCAN2.Visibility = Visibility.Visible;
                chbCutCAN3.Visibility = Visibility.Visible;
                chbCutCAN4.Visibility = Visibility.Visible;
                chbCutCAN5.Visibility = Visibility.Visible;
                chbCutCAN6.Visibility = Visibility.Visible;
                chbCutCAN7.Visibility = Visibility.Visible;
                chbCutCAN8.Visibility = Visibility.Visible;

                lblSelectCAN.IsEnabled = true;
                chbCutCAN1.IsEnabled = true;
                chbCutCAN2.IsEnabled = true;
                chbCutCAN3.IsEnabled = true;
                chbCutCAN4.IsEnabled = true;
                chbCutCAN5.IsEnabled = true;
                chbCutCAN6.IsEnabled = true;
                chbCutCAN7.IsEnabled = true;
                chbCutCAN8.IsEnabled = true;
            }
            else
            {
                lblSelectCAN.Visibility = Visibility.Hidden;
                chbCutCAN1.Visibility = Visibility.Hidden;
                chbCutCAN2.Visibility = Visibility.Hidden;
                chbCutCAN3.Visibility = Visibility.Hidden;
                chbCutCAN4.Visibility = Visibility.Hidden;
                chbCutCAN5.Visibility = Visibility.Hidden;
                chbCutCAN6.Visibility = Visibility.Hidden;
                chbCutCAN7.Visibility = Visibility.Hidden;
                chbCutCAN8.Visibility = Visibility.Hidden;

                lblSelectCAN.IsEnabled = false;
                chbCutCAN1.IsEnabled = false;
                chbCutCAN2.IsEnabled = false;
                chbCutCAN3.IsEnabled = false;
                chbCutCAN4.IsEnabled = false;
                chbCutCAN5.IsEnabled = false;
                chbCutCAN6.IsEnabled = false;
                chbCutCAN7.IsEnabled = false;
                chbCutCAN8.IsEnabled = false;
            }
        }

        private void chbCutCAN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // One handler serves all eight cut checkboxes, and the sender identifies which one was
            // clicked.
            var chbCutCAN = sender as CheckBox;

            foreach (XElement element in clsSettings.xdoc.Element("Table").Elements("Element_CAN"))
            {
                // The checkbox Tag, not its Content, is the key matched against the CAN element,
                // so a renamed checkbox label does not change which channel is written. Tag
                // "CAN1" names the Element_CAN whose CAN text is "1".
                if ("CAN" + element.Element("CAN").Value == chbCutCAN.Tag.ToString())
                {
                    // Writes "True" or "False" into the Cut element of the matching channel; if no
                    // CAN text matches the Tag, nothing changes, but the document is still saved.
                    element.Element("Cut").Value = chbCutCAN.IsChecked.ToString();
                }
            }
            

            // Saved once after the loop rather than per element, so one click produces one write.
            clsSettings.SaveSettings();
        }
    }
}
