using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Mbox;
using Microsoft.Identity.Client;

namespace WelneLix
{
    /// <summary>
    /// Fields the other parts read, and the other names they use for one control or field:
    /// each alias reads and writes the one member.
    /// </summary>
    public partial class MainWindow : Form
    {
        #region Fields

        // Wizard step shown now (0 is the first page)
        private int targetLabelIndex;

        // Folder tree of the source stores: last node Add1 added, and the root GetMainDirectory builds
        private TreeNode tnLastAdded;
        private TreeNode rootNode;

        private bool useCustomSource;
        private bool includeAllFiles;
        private string relativePath = string.Empty;
        private string reportFilePath;
        private string strTempDirectory;
        private bool showExtraMessage;
        private string outputFolder;
        private string olmOutputFile;
        private string csvRootFolder;
        private string csvOutputPath;
        private string strSourcePath;
        private string strRetSourceDirectory;
        private string strLogFilePath;
        private string strInstallationPath = System.IO.Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
        private string strCompanyName = "WelneLix";
        private string strOlStoreKey = @"Software\Microsoft\Windows NT\CurrentVersion\ProfileList";
        private string strDestPstFileDir = string.Empty;
        private string strCurrentTask;
        private string currentPath;
        private string lastError = string.Empty;
        private string selectedFolderPath = string.Empty;
        private string destinationRootFolder = string.Empty;
        private string licenseStatus;
        private string OEClassicDirectory;
        private bool blnOEClassicDirectoryFound;

        // Stores picked at step 4: store paths, their tree nodes and the account names under them
        private List<string> ListSelectedPath = new List<string>();
        private List<string> accountNames = new List<string>();
        private List<string> mailEntries = new List<string>();
        private List<TreeNode> addedNodes = new List<TreeNode>();
        private List<string> foldernames = new List<string>();
        private List<FolderInfoClass> g_ListofFolders = new List<FolderInfoClass>();
        private List<string> lstFolderInfo = new List<string>();
        private List<string> aryAcceptAccountList = new List<string>();
        private Hashtable hashtabDBConatiner = new Hashtable();
        private Hashtable hashtableMapLegacyDN = new Hashtable();
        private LinkedList<StoreDBContainersTable> lltStoreDBContainersTable = new LinkedList<StoreDBContainersTable>();
        private int bOverwrite_Existing;
        private int cd606243359cb4ec8c36c3f2c4b14b43f;
        private List<int> ce666d9c3f21f6f52dbac111f3d42dbbe = new List<int>();
        private List<long> c45e689e2c22ecfd62cc8856050ea4711 = new List<long>();
        private List<long> cf3d4cbee21b0ee585c1f1a80562f3fbd = new List<long>();
        private ArrayList c2e1252ab12f6f720d81ba8ed67be8a44 = new ArrayList();

        // Tree scan: file picks of the Browse dialog, and its options
        private bool bSelectDirectory;
        private bool bDisplayOnlyDataContainerForStatistics;
        private bool bForPersonalMailFolderUser;
        private bool blnIsActiveMailBoxApplicableForUser;
        private int itemsProcessedPerDB;
        private int SelectedIndexLotusClient;
        private int i_current_mail_client;
        private int fileNameFormat;
        private int selectedFormatIndex;

        // Threads of the window: the tree loader, and the connection started by the tree reload
        private Thread workerThread;
        private Thread thConn;

        // Flags of a run that no control sets
        private bool APPENDATTACHMENT;
        private bool isMePrivate;
        private bool isPrivateItemCopied;
        private bool isDominoFormat;
        private bool allowNotesFormat;

        // IMAP upload: host, port, user, password, the clients of the current store and its flags
        private string cdeec3f781de14287ffb0b9db08f5d581;
        private int c30b9012c0fd7a8559fd623cef8cae5de;
        private string c8449151e3a7dda5bd0131e4910951461;
        private string c7161631cb9d2dafdcaeef4b721fed5e1;
        private int c395513ff1b135cd27625b12930062b1b;
        private bool cb0ffe7a78b3eca713224e1b564e00485;
        private bool cd9f2c8beba4cf407cb9e88326e1e8c33;
        private string ca5bdfb6645dc5d7d0d7791d27d584286;
        private Chilkat.Imap c86f9a57258f7ff9f9470de1bcf2751c9;
        private ImapClient cfe599f85e995bef7680105468bab3cbd;
        private MailBee.ImapMail.Imap c3a31e7b0fb8ffabb25f8f7543cf11239;

