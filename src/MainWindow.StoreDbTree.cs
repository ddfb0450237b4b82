using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Forms;
using Microsoft.Win32;
using WelneLix;


namespace WelneLix
{
	public partial class MainWindow:Form
	{
	/// <summary>
	/// Recursively adds mail files and mail-bearing subfolders of strFullFolder under
	/// objMailFolder. An exception on one subfolder (one that cannot be read, or a path too long)
	/// passes over that subfolder only; one listing strFullFolder itself ends this level silently.
	/// </summary>
	private void FillNodeTree(string strFullFolder, TreeNode objMailFolder){
	try{
	bool bIscontainsDatabse = false;
	int index, pos;
	TreeNode objNewNode;
	if (strFullFolder.LastIndexOf('\\') != -1){
	pos = strSourceDirectory.LastIndexOf('\\');
	string strFoldernameOnly = strFullFolder;
	strFoldernameOnly = strFoldernameOnly.Remove(0, pos);
	if (String.Compare(strFoldernameOnly, "database", true) == 0){
	bIscontainsDatabse = true;
	}
	}
	string strFolderpath = strTempDirectory;
	strFolderpath = strFolderpath +  "\\database.dat";
	string strEntryPath = string.Empty;
	// Only the files directly in strFullFolder become leaf nodes here. The extension checks are
	// case-insensitive because the path is lower-cased first.
	string[] strFiles = System.IO.Directory.GetFiles(strFullFolder, "*", SearchOption.TopDirectoryOnly);
	for (int i=0;i<strFiles.Length;i++){
	if (isScanCancelled) break;
	strEntryPath = strFiles[i];
	if ((strEntryPath.ToLower().EndsWith(".eml")) || (strEntryPath.ToLower().EndsWith(".dat")) || ((strEntryPath.ToLower().EndsWith(".msg"))))
	{
	string strFileName = string.Empty ;
	index = strEntryPath.LastIndexOf('\\');
	if (index != -1)
	{
	strFileName = strEntryPath.Substring(index + 1);
	}
	// .msg files get image 3, and .eml and .dat files get images 19 and 20.
	if (strEntryPath.ToLower().EndsWith(".msg"))
	{
	// Nodes are added through Invoke so the TreeView is changed on its own UI thread; AddTreeNode leaves
	// the new node in tnLastAdded, which is read right after.
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFileName, 3, 3);

	}
	else
	{
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFileName, 19, 20);

	}
	objNewNode = tnLastAdded;
	}
	}
	strEntryPath = string.Empty;
	string[] strDirectories = System.IO.Directory.GetDirectories(strFullFolder, "*", SearchOption.TopDirectoryOnly);
	for (int i=0;i<strDirectories.Length;i++){
	if (isScanCancelled) break;
	try{
	strEntryPath = strDirectories[i];
	string strFoldername = string.Empty ;
	index = strEntryPath.LastIndexOf('\\');
	if (index != -1)
	{
	strFoldername = strEntryPath.Substring(index + 1);
	}
	bool bWrite = true;
	// A folder exactly one level below a "DB Resources" folder becomes a leaf with image 6 and is
	// not scanned. For "C:\a\DB Resources\Foo" the remainder is "Foo", which has no backslash, so
	// it is a leaf. "C:\a\DB Resources\Foo\Bar" leaves "Foo\Bar", and the marker folder itself
	// leaves "", so both are scanned as usual.
	if (strEntryPath.IndexOf("DB Resources",0, StringComparison.OrdinalIgnoreCase) !=  -1)
	{
	string strFullPath = strEntryPath;
	int iPos = strEntryPath.IndexOf("DB Resources", 0, StringComparison.OrdinalIgnoreCase);
	// Skips the 12 characters of "DB Resources" and the backslash after them, so the marker folder
	// itself leaves an empty remainder.
	strFullPath = strFullPath.Substring(iPos + 12).TrimStart('\\');
	iPos = strFullPath.IndexOf("\\",0);	
	if (iPos == -1 && strFullPath.Length > 0)
	{
	bWrite = false;
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFoldername, 6, 6);

	objNewNode = tnLastAdded;
	}
	}
	if (bWrite)
	{
	// A subfolder is shown only if some file anywhere beneath it has a mail extension. The whole
	// subtree is listed to find out.
	string[] strEmlFiles = System.IO.Directory.GetFiles(strEntryPath, "*", SearchOption.AllDirectories);
	if (strEmlFiles.Length > 0)
	{
	string m_strMailFileName = string.Empty;
	bool bFlagSubFolder = false;
	for (int j=0; j<strEmlFiles.Length;j++){
	if (isScanCancelled) break;
	m_strMailFileName = strEmlFiles[j];
	if (m_strMailFileName.ToLower().EndsWith(".eml")  || (m_strMailFileName.ToLower().EndsWith(".dat")) || m_strMailFileName.ToLower().EndsWith(".msg"))
	{
	bFlagSubFolder = true;
	break;
	}
	}
	if (bFlagSubFolder)
	{
	// The image comes from the first mail file found. A .msg file gives 3. Otherwise a name
	// containing "Mail Attachment" gives 6, and any other name gives 19 and 20.
	if (m_strMailFileName.ToLower().EndsWith(".msg"))
	{
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFoldername, 3, 3);

	}
	else
	{
	if (strFoldername.IndexOf("Mail Attachment", 0, StringComparison.OrdinalIgnoreCase) != -1)
	{
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFoldername, 6, 6);

	}
	else
	{
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), objMailFolder, strFoldername, 19, 20);

	}
	}
	objNewNode = tnLastAdded;
	// Recursing with the new node as parent repeats the same file and subfolder rules one level
	// down.
	FillNodeTree(strEntryPath, objNewNode);
	}
	}
	}
	} catch {
	}
	}
	} 	catch {
	}
	}
	/// <summary>
	/// Splits strFolderPath on '/' and ensures one child node per segment, each beneath the one
	/// before. For "Inbox/Work" the loop adds or reuses "Inbox" under node, then calls itself with
	/// "Work" and that node, and the break ends this level. For "Inbox/" the remainder is empty, so
	/// the loop stops after "Inbox".
	/// </summary>
	private void AddFolderPathNodes(string strFolderPath,TreeNode node)
	{
	try
	{
	string strPath = string.Empty ;
	bool bFlag = true;
	while (bFlag)
	{
	int iSlash = strFolderPath.IndexOf('/',0);
	if (iSlash != -1)
	{
	strPath = strFolderPath.Substring(0,iSlash);
	bFlag = true;
	}
	else
	{
	bFlag = false;
	strPath = strFolderPath;
	}
	string strRootFoldername = strPath;
	// The first name test that matches picks the image, and 22 is used when none match. For
	// example, "Deleted Items" fails the inbox, sent items, junk and outbox tests and gets 4.
	int iImage = 22;
	if (strRootFoldername.ToLower().Trim().Contains("inbox")
	|| strRootFoldername.ToLower().Trim().Contains("sent items")
	|| strRootFoldername.ToLower().Trim().Contains("junk")
	|| strRootFoldername.ToLower().Trim().Contains("inbox"))
	{
	iImage = 3;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("outbox"))
	{
	iImage = 2;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("deleted"))
	{
	iImage = 4;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("drafts"))
	{
	iImage = 5;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("contacts"))
	{
	iImage = 8;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("tasks"))
	{
	iImage = 17;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("journal"))
	{
	iImage = 13;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("notes"))
	{
	iImage = 18;
	}
	TreeNode objFolderNode = null;
	// A child whose key already equals the segment is reused rather than duplicated, so paths that
	// share a prefix merge into one branch.
	if (!node.Nodes.ContainsKey(strRootFoldername))
	{
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), node, strRootFoldername, iImage, iImage);
	objFolderNode = tnLastAdded;
	}
	else objFolderNode = node.Nodes[strRootFoldername];
	if (bFlag)
	{
	strFolderPath = strFolderPath.Remove(0, iSlash + 1);
	if (strFolderPath.Length > 0)
	{
	AddFolderPathNodes(strFolderPath,objFolderNode);
	break;
	}
	else bFlag = false;
	}
	}
	}catch
	{
	}
	}
	/// <summary>
	/// Builds the container hierarchy for one account and identity from lltStoreDBContainersTable,
	/// adding a node for each row whose parent ID is nParentContainerID and recursing with that
	/// row's container ID. Passing -1 as nParentContainerID starts at the top-level containers.
	/// </summary>
	private void AddContainerNodes(System.Windows.Forms.TreeNode node, int nParentContainerID, int nAccountID, int nIdentityID){
	try{
	int iIndex =  -1;
	// Finds the first row that has no node yet and matches the account and identity. If no row
	// matches, iIndex ends on the last row, and with an empty table it stays -1, so nothing is
	// added.
	foreach (StoreDBContainersTable t in lltStoreDBContainersTable)
	{
	iIndex++;
	if (t.hItemDB == null)
	{
	if (t.iAccountID == nAccountID)
	{
	if (t.iIdentityID == nIdentityID)
	break;
	}
	}
	}
	bool bFlag = false;
	int iCount=-1;
	foreach (StoreDBContainersTable t in lltStoreDBContainersTable)
	{
	iCount++;
	// Rows before iIndex are never examined. Once the start row is reached, bFlag keeps every
	// later row in the scan.
	if (iIndex == iCount || bFlag)
	{
	bFlag = true;
	int iParentID = t.iParentContainerID;
	if(iParentID == nParentContainerID && nAccountID == t.iAccountID &&
	nIdentityID == t.iIdentityID)
	{
	int icolAccountID = t.iAccountID;
	int icolContainerID = t.iContainerID;
	string strLable = t.szLabel;
	string strRootFoldername = strLable;
	int iImage = 6;
	// The first matching branch wins, and 6 is the default. For example, "Trash" misses the first
	// two groups and gets 4, and "To Do List" gets 17.
	if (strRootFoldername.ToLower().Trim().Contains("inbox")||
	strRootFoldername.ToLower().Trim().Contains("all documents") ||
	strRootFoldername.ToLower().Trim().Contains("sent items")||
	strRootFoldername.ToLower().Trim().Contains("junk e-mail")||
	strRootFoldername.ToLower().Trim().Contains("sent items")||
	strRootFoldername.ToLower().Trim().Contains("junk") ||
	strRootFoldername.ToLower().Trim().Contains("deleted items"))
	{
	iImage = 3;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("outbox")||
	strRootFoldername.ToLower().Trim().Contains("sent items")||
	strRootFoldername.ToLower().EndsWith("-sent items"))
	{
	iImage = 2;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("deleted") ||
	strRootFoldername.ToLower().Trim().Contains("trash"))
	{
	iImage = 4;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("drafts"))
	{
	iImage = 5;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("contacts"))
	{
	iImage = 8;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("tasks") ||
	strRootFoldername.ToLower().Trim().Contains("to do list"))
	{
	iImage = 17;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("journal"))
	{
	iImage = 13;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("notes"))
	{
	iImage = 18;
	}
	else if(strRootFoldername.ToLower().Trim().Contains("businessfax"))
	{
	iImage = 23;
	}			
	TreeNode objFolderNode ;
	// A top-level container of a real account (parent -1, account not -1) always shows image 22,
	// whatever its name matched.
	if(nParentContainerID == -1 && nAccountID != -1)
	iImage = 22;
	folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), node, strLable, iImage, iImage);
	objFolderNode = tnLastAdded;
	// Assigning a field on the foreach variable compiles only for a reference type, so the row
	// itself records its node. A later call's start scan then skips rows that have already been
	// placed.
	t.hItemDB = objFolderNode;
	AddContainerNodes(objFolderNode, icolContainerID, icolAccountID,nIdentityID);
	}
	}
	}
	} 	catch {
	}
	}
	}
 } //end of root namespace
