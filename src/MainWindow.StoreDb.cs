/*
 * Reads SQLite store databases into the form's shared state. Depending on the call, the result is
 * container entries appended to lltStoreDBContainersTable, contact items written as XML fragments
 * to a caller's stream, or three folder id lists filled for later use. A single method picks its
 * mode from its flags, checked in this order: identity folders, then contacts, then container
 * discovery (when headers are not requested and the file exists), and otherwise loading folder
 * ids. Each mode opens its own connection, reads rows with a fixed column query and closes the
 * connection at the end. Most read errors are absorbed, so a bad column or row is skipped rather
 * than ending the scan. The isCancelled and isScanCancelled flags are checked for each row and
 * each column, so a cancel stops new results while the reader loop still runs to the last row.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Security;
using System.Windows.Forms;
namespace WelneLix
{
    public partial class MainWindow : Form
    {
        #region Database Functions
        /// <summary>
        /// Returns false when a connection cannot be opened, or when the folder query of the
        /// discovery mode throws. Every other path returns true, even when a query failed and
        /// produced nothing. blIdentityFolder wins over blContacts, and blContacts wins over the
        /// discovery and id-loading modes, so at most one mode runs per call. Results go to
        /// lltStoreDBContainersTable, to FinalStream or to the three folder id lists, and never
        /// into a return value.
        /// </summary>
        public bool ConnectDB(string strDBPath, ref StreamWriter FinalStream,
        string strContainerID, bool blHeadersData, string strSourcePath, int iContainerID, 
        int iAccountID, bool blContacts, bool blIdentityFolder, int iParentIdentityId)
        {
            WriteLog("ConnectDB", true);

            // Holds the text after the last backslash of strDBPath, for example "Store.db" from
            // "C:\Data\Store.db". It stays empty when the path has no backslash, and it is only
            // read again in the id-loading mode.
            string strSelectedFileName = "";
            int iPos = strDBPath.LastIndexOf('\\');
            if (iPos != -1)
            {
                strSelectedFileName = strDBPath.Substring(iPos + 1);
            }

            // Identity mode: adds one container entry per named row of Identity_Folders, then
            // returns without touching the other modes.
            if (blIdentityFolder == true)
            {
                WriteLog("Found Identity DB!", true);
                // Starts as null so the Close in its own try below can run even when the
                // constructor throws; the null then fails inside that try and is absorbed.
                SQLiteConnection connection = null;
                try
                {
                    // SQLite opens the file itself, where MONO_IOMAP does not map backslashes,
                    // so they become the system's separator here and in the branches below.
                    string strDatasource = "DATA Source=" + strDBPath.Replace('\\', Path.DirectorySeparatorChar) + ";";
                    connection = new SQLiteConnection(strDatasource);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        // An open failure ends the call with false before any row is read.
                        return false;
                    }

                    try
                    {
                        SQLiteCommand cmd = connection.CreateCommand();
                        cmd.CommandText = "SELECT Row_ID,Mailbox_Name,IPM_Subtree_Folder  FROM 'Identity_Folders'";
                        SQLiteDataReader rd = cmd.ExecuteReader();
                        // Every row is stepped through even after a cancel, but a cancelled row
                        // reads no columns and so adds no entry.
                        while (rd.Read())
                        {
                            int iMBoxId = 0;
                            string strMBoxName = "";
                            if (isCancelled == false && isScanCancelled == false)
                            {
                                for (int i = 0; i < rd.FieldCount; i++)
                                {
                                    if (isCancelled == false && isScanCancelled == false)
                                    {
                                        try
                                        {
                                            // Only column 0 (Row_ID) and column 2
                                            // (IPM_Subtree_Folder) are used. Column 1,
                                            // Mailbox_Name, is skipped, so the label comes from
                                            // the subtree folder text. A column that fails to read
                                            // keeps the default 0 or "".
                                            switch (i)
                                            {
                                                case 0:
                                                    iMBoxId = rd.GetInt32(i);
                                                    break;
                                                case 2:
                                                    strMBoxName = rd.GetString(i);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                // A row whose subtree folder is empty or unreadable adds nothing.
                                if (strMBoxName.Length > 0)
                                {
                                    // Identity entries are top-level markers: container 0, parent
                                    // -1, account -1. The row id is kept in iIdentityID, so a
                                    // later contacts call can pass it back as iParentIdentityId.
                                    StoreDBContainersTable hTable = new StoreDBContainersTable();
                                    hTable.szDBPath = strDBPath;
                                    hTable.iContainerID = 0;
                                    hTable.iParentContainerID = -1;
                                    hTable.iAccountID = -1;
                                    hTable.szLabel = strMBoxName;
                                    hTable.iIdentityID = iMBoxId;
                                    hTable.szIdentityFolderName = strMBoxName;
                                    hTable.hItemDB = null;
                                    lltStoreDBContainersTable.AddLast(hTable);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
                try
                {
                    connection.Close();
                }
                catch
                {
                }
                // Returns true whether or not any entry was added, including when the query itself
                // failed.
                return true;
            }

            // Contacts mode: writes one XML item per child folder of the identity
            // iParentIdentityId, but only when FinalStream is set.
            if (blContacts == true)
            {
                WriteLog("Found Contacts DB!", true);
                // The counter restarts at 0 for each contacts database, so log numbering begins
                // again at 1.
                containerCount = 0;
                SQLiteConnection connection = null;
                try
                {
                    string strDatasource = "DATA Source=" + strDBPath.Replace('\\', Path.DirectorySeparatorChar) + ";";
                    connection = new SQLiteConnection(strDatasource);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }

                    // These locals are declared outside the row loop, so a value carries over into
                    // the next row unless that row overwrites it. An unreadable name, for example,
                    // leaves the previous row's name in place.
                    int iMailboxID = -1;
                    string strMailboxName = "";
                    string strContainerName = "";
                    string strPrimarySMTP = "";
                    string strSecondarySMTP = "";
                    string strFirstName = "";
                    string strLastName = "";
                    string strJobTitle = "";
                    string strCompany = "";
                    string strComment = "";

                    try
                    {
                        // The parent id is added to the SQL text as a number. With
                        // iParentIdentityId 5 the query ends in "where Parent_ID=5".
                        string strQuery = "SELECT Mailbox_ID,Name,Entry_ID from 'Folders' where Parent_ID=";
                        strQuery = strQuery + iParentIdentityId;
                        string strEntryID = "";
                        SQLiteCommand cmd = connection.CreateCommand();
                        cmd.CommandText = strQuery;
                        SQLiteDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            // A cancelled row reads no columns, does no mailbox lookup and writes
                            // no item.
                            if (isCancelled == false && isScanCancelled == false)
                            {
                                for (int i = 0; i < rd.FieldCount; i++)
                                {
                                    if (isCancelled == false && isScanCancelled == false)
                                    {
                                        try
                                        {
                                            // The query returns Mailbox_ID, Name and Entry_ID;
                                            // the other fields have no column in it and stay empty.
                                            switch (i)
                                            {
                                                case 0:
                                                    iMailboxID = rd.GetInt32(i);
                                                    break;
                                                case 6:
                                                    strPrimarySMTP = rd.GetString(i);
                                                    break;
                                                case 8:
                                                    strSecondarySMTP = rd.GetString(i);
                                                    break;
                                                case 1:
                                                    strContainerName = rd.GetString(i);
                                                    break;
                                                case 11:
                                                    strMailboxName = rd.GetString(i);
                                                    break;
                                                case 17:
                                                    strFirstName = rd.GetString(i);
                                                    break;
                                                case 16:
                                                    strLastName = rd.GetString(i);
                                                    break;
                                                case 30:
                                                    strComment = rd.GetString(i);
                                                    break;
                                                case 2:
                                                    strEntryID = rd.GetString(i);
                                                    break;
                                                case 18:
                                                    strJobTitle = rd.GetString(i);
                                                    break;
                                                case 42:
                                                    strCompany = rd.GetString(i);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                // Looks up the mailbox name for this row's Mailbox_ID in
                                // Identity_Folders, using the same open connection.
                                try
                                {
                                    string strQuery2 = "SELECT Mailbox_Name from 'Identity_Folders' where Row_ID=";
                                    strQuery2 = strQuery2 + iMailboxID;
                                    SQLiteCommand cmd2 = connection.CreateCommand();
                                    cmd2.CommandText = strQuery2;
                                    SQLiteDataReader rd2 = cmd2.ExecuteReader();
                                    // Only the first matching row is used. When no row matches,
                                    // strMailboxName keeps the value it already had.
                                    while (rd2.Read())
                                    {
                                        if (isCancelled == false && isScanCancelled == false)
                                        {
                                            strMailboxName = rd2.GetString(0);
                                        }
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                // With no stream the rows are still read and looked up, but
                                // nothing is written and containerCount does not advance.
                                if (FinalStream != null)
                                {
                                    // containerCount is read before it is incremented, so the
                                    // third written item logs "Found Container:3".
                                    string strEntry = "Found Container:" + (containerCount + 1);
                                    WriteLog(strEntry, true);
                                    containerCount++;
                                    // Each item is built as one string and written in a single
                                    // Write. Every tag opens with its name, a line break and then
                                    // the type attribute, which is still well-formed XML because
                                    // whitespace is allowed inside a tag.
                                    string strContacts = "<Item>";
                                    strContacts = strContacts + "\r\n";
                                    // Every item declares the SMTP address type, even when it has
                                    // no address.
                                    strContacts = strContacts + "<n0000:Email1AddressType\r\n      type=\"string\">SMTP</n0000:Email1AddressType>";
                                    strContacts = strContacts + "\r\n";
                                    // With any address, the display name is secondary, then
                                    // primary, then three empty fields; secondary "a@x" and
                                    // primary "b@y" give "a@x;b@y;;;". With no address but a
                                    // folder name, the name is used. With neither, the tag is left
                                    // out. SecurityElement.Escape turns <, >, &, quote and
                                    // apostrophe into XML entities.
                                    if (strSecondarySMTP.Length > 0 || strPrimarySMTP.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:Email1DisplayName\r\n      type=\"string\">" + SecurityElement.Escape(strSecondarySMTP);
                                        strContacts = strContacts + ";" + SecurityElement.Escape(strPrimarySMTP);
                                        strContacts = strContacts + ";" + ";" + ";";
                                        strContacts = strContacts + "</n0000:Email1DisplayName>\r\n";
                                    }
                                    else if (strContainerName.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:Email1DisplayName\r\n      type=\"string\">" + SecurityElement.Escape(strContainerName);
                                        strContacts = strContacts + "</n0000:Email1DisplayName>\r\n";
                                    }
                                    // Here the primary address comes first and each part is
                                    // preceded by a space. The same two addresses give " b@y a@x "
                                    // before the closing tag.
                                    if (strSecondarySMTP.Length > 0 || strPrimarySMTP.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:Email1OriginalDisplayName\r\n      type=\"string\">";
                                        strContacts = strContacts + " " + SecurityElement.Escape(strPrimarySMTP);
                                        strContacts = strContacts + " " + SecurityElement.Escape(strSecondarySMTP);
                                        strContacts = strContacts + " " + "</n0000:Email1OriginalDisplayName>\r\n";
                                    }
                                    // The optional fields below each get a tag only when they are
                                    // non-empty, so an empty value leaves its element out of the
                                    // item.
                                    if (strFirstName.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:FirstName\r\n      type=\"string\">" + SecurityElement.Escape(strFirstName);
                                        strContacts = strContacts + "</n0000:FirstName>\r\n";
                                    }
                                    // The last name is written to the YomiLastName element.
                                    if (strLastName.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:YomiLastName\r\n      type=\"string\">" + SecurityElement.Escape(strLastName);
                                        strContacts = strContacts + "</n0000:YomiLastName>\r\n";
                                    }
                                    if (strJobTitle.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:JobTitle\r\n      type=\"string\">" + SecurityElement.Escape(strJobTitle);
                                        strContacts = strContacts + "</n0000:JobTitle>\r\n";
                                    }
                                    if (strComment.Length > 0)
                                    {
                                        // The comment text is followed by a semicolon inside the
                                        // Body element.
                                        strContacts = strContacts + "<n0000:Body\r\n      type=\"string\">" + SecurityElement.Escape(strComment);
                                        strContacts = strContacts + ";" + "</n0000:Body>\r\n";
                                    }
                                    if (strCompany.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:CompanyName\r\n      type=\"string\">" + SecurityElement.Escape(strCompany);
                                        strContacts = strContacts + "</n0000:CompanyName>\r\n";
                                    }
                                    // The mailbox name from the second lookup is written to the
                                    // Surname element.
                                    if (strMailboxName.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:Surname\r\n      type=\"string\">" + SecurityElement.Escape(strMailboxName);
                                        strContacts = strContacts + "</n0000:Surname>\r\n";
                                    }
                                    if (strEntryID.Length > 0)
                                    {
                                        strContacts = strContacts + "<n0000:EntryID\r\n      type=\"string\">" + SecurityElement.Escape(strEntryID);
                                        strContacts = strContacts + "</n0000:EntryID>\r\n";
                                    }
                                    // Only the two-digit day of the month is written, taken from
                                    // the local clock; on the 7th it is "07".
                                    System.DateTime dateTime = System.DateTime.Now;
                                    string day = dateTime.ToString("dd");
                                    strContacts = strContacts + "<n0000:ReminderTime type=\"dateTime\">";
                                    strContacts = strContacts + day;
                                    strContacts = strContacts + "</n0000:ReminderTime>\r\n";
                                    strContacts = strContacts + "</Item>";
                                    strContacts = strContacts + "\r\n";
                                    // Items are appended to the stream one after another, in the
                                    // order the reader returns the folder rows.
                                    FinalStream.Write(strContacts);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
                try
                {
                    connection.Close();
                }
                catch
                {
                }
            }
            else if (blHeadersData == false && System.IO.File.Exists(strDBPath) == true)
            {
                //This part is exclusively for finding email containers only that will be used in the first step

                strDBPath = strSourcePath;
                // From here on strDBPath holds strSourcePath, not the path whose existence was
                // checked above. The connection and every entry added in this mode use that source
                // path. The first entry is the root "Email Store" with container 0, parent -1 and
                // account 0.
                try
                {
                    StoreDBContainersTable hTable = new StoreDBContainersTable();
                    hTable.szDBPath = strDBPath;
                    hTable.iContainerID = 0;
                    hTable.iParentContainerID = -1;
                    hTable.iAccountID = 0;
                    hTable.szLabel = "Email Store";
                    hTable.hItemDB = null;
                    hTable.iIdentityID = iParentIdentityId;
                    // The root is appended before the database is opened, so it stays in the list
                    // even when the open fails and the call returns false.
                    lltStoreDBContainersTable.AddLast(hTable);
                }
                catch
                {
                }
                SQLiteConnection connection = null;
                try
                {
                    // The source path is opened here, which can differ from the file checked by
                    // File.Exists.
                    string strDatasource = "DATA Source=" + strDBPath.Replace('\\', Path.DirectorySeparatorChar) + ";";
                    connection = new SQLiteConnection(strDatasource);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                    try
                    {
                        SQLiteCommand cmd = connection.CreateCommand();
                        // Unlike the identity mode, this query takes Mailbox_ID and
                        // IPM_Subtree_Folder, so column 1 here is the label.
                        cmd.CommandText = "SELECT Mailbox_ID,IPM_Subtree_Folder  FROM 'Identity_Folders'";
                        SQLiteDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            int iMailBoxID = 0;
                            string strMailBoxName = "";
                            if (isCancelled == false && isScanCancelled == false)
                            {
                                for (int i = 0; i < rd.FieldCount; i++)
                                {
                                    if (isCancelled == false && isScanCancelled == false)
                                    {
                                        try
                                        {
                                            switch (i)
                                            {
                                                case 0:
                                                    iMailBoxID = rd.GetInt32(i);
                                                    break;
                                                case 1:
                                                    strMailBoxName = rd.GetString(i);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                if (strMailBoxName.Length > 0)
                                {
                                    StoreDBContainersTable hTable = new StoreDBContainersTable();
                                    hTable.szDBPath = strDBPath;
                                    hTable.iContainerID = 0;
                                    hTable.iParentContainerID = -1;
                                    // Each account entry carries its Mailbox_ID as iAccountID and
                                    // sits at container 0, parent -1, beside the root.
                                    hTable.iAccountID = iMailBoxID;
                                    hTable.szLabel = strMailBoxName;
                                    hTable.hItemDB = null;
                                    hTable.iIdentityID = iParentIdentityId;
                                    lltStoreDBContainersTable.AddLast(hTable);
                                    // Builds the combined list path two folders above the store.
                                    // For example, "C:\Data\Store\Sub\x.db" becomes
                                    // "C:\Data\Store", and then "C:\Data\Store\Combined Folder
                                    // list.db". With fewer than two backslashes the file name is
                                    // never appended.
                                    string strDatabasePath = strDBPath;
                                    int iLastBackSlash = strDatabasePath.LastIndexOf('\\');
                                    if (iLastBackSlash != -1)
                                    {
                                        //Get the root folder
                                        strDatabasePath = strDatabasePath.Substring(0, iLastBackSlash);
                                        iLastBackSlash = strDatabasePath.LastIndexOf('\\');
                                        if (iLastBackSlash != -1)
                                        {
                                            //Get the root folder
                                            strDatabasePath = strDatabasePath.Substring(0, iLastBackSlash);
                                            strDatabasePath = strDatabasePath + "\\" + "Combined Folder list.db";
                                        }
                                    }
                                    // The Contacts entry is only added when that combined file
                                    // exists. It is added once per named account row, each with
                                    // that row's account id.
                                    if (System.IO.File.Exists(strDatabasePath) == true)
                                    {
                                        StoreDBContainersTable hTableContacts = new StoreDBContainersTable();
                                        hTableContacts.szDBPath = strDatabasePath;
                                        // This container id sets the Contacts entry apart from
                                        // folder ids read from the store. Its parent 0 places it
                                        // under the root entry.
                                        hTableContacts.iContainerID = 268435455;
                                        hTableContacts.iParentContainerID = 0;
                                        hTableContacts.iAccountID = iMailBoxID;
                                        hTableContacts.szLabel = "Contacts";
                                        hTableContacts.hItemDB = null;
                                        hTableContacts.iIdentityID = iParentIdentityId;
                                        lltStoreDBContainersTable.AddLast(hTableContacts);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    //Get the list of folders from the parent .db
                    try
                    {
                        // Runs after the account rows, so folder entries follow the root, account
                        // and Contacts entries in the list.
                        SQLiteCommand cmd = connection.CreateCommand();
                        cmd.CommandText = "SELECT Mailbox_ID,Root_ID,Mailbox_Name,Parent_ID FROM 'Folders'";
                        SQLiteDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            int iFolderAccountID = 0;
                            int iFolderContainerID = 0;
                            int iParentContainerID = 0;
                            string strContainerName = "";
                            string strFileName = "";
                            if (isCancelled == false && isScanCancelled == false)
                            {
                                for (int i = 0; i < rd.FieldCount; i++)
                                {
                                    if (isCancelled == false && isScanCancelled == false)
                                    {
                                        try
                                        {
                                            // The query returns Mailbox_ID, Root_ID (the
                                            // account), Mailbox_Name and Parent_ID, and no file
                                            // name.
                                            switch (i)
                                            {
                                                case 0:
                                                    iFolderContainerID = rd.GetInt32(i);
                                                    break;
                                                case 2:
                                                    strContainerName = rd.GetString(i);
                                                    break;
                                                case 3:
                                                    iParentContainerID = rd.GetInt32(i);
                                                    break;
                                                case 1:
                                                    iFolderAccountID = rd.GetInt32(i);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                // Folders with an empty name are skipped. The others keep the id,
                                // parent id and account id read from their row.
                                if (strContainerName.Length > 0)
                                {
                                    // Folder entries keep the store path, and szFileName stays
                                    // empty because the query has no file column. Entries are
                                    // appended in reader order, so a folder can appear before its
                                    // parent.
                                    StoreDBContainersTable hTable = new StoreDBContainersTable();
                                    hTable.szDBPath = strDBPath;
                                    hTable.iContainerID = iFolderContainerID;
                                    hTable.iParentContainerID = iParentContainerID;
                                    hTable.iAccountID = iFolderAccountID;
                                    hTable.szLabel = strContainerName;
                                    hTable.szFileName = strFileName;
                                    hTable.hItemDB = null;
                                    hTable.iIdentityID = iParentIdentityId;
                                    lltStoreDBContainersTable.AddLast(hTable);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A failure in this query ends the call with false, while a failure in the
                        // account query above is absorbed.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    connection.Close();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // Id-loading mode runs when blHeadersData is true, or when both flags are false
                // and the file is missing. The three shared lists are emptied first, so a missing
                // file or a failed open leaves them empty.
                folderParentIds.Clear();
                folderRootIds.Clear();
                folderMailboxIds.Clear();
                strSelectedFileName = strSelectedFileName.Replace("\\IPM_Subtree", "");
                string strCombinedDBPath = strDBPath;
                // Without the file nothing is opened and the call returns true with empty lists.
                if (System.IO.File.Exists(strCombinedDBPath) == true)
                {
                    SQLiteConnection OriginalDBconnection = null;
                    try
                    {
                        // Only a headers request fills the lists; otherwise this opens the
                        // database and closes it again without a query.
                        string strDatasourceDB = "DATA Source=" + strCombinedDBPath.Replace('\\', Path.DirectorySeparatorChar) + ";";
                        OriginalDBconnection = new SQLiteConnection(strDatasourceDB);
                        try
                        {
                            OriginalDBconnection.Open();
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                        if (blHeadersData == true)
                        {
                            try
                            {
                                //Get the list of folders from the parent .db
                                string strFolderQuery = "SELECT Mailbox_ID,Root_ID,Mailbox_Name,Parent_ID FROM 'Folders' order by Root_ID asc";
                                // Rows come sorted by Root_ID in ascending order, so ids of the
                                // same root sit next to each other in the lists.
                                SQLiteCommand cmd = OriginalDBconnection.CreateCommand();
                                cmd.CommandText = strFolderQuery;
                                SQLiteDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    if (isCancelled == false && isScanCancelled == false)
                                    {
                                        // Reset for each row, and overwritten for each column
                                        // before use.
                                        int iColumnValue = 0;
                                        long lColumnValue = 0;
                                        for (int i = 0; i < rd.FieldCount; i++)
                                        {
                                            if (isCancelled == false && isScanCancelled == false)
                                            {
                                                try
                                                {
                                                    // Both reads must succeed before the switch runs, so
                                                    // a column that fails either read adds nothing to
                                                    // its list for that row. When every read succeeds,
                                                    // the n-th entry of each list comes from the same
                                                    // row.
                                                    iColumnValue = rd.GetInt32(i);
                                                    lColumnValue = rd.GetInt64(i);
                                                    switch (i)
                                                    {
                                                        case 0:
                                                            // The mailbox id is kept as a 32-bit value, while
                                                            // the root and parent ids are kept as 64-bit values.
                                                            folderMailboxIds.Add(iColumnValue);
                                                            break;
                                                        case 1:
                                                            // Columns 1 and 3 (Root_ID and Parent_ID) are stored
                                                            // as 64-bit values in their own lists; column 2 is
                                                            // the name text.
                                                            folderRootIds.Add(lColumnValue);
                                                            break;
                                                        case 3:
                                                            folderParentIds.Add(lColumnValue);
                                                            break;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        // Runs even when no query ran. A null connection fails here and is
                        // absorbed.
                        OriginalDBconnection.Close();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // Reached by the contacts mode, the discovery mode and the id-loading mode, unless one
            // of them has already returned false.
            return true;
        }
        #endregion
    }
}
