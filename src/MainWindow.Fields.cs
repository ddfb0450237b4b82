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
    /// <summary>Fields the other parts read.</summary>
    public partial class MainWindow : Form
    {
        #region Fields

        // Wizard step shown now (0 is the first page)
        private int targetLabelIndex;

        // Folder tree of the source stores: last node AddTreeNode added, and the root GetMainDirectory builds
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
        private string profileListKey = @"Software\Microsoft\Windows NT\CurrentVersion\ProfileList";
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
        private Hashtable hashtabDBContainer = new Hashtable();
        private Hashtable hashtableMapLegacyDN = new Hashtable();
        private LinkedList<StoreDBContainersTable> lltStoreDBContainersTable = new LinkedList<StoreDBContainersTable>();
        private int bOverwrite_Existing;
        private int containerCount;
        private List<int> folderMailboxIds = new List<int>();
        private List<long> folderParentIds = new List<long>();
        private List<long> folderRootIds = new List<long>();
        private ArrayList sourceFilePaths = new ArrayList();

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
        private bool attachmentOnlyMode;
        private bool privateItemFound;
        private bool isPrivateItemCopied;
        private bool isDominoFormat;
        private bool allowNotesFormat;

        // IMAP upload: host, port, user, password, the clients of the current store and its flags
        private string imapHost;
        private int imapPort;
        private string imapUser;
        private string imapPassword;
        private int imapClientChoice;
        private bool usesFallbackTopFolder;
        private bool logImapSession;
        private string currentSourceStore;
        private Chilkat.Imap currentChilkatImap;
        private ImapClient currentImapClient;
        private MailBee.ImapMail.Imap currentMailBeeImap;

        // Exchange upload: destination folder, folder name, delegate users and the client to close
        private ExchangeFolderInfo exchangeDestinationFolder;
        private string exchangeDestinationFolderName;
        private List<string> gridAccountNames = new List<string>();
        private List<string> gridMailboxAddresses = new List<string>();
        private string currentDelegateMailbox;
        private IDisposable exchangeClientToDispose;
        private IPublicClientApplication publicClientApp;
        private OAuthNetworkCredential oauthCredential;
        private string ewsUrl;

        // File outputs: mbox writer and its path, current source file name, CSV folder, tar path
        private MboxrdStorageWriter mboxWriter;
        private string mboxFilePath;
        private string currentSourceFileName;
        private string csvOutputFolder;
        private string tarGzFilePath;

        // Notes output
        private Domino.NotesSession notesSession;
        private Domino.NotesDatabase sourceDatabase;
        private Domino.NotesDatabase createdDatabase;
        private string targetFilePath;

        // Word and PDF converters of the PDF and Word outputs
        private SautinSoft.PdfVision pdfVision;
        private SautinSoft.UseOffice wordConverter;

        // Arguments handed to the activation tool
        private string activationArguments = string.Empty;

        private static System.Net.Security.RemoteCertificateValidationCallback acceptValidCertificateCallback;
        private static readonly Random RandomSource = new Random();

        private enum current_mail_client { Outlook, notes9, notes10 }

        #endregion Fields
    }
}
