using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow
    {
        private System.ComponentModel.IContainer components = null;

        // Wizard pages: 0 start, 1 conversion type, 2 source, 3 folders, 4 destination and run
        private TabControl tabs;
        private TabPage tabPgStart;
        private TabPage tabPgType;
        private TabPage tabPgSource;
        private TabPage tabPgFolders;
        private TabPage tabPgRun;
        private TabPage resultsTabPage;

        private Label titleLabel;
        private LinkLabel lnkWebsite;
        private LinkLabel lnkHelp;
        private Button btnActivate;

        private Label lblType;
        private Label lblExportStatus;

        private RadioButton defaultPathRadioButton;
        private Label defaultPathLabel;
        private RadioButton customPathRadioButton;
        private TextBox sourcePathTextBox;
        private Button browseButton;
        private Button loadButton;
        private CheckBox selectAllCheckBox;
        private CheckBox chkReccursive;
        private CheckBox chkOneDrive;
        private CheckBox chkLotus;
        private ComboBox cboLotusVer;
        private CheckBox chkNotesSetup;
        private Label Notes_Domino_Info;
        private CheckBox chkOutOfPlaceRecovery;
        private ComboBox lst_databases;
        private Button cmdStartOver;
        private Label lblProfile;
        private ComboBox cboProfile;
        private Label lblSource;
        private Button cmdSource;
        private Button cmdOptions;
        private Button cmdScan;
        private Button cmdConvert;
        private Label lblSummary;
        private Label lblSummaryValue;
        private Label lblTarget;
        private Label lblTargetValue;
        private Label lblWarning;
        private TextBox txtWarning;
        private Label label7;
        private Button commonFilesButton;

        private TreeView folderTree;
        private ImageList treeImages;

        private Label lblDestinationPath;
        private Button btnDestinationPath;
        private CheckBox chkPreview;
        private CheckBox chkCustomOption;
        private TextBox txtCustomOption;
        private CheckBox chkRetainPSTHierarchy;
        private Label lblRetainPSTHierarchy;
        private Label lblAdditionalOption;
        private TextBox txtAdditionalOption;
        private Label lblSourceServer;
        private ComboBox cboSourceServer;
        private Button btnSourceServer;
        private CheckBox chkLMOfflineOption;
        private CheckBox chkServerOption;
        private CheckBox chkAlternateMode;
        private CheckBox chkAllInOneFolder;
        private RadioButton rbFullHierarchyOutlook;
        private CheckBox accountFoldersCheckBox;
        private CheckBox otherImapClientCheckBox;
        private CheckBox existingFoldersCheckBox;
        private CheckBox folderPerStoreCheckBox;
        private CheckBox skipPrivateFoldersRltoRecovery;
        private CheckBox RecoveringMode;
        private TabControl tabCtrlOptions;
        private TabPage tabPgGeneral;
        private TabPage tabPgRefine;
        private TabPage tabLotusEmailAccountPage;
        private Label hostLabel;
        private Label portLabel;
        private TextBox txtLotusNotesMailIDFileLocation;
        private TextBox txtLotusNotesMailIDPassword;
        private Label lblEmailAccountTitle;
        private Label waitLabel;
        private Button btnStop;
        private LinkLabel lnkLog;
        private Button cmdShowLogFile;

        // Parts of the Notes export that keep their controls out of sight
        private ComboBox modeComboBox;
        private ComboBox sourceComboBox;
        private CheckBox openResultCheckBox;
        private CheckBox convertCheckBox;

        private SaveFileDialog saveFileDialog;
        private FolderBrowserDialog folderBrowserDialog;
        private OpenFileDialog openFileDialog;
        private System.ComponentModel.BackgroundWorker bgrndWrkEnumerateFolder;
        private System.ComponentModel.BackgroundWorker bgrndWrkOffice365;


        public MainWindow()
        {
            InitializeComponent();
            srcMboxFiles = new System.Collections.ArrayList();
            srchItemDB = new System.Collections.Generic.List<TreeNode>();
            caption = Text;
            reportFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strCompanyName, "Logs");
            System.IO.Directory.CreateDirectory(reportFilePath);
            strLogFilePath = reportFilePath + "\\Log.txt";
            csvRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\CSV";
            ApplyLicense();
        }

        private static T Place<T>(Control parent, T control, int x, int y, int width, string text = null) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            if (text != null)
                control.Text = text;
            parent.Controls.Add(control);
            return control;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            mainPanel = new Panel();
            tabs = new TabControl();
            tabPgStart = new TabPage("Start");
            tabPgType = new TabPage("Type");
            tabPgSource = new TabPage("Source");
            tabPgFolders = new TabPage("Folders");
            tabPgRun = new TabPage("Destination");
            resultsTabPage = new TabPage("Mailboxes");
            treeImages = new ImageList(components);
            saveFileDialog = new SaveFileDialog();
            folderBrowserDialog = new FolderBrowserDialog();
            openFileDialog = new OpenFileDialog();
            bgrndWrkEnumerateFolder = new System.ComponentModel.BackgroundWorker();
            bgrndWrkOffice365 = new System.ComponentModel.BackgroundWorker();
            accountMenu = new ContextMenuStrip(components);

            SuspendLayout();

            mainPanel.Dock = DockStyle.Fill;
            tabs.Location = new Point(8, 8);
            tabs.Size = new Size(664, 420);
            tabs.TabPages.AddRange(new TabPage[] { tabPgStart, tabPgType, tabPgSource, tabPgFolders, tabPgRun });
            tabs.SelectedIndexChanged += tabs_SelectedIndexChanged;
            mainPanel.Controls.Add(tabs);

            // Step 1: start
            titleLabel = Place(tabPgStart, new Label(), 16, 16, 600, "Convert mail stores to files or upload them to a server.");
            lnkWebsite = Place(tabPgStart, new LinkLabel(), 16, 56, 200, "Website");
            lnkWebsite.Click += lnkWebsite_Click;
            lnkHelp = Place(tabPgStart, new LinkLabel(), 16, 84, 200, "Help");
            lnkHelp.LinkClicked += OpenHelpLink;
            btnActivate = Place(tabPgStart, new Button(), 16, 116, 120, "Activate");
            btnActivate.Click += btnActivate_Click;

            // Step 2: conversion type
            lblType = Place(tabPgType, new Label(), 16, 16, 300, "Conversion type");
            formatComboBox = Place(tabPgType, new ComboBox(), 16, 40, 320);
            formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            formatComboBox.Items.AddRange(new object[] {
                "PST file", "PST file (OST layout)", "EML files", "EML files (Windows Live)", "Notes database (NSF)",
                "MBOX files", "PDF files", "PDF files (Word)", "IMAP server", "IMAP server (second client)",
                "Google Vault", "EML files (Thunderbird)", "HTML files", "MHTML files", "Gmail (file route)",
                "Notes database (file)", "OLM file", "Notes (Lotus)", "CSV of messages", "CSV of contacts",
                "Exchange (Dynamics 365)", "Exchange (Intune)", "Gmail", "Office 365", "Yahoo",
                "Office 365 (sign-in)", "Exchange server", "Exchange server (all mailboxes)", "G Suite", "AOL",
                "Zoho", "IMAP server 1", "IMAP server 2", "IMAP server 3", "IMAP server 4" });
            formatComboBox.SelectedIndexChanged += formatComboBox_SelectedIndexChanged;
            lblExportStatus = Place(tabPgType, new Label(), 16, 76, 600);

            // Step 3: source
            defaultPathRadioButton = Place(tabPgSource, new RadioButton(), 16, 16, 160, "Default folder");
            defaultPathRadioButton.CheckedChanged += DefaultPathRadioChanged;
            defaultPathLabel = Place(tabPgSource, new Label(), 180, 20, 460);
            customPathRadioButton = Place(tabPgSource, new RadioButton(), 16, 44, 160, "Other folder");
            customPathRadioButton.CheckedChanged += CustomPathRadioChanged;
            sourcePathTextBox = Place(tabPgSource, new TextBox(), 180, 44, 300);
            browseButton = Place(tabPgSource, new Button(), 488, 42, 80, "Browse");
            browseButton.Click += cmdBrowse_Click;
            loadButton = Place(tabPgSource, new Button(), 572, 42, 70, "Load");
            loadButton.Click += WizardNext_Click;
            selectAllCheckBox = Place(tabPgSource, new CheckBox(), 16, 76, 200, "All folders");
            selectAllCheckBox.CheckedChanged += KeepSelectAllChecked;
            chkReccursive = Place(tabPgSource, new CheckBox(), 220, 76, 200, "Include subfolders");
            chkOneDrive = Place(tabPgSource, new CheckBox(), 16, 104, 200, "Folders in OneDrive");
            chkOneDrive.CheckedChanged += chkOneDrive_CheckedChanged;
            chkLotus = Place(tabPgSource, new CheckBox(), 16, 132, 120, "Notes client");
            chkLotus.CheckedChanged += chkLotus_CheckedChanged;
            cboLotusVer = Place(tabPgSource, new ComboBox(), 140, 130, 120);
            cboLotusVer.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLotusVer.Items.AddRange(new object[] { "Outlook", "Notes 9", "Notes 10" });
            cboLotusVer.Enabled = false;
            cboLotusVer.SelectedIndexChanged += cboLotusVer_SelectedIndexChanged;
            chkNotesSetup = Place(tabPgSource, new CheckBox(), 280, 132, 160, "Notes setup");
            chkNotesSetup.CheckedChanged += chk_CheckedChanged;
            chkNotesSetup.CheckedChanged += chkNotesSetup_CheckedChanged;
            Notes_Domino_Info = Place(tabPgSource, new Label(), 16, 160, 600);
            chkOutOfPlaceRecovery = Place(tabPgSource, new CheckBox(), 16, 188, 200, "Out-of-place recovery");
            chkOutOfPlaceRecovery.CheckedChanged += chkOutOfPlaceRecovery_CheckedChanged;
            lst_databases = Place(tabPgSource, new ComboBox(), 220, 186, 120);
            lst_databases.DropDownStyle = ComboBoxStyle.DropDownList;
            lst_databases.Items.AddRange(new object[] { "1", "10", "100", "1000" });
            lst_databases.Enabled = false;
            lst_databases.SelectedIndexChanged += lst_databases_SelectedIndexChanged;
            cmdStartOver = Place(tabPgSource, new Button(), 16, 220, 100, "Start over");
            cmdStartOver.Click += cmdStartOver_Click;
            lblProfile = Place(tabPgSource, new Label(), 16, 256, 80, "Profile");
            cboProfile = Place(tabPgSource, new ComboBox(), 100, 252, 200);
            lblSource = Place(tabPgSource, new Label(), 16, 284, 80, "Source");
            cmdSource = Place(tabPgSource, new Button(), 100, 280, 100, "Source");
            cmdSource.Click += findDirectory_OnClick;
            cmdOptions = Place(tabPgSource, new Button(), 204, 280, 100, "Options");
            cmdOptions.Click += countMessages;
            cmdScan = Place(tabPgSource, new Button(), 308, 280, 100, "Scan");
            cmdScan.Click += findItems;
            cmdConvert = Place(tabPgSource, new Button(), 412, 280, 100, "Convert");
            commonFilesButton = Place(tabPgSource, new Button(), 516, 280, 100, "Common files");
            lblSummary = Place(tabPgSource, new Label(), 16, 316, 80, "Summary");
            lblSummary.Click += lblMeta_Click;
            lblSummaryValue = Place(tabPgSource, new Label(), 100, 316, 200);
            lblTarget = Place(tabPgSource, new Label(), 16, 340, 80, "Target");
            lblTarget.Click += lblDropBoxDestination_Click;
            lblTargetValue = Place(tabPgSource, new Label(), 100, 340, 200);
            lblWarning = Place(tabPgSource, new Label(), 320, 316, 80, "Warning");
            lblWarning.Click += Lbl_Click;
            txtWarning = Place(tabPgSource, new TextBox(), 404, 312, 220);
            label7 = Place(tabPgSource, new Label(), 320, 344, 200);
            foreach (Control c in new Control[] { lblProfile, cboProfile, lblSource, cmdSource, cmdOptions, cmdScan, cmdConvert,
                lblSummary, lblSummaryValue, lblTarget, lblTargetValue, lblWarning, txtWarning, label7 })
                c.Visible = false;

            // Step 4: folders of the stores found
            treeImages.ImageSize = new Size(16, 16);
            for (int i = 0; i < 22; i++)
                treeImages.Images.Add(new Bitmap(16, 16));
            folderTree = Place(tabPgFolders, new TreeView(), 8, 8, 640);
            folderTree.Height = 370;
            folderTree.CheckBoxes = true;
            folderTree.ImageList = treeImages;
            folderTree.AfterSelect += delegate { OnNodeSelected(); };

            // Step 5: destination, options and run
            lblDestinationPath = Place(tabPgRun, new Label(), 16, 12, 100, "Destination");
            destinationTextBox = Place(tabPgRun, new TextBox(), 120, 8, 400);
            btnDestinationPath = Place(tabPgRun, new Button(), 528, 6, 80, "Browse");
            btnDestinationPath.Click += btnDestinationPath_Click;
            chkPreview = Place(tabPgRun, new CheckBox(), 120, 32, 300, "Save beside the source");
            chkPreview.Click += chkPreview_Click;
            accountLabel = Place(tabPgRun, new Label(), 16, 60, 100, "Account");
            accountTextBox = Place(tabPgRun, new TextBox(), 120, 56, 220);
            passwordLabel = Place(tabPgRun, new Label(), 350, 60, 70, "Password");
            passwordTextBox = Place(tabPgRun, new TextBox(), 424, 56, 180);
            passwordTextBox.UseSystemPasswordChar = true;
            hostLabel = Place(tabPgRun, new Label(), 16, 88, 100, "Server");
            hostTextBox = Place(tabPgRun, new TextBox(), 120, 84, 220);
            portLabel = Place(tabPgRun, new Label(), 350, 88, 70, "Port");
            portTextBox = Place(tabPgRun, new TextBox(), 424, 84, 80);
            foreach (Control c in new Control[] { accountLabel, accountTextBox, passwordLabel, passwordTextBox,
                hostLabel, hostTextBox, portLabel, portTextBox })
                c.Visible = false;

            tabCtrlOptions = Place(tabPgRun, new TabControl(), 8, 112, 640);
            tabCtrlOptions.Height = 170;
            tabPgGeneral = new TabPage("Options");
            tabPgRefine = new TabPage("Refine");
            tabLotusEmailAccountPage = new TabPage("Account");
            tabCtrlOptions.TabPages.AddRange(new TabPage[] { tabPgGeneral, tabPgRefine, tabLotusEmailAccountPage });
            chkCustomOption = Place(tabPgGeneral, new CheckBox(), 8, 8, 160, "Split size (GB)");
            txtCustomOption = Place(tabPgGeneral, new TextBox(), 172, 6, 60);
            chkRetainPSTHierarchy = Place(tabPgGeneral, new CheckBox(), 8, 32, 24);
            lblRetainPSTHierarchy = Place(tabPgGeneral, new Label(), 36, 36, 200, "Keep the folder layout");
            lblAdditionalOption = Place(tabPgGeneral, new Label(), 8, 60, 120, "File name");
            txtAdditionalOption = Place(tabPgGeneral, new TextBox(), 132, 56, 200);
            lblSourceServer = Place(tabPgGeneral, new Label(), 340, 10, 80, "Source server");
            cboSourceServer = Place(tabPgGeneral, new ComboBox(), 424, 6, 120);
            btnSourceServer = Place(tabPgGeneral, new Button(), 548, 4, 70, "Find");
            chkAllInOneFolder = Place(tabPgGeneral, new CheckBox(), 8, 84, 200, "All into one folder");
            rbFullHierarchyOutlook = Place(tabPgGeneral, new RadioButton(), 220, 84, 200, "Full folder layout");
            folderPerStoreCheckBox = Place(tabPgGeneral, new CheckBox(), 8, 108, 200, "One folder per store");
            FolderPerPst = Place(tabPgGeneral, new CheckBox(), 440, 84, 190, "One PST per folder name");
            objWithNamesCheckBox = Place(tabPgGeneral, new CheckBox(), 440, 108, 190, "Display names");
            getMailboxesCheckBox = Place(tabPgGeneral, new CheckBox(), 220, 108, 200, "Map to mailboxes");
            optionLabel = Place(tabPgGeneral, new Label(), 340, 36, 80, "File names");
            accountComboBox = Place(tabPgGeneral, new ComboBox(), 424, 32, 200);
            accountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            accountComboBox.Items.AddRange(new object[] { "Subject-Date", "Sender-Subject-Y-M-D", "Sender-Subject-D-M-Y",
                "Date-Sender-Subject", "Y-M-D-Time-Sender-Subject", "Y-M-D-Time", "Sender-Y-M-D-Time",
                "M-D-Y-Subject-Sender", "Y-M-D-Sender-Subject", "Number" });
            accountComboBox.SelectedIndexChanged += OnAccountSelectionChanged;
            hintLabel = Place(tabPgGeneral, new Label(), 340, 60, 80, "Sign-in");
            authComboBox = Place(tabPgGeneral, new ComboBox(), 424, 56, 200);
            authComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            authComboBox.Items.AddRange(new object[] { "Password", "Modern" });
            authComboBox.SelectedIndexChanged += FormatSelectionChanged;
            chkLMOfflineOption = Place(tabPgRefine, new CheckBox(), 8, 8, 200, "Only new items");
            chkServerOption = Place(tabPgRefine, new CheckBox(), 8, 32, 200, "Keep labels");
            chkAlternateMode = Place(tabPgRefine, new CheckBox(), 8, 56, 200, "Alternate sign-in");
            accountFoldersCheckBox = Place(tabPgRefine, new CheckBox(), 220, 8, 220, "Into the account's folders");
            otherImapClientCheckBox = Place(tabPgRefine, new CheckBox(), 220, 32, 220, "Other IMAP client");
            existingFoldersCheckBox = Place(tabPgRefine, new CheckBox(), 220, 56, 220, "Into existing folders");
            skipPrivateFoldersRltoRecovery = Place(tabPgRefine, new CheckBox(), 440, 8, 190, "Skip private folders");
            RecoveringMode = Place(tabPgRefine, new CheckBox(), 440, 32, 190, "Recovery layout");
            lblEmailAccountTitle = Place(tabLotusEmailAccountPage, new Label(), 8, 8, 300);
            txtLotusNotesMailIDFileLocation = Place(tabLotusEmailAccountPage, new TextBox(), 8, 32, 300);
            txtLotusNotesMailIDPassword = Place(tabLotusEmailAccountPage, new TextBox(), 8, 60, 200);
            txtLotusNotesMailIDPassword.UseSystemPasswordChar = true;
            modeComboBox = Place(tabLotusEmailAccountPage, new ComboBox(), 320, 8, 120);
            sourceComboBox = Place(tabLotusEmailAccountPage, new ComboBox(), 320, 36, 120);
            openResultCheckBox = Place(tabLotusEmailAccountPage, new CheckBox(), 320, 64, 160, "Open the result");
            convertCheckBox = Place(tabLotusEmailAccountPage, new CheckBox(), 320, 88, 160, "Convert");
            foreach (Control c in new Control[] { modeComboBox, sourceComboBox, openResultCheckBox, convertCheckBox })
                c.Visible = false;

            progressLabel = Place(tabPgRun, new Label(), 16, 290, 600);
            progressBar = Place(tabPgRun, new ProgressBar(), 16, 314, 500);
            waitLabel = Place(tabPgRun, new Label(), 524, 314, 100, "Please wait");
            waitLabel.Visible = false;
            btnStop = Place(tabPgRun, new Button(), 16, 344, 80, "Stop");
            btnStop.Click += StopConversion_Click;
            lnkLog = Place(tabPgRun, new LinkLabel(), 110, 348, 100, "Log file");
            lnkLog.Click += OpenLogFile;
            cmdShowLogFile = Place(tabPgRun, new Button(), 220, 344, 80, "Help");
            cmdShowLogFile.Click += cmdShowLogFile_Click;

            connectionGroupBox = Place(mainPanel, new GroupBox(), 8, 432, 300, "Reading the source");
            connectionGroupBox.Height = 48;
            connectionGroupBox.Visible = false;
            cancelButton = Place(connectionGroupBox, new Button(), 8, 18, 80, "Cancel");
            cancelButton.Visible = false;
            cancelButton.Click += delegate { isScanCancelled = true; };
            closeButton = Place(mainPanel, new Button(), 480, 444, 90, "Close");
            closeButton.Click += delegate { Close(); };
            actionButton = Place(mainPanel, new Button(), 578, 444, 90, "Next");
            actionButton.Click += WizardNext_Click;

            // The mailbox grid page is put in front by HandleLoadState.
            mailboxGrid = Place(resultsTabPage, new DataGridView(), 8, 8, 640);
            mailboxGrid.Height = 370;
            mailboxGrid.AllowUserToAddRows = false;
            mailboxGrid.Columns.Add("account", "Account");
            mailboxGrid.Columns.Add("mailbox", "Mailbox");
            mailboxGrid.Columns.Add("choose", "");
            mailboxGrid.CellClick += dataGridView1_CellClick;

            openFileDialog.Multiselect = true;
            bgrndWrkEnumerateFolder.DoWork += worker_DoWork;
            bgrndWrkOffice365.DoWork += bgrndWrkOffice365_DoWork;

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(680, 488);
            Controls.Add(mainPanel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "WelneLix";
            Load += MainWindow_Load;
            Load += OnFormLoad;
            Shown += MainWindow_Shown;
            Activated += MainWindow_Activated;
            FormClosing += MainWindow_FormClosing;
            ResumeLayout(false);
        }
    }
}
