/*
 * Provides a small Windows Forms screen for choosing an application file, a table file, a log
 * file, a serial port and a baud rate, and then starting a send or receive through an HHRProtocol
 * instance. The chosen paths live in stApp, stTable and stLog, and read-only text boxes show only
 * their file names. Each file choice, clean or transfer start saves the paths and port settings to
 * MHconfig.dta with WriteSetings, and the constructor reloads them with ReadSetings. A transfer
 * disables the input controls, which come back only when HHRProtocol raises its end event. Its
 * progress and end events are handed to the form's own thread with Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace HHRMobile_000
{
    public class FormMy : Form
    {
        /// <summary>
        /// Single protocol object created in the constructor and reused by every send and receive,
        /// so its two event subscriptions are made only once.
        /// </summary>
        private HHRProtocol hhrProtocol;

        /// <summary>
        /// Full paths, unlike the text boxes, which show only the file name. They are null or empty
        /// when unset, and WriteSetings writes them as empty values.
        /// </summary>
        public String stTable;
        public String stLog;
        public String stApp;
        
        public FormMy()
        {
            InitializeComponent();

            // The port list is read once here and again whenever ReadSetings finds a Com line, so
            // ports added later show up only after a restart.
            comboBox_COM.DataSource = SerialPort.GetPortNames();

            comboBox_BR.Items.Add("115200");
            comboBox_BR.Items.Add("57600");
            comboBox_BR.Items.Add("56000");
            comboBox_BR.Items.Add("38400");
            comboBox_BR.Items.Add("28800");
            comboBox_BR.Items.Add("19200");
            comboBox_BR.Items.Add("14400");
            comboBox_BR.Items.Add("9600");

            hhrProtocol = new HHRProtocol();
            hhrProtocol.ReportEndTransmiting += new HHRProtocol.EndTransmitingEventHandler(EndTransmitingD);
            hhrProtocol.ReportProgresBar += new HHRProtocol.ProgresBarEventHandler(ProgresBarD);

            // Runs last so that saved port, baud and path values override the defaults filled in
            // above.
            ReadSetings();
        }

        private void menuItemTable_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();

            // set a filter so we'll only open text files
            open.Filter = "Table files (*.txt)|*.txt|All files (*.*)|*.*";
            open.FilterIndex = 1;

            if (open.ShowDialog() == DialogResult.OK)
            {
                // The dialog result alone is not trusted; a path is only stored and saved when the
                // file really exists.
                if (File.Exists(open.FileName))
                {
                    stTable = open.FileName;
                    FileInfo fi = new FileInfo(stTable);
                    textBoxTable.Text = fi.Name;
                    WriteSetings();                    
                }
            }
        }
        private void menuItemApp_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();

            // set a filter so we'll only open bin files
            open.Filter = "App files (*.bin)|*.bin|All files (*.*)|*.*";
            open.FilterIndex = 1;

            if (open.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(open.FileName))
                {
                    stApp = open.FileName;
                    FileInfo fi = new FileInfo(stApp);
                    textBoxApp.Text = fi.Name;
                    WriteSetings();
                }
            }
        }
        private void menuItemLog_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();

            // set a filter so we'll only open text files
            open.Filter = "Log files (*.txt)|*.txt|All files (*.*)|*.*";
            open.FilterIndex = 1;

            if (open.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(open.FileName))
                {
                    stLog = open.FileName;
                    FileInfo fi = new FileInfo(stLog);

                    textBoxLog.Text = fi.Name;
                    WriteSetings();
                }
            }
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // Only the application file is required; stTable and stLog may be null or empty and
            // are passed on unchanged.
            if (String.IsNullOrEmpty(stApp))
            {
                MessageBox.Show("Choose App file!", "App!", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            WriteSetings();

            FileInfo fi = new FileInfo(stApp);
            if (!fi.Exists)
            {
                MessageBox.Show("Wrong App file!", "App!", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // Picking Yes here is the only way a send starts; picking No leaves the controls
            // enabled and nothing is sent.
            if (DialogResult.Yes == MessageBox.Show("Database in HHR will be rewritten! Continue?", "Worning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
            {
                // The controls are disabled before the transfer starts and come back only through
                // EndTransmiting, so HHRProtocol must raise ReportEndTransmiting, or the form
                // stays locked.
                ideEnableFalse();
                this.Refresh();

                String stCOM = comboBox_COM.Text;
                Int32 stBR;

                try
                {
                    // A baud rate that is not a number falls back to 115200, and the box is reset
                    // to match, so the value used is the value shown.
                    stBR = Int32.Parse(comboBox_BR.Text);
                }
                catch
                {
                    stBR = 115200;
                    comboBox_BR.Text = "115200";
                }

                hhrProtocol.SendMemory(stApp, stTable, stLog, stCOM, stBR);
            }
        }
        private void buttonReceive_Click(object sender, EventArgs e)
        {
            SaveFileDialog open = new SaveFileDialog();

            // set a filter so we'll only save text files
            open.Filter = "Table files (*.txt)|*.txt";
            open.FilterIndex = 1;

            if (open.ShowDialog() == DialogResult.OK)
            {
                FileInfo fi = new FileInfo(open.FileName);
                if (fi.Exists)
                {
                    if (DialogResult.No == MessageBox.Show("File " + fi.Name + " exists! Rewrite?", "Worning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                    {
                        return;
                    }
                }

                // The log path is built from the table path by inserting "_log" four characters
                // from the end, e.g. C:\data\tab.txt becomes C:\data\tab_log.txt. This assumes a
                // three-letter extension such as the filter's .txt.
                stTable = fi.FullName;
                textBoxTable.Text = fi.Name;
                stLog = fi.FullName.Insert(fi.FullName.Length - 4, "_log");
                textBoxLog.Text = fi.Name.Insert(fi.Name.Length - 4, "_log");
                // Only the displayed application name is cleared; stApp keeps its value and is
                // still passed to ReadMemory and saved.
                textBoxApp.Text = "";

                ideEnableFalse();
                this.Refresh();

                WriteSetings();

                String stCOM = comboBox_COM.Text;
                Int32 stBR;

                try
                {
                    stBR = Int32.Parse(comboBox_BR.Text);
                }
                catch
                {
                    stBR = 115200;
                    comboBox_BR.Text = "115200";
                }

                hhrProtocol.ReadMemory(stApp, stTable, stLog, stCOM, stBR);
            }
        }

        public void EndTransmitingD(String mess)
        {
            // Invoke runs EndTransmiting on the thread that owns the form, so the handler can
            // touch controls even when the event is raised from another thread.
            this.Invoke(new EndTransmitingDelegate(EndTransmiting), mess);
        }
        public void EndTransmiting(String mess)
        {
            MessageBox.Show(mess, "COM", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            ideEnableTrue();
        }

        public void ProgresBarD(Int32 max, Int32 value, Int32 add)
        {
            // Same marshalling as EndTransmitingD, for progress reports.
            this.Invoke(new ProgresBarDelegate(ProgresBarMy), max, value, add);
        }
        private void ProgresBarMy(Int32 max, Int32 value, Int32 add)
        {
            progressBar1.SuspendLayout();

            progressBar1.Maximum = max;
            // ProgressBar rejects a Value above Maximum, so an overshoot such as max 100 with
            // value 120 is shown as 100.
            if (max < value)
            {
                value = max;
            }
            progressBar1.Value = value;
            // labelAdd is hidden by the designer, so this count is kept but not visible unless
            // Visible is changed.
            labelAdd.Text = add.ToString();
            
            progressBar1.ResumeLayout();
        }

        /// <summary>
        /// Must toggle the same controls as ideEnableFalse so that a finished transfer restores
        /// exactly what was locked.
        /// </summary>
        private void ideEnableTrue()
        {
            buttonSend.Enabled = true;
            buttonReceive.Enabled = true;
            comboBox_COM.Enabled = true;
            comboBox_BR.Enabled = true;
            menuItemOpenFile.Enabled = true;
            buttonCleanLog.Enabled = true;
            buttonCleanTable.Enabled = true;
        }
        private void ideEnableFalse()
        {
            buttonSend.Enabled = false;
            buttonReceive.Enabled = false;
            comboBox_COM.Enabled = false;
            comboBox_BR.Enabled = false;
            menuItemOpenFile.Enabled = false;
            buttonCleanLog.Enabled = false;
            buttonCleanTable.Enabled = false;
        }

        private void buttonCleanTable_Click(object sender, EventArgs e)
        {
            stTable = null;
            // Clearing to null is saved as an empty value; on the next load, FileInfo("") throws
            // and ReadSetings turns the field into "".
            textBoxTable.Text = stTable;

            WriteSetings();
        }
        private void buttonCleanLog_Click(object sender, EventArgs e)
        {
            stLog = null;
            textBoxLog.Text = stLog;

            WriteSetings();
        }

        /// <summary>
        /// Reads lines of the form Key = value written by WriteSetings. Each line is tested against
        /// all five keys, and a key may match anywhere in the line. A missing file leaves the
        /// defaults alone.
        /// </summary>
        private void ReadSetings()
        {
            String file_name = "MHconfig.dta";

            if (!File.Exists(file_name))
                return;

            using (StreamReader SR = File.OpenText(file_name))
            {
                String line;
                Int32 val;

                while ((line = SR.ReadLine()) != null)
                {
                    val = line.IndexOf("App = ");
                    if (val > -1)
                        stApp = line.Substring(val + 6).Trim();

                    val = line.IndexOf("Table = ");
                    if (val > -1)
                        stTable = line.Substring(val + 8).Trim();

                    val = line.IndexOf("Log = ");
                    if (val > -1)
                        stLog = line.Substring(val + 6).Trim();

                    val = line.IndexOf("Com = ");
                    try
                    {
                        if (val > -1)
                        {
                            comboBox_COM.DataSource = SerialPort.GetPortNames();
                            // The combo box allows free text, so a saved port that no longer
                            // exists is still shown as typed.
                            comboBox_COM.Text = line.Substring(val + 6).Trim();
                        }
                    }
                    catch
                    {
                        comboBox_COM.DataSource = SerialPort.GetPortNames();
                    }

                    val = line.IndexOf("BR = ");
                    try
                    {
                        if (val > -1)
                            comboBox_BR.Text = line.Substring(val + 5).Trim();
                    }
                    catch
                    {
                        comboBox_COM.Text = "115200";
                    }
                }
                SR.Close();

                // FileInfo throws on a null or empty path, so a missing or blank key ends up here.
                // Either way the field becomes "" and its box is emptied.
                try
                {
                    FileInfo fi = new FileInfo(stApp);
                    textBoxApp.Text = fi.Name;
                }
                catch
                {
                    stApp = "";
                    textBoxApp.Text = "";
                }
                try
                {
                    FileInfo fi = new FileInfo(stTable);
                    textBoxTable.Text = fi.Name;
                }
                catch
                {
                    stTable = "";
                    textBoxTable.Text = "";
                }
                try
                {
                    FileInfo fi = new FileInfo(stLog);
                    textBoxLog.Text = fi.Name;
                }
                catch
                {
                    stLog = "";
                    textBoxLog.Text = "";
                }

            }
        }
        /// <summary>
        /// Deletes and rewrites the whole file each time, always in the order App, Table, Log, Com,
        /// BR, so every save holds the current values of all five settings.
        /// </summary>
        private void WriteSetings()
        {

            String file_name = "MHconfig.dta";

            try
            {
                if (File.Exists(file_name))
                    File.Delete(file_name);

                using (StreamWriter SW = File.CreateText(file_name))
                {
                    SW.WriteLine("App = {0}", stApp);
                    SW.WriteLine("Table = {0}", stTable);
                    SW.WriteLine("Log = {0}", stLog);
                    SW.WriteLine("Com = {0}", comboBox_COM.Text);
                    SW.WriteLine("BR = {0}", comboBox_BR.Text);
                    SW.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to open the file MHconfig.dta", "Config!");
            }

        }

        private void comboBox_COM_GotFocus(object sender, EventArgs e)
        {
        }
        private void comboBox_COM_LostFocus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only warns about a non-numeric rate and leaves the text as typed; the send and receive
        /// handlers later replace it with 115200.
        /// </summary>
        private void comboBox_BR_LostFocus(object sender, EventArgs e)
        {
            try
            {
                Int32.Parse(comboBox_BR.Text);
            }
            catch
            {
                MessageBox.Show("Wrong Baut Rate!", "COM!");
            }
        }

        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            MessageBox.Show("HHR PDA Manager veresion:1.00\nExamplesoft S/A Copyright(C)2008\nCompilation Date: 10.16.2008 ", "HHR PDA Manager");
        }

        private void FormMy_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Standard designer disposal: components is disposed only when disposing is true, then the
        /// base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu (Open File with Application, DB Table and DB Log, plus About) and lays
        /// out the controls, wiring their Click and focus events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMy));
            this.mainMenu1 = new MainMenu();
            this.menuItemOpenFile = new MenuItem();
            this.menuItemApp = new MenuItem();
            this.menuItemTable = new MenuItem();
            this.menuItemLog = new MenuItem();
            this.menuItemAbout = new MenuItem();
            this.comboBox_COM = new ComboBox();
            this.progressBar1 = new ProgressBar();
            this.textBoxApp = new TextBox();
            this.labelApp = new Label();
            this.labelTable = new Label();
            this.textBoxTable = new TextBox();
            this.labelLog = new Label();
            this.textBoxLog = new TextBox();
            this.labelCOM = new Label();
            this.buttonSend = new Button();
            this.buttonReceive = new Button();
            this.buttonCleanLog = new Button();
            this.buttonCleanTable = new Button();
            this.labelAdd = new Label();
            this.comboBox_BR = new ComboBox();
            this.labelBR = new Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOpenFile);
            this.mainMenu1.MenuItems.Add(this.menuItemAbout);
            // 
            // menuItemOpenFile
            // 
            this.menuItemOpenFile.MenuItems.Add(this.menuItemApp);
            this.menuItemOpenFile.MenuItems.Add(this.menuItemTable);
            this.menuItemOpenFile.MenuItems.Add(this.menuItemLog);
            this.menuItemOpenFile.Text = "Open File";
            // 
            // menuItemApp
            // 
            this.menuItemApp.Text = "Application";
            this.menuItemApp.Click += new EventHandler(this.menuItemApp_Click);
            // 
            // menuItemTable
            // 
            this.menuItemTable.Text = "DB Table";
            this.menuItemTable.Click += new EventHandler(this.menuItemTable_Click);
            // 
            // menuItemLog
            // 
            this.menuItemLog.Text = "DB Log";
            this.menuItemLog.Click += new EventHandler(this.menuItemLog_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new EventHandler(this.menuItemAbout_Click);
            // 
            // comboBox_COM
            // 
            this.comboBox_COM.DropDownStyle = ComboBoxStyle.DropDown;
            this.comboBox_COM.ForeColor = Color.FromArgb(0, 0, 192);
            this.comboBox_COM.Location = new Point(3, 153);
            this.comboBox_COM.Name = "comboBox_COM";
            this.comboBox_COM.Size = new Size(114, 22);
            this.comboBox_COM.TabIndex = 1;
            this.comboBox_COM.LostFocus += new EventHandler(this.comboBox_COM_LostFocus);
            this.comboBox_COM.GotFocus += new EventHandler(this.comboBox_COM_GotFocus);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(1, 199);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(237, 15);
            // 
            // textBoxApp
            // 
            this.textBoxApp.BackColor = Color.FromArgb(255, 255, 192);
            this.textBoxApp.Location = new Point(1, 20);
            this.textBoxApp.Name = "textBoxApp";
            this.textBoxApp.ReadOnly = true;
            this.textBoxApp.Size = new Size(237, 21);
            this.textBoxApp.TabIndex = 3;
            this.textBoxApp.TabStop = false;
            // 
            // labelApp
            // 
            this.labelApp.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.labelApp.ForeColor = Color.Green;
            this.labelApp.Location = new Point(1, 4);
            this.labelApp.Name = "labelApp";
            this.labelApp.Size = new Size(234, 15);
            this.labelApp.Text = "Application:";
            // 
            // labelTable
            // 
            this.labelTable.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.labelTable.ForeColor = Color.Green;
            this.labelTable.Location = new Point(1, 48);
            this.labelTable.Name = "labelTable";
            this.labelTable.Size = new Size(236, 15);
            this.labelTable.Text = "DB Table:";
            // 
            // textBoxTable
            // 
            this.textBoxTable.BackColor = Color.FromArgb(255, 255, 192);
            this.textBoxTable.Location = new Point(1, 64);
            this.textBoxTable.Name = "textBoxTable";
            this.textBoxTable.ReadOnly = true;
            this.textBoxTable.Size = new Size(237, 21);
            this.textBoxTable.TabIndex = 4;
            this.textBoxTable.TabStop = false;
            // 
            // labelLog
            // 
            this.labelLog.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.labelLog.ForeColor = Color.Green;
            this.labelLog.Location = new Point(1, 91);
            this.labelLog.Name = "labelLog";
            this.labelLog.Size = new Size(236, 15);
            this.labelLog.Text = "DB Log:";
            // 
            // textBoxLog
            // 
            this.textBoxLog.BackColor = Color.FromArgb(255, 255, 192);
            this.textBoxLog.Location = new Point(1, 107);
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.Size = new Size(237, 21);
            this.textBoxLog.TabIndex = 5;
            this.textBoxLog.TabStop = false;
            // 
            // labelCOM
            // 
            this.labelCOM.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.labelCOM.ForeColor = Color.Navy;
            this.labelCOM.Location = new Point(0, 135);
            this.labelCOM.Name = "labelCOM";
            this.labelCOM.Size = new Size(98, 16);
            this.labelCOM.Text = "COM Port:";
            // 
            // buttonSend
            // 
            this.buttonSend.BackColor = Color.FromArgb(192, 224, 255);
            this.buttonSend.ForeColor = Color.Navy;
            this.buttonSend.Location = new Point(26, 227);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new Size(72, 38);
            this.buttonSend.TabIndex = 1;
            this.buttonSend.Text = "Send";
            this.buttonSend.Click += new EventHandler(this.buttonSend_Click);
            // 
            // buttonReceive
            // 
            this.buttonReceive.BackColor = Color.FromArgb(192, 224, 255);
            this.buttonReceive.ForeColor = Color.Navy;
            this.buttonReceive.Location = new Point(137, 227);
            this.buttonReceive.Name = "buttonReceive";
            this.buttonReceive.Size = new Size(72, 38);
            this.buttonReceive.TabIndex = 0;
            this.buttonReceive.Text = "Receive";
            this.buttonReceive.Click += new EventHandler(this.buttonReceive_Click);
            // 
            // buttonCleanLog
            // 
            this.buttonCleanLog.BackColor = SystemColors.ActiveCaptionText;
            this.buttonCleanLog.ForeColor = Color.FromArgb(192, 0, 0);
            this.buttonCleanLog.Location = new Point(189, 91);
            this.buttonCleanLog.Name = "buttonCleanLog";
            this.buttonCleanLog.Size = new Size(48, 16);
            this.buttonCleanLog.TabIndex = 9;
            this.buttonCleanLog.Text = "clean";
            this.buttonCleanLog.Click += new EventHandler(this.buttonCleanLog_Click);
            // 
            // buttonCleanTable
            // 
            this.buttonCleanTable.BackColor = SystemColors.ActiveCaptionText;
            this.buttonCleanTable.ForeColor = Color.FromArgb(192, 0, 0);
            this.buttonCleanTable.Location = new Point(189, 48);
            this.buttonCleanTable.Name = "buttonCleanTable";
            this.buttonCleanTable.Size = new Size(48, 16);
            this.buttonCleanTable.TabIndex = 10;
            this.buttonCleanTable.Text = "clean";
            this.buttonCleanTable.Click += new EventHandler(this.buttonCleanTable_Click);
            // 
            // labelAdd
            // 
            this.labelAdd.ForeColor = Color.Green;
            this.labelAdd.Location = new Point(3, 181);
            this.labelAdd.Name = "labelAdd";
            this.labelAdd.Size = new Size(127, 15);
            this.labelAdd.Text = "0";
            this.labelAdd.Visible = false;
            // 
            // comboBox_BR
            // 
            this.comboBox_BR.DropDownStyle = ComboBoxStyle.DropDown;
            this.comboBox_BR.ForeColor = Color.FromArgb(0, 0, 192);
            this.comboBox_BR.Location = new Point(123, 153);
            this.comboBox_BR.Name = "comboBox_BR";
            this.comboBox_BR.Size = new Size(112, 22);
            this.comboBox_BR.TabIndex = 16;
            this.comboBox_BR.LostFocus += new EventHandler(this.comboBox_BR_LostFocus);
            // 
            // labelBR
            // 
            this.labelBR.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.labelBR.ForeColor = Color.Navy;
            this.labelBR.Location = new Point(123, 135);
            this.labelBR.Name = "labelBR";
            this.labelBR.Size = new Size(98, 16);
            this.labelBR.Text = "Baud rate:";
            // 
            // FormMy
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.labelBR);
            this.Controls.Add(this.comboBox_BR);
            this.Controls.Add(this.labelAdd);
            this.Controls.Add(this.buttonCleanTable);
            this.Controls.Add(this.buttonCleanLog);
            this.Controls.Add(this.buttonReceive);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.labelCOM);
            this.Controls.Add(this.labelLog);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.labelTable);
            this.Controls.Add(this.textBoxTable);
            this.Controls.Add(this.labelApp);
            this.Controls.Add(this.textBoxApp);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.comboBox_COM);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "FormMy";
            this.Text = "HHR PDA Manager";
            this.Closing += new CancelEventHandler(this.FormMy_Closing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Private delegates whose signatures match the protocol events, used only to pass those
        /// calls through Invoke.
        /// </summary>
        private delegate void EndTransmitingDelegate(String text);
        private delegate void ProgresBarDelegate(Int32 max, Int32 value, Int32 add);

        private IContainer components = null;
        private MainMenu mainMenu1;
        private ComboBox comboBox_COM;
        private ProgressBar progressBar1;
        private TextBox textBoxApp;
        private Label labelApp;
        private Label labelTable;
        private TextBox textBoxTable;
        private Label labelLog;
        private TextBox textBoxLog;
        private Label labelCOM;
        private MenuItem menuItemOpenFile;
        private MenuItem menuItemApp;
        private MenuItem menuItemTable;
        private MenuItem menuItemLog;
        private Button buttonSend;
        private Button buttonReceive;
        private Button buttonCleanLog;
        private Button buttonCleanTable;
        private Label labelAdd;
        private ComboBox comboBox_BR;
        private Label labelBR;
        private MenuItem menuItemAbout;
    }
}
