using ResourceStore;

namespace WelneLix
{
    /// <summary>
    /// Texts of the option step (formatComboBox_SelectedIndexChanged). The two destination kinds are the store
    /// texts the Run step compares statusText with (5197 for a folder, 5268 for a file).
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Read from the store on every access; the Run step compares statusText with these texts,
        /// so changing an id changes which destination it sees.
        /// </summary>
        internal static string FolderDestinationStatus => ResourceStrings.GetString(5197);
        internal static string FileDestinationStatus => ResourceStrings.GetString(5268);
        internal const string ChooseOptionsPrompt = "Choose the options and press Next.";
        /// <summary>
        /// FileDialog filter syntax: the description, a bar, then the pattern.
        /// </summary>
        internal const string PstFileFilter = "PST files (*.pst)|*.pst";
        /// <summary>
        /// Four-digit year, then two-digit month, day, 24-hour hour, minute and second, joined by
        /// underscores: no characters barred in file names, and stamps sort by time as text.
        /// </summary>
        internal const string DateTimeFileFormat = "yyyy_MM_dd_HH_mm_ss";
        internal const string PSTFormat = ".pst";
        internal const string TXTFormat = ".txt";
        internal const string FileFilterOption15 = "Notes databases (*.nsf)|*.nsf";
        internal const string FileFormatOption15 = ".nsf";
        internal const string ServerLabelOption22 = "Gmail account";
        internal const string ServerLabelOption23 = "Office 365 account";
        internal const string ServerLabelOption24 = "Yahoo account";
        /// <summary>
        /// Options 23 and 25 share a label, as do 26 and 27; each keeps its own constant so one can
        /// change alone.
        /// </summary>
        internal const string ServerLabelOption25 = "Office 365 account";
        internal const string ServerLabelOption26 = "Exchange account";
        internal const string ServerLabelOption27 = "Exchange account";
        internal const string ServerLabelOption28 = "G Suite account";
        internal const string ServerLabelOption29 = "AOL account";
        internal const string ServerLabelOption30 = "Zoho account";
        internal const string ServerLabelOption31 = "IMAP account";
        internal const string EmailAccountTabTitle = "Email account";
        internal const string EmailAccountTitle = "Mailbox of the account";
        internal const string AccountOptionText = "Mailbox address";
        internal const string AccountOptionTextOption25 = "Office 365 mailbox address";
        internal const string ConversionStatusAlternateMode = "Sign in, then press Next.";
        internal const string ProfileLabelOption26 = "Exchange server";
        internal const string ProfileLabelOption31 = "IMAP host";
        /// <summary>
        /// The leading backslash is for appending to a folder path by concatenation; Path.Combine
        /// would drop the first part, since a second part starting with a backslash is rooted.
        /// </summary>
        internal const string AppDataProfileFolder = @"\Thunderbird\Profiles";
        internal const string AppDataProfileSettingsFile = @"\Thunderbird\profiles.ini";
        internal const string ProfileSettingPrefix = "Path=Profiles/";
        internal const string DefaultProfileSuffix = ".default";
        internal const string MailFolderSubPath = @"\Mail\Local Folders";
        internal const string LocalAppDataProfileFolder = @"\Thunderbird";
        internal const string ProfileFolderNotFound = "No mail profile folder was found.";
        internal const string MailFolderNotFound = "No mail folder was found in the profile.";
    }

    /// <summary>Closing texts of the HTML, PDF and Word outputs.</summary>
    internal static class Constants
    {
        internal const string MSG_CONVERSION_COMPLETED = "The conversion has been completed.";
        internal const string MSG_PRIVATE_ITEM_DETECTED = "The conversion stopped at a private item.";
        internal const string MSG_PRIVATE_ITEM_DETECTED_COPIED = "Private items were copied as they are.";
        /// <summary>
        /// Starts with a line break so the folder path shows on its own line under the message.
        /// </summary>
        internal const string MSG_CHECK_IN_LOCATION = "\r\nOutput folder: ";
        internal const string MSG_LICENSE_KEY_FILE = "The Word converter has no licence.";
        /// <summary>
        /// Leading backslash for appending to the output folder's path as text.
        /// </summary>
        internal const string ZIP_FILE_NAME = @"\Output.zip";
    }

    /// <summary>Texts and names of the source step's options and its help link.</summary>
    internal static class SourceStepTexts
    {
        internal const string strInfoForPMFU = "Are the mail folders kept in OneDrive?";
        internal const string strInfoGethelp = "https://www.product.example/help";
        internal const string strFolderNameSeparator = "/";
        internal const string strFolderNameStripFirst = "[";
        internal const string strFolderNameStripSecond = "]";
        internal const string strExpectedFolderName = "Mail File Not Found";
        internal const string strTaskSelectSource = "Select the source";
        internal const string cnsKeyDirInfo = "Folder of the Notes ID files";
        internal const string cnsLogDirInfo = "Folder of the log files";
        internal const string cnsNotesProfilesInfo = "Folder of the Notes profiles";
    }
}
