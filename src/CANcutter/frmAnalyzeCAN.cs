/*
 * Scans a binary CAN log as 16-byte records on a background worker and fills one grid with two
 * kinds of row. Period rows are split wherever consecutive timestamp records are not zero or one
 * second apart, and carry start and end file offsets. Id rows hold each frame id's count and
 * busiest second. The view buttons show one kind at a time by toggling column and row visibility.
 * Buttons stay off until the scan finishes; a selected period row then gives hex offsets to a raw
 * byte copy into a new .CAN file, or to an .asc conversion through clsCANFile on a second worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace CANcutter
{
    public partial class frmAnalyzeCAN : Form
    {
        /// <summary>
        /// Current page of the log, up to mpage bytes; callbackindexing walks it in 16-byte
        /// records.
        /// </summary>
        private byte[] arrtmp;
        /// <summary>
        /// Reader shared by the scan, the cut and the conversion; each of these closes any earlier
        /// instance and opens the file again before use.
        /// </summary>
        private BinaryReader mbr;
        /// <summary>
        /// Timestamp of the last accepted time record; the open period closes when the next one
        /// does not follow it.
        /// </summary>
        private DateTime prevdate;
        /// <summary>
        /// Stays zero until the first valid time record is seen, which opens period row 0.
        /// </summary>
        private int count;
        /// <summary>
        /// Index of the grid row for the period still open.
        /// </summary>
        private int row;
        /// <summary>
        /// File offset of the last time record seen; it becomes a period's end offset when that
        /// period closes.
        /// </summary>
        private long prevoffset;
        /// <summary>
        /// Start and end offsets of the selected period, parsed from the grid's hex cells by the
        /// button handlers.
        /// </summary>
        private long offs;
        private long offe;
        /// <summary>
        /// Latest decoded timestamp; comparemesinsec stamps its log lines with it before it is
        /// replaced.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Moment a cut or conversion started, used for the elapsed seconds shown when it ends.
        /// </summary>
        private DateTime copytime;
        private DateTime periodStartDate;
        private float time;
        private byte[] arrtmp1;
        /// <summary>
        /// Record count of the interval being cut, (offe - offs) / 16.
        /// </summary>
        private long blocksize;
        private long messcount;
        private DateTime logStartDate;
        /// <summary>
        /// Per-id count rows, built off-grid during the scan and added to the grid only once the
        /// whole file has been read.
        /// </summary>
        private Dictionary<uint, DataGridViewRow> idRows = new Dictionary<uint, DataGridViewRow>();

        public string CANfilename = "";
        /// <summary>
        /// Page size for the scan: 262144 bytes, exactly 16384 records, so no record straddles two
        /// pages.
        /// </summary>
        private int mpage = 262144;
        private clsSettings clsSettings = new clsSettings();
        private clsCANFile clsCANFile = new clsCANFile();
        /// <summary>
        /// Time-record id, matched against the low 16 bits of each record's id word; the
        /// constructor replaces this default from settings.
        /// </summary>
        private uint idtimemess = 24508u;
        private int sec = 1;
        public string ASCfilename = "";

        public frmAnalyzeCAN()
        {
            InitializeComponent();
            // The stored setting is shifted right by three bits before it is compared with the raw
            // id field; a setting of 800 gives 100.
            idtimemess = Convert.ToUInt32(this.clsSettings.IDTimeMess) >> 3;
        }

        private void BtnTime_Click(object sender, EventArgs e)
        {
            // Time view: only columns whose header contains "Period" stay visible, which are
            // start, end, both offsets and length.
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                if (column.HeaderText.Contains("Period"))
                    column.Visible = true;
                else
                    column.Visible = false;
            }
            foreach (DataGridViewRow gridRow in dataGridView1.Rows)
            {
                // Id rows have a null start time in cell 2 and are hidden; the last grid row stays
                // visible regardless.
                if (gridRow.Cells[2].Value != null || gridRow.Index == dataGridView1.Rows.Count - 1)
                    gridRow.Visible = true;
                else
                    gridRow.Visible = false;
            }
        }

        private void BtnMess_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                // Message view hides every period column plus the scratch columns 7 and 8, leaving
                // id, count, maximum per second and the log column 9 shown.
                if (column.HeaderText.Contains("Period") || column.Index == 7 || column.Index == 8)
                    column.Visible = false;
                else
                    column.Visible = true;
            }
            foreach (DataGridViewRow gridRow in dataGridView1.Rows)
            {
                gridRow.Visible = true;
            }
        }

        private void FrmAnalyzeCAN_Load(object sender, EventArgs e)
        {
            // The opening view shows only the period columns.
            dataGridView1.Columns[1].Visible = false;
            dataGridView1.Columns[0].Visible = false;
            dataGridView1.Columns[7].Visible = false;
            dataGridView1.Columns[8].Visible = false;
            dataGridView1.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            // The buttons stay off until bgwFindIntervals completes, since they read the period
            // rows the scan fills in.
            btnTime.Enabled = false;
            btnMess.Enabled = false;
            button1.Enabled = false;
            button2.Enabled = false;
            bgwFindIntervals.RunWorkerAsync();
        }

        /// <summary>
        /// Parses the current page record by record: counts every data frame under its id and, from
        /// timestamp records, extends or closes period rows. Layout used here: bytes 0 to 3 are a
        /// header whose byte 3 high nibble is the DLC, bytes 4 to 7 the id word, bytes 8 to 15 the
        /// data.
        /// </summary>
        private void callbackindexing()
        {
            int i = 0;
            while (i <= arrtmp.Length)
            {
                // A tail shorter than 16 bytes, possible only at file end, is ignored.
                if (i + 16 > arrtmp.Length)
                    break;

                int dlc = arrtmp[i + 3] >> 4;
                string direction;
                uint header = BitConverter.ToUInt32(arrtmp, i);
                ushort shortId = BitConverter.ToUInt16(arrtmp, i + 4);
                uint id = BitConverter.ToUInt32(arrtmp, i + 4);
                bool extended = false;
                // Bit 29 of the id word marks a transmitted frame, bit 31 an extended id.
                if ((id >> 29 & 1u) == 1u)
                    direction = "Tx";
                else
                    direction = "Rx";
                if ((id >> 31 & 1u) != 0u)
                    extended = true;
                else
                    extended = false;

                // Channel 1 to 4 comes from header bits 16 and 17; an extended frame with header
                // bit 15 set moves to 5 to 8, so bits 16 and 17 equal to 2 with bit 15 set give
                // channel 7.
                int channel = (int)(header >> 16 & 3u) + 1;
                if (extended && (header >> 15 & 1u) == 1u)
                    channel += 4;

                // Per-channel setting: keep the 29 id bits and shift them left three, so 0x100 is
                // counted as 0x800.
                if (this.clsSettings.LShift3[channel - 1])
                    id = (id & 0x1FFFFFFFu) << 3;
                else
                    id &= 0x1FFFFFFFu;

                // Every frame is counted under its id in a row kept aside until the scan ends. A
                // record with DLC over 8 carries Unix time in its ID word, not an id.
                if (dlc <= 8)
                {
                    DataGridViewRow idRow;
                    if (!idRows.TryGetValue(id, out idRow))
                    {
                        idRow = new DataGridViewRow();
                        idRow.CreateCells(dataGridView1, id.ToString("X"), 0, null, null, "", null, 0, 0);
                        idRows.Add(id, idRow);
                    }
                    idRow.Cells[1].Value = (int)idRow.Cells[1].Value + 1;
                    idRow.Cells[7].Value = (int)idRow.Cells[7].Value + 1;
                }

                // Time records are matched on the raw low 16 bits of the id word, before masking
                // or shifting, and must be Tx with DLC 8.
                if (shortId == idtimemess && dlc == 8 && direction == "Tx")
                {
                    byte[] data = new byte[8];
                    Array.Copy(arrtmp, i + 8, data, 0, 8);
                    // Date fields are packed BCD in the data bytes: year in byte 7, month 6, day
                    // 5, hour 3, minute 2, second 1.
                    byte year = hex_to_byte(data[7]);
                    byte month = hex_to_byte(data[6]);
                    byte day = hex_to_byte(data[5]);
                    // Records with a zero month or day are skipped entirely, before any per-second
                    // check.
                    if (month == 0 || day == 0)
                    {
                        i += 16;
                        continue;
                    }
                    byte hour = hex_to_byte(data[3]);
                    byte minute = hex_to_byte(data[2]);
                    byte second = hex_to_byte(data[1]);
                    try
                    {
                        // Invalid field combinations make the DateTime constructor throw. The
                        // empty catch then drops that record without touching the period state.
                        // The second that ends here is judged first, with its own date.
                        foreach (DataGridViewRow idRow in idRows.Values)
                            comparemesinsec(idRow);
                        date = new DateTime(2000 + year, month, day, hour, minute, second);
                        // The first timestamp of the scan opens period row 0, which is added if
                        // the grid holds no data rows yet and otherwise overwritten.
                        if (count == 0)
                        {
                            count++;
                            prevdate = date;
                            prevoffset = 0L;
                            periodStartDate = date;
                            if (dataGridView1.Rows.Count <= 1)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    // The offset is the record's position in the file: the stream
                                    // sits after the page, so position 524288 with a 262144-byte
                                    // page and i = 32 gives 262176, shown in hex.
                                    dataGridView1.Rows.Add(new object[] { null, null, date.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU")), null, (mbr.BaseStream.Position + i - arrtmp.Length).ToString("X"), null });
                                }));
                            }
                            else
                            {
                                this.Invoke(new Action(() =>
                                {
                                    dataGridView1.Rows[0].Cells[2].Value = date.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU"));
                                    dataGridView1.Rows[0].Cells[4].Value = (mbr.BaseStream.Position + i - arrtmp.Length).ToString("X");
                                }));
                            }
                        }
                        else
                        {
                            // A period continues only when the time steps by one second, or the
                            // timestamp repeats. Any other step closes the current row and starts a
                            // new one.
                            if (date.Subtract(prevdate).TotalSeconds != 1d && !(date == prevdate))
                            {
                                // Closes row `row` at the previous timestamp and offset, moves to
                                // the next row, writes the new start into it and adds one more row
                                // with the same start, so a spare row beyond the open one always
                                // exists.
                                this.Invoke(new Action(() =>
                                {
                                    dataGridView1.Rows[row].Cells[3].Value = prevdate.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU"));
                                    dataGridView1.Rows[row].Cells[5].Value = prevoffset.ToString("X");
                                    TimeSpan length = prevdate.Subtract(periodStartDate);
                                    // A one-second period has zero length and leaves the length
                                    // cell blank.
                                    if (length.TotalSeconds > 0d)
                                        dataGridView1.Rows[row].Cells["colPeriodLength"].Value = length.ToString();
                                    row++;
                                    periodStartDate = date;
                                    dataGridView1.Rows[row].Cells[2].Value = date.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU"));
                                    dataGridView1.Rows[row].Cells[4].Value = (mbr.BaseStream.Position + i - arrtmp.Length).ToString("X");
                                    dataGridView1.Rows.Add(new object[] { null, null, date.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU")), null, (mbr.BaseStream.Position + i - arrtmp.Length).ToString("X"), null });
                                }));
                            }
                            // Repeated or one-second-later timestamps only move the period's end
                            // point forward.
                            prevdate = date;
                            prevoffset = mbr.BaseStream.Position + i - arrtmp.Length;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                i += 16;
            }
        }

        /// <summary>
        /// Closes one id's per-second tally: cell 7 counts frames since the last time record, cell
        /// 6 keeps the highest such count, and cell 9 gains a line with the date and new maximum
        /// whenever the maximum rises above 10. Rows with no id in cell 0, such as period rows, are
        /// skipped. Both counters restart at zero whether or not a new maximum was set.
        /// </summary>
        private void comparemesinsec(DataGridViewRow gridRow)
        {
            if (gridRow.Cells[0].Value == null)
                return;

            if ((int)gridRow.Cells[7].Value > (int)gridRow.Cells[6].Value)
            {
                gridRow.Cells[6].Value = gridRow.Cells[7].Value;
                if (int.Parse(gridRow.Cells[7].Value.ToString()) > 10)
                {
                    DataGridViewCell cell = gridRow.Cells[9];
                    cell.Value = cell.Value?.ToString() + date.ToLongDateString() + date.ToLongTimeString() + " - " + gridRow.Cells[6].Value.ToString() + "\n";
                }
                gridRow.Cells[7].Value = 0;
            }
            gridRow.Cells[7].Value = 0;
            gridRow.Cells[8].Value = 0;
        }

        /// <summary>
        /// Reads a byte as two decimal digits packed in its nibbles: 0x59 gives 5 * 10 + 9 = 59.
        /// </summary>
        private byte hex_to_byte(byte hex)
        {
            return Convert.ToByte(hex / 16 * 10 + hex % 16);
        }

        /// <summary>
        /// Runs on bgwFindIntervals: reads the whole log page by page, then on the UI thread closes
        /// the last period, blanks the spare row, appends the id rows and judges the final second
        /// for every row.
        /// </summary>
        private void startread()
        {
            try
            {
                if (mbr != null)
                    mbr.Close();

                mbr = new BinaryReader(File.Open(CANfilename, FileMode.Open));
                arrtmp = mbr.ReadBytes(mpage);
                while (arrtmp.Length != 0)
                {
                    // Progress is scaled to 0 to 10000 to match the bar's Maximum.
                    bgwFindIntervals.ReportProgress((int)((float)mbr.BaseStream.Position / (float)mbr.BaseStream.Length * 10000f));
                    callbackindexing();
                    arrtmp = mbr.ReadBytes(mpage);
                }
                this.Invoke(new Action(() =>
                {
                    // The last period ends at the last timestamp seen, since no break follows it.
                    dataGridView1.Rows[row].Cells[3].Value = prevdate.ToString("dd MM yyyy HH':'mm':'ss ", CultureInfo.CreateSpecificCulture("ru-RU"));
                    TimeSpan length = prevdate.Subtract(periodStartDate);
                    if (length.TotalSeconds > 0d)
                        dataGridView1.Rows[row].Cells["colPeriodLength"].Value = length.ToString();
                    dataGridView1.Rows[row].Cells[5].Value = prevoffset.ToString("X");
                    // Blank strings rather than null let the buttons reject this row through their
                    // Length > 0 check.
                    dataGridView1.Rows[row + 1].Cells[2].Value = "";
                    dataGridView1.Rows[row + 1].Cells[4].Value = "";
                    foreach (DataGridViewRow idRow in idRows.Values)
                        dataGridView1.Rows.Add(idRow);
                }));
                mbr.Close();
                this.Invoke(new Action(() =>
                {
                    // The last second never meets a following time record, so it is judged here.
                    foreach (DataGridViewRow gridRow in dataGridView1.Rows)
                    {
                        comparemesinsec(gridRow);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any read or parse error ends the scan with its message; the worker still
                // completes and re-enables the buttons.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Settings are reloaded and the time-record id recomputed before converting.
            this.clsSettings.LoadSettings();
            idtimemess = Convert.ToUInt32(this.clsSettings.IDTimeMess) >> 3;
            copytime = DateTime.Now;
            // Only rows with a non-empty start offset in cell 4 qualify; id rows and the spare
            // last row hold "" there, and a null makes the check false.
            if (dataGridView1.SelectedCells.Count > 0 && dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells[4].Value?.ToString().Length > 0)
            {
                offs = Convert.ToInt64(dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodOffsetS"].Value.ToString(), 16);
                offe = Convert.ToInt64(dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodOffsetE"].Value.ToString(), 16);
                btnTime.Enabled = false;
                btnMess.Enabled = false;
                button1.Enabled = false;
                button2.Enabled = false;
                // The buttons stay off until backgroundWorker1 completes, since the conversion
                // reopens mbr.
                backgroundWorker1.RunWorkerAsync();
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            converttoasc(offs, offe);
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnTime.Enabled = true;
            btnMess.Enabled = true;
            button1.Enabled = true;
            button2.Enabled = true;
        }

        private void bgwFindIntervals_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        private void bgwFindIntervals_DoWork(object sender, DoWorkEventArgs e)
        {
            startread();
        }

        private void bgwFindIntervals_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnTime.Enabled = true;
            btnMess.Enabled = true;
            button1.Enabled = true;
            button2.Enabled = true;
            dataGridView1.AutoResizeColumns();
        }

        private void frmAnalyzeCAN_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (bgwFindIntervals.IsBusy)
            {
                // startread does not poll CancellationPending; closing the reader is what makes
                // its next read fail and end the scan through its catch.
                bgwFindIntervals.CancelAsync();
                mbr.Close();
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            copytime = DateTime.Now;
            if (dataGridView1.SelectedCells.Count > 0 && dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells[4].Value?.ToString().Length > 0)
            {
                offs = Convert.ToInt64(dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodOffsetS"].Value.ToString(), 16);
                offe = Convert.ToInt64(dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodOffsetE"].Value.ToString(), 16);
                string period = "От: " + dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodStart"].Value.ToString() + Environment.NewLine
                    + "До: " + dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodEnd"].Value.ToString() + Environment.NewLine;
                // The size shown is the byte span in whole KB: offsets 0x1000 to 0x41000 give
                // 262144 bytes, 256KB.
                if (System.Windows.MessageBox.Show("Итоговый размер файла будет равен " + ((offe - offs) / 1024L).ToString() + "KB" + Environment.NewLine + period + "Желаете продолжить?", "Подтвердите действие", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                {
                    copytime = DateTime.Now;
                    // Runs on the UI thread, so the form does not respond until the copy ends.
                    makefile1();
                }
            }
        }

        /// <summary>
        /// Copies the bytes from offs up to offe unchanged into a new .CAN file named after the
        /// selected period, in chunks of two pages.
        /// </summary>
        private void makefile1()
        {
            try
            {
                long position = 0L;
                long chunk = mpage * 2;
                string fileName = "";
                Array.Resize(ref arrtmp1, Convert.ToInt32(chunk));
                mbr.Close();
                mbr = new BinaryReader(File.Open(CANfilename, FileMode.Open));
                // Whole records only: the span divided by 16 and multiplied back drops any partial
                // record.
                messcount = (offe - offs) / 16L;
                blocksize = messcount;
                // Name: the log name without its last four characters, then "_", start, "-", end
                // and ".CAN", with the colons of the times turned into dots.
                fileName = CANfilename.Remove(CANfilename.Length - 4, 4) + "_"
                    + dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodStart"].Value.ToString().Replace(':', '.') + "-"
                    + dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells["colPeriodEnd"].Value.ToString().Replace(':', '.') + ".CAN";
                try
                {
                    long end = offs + blocksize * 16L;
                    // The file is written anew, replacing any earlier cut of the same interval.
                    // Bytes go through BaseStream, so no text encoding is applied.
                    StreamWriter writer = new StreamWriter(fileName, false);
                    mbr.BaseStream.Position = offs;
                    while (mbr.BaseStream.Position < end)
                    {
                        position = mbr.BaseStream.Position;
                        // The final chunk shrinks to what remains before end; the loop stops right
                        // after it.
                        if (mbr.BaseStream.Position + chunk > end)
                            chunk = end - mbr.BaseStream.Position;
                        mbr.BaseStream.Read(arrtmp1, 0, Convert.ToInt32(chunk));
                        writer.BaseStream.Write(arrtmp1, 0, Convert.ToInt32(chunk));
                        mbr.BaseStream.Position = position + chunk;
                    }
                    writer.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Error!");
                }
                mbr.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                // Shown from finally, so it appears even after an error message.
                System.Windows.MessageBox.Show("Обрезка файла завершена за " + DateTime.Now.Subtract(copytime).TotalSeconds.ToString() + " секунд!", "Отличные новости");
            }
        }

        /// <summary>
        /// Runs on backgroundWorker1: rebuilds the period start from the grid text, writes an .asc
        /// header, then passes the bytes from offs up to offe to clsCANFile.ByteToStr in 4096-byte
        /// chunks of 256 records, appending each returned text.
        /// </summary>
        private void converttoasc(long offs, long offe)
        {
            long position = 0L;
            long chunk = 4096L;
            string line = "";
            byte[] buffer = new byte[chunk];
            mbr.Close();
            // Grid times read "dd MM yyyy HH:mm:ss " and split on spaces: index 0 day, 1 month, 2
            // year, 3 the time.
            string[] startParts = dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells[2].Value.ToString().Split(new char[] { ' ' });
            string endTime = dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Cells[3].Value.ToString().Split(new char[] { ' ' })[3];
            string[] startTime = startParts[3].Split(new char[] { ':' });
            // Output name: ASCfilename without its last four characters, then "_", the start and
            // end times only with colons as dots, and ".asc".
            string ascName = ASCfilename.Remove(ASCfilename.Length - 4, 4) + "_" + startParts[3].Replace(':', '.') + "-" + endTime.Replace(':', '.') + ".asc";
            try
            {
                // Any earlier file of this name is deleted, so the appending writer starts empty.
                if (File.Exists(ascName))
                    File.Delete(ascName);

                // The start is built by adding each field to DateTime's minimum of year 1, January
                // 1: year - 1 years, day - 1 days, the time, then month - 1 months.
                DateTime start = default(DateTime);
                start = start.AddYears(int.Parse(startParts[2]) - 1);
                start = start.AddDays(int.Parse(startParts[0]) - 1);
                start = start.AddHours(int.Parse(startTime[0]));
                start = start.AddMinutes(int.Parse(startTime[1]));
                start = start.AddSeconds(int.Parse(startTime[2]));
                start = start.AddMonths(int.Parse(startParts[1]) - 1);
                logStartDate = start;
                mbr = new BinaryReader(File.Open(CANfilename, FileMode.Open));
                // Header date line: en-GB day and month names with milliseconds, then the AM/PM
                // marker and year in lower case.
                line = "date " + start.ToString("ddd MMM dd HH':'mm':'ss'.'fff ", CultureInfo.CreateSpecificCulture("en-GB"))
                    + start.ToString("tt yyyy", CultureInfo.CreateSpecificCulture("en-GB")).ToLower();
                StreamWriter writer = new StreamWriter(ascName, true);
                writer.WriteLine(line);
                writer.WriteLine("base hex  timestamps absolute");
                writer.WriteLine("internal events logged");
                writer.WriteLine("// version 12.0.0");
                writer.WriteLine("   0.000000    SV: 1 0 1 ::Test::check = 10");
                // Conversion state is reset before the first chunk: time, sec and the converter's
                // own state through Init.
                time = 0f;
                sec = 0;
                this.clsCANFile.Init();
                mbr.BaseStream.Position = offs;
                while (mbr.BaseStream.Position < offe)
                {
                    // Progress counts only the bytes within the interval, scaled to 10000.
                    backgroundWorker1.ReportProgress((int)((float)(mbr.BaseStream.Position - offs) / (float)(offe - offs) * 10000f));
                    position = mbr.BaseStream.Position;
                    // For the last chunk the buffer is resized to the remaining bytes, so
                    // ByteToStr gets no leftover data from the previous chunk.
                    if (mbr.BaseStream.Position + chunk > offe)
                    {
                        chunk = offe - mbr.BaseStream.Position;
                        Array.Resize(ref buffer, Convert.ToInt32(chunk));
                    }
                    mbr.BaseStream.Read(buffer, 0, Convert.ToInt32(chunk));
                    writer.Write(this.clsCANFile.ByteToStr(buffer));
                    mbr.BaseStream.Position = position + chunk;
                }
                backgroundWorker1.ReportProgress(10000);
                mbr.Close();
                writer.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                // clsCANFile's CRC good and bad counts and its DLC error count go to the trace
                // output, even after an error.
                System.Diagnostics.Trace.WriteLine("CRC OK - " + this.clsCANFile.CRC8_counter[0].ToString() + "\nCRC BAD - " + this.clsCANFile.CRC8_counter[1].ToString() + "\nDLC errors - " + this.clsCANFile.DLCerr_counter.ToString());
                System.Windows.MessageBox.Show("Конвертирование файла завершено за " + DateTime.Now.Subtract(copytime).TotalSeconds.ToString() + " секунд!", "Отличные новости");
            }
        }
    }
}
