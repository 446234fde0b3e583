/*
 * Keeps per-channel settings for eight CAN channels and two global switches in an XML file named
 * CCSettings.xml. The file name is a relative path, so it is resolved against the current
 * directory. Constructing the object loads the file at once. When the file is missing, a default
 * file is written and then read back through the same load path, so the fields come from the XML
 * whenever writing succeeds. The loaded document is kept in xdoc, and SaveSettings writes it back
 * and reloads it, so edits made to xdoc reach the fields only after saving.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;

namespace CANcutter
{
    class clsSettings
    {
        /// <summary>
        /// Set only when the file exists at load time; SaveSettings writes this document back as it
        /// is.
        /// </summary>
        public XDocument xdoc;
        public string[] CANstr = new string[] { "1", "2", "3", "4", "5", "6", "7", "8" };
        public int[] CAN = new int[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        /// <summary>
        /// Indexed by channel position 0 to 7, in step with CANstr and Cut; these defaults last
        /// only until LoadSettings reads the file.
        /// </summary>
        public bool[] LShift3 = new bool[] { true, false, false, false, false, false, false, false };
        public int IDTimeMess = 0x2FCD0;
        public bool[] Cut = new bool[] { true, true, true, true, true, true, true, true };
        string filename = "CCSettings.xml";
        public bool convert_OBJ_ID = true;
        public bool enable_cut = false;

        public clsSettings()
        {
            LoadSettings();
        }

        /// <summary>
        /// Returns 1 when the whole document was written and 0 when any exception occurred, in
        /// which case only the message is traced. The ID text "2FCD0" is the hex form of the
        /// IDTimeMess default. The two global switches take the fields' current values, which
        /// bool.ToString writes as "True" or "False".
        /// </summary>
        public int CreateSettingsFile()
        {

            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(filename, xws);
                writer.WriteStartDocument(true);

                writer.WriteStartElement("Table");
                addElement_CAN("1", "true", "2FCD0", "true", writer);
                addElement_CAN("2", "false", "2FCD0", "true", writer);
                addElement_CAN("3", "false", "2FCD0", "true", writer);
                addElement_CAN("4", "false", "2FCD0", "true", writer);
                addElement_CAN("5", "false", "2FCD0", "true", writer);
                addElement_CAN("6", "false", "2FCD0", "true", writer);
                addElement_CAN("7", "false", "2FCD0", "true", writer);
                addElement_CAN("8", "false", "2FCD0", "true", writer);
                writer.WriteStartElement("Element_Converter");
                writer.WriteStartElement("convert_OBJ_ID");
                writer.WriteString(convert_OBJ_ID.ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("Element_Cut");
                writer.WriteStartElement("Enable_CAN_cut");
                writer.WriteString(enable_cut.ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteEndDocument();

                // Closing flushes the writer and releases the file, so the reload that follows in
                // LoadSettings can open it.
                writer.Close();
                return 1;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Writes one channel block; its child names CAN, LShift-3, ID_TimeMess and Cut must match
        /// the names LoadSettings reads.
        /// </summary>
        private void addElement_CAN(string ElCAN, string ElShift, string ElID, string EnCut, XmlWriter writer)
        {
            writer.WriteStartElement("Element_CAN");
            writer.WriteStartElement("CAN");
            writer.WriteString(ElCAN);
            writer.WriteEndElement();
            writer.WriteStartElement("LShift-3");
            writer.WriteString(ElShift);
            writer.WriteEndElement();
            writer.WriteStartElement("ID_TimeMess");
            writer.WriteString(ElID);
            writer.WriteEndElement();
            writer.WriteStartElement("Cut");
            writer.WriteString(EnCut);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void LoadSettings()
        {
            if (System.IO.File.Exists(filename))
            {
                int i = 0;
                xdoc = XDocument.Load(filename);
                // Blocks are matched by position: the i-th Element_CAN is used only when its CAN
                // text equals CANstr[i]. For example, a block with CAN "3" in second place is
                // skipped, and channel 2 keeps its current values.
                foreach (XElement element in xdoc.Element("Table").Elements("Element_CAN"))
                {
                    if (CANstr[i] == element.Element("CAN").Value)
                    {
                        // bool.Parse ignores case, so it accepts both the "true" that
                        // addElement_CAN writes and the "True" that bool.ToString produces.
                        LShift3[i] = bool.Parse(element.Element("LShift-3").Value);
                        Cut[i] = bool.Parse(element.Element("Cut").Value);
                        // Every matching element overwrites this single value, so the last
                        // matching channel's ID wins. Parsed as hex without a prefix, e.g. "1A"
                        // gives 26; text that is not hex, such as an emptied box, keeps the value.
                        int id;
                        if (int.TryParse(element.Element("ID_TimeMess").Value, System.Globalization.NumberStyles.HexNumber, null, out id))
                        {
                            IDTimeMess = id;
                        }
                    }
                    i++;
                }
                // First throws when Element_Converter or its convert_OBJ_ID child is absent.
                convert_OBJ_ID = bool.Parse(xdoc.Element("Table").Elements("Element_Converter").Elements("convert_OBJ_ID").First().Value);
                enable_cut = bool.Parse(xdoc.Element("Table").Elements("Element_Cut").Elements("Enable_CAN_cut").First().Value);
            }
            else
            {
                // Loading recurses only after a successful write; if writing fails, the fields
                // keep their in-code defaults.
                if (CreateSettingsFile() == 1)
                {
                    LoadSettings();
                }
            }
        }

        public void SaveSettings()
        {
            // The reload re-parses the saved text, so the fields follow the document rather than
            // the other way round.
            xdoc.Save(filename);
            LoadSettings();
        }
    }
}