        // Exchange upload: destination folder, folder name, delegate users and the client to close
        private ExchangeFolderInfo ccd7b2b2ae9ae1f3c037bc3a921b9464d;
        private string c66c18abcfe532c71793e8666d6a478eb;
        private List<string> cdfa65a9b7a053db80633815a3081932c = new List<string>();
        private List<string> cc182d4f5b2ab4556daa867da68b790f0 = new List<string>();
        private string cc221bc3d788cc530bacbcd15de953c5d;
        private IDisposable c2fc1d209dfbc6b2741247ce9085355dd;
        private IPublicClientApplication publicClientApp;
        private OAuthNetworkCredential oauthCredential;
        private string ewsUrl;

        // File outputs: mbox writer and its path, current source file name, CSV folder, tar path
        private MboxrdStorageWriter c5071d0f5e3e6d973c166ce6e702c9087;
        private string c231b3f762e7248ff4f1a09a09d951081;
        private string c12b594439d42dd054724927a09cd8814;
        private string c4f576c40ee3fbf17ca06575debfad6f3;
        private string cc674612b2bcdbc6b87c5b46f0086bc77;

        // Notes output
        private Domino.NotesSession notesSession;
        private Domino.NotesDatabase sourceDatabase;
        private Domino.NotesDatabase createdDatabase;
        private string targetFilePath;

        // Word and PDF converters of the PDF and Word outputs
        private SautinSoft.PdfVision pdfVision;
        private SautinSoft.UseOffice wordConverter;

        // Arguments handed to the activation tool
        private string cf6bbbd69cfed7a25f5f250a5c0ed1d90 = string.Empty;

        private static System.Net.Security.RemoteCertificateValidationCallback rcvc;
        private static readonly Random RandomSource = new Random();

        private enum current_mail_client { Outlook, notes9, notes10 }

        #endregion Fields

        #region Other names of one member

