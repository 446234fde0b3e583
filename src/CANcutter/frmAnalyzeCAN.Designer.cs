namespace CANcutter
{
    partial class frmAnalyzeCAN
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAnalyzeCAN));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.btnTime = new System.Windows.Forms.Button();
            this.btnMess = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.bgwFindIntervals = new System.ComponentModel.BackgroundWorker();
            this.button2 = new System.Windows.Forms.Button();
            this.colID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPeriodStart = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPeriodEnd = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPeriodOffsetS = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPeriodOffsetE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMesInSec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTmp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNewSec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTmp2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPeriodLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colID,
            this.colCount,
            this.colPeriodStart,
            this.colPeriodEnd,
            this.colPeriodOffsetS,
            this.colPeriodOffsetE,
            this.colMesInSec,
            this.colTmp,
            this.colNewSec,
            this.colTmp2,
            this.colPeriodLength});
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(655, 406);
            this.dataGridView1.TabIndex = 0;
            // 
            // btnTime
            // 
            this.btnTime.Location = new System.Drawing.Point(686, 26);
            this.btnTime.Name = "btnTime";
            this.btnTime.Size = new System.Drawing.Size(102, 23);
            this.btnTime.TabIndex = 1;
            this.btnTime.Text = "Time intervals";
            this.btnTime.UseVisualStyleBackColor = true;
            this.btnTime.Click += new System.EventHandler(this.BtnTime_Click);
            // 
            // btnMess
            // 
            this.btnMess.Location = new System.Drawing.Point(686, 68);
            this.btnMess.Name = "btnMess";
            this.btnMess.Size = new System.Drawing.Size(102, 23);
            this.btnMess.TabIndex = 2;
            this.btnMess.Text = "Messages";
            this.btnMess.UseVisualStyleBackColor = true;
            this.btnMess.Click += new System.EventHandler(this.BtnMess_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(686, 113);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(102, 35);
            this.button1.TabIndex = 3;
            this.button1.Text = "Convert this interval to .asc";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.FromArgb(6, 176, 37);
            this.progressBar1.Location = new System.Drawing.Point(12, 424);
            this.progressBar1.Maximum = 10000;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(776, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 4;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // bgwFindIntervals
            // 
            this.bgwFindIntervals.WorkerReportsProgress = true;
            this.bgwFindIntervals.WorkerSupportsCancellation = true;
            this.bgwFindIntervals.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwFindIntervals_DoWork);
            this.bgwFindIntervals.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwFindIntervals_ProgressChanged);
            this.bgwFindIntervals.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwFindIntervals_RunWorkerCompleted);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(686, 154);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(102, 35);
            this.button2.TabIndex = 5;
            this.button2.Text = "Cut this interval";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // colID
            // 
            this.colID.HeaderText = "ID";
            this.colID.Name = "colID";
            // 
            // colCount
            // 
            this.colCount.HeaderText = "Count";
            this.colCount.Name = "colCount";
            // 
            // colPeriodStart
            // 
            this.colPeriodStart.HeaderText = "Period start time";
            this.colPeriodStart.Name = "colPeriodStart";
            this.colPeriodStart.Width = 150;
            // 
            // colPeriodEnd
            // 
            this.colPeriodEnd.HeaderText = "Period end time";
            this.colPeriodEnd.Name = "colPeriodEnd";
            this.colPeriodEnd.Width = 150;
            // 
            // colPeriodOffsetS
            // 
            this.colPeriodOffsetS.HeaderText = "Period start offset";
            this.colPeriodOffsetS.Name = "colPeriodOffsetS";
            // 
            // colPeriodOffsetE
            // 
            this.colPeriodOffsetE.HeaderText = "Period end offset";
            this.colPeriodOffsetE.Name = "colPeriodOffsetE";
            // 
            // colMesInSec
            // 
            this.colMesInSec.HeaderText = "Maximum mes/sec";
            this.colMesInSec.Name = "colMesInSec";
            this.colMesInSec.Visible = false;
            // 
            // colTmp
            // 
            this.colTmp.HeaderText = "Temp column";
            this.colTmp.Name = "colTmp";
            // 
            // colNewSec
            // 
            this.colNewSec.HeaderText = "newsecond";
            this.colNewSec.Name = "colNewSec";
            this.colNewSec.Visible = false;
            // 
            // colTmp2
            // 
            this.colTmp2.HeaderText = "Here is a lot of messages";
            this.colTmp2.Name = "colTmp2";
            this.colTmp2.Visible = false;
            // 
            // colPeriodLength
            // 
            this.colPeriodLength.HeaderText = "Period length";
            this.colPeriodLength.Name = "colPeriodLength";
            // 
            // frmAnalyzeCAN
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnMess);
            this.Controls.Add(this.btnTime);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmAnalyzeCAN";
            this.Text = "CAN file analyze";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmAnalyzeCAN_FormClosed);
            this.Load += new System.EventHandler(this.FrmAnalyzeCAN_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button btnTime;
        private System.Windows.Forms.Button btnMess;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.ComponentModel.BackgroundWorker bgwFindIntervals;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.DataGridViewTextBoxColumn colID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPeriodStart;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPeriodEnd;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPeriodOffsetS;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPeriodOffsetE;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMesInSec;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTmp;
        private System.Windows.Forms.DataGridViewTextBoxColumn colNewSec;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTmp2;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPeriodLength;
    }
}
