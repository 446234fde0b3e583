/*
 * Splits, converts and checks a CAN log made of 16-byte records. Opening a file scans only its
 * first and last 0x80000-byte blocks for BCD timestamp records, and these set the range of a
 * two-thumb slider that holds DateTime.ToBinary values. Cutting turns the slider times into byte
 * offsets with a binary search over those blocks, or takes hex addresses, and then copies the
 * range into one or several files. Text conversion, CRC checking and filtering by message object
 * run on three BackgroundWorkers that share progress and completion handlers. The file-reading
 * paths share the BinaryReader field mbr, closing it and opening a new one each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Threading;
using Trace = System.Diagnostics.Trace;

namespace UserControlFun
{
    /// <summary>
    /// Логика взаимодействия для Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// The size in bytes of one record in the log. Every scan loop and offset calculation
        /// steps by this value.
        /// </summary>
        private const int MIN_SOCK_CAN_PACKET = 0x10;
        public Window1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Start and end times of the selected range. They are set from the slider thumbs on mouse
        /// move, BinarySearch moves them to the timestamp it finds, and makefile1 puts them into
        /// file names.
        /// </summary>
        DateTime datetmps;
        DateTime datetmpe;
        /// <summary>
        /// Time of the last timestamp record parsed by searchoffsetfromdate; BinarySearch reads it
        /// right after a match.
        /// </summary>
        DateTime datetmp;
        /// <summary>
        /// Moment an operation started; each completion message shows the seconds elapsed since
        /// then.
        /// </summary>
        DateTime copytime;
        /// <summary>
        /// Unix time of the previous DLC &gt; 8 record seen by CRCByteToStr. It persists across
        /// chunks, so a gap that spans a chunk boundary is still caught. The default value (year 1)
        /// marks that none has been seen yet; CheckCRC and CutAllCAN reset it.
        /// </summary>
        DateTime prevUnixTime;
        string CANfilename = "";
        string filelengthstr = "";
        /// <summary>
        /// Length of the opened file in bytes. It clamps addresses, serves as the default end
        /// offset and is the denominator for progress.
        /// </summary>
        long filelength = 0;
        /// <summary>
        /// Start and end byte offsets of the range to cut. The end is exclusive, since makefile1
        /// copies only while the position is below it. A value of -1 from BinarySearch means no
        /// timestamp was found.
        /// </summary>
        long offs, offe;
        /// <summary>
        /// Working block for indexing and searching. BinarySearch resizes it to the bytes actually
        /// read, so its length can be below mpage.
        /// </summary>
        byte[] arrtmp;
        /// <summary>
        /// count tells callbackindexing whether the first timestamp of a run has been seen, so it
        /// must be 0 before each indexing run. datemesscount counts the timestamp records found.
        /// </summary>
        int count = 0, datemesscount = 0;
        /// <summary>
        /// Block size of 0x80000 (524288 bytes). It is a multiple of 16, so every block starts on a
        /// record boundary. startread shrinks it for small files and then restores it.
        /// </summary>
        int mpage = 0x80000;
        /// <summary>
        /// blocks is filelength / mpage and is the highest block index BinarySearch probes. For
        /// example, a 0x180010-byte file gives 3, and block 3 holds only the last 16 bytes.
        /// blocksize and messcount are record counts used by makefile1.
        /// </summary>
        long blocks = 0, blocksize, messcount;
        string ASCfilename = "", CRCfilename = "", WSfilename = "";
        /// <summary>
        /// One worker per long job: ASC conversion, CRC check and filtering. Their handlers are
        /// attached in slider_Loaded.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();
        BackgroundWorker workerCRC = new BackgroundWorker();
        BackgroundWorker workerWS = new BackgroundWorker();
        /// <summary>
        /// Reader shared by the file operations. Each operation that reads the file closes it and
        /// opens a new reader on CANfilename, so only one of them can use it at a time.
        /// </summary>
        System.IO.BinaryReader mbr;
        /// <summary>
        /// Copy buffer for makefile1; the other streaming methods declare a local buffer with the
        /// same name.
        /// </summary>
        byte[] arrtmp1;
        float time;
        float prevtime;
        int sec = 1;
        System.IO.StreamWriter sw_gps;
        CANcutter.clsSettings clsSettings = new CANcutter.clsSettings();
        CANcutter.clsCANFile clsCANFile = new CANcutter.clsCANFile();
        /// <summary>
        /// Index 0 counts records whose CRC byte matched and index 1 those that did not.
        /// CRCByteToStr and WSByteToStr add to it, and converttoasc, CheckCRC and CutAllCAN clear
        /// it in their finally blocks.
        /// </summary>
        long[] CRC8_counter = new long[2];
        private static readonly Regex _regex = new Regex("[^0-9a-fA-F.-]+"); //regex that matches disallowed text
        /// <summary>
        /// Number of DLC &gt; 8 records counted by CRCByteToStr; it is cleared at the end of
        /// CheckCRC.
        /// </summary>
        long DLCerr_counter;
        /// <summary>
        /// ID that marks timestamp records, compared with the 16-bit value at record offset 4.
        /// button1_Click replaces it with the configured value shifted right by 3.
        /// </summary>
        uint idtimemess = 0x5F9A;
        /// <summary>
        /// File offset of the record that set prevUnixTime; a gap line prints it as the start of
        /// the gap.
        /// </summary>
        long prevStreamPos;

        /// <summary>
        /// Works out the byte range to cut, asks for confirmation and runs makefile1 on the UI
        /// thread. Offsets come from the slider through searchoffsets. Hex addresses can override
        /// them, but only when one output file is chosen and the address boxes are shown.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            copytime = System.DateTime.Now;
            searchoffsets();
            // The label shows offsets and size before validation, so a failed search appears as
            // -1. Integer division gives whole KB: a range from 0 to 0x100000 shows 1024KB.
            label1.Content = offs + " " + offe + Environment.NewLine + (offe - offs)/1024 + "KB";
            // BinarySearch returns -1 when none of the blocks it probed holds a timestamp at or
            // after the searched time.
            if (offe == -1 || offs == -1)
            {
                MessageBox.Show("Временная метка не найдена", "Ошибка");
                return;
            }
            string message = "От: " + datetmps.ToLongTimeString() + " " + datetmps.ToLongDateString() + Environment.NewLine +
                                "До: " + datetmpe.ToLongTimeString() + " " + datetmpe.ToLongDateString() + Environment.NewLine;
            
            if(comboBox.SelectedIndex == 0)//если будет выбрано одно
            {
                long userAddress;
                // Only visible boxes count. StackPanel_PreviewMouseMove shows them only when the
                // slider covers the full range and a single file is selected.
                if (txtBoxAddressFrom.Text.Length > 0 && txtBoxAddressFrom.Visibility == Visibility.Visible)
                {
                    // The text is parsed as hex. The input filter also lets '.' and '-' through;
                    // such text fails this parse and brings up the error message.
                    if (!long.TryParse(txtBoxAddressFrom.Text, NumberStyles.HexNumber, null, out userAddress))
                    {
                        MessageBox.Show("Неверный адрес", "Ошибка");
                        return;
                    }
                    // A start beyond the end is pulled back to the last 16 bytes and written back
                    // to the box, so the user sees the value used. An address equal to filelength
                    // is kept as it is.
                    if (userAddress > filelength)
                    {
                        offs = filelength - MIN_SOCK_CAN_PACKET;
                        txtBoxAddressFrom.Text = offs.ToString("X");
                    } 
                    else
                    {
                        offs = userAddress;
                    }
                    
                }
                if (txtBoxAddressTo.Text.Length > 0 && txtBoxAddressTo.Visibility == Visibility.Visible)
                {
                    if (!long.TryParse(txtBoxAddressTo.Text, NumberStyles.HexNumber, null, out userAddress))
                    {
                        MessageBox.Show("Неверный адрес", "Ошибка");
                        return;
                    }
                    // An end beyond the file is clamped to filelength, which is the exclusive end
                    // of the copy.
                    if (userAddress > filelength)
                    {
                        offe = filelength;
                        txtBoxAddressTo.Text = offe.ToString("X");
                    } 
                    else
                    {
                        offe = userAddress;
                    }
                        
                }
                // This is checked after both overrides, because either box can invert the range.
                // Equal offsets pass and produce an empty file.
                if (offe < offs)
                {
                    MessageBox.Show("Конечный адрес меньше начального", "Ошибка");
                    return;
                }

                var messageBoxResult = MessageBox.Show("Итоговый размер файла будет равен " + (offe - offs) / 1024 + "KB" + Environment.NewLine + message + "Желаете продолжить?", "Подтвердите действие", MessageBoxButton.OKCancel);
                if (messageBoxResult == MessageBoxResult.OK)
                {
                    // The clock restarts after the dialog, so time spent confirming is not
                    // counted.
                    copytime = System.DateTime.Now;
                    makefile1();
                }
            } else //если будет выбрано не одно
            {
                // The size shown is each file's share; for example, 3 files over 0x300000 bytes
                // shows 1024KB.
                var messageBoxResult = MessageBox.Show("Итоговый размер файлов будет равен " + (offe - offs) / (comboBox.SelectedIndex + 1) / 1024 + "KB" + Environment.NewLine + message + "Количество файлов: " + (comboBox.SelectedIndex + 1).ToString() + Environment.NewLine + "Желаете продолжить?", "Подтвердите действие", MessageBoxButton.OKCancel);
                if (messageBoxResult == MessageBoxResult.OK)
                {
                    copytime = System.DateTime.Now;
                    makefile1();
                }                
            }
        }

        /// <summary>
        /// Loads or creates the settings and wires up the workers. If CCSettings.xml is missing
        /// from the working directory, a local instance creates it and the field instance is not
        /// loaded here. Otherwise the field instance loads it.
        /// </summary>
        private void slider_Loaded(object sender, RoutedEventArgs e)
        {
            if (!System.IO.File.Exists("CCSettings.xml"))
            {
                CANcutter.clsSettings clsSettings = new CANcutter.clsSettings();
                clsSettings.CreateSettingsFile();
            }
            else
            {
                clsSettings.LoadSettings();
            }

            // enable_cut decides whether the filter button is shown; winSettings_closed repeats
            // this check after the settings change.
            if (clsSettings.enable_cut)
            {
                btnWorkshop.Visibility = Visibility.Visible;
            }
            else
            {
                btnWorkshop.Visibility = Visibility.Hidden;
            }

            // WorkerReportsProgress must be true, or ReportProgress throws
            // InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // The three workers share the progress and completion handlers, since each job drives
            // the same bar and disables the same buttons.
            workerCRC.WorkerReportsProgress = true;
            workerCRC.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            workerCRC.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            workerCRC.DoWork += new DoWorkEventHandler(workerCRC_DoWork);

            workerWS.WorkerReportsProgress = true;
            workerWS.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            workerWS.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            workerWS.DoWork += new DoWorkEventHandler(workerWS_DoWork);
        }

        /// <summary>
        /// Opens a log and indexes it. The ID is read from settings before reading, because
        /// callbackindexing compares every record with it. Shifting right by 3 drops the low three
        /// bits, so a configured 0x100 becomes 0x20. The counters are reset so that the first
        /// timestamp found sets the slider minimum again.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            clsSettings.LoadSettings();
            idtimemess = Convert.ToUInt32(clsSettings.IDTimeMess) >> 3;
            count = 0;
            datemesscount = 0;
            openfile();
            startread();
            Trace.WriteLine(datemesscount);
            // Indexing has changed Minimum and Maximum, so both thumbs are moved to the ends to
            // select the whole file.
            slider.LowerValue = slider.Minimum;
            slider.UpperValue = slider.Maximum;
        }

        /// <summary>
        /// Shows the open dialog and, on OK, derives the output names and the file size. Output
        /// names replace the last four characters, the '.can' extension: log.can gives log.asc,
        /// log_CRC.txt and log_CAN. Cancelling leaves everything as it was.
        /// </summary>
        private void openfile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".can"; // Required file extension
            dialog.Filter = "CAN files (.can)|*.can"; // Optional file extensions
            dialog.RestoreDirectory = true;

            var result = dialog.ShowDialog();
            if (result == true)
            {
                CANfilename = dialog.FileName;
                ASCfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + ".asc";
                CRCfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + "_CRC.txt";
                WSfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + "_CAN";
                label.Content = dialog.FileName;
                System.IO.FileInfo fi = new System.IO.FileInfo(dialog.FileName);
                filelength = fi.Length;
                // Above 1048576 bytes the size is shown in MB with two decimals; 3145728 bytes
                // shows 3.00MB.
                if (filelength > 1048576) //если больше мегабайта
                {
                    filelengthstr = (filelength / 1048576.0).ToString("F2") + "MB";
                    label.Content += Environment.NewLine + "Size: " + filelengthstr;
                } else //если меньше
                {
                    label.Content += Environment.NewLine + "Size: " + filelength.ToString() + " Bytes";
                }
                
                // Number of whole blocks. BinarySearch treats it as an inclusive upper bound, so
                // the partial tail block, index blocks, is searched too.
                blocks = filelength / mpage;

                label.Visibility = Visibility.Visible;
                // The actions are enabled only once a file is known.
                button.IsEnabled = true;
                button2.IsEnabled = true;
                button3.IsEnabled = true;
                btnCheckCRC.IsEnabled = true;
                btnWorkshop.IsEnabled = true;
                pbStatus.Value = 0;

                // The address boxes default to the whole file: start 0 and end equal to the length
                // in hex.
                txtBoxAddressFrom.Text = 0.ToString();
                txtBoxAddressTo.Text = filelength.ToString("X");
            }
        }

        /// <summary>
        /// Finds the first and last timestamps by indexing only two blocks, the first mpage bytes
        /// and the last mpage bytes. callbackindexing sets slider.Minimum from the first timestamp
        /// of the run and slider.Maximum from the last one it meets. Records between the two blocks
        /// are not read here.
        /// </summary>
        private void startread()//методичка посвященная индексации
        {
            try
            {
                // Start of the tail block, rounded down to a record. For example, a 0x100008-byte
                // file gives (0x100008 - 0x80000) / 16 * 16 = 0x80000. For files smaller than
                // mpage the difference is negative and becomes 0.
                long tmpscorlength = (filelength - mpage) / MIN_SOCK_CAN_PACKET * MIN_SOCK_CAN_PACKET; //здесь будет верхняя граница ползунка
                if (tmpscorlength < 0)
                {
                    tmpscorlength = 0;
                }


                mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open));
                arrtmp = mbr.ReadBytes(mpage);
                callbackindexing();

                // The tail block starts mpage bytes before the end, rounded down to a record. For
                // files smaller than mpage this position is clamped to zero.
                mbr.BaseStream.Position = tmpscorlength;
                // ReadBytes returns fewer bytes at end of file, so a short first read means the
                // whole file fitted into it. mpage shrinks to that length so that the second Read
                // stays within arrtmp, and the whole file is then scanned again from position 0.
                if (arrtmp.Length < mpage)
                {
                    mpage = arrtmp.Length;
                }
                mbr.BaseStream.Read(arrtmp, 0, mpage);
                callbackindexing();

                // The reader is closed and mpage restored, because BinarySearch and makefile1
                // compute block offsets from 0x80000.
                mbr.Close();
                mpage = 0x80000;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Walks arrtmp in 16-byte records and feeds each valid timestamp record into the slider
        /// bounds. A record counts as a timestamp when the 16-bit value at offset 4 equals
        /// idtimemess and the DLC (the high nibble of byte 3) is 8. Its BCD data in bytes 8 to 15
        /// holds second, minute, hour, day, month and year at data indexes 1, 2, 3, 5, 6 and 7.
        /// </summary>
        private void callbackindexing() //обратный вызов прочитанных данных
        {
            int tmpwhile = 0;
            while (tmpwhile <= arrtmp.Length)
            {
                // Stops when less than a whole record remains, so reads at offsets up to 15 stay
                // inside the array.
                if (tmpwhile + MIN_SOCK_CAN_PACKET > arrtmp.Length)
                {
                    break;
                }

                //получение DLC
                int mdlc = arrtmp[tmpwhile + 3] >> 4;

                if (BitConverter.ToUInt16(arrtmp, tmpwhile + 4) == idtimemess && mdlc == 8) //проверка типа кадра (если 13-ый объект и его длина 8 БАЙТ!!)
                {
                    byte[] timearr = new byte[8]; //копирование части массива с меткой времени (она в первом 13-ом кадре)
                    Array.Copy(arrtmp, tmpwhile + 8, timearr, 0, 8);

                    byte year = hex_to_byte(timearr[7]);
                    byte mounth = hex_to_byte(timearr[6]);
                    byte day = hex_to_byte(timearr[5]);

                    // A zero month or day cannot form a date, so such records are skipped before
                    // the constructor is called.
                    if (mounth == 0 || day == 0)
                    {
                        tmpwhile += MIN_SOCK_CAN_PACKET;
                        continue;
                    }

                    byte hour = hex_to_byte(timearr[3]);
                    byte minute = hex_to_byte(timearr[2]);
                    byte second = hex_to_byte(timearr[1]);
                    //try catch блок для обработки ошибок переполнения DateTime
                    try
                    {
                        // The year byte, decoded from BCD, is added to 2000. Out-of-range fields
                        // such as hour 25 make the constructor throw, and the empty catch then
                        // skips the record.
                        DateTime currentdate = new DateTime(2000 + year, mounth, day, hour, minute, second);
                        datemesscount++; //посчитали кол-во сообщений с меткой времени
                        // The first valid timestamp of an indexing run sets the lower bound. Each
                        // later one overwrites the upper bound, so the last one found wins.
                        if (count == 0)
                        {
                            count++;
                            // Dispatcher.Invoke runs the update on the UI thread and waits for it;
                            // the caller here is already the UI thread.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () //стартовая граница Slider'a, а так же начальное время
                            {
                                textBox.Text = currentdate.ToLongDateString() + currentdate.ToLongTimeString();
                            }));
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                            {
                                // The slider works on DateTime.ToBinary values, so its range is a
                                // range of times that FromBinary turns back into dates.
                                slider.Minimum = currentdate.ToBinary();
                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () //конечная граница Slider'а, а так же конечное время
                            {
                                textBox1.Text = currentdate.ToLongDateString() + currentdate.ToLongTimeString();
                            }));
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                            {
                                slider.Maximum = currentdate.ToBinary();
                            }));
                        }
                    }
                    catch
                    {

                    }
                }

                tmpwhile += MIN_SOCK_CAN_PACKET;
            }
        }

        /// <summary>
        /// Refreshes the range text while the pointer moves over the slider panel and decides
        /// whether hex address entry is offered. The thumb doubles are turned back into times with
        /// FromBinary.
        /// </summary>
        private void StackPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            datetmps = DateTime.FromBinary(Convert.ToInt64(slider.LowerValue));
            textBox2.Text = datetmps.ToLongDateString() + datetmps.ToLongTimeString();
            datetmpe = DateTime.FromBinary(Convert.ToInt64(slider.UpperValue));
            textBox3.Text = datetmpe.ToLongDateString() + datetmpe.ToLongTimeString();

            // Addresses are offered only when both thumbs are at their ends and one file is
            // chosen. In that state searchoffsets yields 0 and filelength, so the addresses only
            // narrow the whole file.
            if (slider.LowerValue == slider.Minimum && slider.UpperValue == slider.Maximum && comboBox.SelectedIndex == 0)
            {
                txtBoxAddressFrom.Visibility = Visibility.Visible;
                txtBoxAddressTo.Visibility = Visibility.Visible;
                lblAddressFrom.Visibility = Visibility.Visible;
                lblAddressTo.Visibility = Visibility.Visible;
            } else
            {
                txtBoxAddressFrom.Visibility = Visibility.Hidden;
                txtBoxAddressTo.Visibility = Visibility.Hidden;
                lblAddressFrom.Visibility = Visibility.Hidden;
                lblAddressTo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Starts the ASC conversion on its worker. All action buttons are disabled first, which
        /// prevents a second start on a busy worker, where RunWorkerAsync would throw.
        /// worker_RunWorkerCompleted enables them again.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            clsSettings.LoadSettings();
            
            copytime = System.DateTime.Now;
            button1.IsEnabled = false;
            button.IsEnabled = false;
            button2.IsEnabled = false;
            button3.IsEnabled = false;
            btnCheckCRC.IsEnabled = false;
            btnWorkshop.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Shared completion handler. It runs on the UI thread, so it can change the buttons
        /// directly.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            button1.IsEnabled = true;
            button.IsEnabled = true;
            button2.IsEnabled = true;
            button3.IsEnabled = true;
            btnCheckCRC.IsEnabled = true;
            btnWorkshop.IsEnabled = true;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            converttoasc();
        }

        private void workerCRC_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckCRC();
        }

        private void workerWS_DoWork(object sender, DoWorkEventArgs e)
        {
            CutAllCAN();
        }

        /// <summary>
        /// Shared progress handler. The value is position / filelength * 10000, for example 2500 at
        /// a quarter of the file, and goes straight to the bar.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbStatus.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Opens the analysis window with the current file names; this path does not use mbr.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            clsSettings.LoadSettings();
            CANcutter.frmAnalyzeCAN newanalyze = new CANcutter.frmAnalyzeCAN();
            newanalyze.CANfilename = CANfilename;
            newanalyze.ASCfilename = ASCfilename;
            newanalyze.Show();
        }
        /// <summary>
        /// Reloads settings after the settings window closes, so the filter button follows the
        /// enable_cut flag.
        /// </summary>
        void winSettings_closed(object sender, EventArgs e)
        {
            clsSettings.LoadSettings();
            if (clsSettings.enable_cut)
            {
                btnWorkshop.Visibility = Visibility.Visible;
            }
            else
            {
                btnWorkshop.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Opens the settings window at this window's top-left corner. The Closed handler is
        /// attached after Show and still catches the later close.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            CANcutter.windowSettings winSettings = new CANcutter.windowSettings();
            winSettings.Top = this.Top;
            winSettings.Left = this.Left;
            winSettings.Show();
            winSettings.Closed += winSettings_closed;
        }

        /// <summary>
        /// Starts the CRC check on its worker, with the same button lockout as Button2_Click.
        /// </summary>
        private void btnCheckCRC_Click(object sender, RoutedEventArgs e)
        {
            clsSettings.LoadSettings();
            copytime = System.DateTime.Now;
            button1.IsEnabled = false;
            button.IsEnabled = false;
            button2.IsEnabled = false;
            button3.IsEnabled = false;
            btnCheckCRC.IsEnabled = false;
            btnWorkshop.IsEnabled = false;
            workerCRC.RunWorkerAsync();
        }

        /// <summary>
        /// Maps the thumb times to byte offsets. A thumb at its end maps straight to 0 or
        /// filelength. Otherwise BinarySearch looks for the first timestamp at or after a time
        /// widened by one second: a start of 12:00:30 searches 12:00:29 and an end of 12:00:30
        /// searches 12:00:31, so records in both edge seconds are kept. Seconds 0 and 59 are not
        /// widened, because the DateTime constructor throws for -1 or 60.
        /// </summary>
        private void searchoffsets()
        {
            if (slider.LowerValue == slider.Minimum) //если стартовая граница слайдера - дефолтная
            {
                offs = 0;
            }
            else {
                if (datetmps.Second == 0)
                {
                    offs = BinarySearch(new System.DateTime(datetmps.Year, datetmps.Month, datetmps.Day, datetmps.Hour, datetmps.Minute, datetmps.Second), 0, blocks, true);
                }
                else
                {
                    offs = BinarySearch(new System.DateTime(datetmps.Year, datetmps.Month, datetmps.Day, datetmps.Hour, datetmps.Minute, datetmps.Second - 1), 0, blocks, true);
                }
            }
            if (slider.UpperValue == slider.Maximum)//если конечная граница слайдера - дефолтная
            {
                offe = filelength;
            }
            else
            {
                if (datetmpe.Second == 59)
                {
                    offe = BinarySearch(new System.DateTime(datetmpe.Year, datetmpe.Month, datetmpe.Day, datetmpe.Hour, datetmpe.Minute, datetmpe.Second), 0, blocks, false);
                }
                else
                {
                    offe = BinarySearch(new System.DateTime(datetmpe.Year, datetmpe.Month, datetmpe.Day, datetmpe.Hour, datetmpe.Minute, datetmpe.Second + 1), 0, blocks, false);
                }
            }
        }

        /// <summary>
        /// Setting Handled stops typed text that contains anything other than hex digits, '.' and
        /// '-' before it reaches the box.
        /// </summary>
        private void txtBoxAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// enable_cut is checked again after reloading settings, since the file may have changed
        /// after the button was shown.
        /// </summary>
        private void btnWorkshop_Click(object sender, RoutedEventArgs e)
        {
            clsSettings.LoadSettings();
            if(clsSettings.enable_cut)
            {
                copytime = System.DateTime.Now;
                button1.IsEnabled = false;
                button.IsEnabled = false;
                button2.IsEnabled = false;
                button3.IsEnabled = false;
                btnCheckCRC.IsEnabled = false;
                btnWorkshop.IsEnabled = false;
                workerWS.RunWorkerAsync();
            } else
            {
                MessageBox.Show("Включите эту функцию в настройках", "Что-то не так");
            }
        }

        /// <summary>
        /// Returns true when the regex finds no run of disallowed characters; an empty string is
        /// allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Binary search over block indexes left..right for the first block that holds a timestamp
        /// at or after searchedValue. It returns that record's file offset, or -1. Each probe reads
        /// one block into arrtmp and scans it with searchoffsetfromdate. A hit narrows the search
        /// to the left and a miss to the right, so the result comes from the leftmost block with a
        /// hit. That is the earliest such record only if times grow along the file.
        /// </summary>
        private long BinarySearch(DateTime searchedValue, long left, long right, bool flag)//бинарный поиск по дате
        {
            int newindex = 0;
            long offset = -1;
            DateTime founddate = new DateTime();
            // The file is reopened so the search starts from a fresh reader; mbr is left closed on
            // return.
            mbr.Close(); //закрываем файл для прочтения для дальнейшей работе с mpage (arrtmp)
            mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open)); //открываем файл, чтобы работать с блоками                       

            while (left <= right)
            {
                // Worked case with blocks 3: the first probe is mid 1. A hit sets right to 0 and
                // probes block 0; a miss there sets left to 1, ending the loop with the offset
                // from block 1.
                long mid = (left + right) / 2;

                // Block number times mpage gives the byte offset. For example, block 3 with
                // mpage 0x80000 starts at 0x180000. The last, partial block is searched only in
                // the bytes read from it.
                Array.Resize<byte>(ref arrtmp, mpage);
                mbr.BaseStream.Position = (mid) * mpage; //выставляем позицию начала блока, для дальнейшего чтения
                Array.Resize<byte>(ref arrtmp, mbr.BaseStream.Read(arrtmp, 0, mpage)); //читаем результат в блок
                newindex = searchoffsetfromdate(searchedValue);

                if (newindex == -1) //no record at or after the time in this block: it lies to the right
                {
                    left = mid + 1;
                }
                else //this block holds one: the first lies here or to the left
                {
                    // File offset is block start plus in-block index; for example, block 1 and
                    // index 0x20 give 0x80020.
                    offset = (mid * mpage) + newindex;
                    founddate = datetmp;
                    right = mid - 1;
                }
            }
            mbr.Close(); //закрываем файл

            // When the found time differs from the searched one, flag picks the thumb to move
            // (true for start), so the user sees where the cut really starts or ends. An exact
            // match changes nothing.
            if (offset != -1 && founddate != searchedValue)
            {
                if (flag == true)
                {
                    datetmps = founddate;
                    // The thumb can be set directly because BinarySearch is called on the UI
                    // thread from button_Click.
                    slider.LowerValue = datetmps.ToBinary();
                }
                else
                {
                    datetmpe = founddate;
                    slider.UpperValue = datetmpe.ToBinary();
                }
            }
            return offset; //если не нашли, то -1
        }

        /// <summary>
        /// Scans arrtmp record by record and returns the in-block offset of the first valid
        /// timestamp record whose time is at or after searchedate. It returns -1 if there is none.
        /// datetmp is left holding the last timestamp parsed, which on a match is the time that
        /// BinarySearch reports.
        /// </summary>
        private int searchoffsetfromdate(DateTime searchedate)
        {
            int tmpi = 0;
            int lengtharr = arrtmp.Length;

            while (tmpi <= lengtharr)
            {
                if (tmpi + MIN_SOCK_CAN_PACKET > arrtmp.Length) //проверяем на выход за границы массива
                {
                    break;
                }

                //получение DLC
                int mdlc = arrtmp[tmpi + 3] >> 4;

                if (BitConverter.ToUInt16(arrtmp, tmpi + 4) == idtimemess && mdlc == 8) //проверка типа кадра (если 13-ый объект и его длина 8 БАЙТ)
                {
                    byte[] timearr = new byte[8]; //копирование части массива с меткой времени (она в первом 13-ом кадре)
                    Array.Copy(arrtmp, tmpi + 8, timearr, 0, 8);

                    byte year = hex_to_byte(timearr[7]);
                    byte mounth = hex_to_byte(timearr[6]);
                    byte day = hex_to_byte(timearr[5]);

                    if (mounth == 0 || day == 0)
                    {
                        tmpi += MIN_SOCK_CAN_PACKET;
                        continue;
                    }

                    byte hour = hex_to_byte(timearr[3]);
                    byte minute = hex_to_byte(timearr[2]);
                    byte second = hex_to_byte(timearr[1]);
                    //try catch блок для обработки ошибок переполнения DateTime
                    try
                    {
                        datetmp = new DateTime(2000 + year, mounth, day, hour, minute, second);

                        if (datetmp == searchedate || searchedate < datetmp)
                        {
                            return tmpi;
                        }
                    }
                    catch
                    {

                    }
                }

                tmpi += MIN_SOCK_CAN_PACKET;
            }
            return -1;
        }

        /// <summary>
        /// Writes the whole file as text to ASCfilename on the worker thread. It first writes a
        /// header whose date line comes from slider.Minimum. It then passes the file in 4096-byte
        /// chunks (256 records) to clsCANFile.ByteToStr and appends the returned text. Any existing
        /// output is deleted first.
        /// </summary>
        private void converttoasc()
        {
            DateTime tmpdatetime;
            long curposmbr = 0;
            long arrtmp1length = 4096;
            string tmpmystr = "";
            byte[] arrtmp1 = new byte[arrtmp1length];
            mbr.Close(); //закроем блок потому что ниже будет создаваться новый
            //создание файла
            string tmpfilename = ASCfilename;
            try
            {
                if (File.Exists(tmpfilename))
                {
                    File.Delete(tmpfilename);
                }
                tmpdatetime = new System.DateTime();

                // The slider belongs to the UI thread, so its value is read through
                // Dispatcher.Invoke, which blocks until the read is done.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    tmpdatetime = DateTime.FromBinary(Convert.ToInt64(slider.Minimum));

                }));

                mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open));
                // en-GB fixes the day and month names regardless of the system culture. hh is the
                // 12-hour clock, so 14:05 prints as 02:05 followed by the lower-cased pm.
                tmpmystr = "date " + tmpdatetime.ToString("ddd MMM dd hh':'mm':'ss'.'fff ", CultureInfo.CreateSpecificCulture("en-GB")) + tmpdatetime.ToString("tt yyyy", CultureInfo.CreateSpecificCulture("en-GB")).ToLower();
                // true means append, but the file was deleted above, so it starts empty.
                StreamWriter sw = new System.IO.StreamWriter(tmpfilename, true);
                sw.WriteLine(tmpmystr);
                sw.WriteLine("base hex  timestamps absolute");
                sw.WriteLine("internal events logged");
                sw.WriteLine("// version 12.0.0");
                sw.WriteLine("   0.000000    SV: 1 0 1 ::Test::check = 10");
                time = 0;
                sec = 0;

                clsCANFile.Init();

                while (mbr.BaseStream.Position < mbr.BaseStream.Length)
                {
                    // For example, at position 0x40000 of a 0x100000-byte file this reports 2500.
                    worker.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));
                    curposmbr = mbr.BaseStream.Position;

                    // The last chunk shrinks to the bytes left and the buffer is resized to match,
                    // because ByteToStr receives the whole array.
                    if (mbr.BaseStream.Position + arrtmp1length > mbr.BaseStream.Length)
                    {
                        arrtmp1length = mbr.BaseStream.Length - mbr.BaseStream.Position;
                        Array.Resize<byte>(ref arrtmp1, Convert.ToInt32(arrtmp1length));
                    }

                    mbr.BaseStream.Read(arrtmp1, 0, Convert.ToInt32(arrtmp1length));
                    sw.Write(clsCANFile.ByteToStr(arrtmp1));
                    // Position advances by the chunk length from where the read began, whatever
                    // count Read returned.
                    mbr.BaseStream.Position = curposmbr + arrtmp1length;
                }
                worker.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));
                mbr.Close();

                sw.Close();//закрытие потока (stream)
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                // Logs clsCANFile's counters, then clears this window's own CRC8_counter.
                Trace.WriteLine("CRC OK - " + clsCANFile.CRC8_counter[0] + "\n" + "CRC BAD - " + clsCANFile.CRC8_counter[1] + "\n" + "DLC errors - " + clsCANFile.DLCerr_counter);
                CRC8_counter[0] = 0;
                CRC8_counter[1] = 0;
                MessageBox.Show("Конвертирование файла завершено за " + System.DateTime.Now.Subtract(copytime).TotalSeconds + " секунд!", "Отличные новости");
            }            
        }

        /// <summary>
        /// Copies the bytes from offs up to offe into comboBox.SelectedIndex + 1 files. The range
        /// is split by record count: each part gets blocksize records, and the last part runs on to
        /// offe and takes the remainder. With offs 0, offe 0x1000 (256 records) and 3 files,
        /// blocksize is 85, the parts start at 0, 0x550 and 0xAA0, and the last part holds 86
        /// records.
        /// </summary>
        private void makefile1() //функция: создания файлов по выделенному слайдером отрезку
        {
            try
            {
                //нахождение необходимого для чтения массива
                long curposmbr = 0;
                // Copies in chunks of 0x100000 bytes.
                long arrtmp1length = mpage * 2;
                string newfilename = "";
                Array.Resize<byte>(ref arrtmp1, Convert.ToInt32(arrtmp1length));
                mbr.Close();
                mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open));
                messcount = (offe - offs) / MIN_SOCK_CAN_PACKET;
                blocksize = messcount / (comboBox.SelectedIndex + 1);

                for (int blockpartindex = 0; blockpartindex <= comboBox.SelectedIndex; blockpartindex++)
                {
                    bool addressname = false;
                    // Names based on addresses are used when the address boxes were shown with
                    // text and one file is made, which is the case where button_Click applied
                    // them.
                    if (txtBoxAddressFrom.Visibility == Visibility.Visible || txtBoxAddressTo.Visibility == Visibility.Visible) //если были рассчитаны смещения через txtbox'ы
                    {
                        if (txtBoxAddressFrom.Text.Length > 0 || txtBoxAddressTo.Text.Length > 0)
                        {
                            if (comboBox.SelectedIndex == 0)
                            {
                                newfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + "_" + offs.ToString("X") + "_" + offe.ToString("X") + ".CAN";
                                addressname = true;
                            }
                        }
                    }

                    if (!addressname)
                    {
                        if (comboBox.SelectedIndex == 0)
                        {
                            // Dates in the name have '/' and ':' replaced with dots, since Windows
                            // file names cannot contain those characters. The exact text follows
                            // the current culture.
                            newfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + "_" + datetmps.ToShortDateString().Replace('/', '.') + "." + datetmps.ToLongTimeString().Replace(':', '.') + "-" + datetmpe.ToShortDateString().Replace('/', '.') + "." + datetmpe.ToLongTimeString().Replace(':', '.') + ".CAN";
                        }
                        else
                        {
                            // With several files, each one gets its 1-based part number.
                            newfilename = CANfilename.Remove(CANfilename.Length - 4, 4) + "_" + (blockpartindex + 1).ToString() + ".CAN";
                        }
                    }

                    try
                    {
                        long lookaheaded;
                        // The last part ends exactly at offe, so the remainder of the integer
                        // division of messcount is not lost.
                        if (blockpartindex == comboBox.SelectedIndex)
                        {
                            lookaheaded = offe;
                        }
                        else
                        {
                            lookaheaded = offs + ((blockpartindex + 1) * blocksize * MIN_SOCK_CAN_PACKET);
                        }                        

                        // false overwrites an existing file. Bytes go straight to BaseStream, so
                        // the StreamWriter encodes nothing and the output is a plain byte copy.
                        StreamWriter sw = new StreamWriter(newfilename, false);
                        mbr.BaseStream.Position = offs + (blockpartindex * blocksize * MIN_SOCK_CAN_PACKET);

                        while (mbr.BaseStream.Position < lookaheaded)
                        {
                            curposmbr = mbr.BaseStream.Position;
                            // The final chunk is trimmed so that it ends on the part boundary.
                            if (mbr.BaseStream.Position + arrtmp1length > lookaheaded)
                            {
                                arrtmp1length = lookaheaded - mbr.BaseStream.Position;
                            }
                            mbr.BaseStream.Read(arrtmp1, 0, Convert.ToInt32(arrtmp1length));
                            
                            sw.BaseStream.Write(arrtmp1, 0, Convert.ToInt32(arrtmp1length));

                            mbr.BaseStream.Position = curposmbr + arrtmp1length;
                        }
                        sw.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error!");
                    }
                }
                mbr.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                MessageBox.Show("Обрезка файла завершена за " + System.DateTime.Now.Subtract(copytime).TotalSeconds + " секунд!", "Отличные новости");
            }
        }

        /// <summary>
        /// Converts one packed-BCD byte to its decimal value: the high nibble gives the tens and
        /// the low nibble the units, so 0x59 gives 5*10+9 = 59.
        /// </summary>
        private byte hex_to_byte(byte hex)
        {
            return Convert.ToByte(hex / 16 * 10 + (hex % 16));
        }

        /// <summary>
        /// Checks every record's CRC byte on its worker and writes a report to CRCfilename. The
        /// report opens with three fixed-width summary lines, followed by one line for each bad
        /// record and each Unix-time gap that CRCByteToStr reports. The summary is filled in at the
        /// end by overwriting the placeholders. The counters are fields and are cleared in finally,
        /// so each run starts from zero.
        /// </summary>
        private void CheckCRC()
        {
            long curposmbr = 0;
            long arrtmp1length = 4096;
            byte[] arrtmp1 = new byte[arrtmp1length];
            mbr.Close(); //закроем блок потому что ниже будет создаваться новый
            //создание файла
            string tmpfilename = CRCfilename;
            try
            {
                if (File.Exists(tmpfilename))
                {
                    File.Delete(tmpfilename);
                }
                mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open));
                StreamWriter sw = new System.IO.StreamWriter(tmpfilename, true);
                // These lines reserve space at the start of the file. The final lines are written
                // over them at position 0, so each must have exactly its placeholder's length: the
                // percentages get three integer digits, enough for 100.
                sw.Write("CRC OK  - 000000000 (000.00%)\n");
                sw.Write("CRC BAD - 000000000 (000.00%)\n");
                sw.Write("DLC > 8 - 000000000 (000.0000%)\n");

                clsCANFile.Init();

                // Same chunked streaming as converttoasc, with the text coming from CRCByteToStr.
                while (mbr.BaseStream.Position < mbr.BaseStream.Length)
                {
                    workerCRC.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));
                    curposmbr = mbr.BaseStream.Position;

                    if (mbr.BaseStream.Position + arrtmp1length > mbr.BaseStream.Length)
                    {
                        arrtmp1length = mbr.BaseStream.Length - mbr.BaseStream.Position;
                        Array.Resize<byte>(ref arrtmp1, Convert.ToInt32(arrtmp1length));
                    }

                    mbr.BaseStream.Read(arrtmp1, 0, Convert.ToInt32(arrtmp1length));
                    sw.Write(CRCByteToStr(arrtmp1));
                    mbr.BaseStream.Position = curposmbr + arrtmp1length;
                }

                workerCRC.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));
                
                // Flush writes the buffered text before the seek. Without it, buffered text would
                // later land at position 0 over the summary.
                sw.Flush();
                sw.BaseStream.Position = 0;
                // With no bad records, the OK line uses a fixed 100,00 that has the placeholder's
                // width.
                if (CRC8_counter[1] == 0)
                {
                    sw.Write("CRC OK  - " + CRC8_counter[0].ToString("D9") + " (100,00%)\n");
                }
                else
                {
                    // Percentages use the format 000.00, which gives three integer digits; 990 OK
                    // and 10 BAD give 099.00% and 001.00%.
                    sw.Write("CRC OK  - " + CRC8_counter[0].ToString("D9") + " (" + ((double)CRC8_counter[0] / ((double)CRC8_counter[0] + (double)CRC8_counter[1]) * 100).ToString("000.00") + "%)\n");
                }
                sw.Write("CRC BAD - " + CRC8_counter[1].ToString("D9") + " (" + ((double)CRC8_counter[1] / ((double)CRC8_counter[0] + (double)CRC8_counter[1]) * 100).ToString("000.00") + "%)\n");
                // The DLC share is relative to the OK count and has four decimals, matching its
                // longer placeholder.
                sw.Write("DLC > 8 - " + DLCerr_counter.ToString("D9") + " (" + ((double)DLCerr_counter / (double)CRC8_counter[0] * 100).ToString("000.0000") + "%)\n");
                mbr.Close();
                sw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                // The previous Unix time is cleared so that the next run does not compare its
                // first record with this run's last.
                prevUnixTime = new DateTime();
                Trace.WriteLine("CRC OK - " + CRC8_counter[0] + "\n" + "CRC BAD - " + CRC8_counter[1] +"\n" + "DLC errors - " + DLCerr_counter);
                CRC8_counter[0] = 0;
                CRC8_counter[1] = 0;
                DLCerr_counter = 0;
                MessageBox.Show("Проверка CRC файла завершена за " + System.DateTime.Now.Subtract(copytime).TotalSeconds + " секунд!", "Отличные новости");
            }
        }

        /// <summary>
        /// Scans one chunk record by record, counting CRC results and building report lines. The
        /// offsets in the lines are absolute and come from mbr's position, which right after the
        /// chunk read is the chunk end, so this must be called before the position moves. For
        /// example, a chunk read from 0x1000 ends at 0x2000, and record i = 0x20 prints as 0x1020.
        /// </summary>
        public string CRCByteToStr(byte[] arr)
        {
            string mystr = "";
            int i = 0;
            while (i <= arr.Length)
            {
                // Stops when less than a whole record remains at i, so the CRC read stays inside
                // the buffer.
                if (i + MIN_SOCK_CAN_PACKET > arr.Length)
                {
                    break;
                }

                // Byte 0 of the record is compared with the result of clsCANFile.CalculateCRC8_TAB
                // for this record position.
                if (arr[i] == clsCANFile.CalculateCRC8_TAB(ref arr, 0, i+1, 15))
                    {
                    CRC8_counter[0]++;
                } else
                {
                    // A bad record is only reported and counted; its other fields are not
                    // examined.
                    CRC8_counter[1]++;
                    mystr += (mbr.BaseStream.Position - arr.Length + i).ToString("X") + " - BAD CRC\n";
                    i += MIN_SOCK_CAN_PACKET;
                    continue;
                }

                int mdlc = arr[i + 3] >> 4;
                // A DLC above 8 marks a record whose bytes 4 to 7 are read as little-endian
                // seconds since 1970 UTC.
                if ((mdlc > 8))
                {
                    uint UnixTime = BitConverter.ToUInt32(arr, i+4);
                    DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                    dtDateTime = dtDateTime.AddSeconds(UnixTime);
                    DLCerr_counter++;

                    
                    // A one-second step counts as continuous. Year 1 marks that no earlier time has
                    // been seen yet.
                    if (prevUnixTime != dtDateTime && prevUnixTime.Year!= 1 && dtDateTime.Subtract(prevUnixTime).TotalSeconds != 1)
                    {
                        // The gap line gives the previous offset and time, then this offset and
                        // time. Equal times are not reported, so repeats within a second pass,
                        // while a step of 2 seconds is reported.
                        mystr += prevStreamPos.ToString("X") + ": " + prevUnixTime.ToLongTimeString() + " " + prevUnixTime.ToLongDateString() + " — " + (mbr.BaseStream.Position - arr.Length + i).ToString("X") + ": " + dtDateTime.ToLongTimeString() + " " + dtDateTime.ToLongDateString() + " : "+ "Unix Time messages warning" + "\n";
                    }
                    prevStreamPos = mbr.BaseStream.Position - arr.Length + i;
                    prevUnixTime = dtDateTime;

                    
                    i += MIN_SOCK_CAN_PACKET;
                }
                else
                {
                    i += MIN_SOCK_CAN_PACKET;
                }
            }
            return mystr;
        }

        /// <summary>
        /// Writes a filtered copy of the file on its worker, keeping only records whose message
        /// object is marked in settings. The output name lists the 1-based positions of the
        /// Element_CAN entries whose Cut value is true: with entries 1 and 3 marked, log.can gives
        /// log_CAN_1_3.CAN. The file is streamed in 4096-byte chunks through WSByteToStr, and the
        /// kept bytes are written unchanged.
        /// </summary>
        private void CutAllCAN()
        {
            long curposmbr = 0;
            long arrtmp1length = 4096;
            byte[] arrtmp1 = new byte[arrtmp1length];
            int i = 0;
            mbr.Close(); //закроем блок потому что ниже будет создаваться новый

            //создание файла
            string tmpfilename = WSfilename;
            foreach(System.Xml.Linq.XElement elems in clsSettings.xdoc.Element("Table").Elements("Element_CAN"))
            {
                i++;
                // Boolean.Parse accepts only "true" or "false" in any letter case and throws for
                // any other text.
                if (Boolean.Parse(elems.Element("Cut").Value))
                {
                    tmpfilename += "_" + i.ToString();
                }
            }

            tmpfilename += ".CAN";
            
            try
            {
                if (File.Exists(tmpfilename))
                {
                    File.Delete(tmpfilename);
                }
                mbr = new System.IO.BinaryReader(System.IO.File.Open(CANfilename, System.IO.FileMode.Open));
                // FileMode.Create replaces any file with that name.
                FileStream newfile = new System.IO.FileStream(tmpfilename, FileMode.Create);
                BinaryWriter bw = new System.IO.BinaryWriter(newfile);

                clsCANFile.Init();

                while (mbr.BaseStream.Position < mbr.BaseStream.Length)
                {
                    workerWS.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));
                    curposmbr = mbr.BaseStream.Position;

                    if (mbr.BaseStream.Position + arrtmp1length > mbr.BaseStream.Length)
                    {
                        arrtmp1length = mbr.BaseStream.Length - mbr.BaseStream.Position;
                        Array.Resize<byte>(ref arrtmp1, Convert.ToInt32(arrtmp1length));
                    }

                    mbr.BaseStream.Read(arrtmp1, 0, Convert.ToInt32(arrtmp1length));
                    // BinaryWriter.Write(byte[]) writes the bytes without a length prefix, so the
                    // chunks join into one continuous record stream.
                    bw.Write(WSByteToStr(arrtmp1));
                    mbr.BaseStream.Position = curposmbr + arrtmp1length;
                }

                workerWS.ReportProgress((int)((float)mbr.BaseStream.Position / (float)filelength * 10000));

                mbr.Close();
                bw.Close();
                newfile.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!");
            }
            finally
            {
                // Clears the fields shared with CheckCRC.
                prevUnixTime = new DateTime();
                CRC8_counter[0] = 0;
                CRC8_counter[1] = 0;
                MessageBox.Show("Подготовка .CAN файла завершена за " + System.DateTime.Now.Subtract(copytime).TotalSeconds + " секунд!", "Отличные новости");
            }
        }

        /// <summary>
        /// Returns, in order, the records of one chunk that pass the CRC check and whose message
        /// object is enabled in clsSettings.Cut. The output array starts at chunk size and shrinks
        /// by 16 for each dropped record, while j advances by 16 for each kept one. So j + 16 never
        /// passes the array's length, and the final length is exactly the kept records times 16.
        /// </summary>
        public byte[] WSByteToStr(byte[] arr)
        {
            byte[] newarr = new byte[arr.Length];
            int i = 0;
            int j = 0;
            bool extended = false;
            while (i <= arr.Length)
            {
                if (i + MIN_SOCK_CAN_PACKET > arr.Length)
                {
                    break;
                }

                // Records that fail the CRC check are counted and dropped.
                if (arr[i] == clsCANFile.CalculateCRC8_TAB(ref arr, 0, i + 1, 15))
                {
                    CRC8_counter[0]++;
                } else
                {
                    CRC8_counter[1]++;
                    Array.Resize<byte>(ref newarr, newarr.Length - MIN_SOCK_CAN_PACKET);
                    i += MIN_SOCK_CAN_PACKET;
                    continue;
                }        
                
                // Bit 31 of the little-endian word at offset 4, the top bit of byte 7, marks an
                // extended frame.
                if(((BitConverter.ToUInt32(arr, i+4) >> 31) & 1) != 0)
                {
                    extended = true;
                } else
                {
                    extended = false;
                }

                // Bits 16 and 17 of the first word, the low two bits of byte 2, give objects 1 to
                // 4; for example, byte 2 of 0x02 gives 3.
                uint num = BitConverter.ToUInt32(arr, i);//чтение MsgObj и его сдвиг, приведение к обч. виду
                int ObjID = (int)((num >> 16) & 3) + 1;

                // An extended frame with bit 15 set (the top bit of byte 1) moves to objects 5 to
                // 8, so Cut is indexed 0 to 7.
                if(extended == true && (num >> 15 & 1) == 1)
                {
                    ObjID += 4;
                }

                // Cut[ObjID - 1] being false drops the record, shrinking the output by one record.
                if(!clsSettings.Cut[ObjID-1])
                {
                    Array.Resize<byte>(ref newarr, newarr.Length - MIN_SOCK_CAN_PACKET);

                    i += MIN_SOCK_CAN_PACKET;
                    continue;
                }
                else
                {
                    // Kept records are copied to the next free slot j, which keeps the output
                    // compact.
                    for (int jj = 0; jj < MIN_SOCK_CAN_PACKET; jj++)
                    {
                        newarr[j + jj] = arr[i + jj];
                    }
                    j += MIN_SOCK_CAN_PACKET;
                }

                i += MIN_SOCK_CAN_PACKET;
            }

            return newarr;
        }
    }
}