        private int c6c296a97cfa039092061f6d0129f78e5 { get => conversionType; set => conversionType = value; }
        private int intExportOption { get => conversionType; set => conversionType = value; }
        private int conversionMode { get => intGeneralOption; set => intGeneralOption = value; }
        private int gintCurrentPageNumber { get => targetLabelIndex; set => targetLabelIndex = value; }
        private TextBox c8fdbd4adcd1693fc6fac9cfc9810342c => infoTextBox;
        private TextBox txtBrowseOutputDIrectory => infoTextBox;
        private TextBox txtTargetFolder => infoTextBox;
        private TextBox txtDestinationPath => infoTextBox;
        private Button c8da0e4955578e8f18438c2c858f02532 => btnDestinationPath;
        private CheckBox cdce19bd304b081d5abd8e4ff0f10ccc5 => chkPreview;
        private CheckBox previewCheckBox => chkPreview;
        private TreeView tvw => folderTree;
        private TreeView cc4d90a816022fc93ac32aa5446b09124 => folderTree;
        private TreeNode c9afb075050b184981f71ebaa9f9c4b36 { get => tnLastAdded; set => tnLastAdded = value; }
        private TreeNode MyRootNode { get => rootNode; set => rootNode = value; }
        private TextBox txtCustomPath => sourcePathTextBox;
        private TextBox txtPSTDirectory => sourcePathTextBox;
        private Label txtDirectory => defaultPathLabel;
        private RadioButton optDefault => defaultPathRadioButton;
        private RadioButton optPSTImport => customPathRadioButton;
        private Button cmdSelectSource => browseButton;
        private Button cmdSelectFolders => loadButton;
        private bool isCustomPathSelected { get => useCustomSource; set => useCustomSource = value; }
        private ComboBox cboExportOption => formatComboBox;
        private TextBox c5cd83dddbbcfddccdfc7c32c1a5b2197 => serverTextBox;
        private TextBox txtTargetServer => serverTextBox;
        private Label lblTargetServer => serverLabel;
        private TextBox c9effdbf166c14fefdf1a712afda8189d => passwordTextBox;
        private TextBox txtTargetAccount => passwordTextBox;
        private Label lblTargetAccount => passwordLabel;
        private TextBox c7d33814af34045bd452b73daa38145a3 => emailTextBox;
        private TextBox cboLotusNotesServers => emailTextBox;
        private TextBox c5bc5f660d3103f428ead98687f5bd072 => pathTextBox;
        private TextBox lblLotusNotesIDFile => pathTextBox;
        private DataGridView dataGridView1 => mailboxGrid;
        private ContextMenuStrip rowSelection => accountMenu;
        private Panel cc00e98487d9cf4f342fe822a24f2d592 => mainPanel;
        private Button cd54c52b6e4f7f22617a9731ebf2bcf03 => actionButton;
        private Button cmdNext => actionButton;
        private Button runButton => actionButton;
        private TabControl comboBox1 => tabs;
        private Label c85c665a1dc14e73a63cbb86e39ace227 => progressLabel;
        private SaveFileDialog c620c702943f5c16809b99360e8f5e414 => saveFileDialog;
        private SaveFileDialog dialogSaveFile => saveFileDialog;
        private string c25119f163043f0132cb3fee469b946a2 => caption;
        private string strBlockTitle => caption;
        private string clientNameStandard => caption;
        private string strMsgBoxCaption => caption;
        private string strApplicationTitle => caption;
        private string ExecutableNameWithoutExtension => caption;
        private string ca0157c630354396c80d2634b796b85b8 { get => statusText; set => statusText = value; }
        private string errorMsg { get => statusText; set => statusText = value; }
        private string ce759e623d00b318b74053b885a90eb56 { get => relativePath; set => relativePath = value; }
        private string strResultFileName { get => relativePath; set => relativePath = value; }
        private string strCommonSavedFileName { get => relativePath; set => relativePath = value; }
        private bool cb6f0a15932f22e4e4c1bb6ce0433bb1e => includeAllFiles;
        private bool cbRunProgram => includeAllFiles;
        private bool isBasedOnCategory => includeAllFiles;
        private bool c04bab1e3ef40a2429bde80fb14fbd41c => isCancelled;
        private bool GENERATEZIP => isCancelled;
        private bool c6e3b4818b25d12174302b20c3fed2992 => isCancelled2;
        private string c5c533f48dd4112b1c2d7a2f0f1ea9c82 => reportFilePath;
        private string strWelneLixLOGDirectory => reportFilePath;
        private string strResultFolderName => reportFilePath;
        private string c9759e01837eec3d593aea8451a942d6e => strTempDirectory;
        private Thread cd1687de7dbcd2c037d3a2e66fff50f00 { get => workerThread2; set => workerThread2 = value; }
        private Thread thrStartProcess => workerThread2;
        private bool c721707ea0309798d92a7f2e816906b5d => showExtraMessage;
        private LinkedList<StoreDBContainersTable> c7791af20314b446789609554c0be3a46 => lltStoreDBContainersTable;
        private int c6bb8ca0862830576716a0b450454ead6 { get => bOverwrite_Existing; set => bOverwrite_Existing = value; }
        private IPublicClientApplication PublicClientApplication => publicClientApp;
        private IPublicClientApplication c9e82aff1eca98b4cb70ee2bfcc0ac070 => publicClientApp;
        private OAuthNetworkCredential OAuthCredentials { get => oauthCredential; set => oauthCredential = value; }
        private OAuthNetworkCredential c7d3953920b722d21c2bc639cd4d5020d { get => oauthCredential; set => oauthCredential = value; }
        private string ewsServiceUrl => ewsUrl;
        private string c8d973668c18838cfb9b2a7061403e476 => ewsUrl;
        private ExchangeMailboxInfo c2551427e3940aeeda4e7b72a42dccf09 { get => currentMailboxInfo; set => currentMailboxInfo = value; }

        #endregion Other names of one member
    }
}
