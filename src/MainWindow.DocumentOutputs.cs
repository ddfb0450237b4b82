/*
 * Runs one batch conversion of the selected mailbox files, with one method per output kind: HTML,
 * PDF, Word and PDF, the inception-mail Word and PDF mode, and mail labels. Each method prepares
 * its converter, then walks srcMboxFiles and passes each entry to ReadFolderStructure with its own
 * ConvertMode. Each call also gets a target folder, a relative path and the srchItemDB entry at
 * the same index. The loop relies on form fields: privateItemFound stops it, showExtraMessage and
 * isPrivateItemCopied add dialogs, and relativePath is rewritten for each file. After the loop
 * each method logs, calls ResetControls, shows its dialogs and opens the results in Explorer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Net.Mail;
using System.Drawing.Printing;

namespace WelneLix
{
	public partial class MainWindow : System.Windows.Forms.Form
	{
		#region Misc Functions

		/// <summary>
		/// Converts each listed mailbox to HTML. A failure on one mailbox is logged and the loop
		/// moves on. An error outside the per-mailbox try ends the method with a plain MessageBox
		/// holding only the exception text, and every step after the failing one is skipped.
		/// </summary>
		private void ConvertToHTML()
		{
			try
			{
				// srcMboxFiles and srchItemDB are read by the same index i, so srchItemDB needs at
				// least as many entries. A shorter list throws inside the per-item try and is
				// logged like any other failure. With an empty srcMboxFiles the loop does nothing
				// and the completion dialog still appears.
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						// Once privateItemFound is set, all remaining mailboxes are skipped. The
						// completion message below then switches to the private-item text.
						if( privateItemFound == true )
						{
							break;
						}

						// The partition name is the text after the last backslash, so
						// C:\Mail\Inbox.mbox gives Inbox.mbox. A path with no backslash leaves it
						// empty.
						string strPartitionName = string.Empty;
						int lastIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
						if (lastIndex != -1)
						{
							strPartitionName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
						}
						string targetFolderName = destinationTextBox.Text;
						// relativePath is a shared field, so it is cleared for every mailbox.
						// Without this, a file outside the Inbox branch would reach
						// ReadFolderStructure with the previous file's relative path.
						relativePath = string.Empty;
						// This branch is taken when includeAllFiles is set or the name begins with
						// Inbox in any letter case. IndexOf must return 0, so MyInbox.mbox does
						// not match, and an empty name returns -1 and never matches.
						if ((includeAllFiles == true || strPartitionName.IndexOf("Inbox", 0, StringComparison.OrdinalIgnoreCase) == 0))
						{
							try
							{
								// The cut is made by length only: the source directory plus one
								// separator character. With strSourceDirectory C:\Mail and file
								// C:\Mail\Sub\Inbox.mbox, Substring(8) gives Sub\Inbox.mbox.
								int nLength = strSourceDirectory.Length;
								string strInputPSTName = srcMboxFiles[i].ToString();
								relativePath = strInputPSTName.Substring(nLength + 1);
							}
							catch (Exception)
							{
								// A path shorter than the source directory plus one character
								// makes Substring throw. That mailbox is then skipped with no log
								// entry and without setting showExtraMessage.
								continue;
							}
						}
						else
						{
							// Files outside the Inbox branch keep an empty relativePath. With the
							// full-hierarchy option they go to the destination root; otherwise
							// they go into a subfolder named after the partition.
							if (rbFullHierarchyOutlook.Checked == true)
							{
								targetFolderName = destinationTextBox.Text;
							}
							else
							{
								targetFolderName = destinationTextBox.Text + "\\" + strPartitionName;
								// CreateDirectory does nothing when the folder already exists, so
								// two mailboxes with the same file name share one folder.
								DirectoryInfo folder = System.IO.Directory.CreateDirectory(targetFolderName);
							}
						}

						ReadFolderStructure(MainWindow.ConvertMode.ConvertToHTML, null, targetFolderName, srcMboxFiles[i].ToString(), "", null, null, null, null, relativePath, srchItemDB[i]);
					}
					catch (Exception ex)
					{
						// A failure sets showExtraMessage, which adds the check-the-log dialog at
						// the end, and the loop continues with the next mailbox.
						showExtraMessage = true;
						WriteLog(srcMboxFiles[i] + ": " + ex.Message);
					}
				}
				// The completion text is either the finished or the private-item message, followed
				// by the location text and the trimmed destination path.
				string strMessage;
				if (privateItemFound == false)
				{
					strMessage = Constants.MSG_CONVERSION_COMPLETED;
				}
				else
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED;
				}
				strMessage = strMessage + Constants.MSG_CHECK_IN_LOCATION + destinationTextBox.Text.Trim();

				try
				{
					// Logging sits in an empty catch so that a failing WriteLog cannot stop the
					// dialogs and Explorer windows that follow. The second log line depends only
					// on privateItemFound.
					string str = "Microsoft Outlook start at : " + destinationTextBox.Text.Trim();
					WriteLog(str);
					if (privateItemFound == true)
					{
						str = "Existing Microsoft Outlook opened.";
					}
					else
					{
						str = "New Microsoft Outlook opened.";
					}

					WriteLog(str);
				}
				catch
				{

				}

				// The path is read before ResetControls and the dialogs. Explorer opens the
				// folder that was current at the end of the loop.
				string savedFolder = destinationTextBox.Text;
				ResetControls();
				// The dialogs come in a fixed order: completion text, then the private-item-copied
				// notice, then the log notice. Each of the last two appears only when its flag is
				// set.
				MainWindow.TopMostMessageBox.Show(strMessage, caption);
				if (isPrivateItemCopied == true)
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED_COPIED;
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}
				if (showExtraMessage)
				{
					strMessage = "Some items could not be processed. Please check the log file.";
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}

				// The zip path is built by plain concatenation, so any separator has to be at the
				// end of strDestPstFileDir already.
				string savedZipFilePath = strDestPstFileDir + Constants.ZIP_FILE_NAME;

				if (File.Exists(savedZipFilePath))
				{
					// Explorer is given the zip file path itself. When both the zip file and the
					// destination folder exist, two Explorer windows open, the zip first.
					Process.Start(@"c:\windows\explorer.exe", savedZipFilePath);
				}
				//Open the clicked folder after conversion.
				if (Directory.Exists(savedFolder))
				{
					Process.Start(@"c:\windows\explorer.exe", savedFolder);
				}
			}
			catch (Exception ex)
			{
				// The outer catch shows the exception text in an ordinary MessageBox, not the
				// top-most one used for the summary.
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Follows the same flow as ConvertToHTML, but first builds a new pdfVision converter with
		/// automatic page size and passes ConvertToPDF mode.
		/// </summary>
		private void ConvertToPDFFiles()
		{
			try
			{
				// Setup errors are swallowed, so the loop still runs. If the constructor throws,
				// pdfVision keeps whatever it held before this call.
				try
				{
					pdfVision = new SautinSoft.PdfVision();
					pdfVision.Serial = "YOUR_SERIAL_NUMBER"; // replace it by valid serial number, if you do not use serial the license will be "Trial". 
					pdfVision.PageStyle.PageSize.Auto();
				}
				catch
				{
				}
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						// The check runs only at the top of each pass, so a mailbox already inside
						// ReadFolderStructure finishes before the loop stops. If privateItemFound
						// is already true on entry, no mailbox is converted.
						if( privateItemFound == true )
						{
							break;
						}

						string strPartitionName = string.Empty;
						int lastIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
						if (lastIndex != -1)
						{
							strPartitionName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
						}
						string targetFolderName = destinationTextBox.Text;
						relativePath = string.Empty;
						// This uses the same Inbox rule as the HTML loop: only names that begin
						// with Inbox, or every file when includeAllFiles is set, get a relative
						// path.
						if (includeAllFiles == true || strPartitionName.IndexOf("Inbox", 0, StringComparison.OrdinalIgnoreCase) == 0)
						{
							try
							{
								int nLength = strSourceDirectory.Length;
								string strInputPSTName = srcMboxFiles[i].ToString();
								relativePath = strInputPSTName.Substring(nLength + 1);
							}
							catch (Exception)
							{
								continue;
							}
						}
						else
						{
							if (rbFullHierarchyOutlook.Checked == true)
							{
								targetFolderName = destinationTextBox.Text;
							}
							else
							{
								targetFolderName = destinationTextBox.Text + "\\" + strPartitionName;
								System.IO.Directory.CreateDirectory(targetFolderName);
							}
						}
						ReadFolderStructure(ConvertMode.ConvertToPDF, null, targetFolderName, srcMboxFiles[i].ToString(), "", null, null, null, null, relativePath, srchItemDB[i]);
					}
					catch (Exception ex)
					{
						// Failed mailboxes are only logged here; the user learns of them from the
						// extra dialog after the loop.
						showExtraMessage = true;
						WriteLog(srcMboxFiles[i] + ": " + ex.Message);
					}
				}

				string strMessage;
				if (privateItemFound == false)
					strMessage = Constants.MSG_CONVERSION_COMPLETED;
				else
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED;

				strMessage = strMessage + Constants.MSG_CHECK_IN_LOCATION + destinationTextBox.Text.Trim();
				try
				{
					string str = "Microsoft Outlook start at : " + destinationTextBox.Text.Trim();
					WriteLog(str);
					if (privateItemFound == true)
					{
						str = "Existing Microsoft Outlook opened.";
					}
					else
					{
						str = "New Microsoft Outlook opened.";
					}

					WriteLog(str);
				}
				catch
				{

				}

				string savedFolder = destinationTextBox.Text;
				ResetControls();
				MainWindow.TopMostMessageBox.Show(strMessage, caption);
				if (isPrivateItemCopied == true)
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED_COPIED;
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}
				if (showExtraMessage)
				{
					strMessage = "Some items could not be processed. Please check the log file.";
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}

				// The zip check and the folder check are independent, so either, both or neither
				// Explorer window may open.
				string strZipFilePath = strDestPstFileDir + Constants.ZIP_FILE_NAME;

				if (File.Exists(strZipFilePath))
				{
					Process.Start(@"c:\windows\explorer.exe", strZipFilePath);
				}

				if (Directory.Exists(savedFolder))
				{
					Process.Start(@"c:\windows\explorer.exe", savedFolder);
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Converts to Word and PDF through a new UseOffice instance in wordConverter. InitWord is
		/// called once before the loop and CloseWord once after, around every mailbox passed in
		/// ConvertToWordPDF mode.
		/// </summary>
		private void ConvertToWordAndPDF()
		{
			try
			{
				try
				{
					wordConverter = new SautinSoft.UseOffice();
					wordConverter.Serial = "YOUR_SERIAL_NUMBER"; // replace it by valid serial number, if you do not use serial the license will be "Trial". 
				}
				catch
				{

				}

				// If InitWord throws, the exception is swallowed and the loop still runs. Only a
				// returned 4 stops the method.
				try
				{
					//Init Word and check the results.
					int result = wordConverter.InitWord();

					// A result of 4 shows the license message and returns at once. The loop,
					// CloseWord, ResetControls and the completion dialog are all skipped.
					if (result == 4)
					{
						string strMessageOneEight = Constants.MSG_LICENSE_KEY_FILE;
						MainWindow.TopMostMessageBox.Show(strMessageOneEight, caption);
						return;
					}
				}
				catch
				{

				}

				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						// As in the other loops, this check runs before each mailbox, so a true
						// value on entry skips every mailbox.
						if( privateItemFound == true )
						{
							break;
						}

						string strPartitionName = string.Empty;
						int lastIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
						if (lastIndex != -1)
						{
							strPartitionName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
						}
						string targetFolderName = destinationTextBox.Text;
						relativePath = string.Empty;
						if (includeAllFiles == true || strPartitionName.IndexOf("Inbox", 0, StringComparison.OrdinalIgnoreCase) == 0)
						{
							try
							{
								int nLength = strSourceDirectory.Length;
								string strInputPSTName = srcMboxFiles[i].ToString();
								relativePath = strInputPSTName.Substring(nLength + 1);
							}
							catch (Exception)
							{
								continue;
							}
						}
						else
						{
							if (rbFullHierarchyOutlook.Checked == true)
							{
								targetFolderName = destinationTextBox.Text;
							}
							else
							{
								targetFolderName = destinationTextBox.Text + "\\" + strPartitionName;
								System.IO.Directory.CreateDirectory(targetFolderName);
							}
						}

						// A given file gets the same target folder and relative path in every
						// mode. Only the ConvertMode argument changes between these loops.
						ReadFolderStructure(ConvertMode.ConvertToWordPDF, null, targetFolderName, srcMboxFiles[i].ToString(), "", null, null, null, null, relativePath, srchItemDB[i]);
					}
					catch (Exception ex)
					{
						showExtraMessage = true;
						WriteLog(srcMboxFiles[i] + ": " + ex.Message);
					}
				}
				// CloseWord is called once after the loop, even when mailboxes failed, and before
				// any dialog. Its errors are ignored so that the summary still appears.
				try
				{
					wordConverter.CloseWord();
				}
				catch
				{

				}

				string strMessage;
				if (privateItemFound == false)
					strMessage = Constants.MSG_CONVERSION_COMPLETED;
				else
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED;

				strMessage = strMessage + Constants.MSG_CHECK_IN_LOCATION + destinationTextBox.Text.Trim();
				try
				{
					string str = "Microsoft Outlook start at : " + destinationTextBox.Text.Trim();
					WriteLog(str);
					if (privateItemFound == true)
					{
						str = "Existing Microsoft Outlook opened.";
					}
					else
					{
						str = "New Microsoft Outlook opened.";
					}

					WriteLog(str);
				}
				catch
				{

				}

				// The path for Explorer is read untrimmed, while the message above uses the
				// trimmed text.
				string savedFolder = destinationTextBox.Text;
				ResetControls();
				MainWindow.TopMostMessageBox.Show(strMessage, caption);
				if (isPrivateItemCopied == true)
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED_COPIED;
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}
				if (showExtraMessage)
				{
					strMessage = "Some items could not be processed. Please check the log file.";
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}

				string strZipFilePath = strDestPstFileDir + Constants.ZIP_FILE_NAME;

				if (File.Exists(strZipFilePath))
				{
					Process.Start(@"c:\windows\explorer.exe", strZipFilePath);
				}

				if (Directory.Exists(savedFolder))
				{
					Process.Start(@"c:\windows\explorer.exe", savedFolder);
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Follows the same flow as ConvertToWordAndPDF but passes ConvertInceptionMailToWordPDF
		/// mode. The converter is set up, initialised and closed in the same order.
		/// </summary>
		private void ConvertInceptionMailToWordAndPDF()
		{
			try
			{
				try
				{
					wordConverter = new SautinSoft.UseOffice();
					wordConverter.Serial = "YOUR_SERIAL_NUMBER"; // replace it by valid serial number, if you do not use serial the license will be "Trial". 
				}
				catch
				{

				}

				try
				{
					//Init Word and check the results.
					int result = wordConverter.InitWord();

					// A result of 4 returns before ResetControls, so the controls are left as
					// they were when the run began.
					if (result == 4)
					{
						string strMessageOneEight = Constants.MSG_LICENSE_KEY_FILE;
						// The dialog result is stored but the method returns right after the
						// dialog whatever the user picks.
						DialogResult dlgResInit = MainWindow.TopMostMessageBox.Show(strMessageOneEight, caption);
						return;
					}
				}
				catch
				{

				}

				// The per-mailbox steps match the other loops, so changes to the Inbox rule or
				// folder layout have to be made in each method to keep them alike.
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						if( privateItemFound == true )
						{
							break;
						}

						string strPartitionName = string.Empty;
						int lastIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
						if (lastIndex != -1)
						{
							strPartitionName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
						}
						string targetFolderName = destinationTextBox.Text;
						relativePath = string.Empty;
						if (includeAllFiles == true || strPartitionName.IndexOf("Inbox", 0, StringComparison.OrdinalIgnoreCase) == 0)
						{
							try
							{
								int nLength = strSourceDirectory.Length;
								string strInputPSTName = srcMboxFiles[i].ToString();
								relativePath = strInputPSTName.Substring(nLength + 1);
							}
							catch (Exception)
							{
								continue;
							}
						}
						else
						{
							if (rbFullHierarchyOutlook.Checked == true)
							{
								targetFolderName = destinationTextBox.Text;
							}
							else
							{
								targetFolderName = destinationTextBox.Text + "\\" + strPartitionName;
								System.IO.Directory.CreateDirectory(targetFolderName);
							}
						}

						// The empty string and the four nulls are passed unchanged in every mode
						// here; only the mode and the per-file values vary.
						ReadFolderStructure(MainWindow.ConvertMode.ConvertInceptionMailToWordPDF, null, targetFolderName, srcMboxFiles[i].ToString(), "", null, null, null, null, relativePath, srchItemDB[i]);
					}
					catch (Exception ex)
					{
						showExtraMessage = true;
						WriteLog(srcMboxFiles[i] + ": " + ex.Message);
					}
				}
				// CloseWord runs after the loop even when every mailbox failed, because each
				// failure is caught inside the loop.
				try
				{
					wordConverter.CloseWord();
				}
				catch
				{

				}
				string strMessage;
				if (privateItemFound == false)
					strMessage = Constants.MSG_CONVERSION_COMPLETED;
				else
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED;

				strMessage = strMessage + Constants.MSG_CHECK_IN_LOCATION + destinationTextBox.Text.Trim();

				try
				{
					string str = "Microsoft Outlook start at : " + destinationTextBox.Text.Trim();
					WriteLog(str);
					if (privateItemFound == true)
					{
						str = "Existing Microsoft Outlook opened.";
					}
					else
					{
						str = "New Microsoft Outlook opened.";
					}

					WriteLog(str);
				}
				catch
				{

				}

				string savedFolder = destinationTextBox.Text;
				// ResetControls runs before any dialog, so the form is already reset while the
				// summary is on screen.
				ResetControls();
				MainWindow.TopMostMessageBox.Show(strMessage, caption);
				if (isPrivateItemCopied == true)
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED_COPIED;
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}
				if (showExtraMessage)
				{
					strMessage = "Some items could not be processed. Please check the log file.";
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}

				string strZipFilePath = strDestPstFileDir + Constants.ZIP_FILE_NAME;

				if (File.Exists(strZipFilePath))
				{
					Process.Start(@"c:\windows\explorer.exe", strZipFilePath);
				}

				if (Directory.Exists(savedFolder))
				{
					Process.Start(@"c:\windows\explorer.exe", savedFolder);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Runs the shared loop in ReadMailLabel mode. It also calls InitWord first and, on a
		/// result of 4, shows the license dialog and returns before the loop, CloseWord and
		/// ResetControls.
		/// </summary>
		private void ConvertLabelsToPDFFiles()
		{
			try
			{
				try
				{
					wordConverter = new SautinSoft.UseOffice();
					wordConverter.Serial = "YOUR_SERIAL_NUMBER"; // replace it by valid serial number, if you do not use serial the license will be "Trial". 
				}
				catch
				{

				}

				try
				{
					//Init Word and check the results.
					int result = wordConverter.InitWord();

					if (result == 4)
					{
						string strMessageOneEight = Constants.MSG_LICENSE_KEY_FILE;
						DialogResult dlgResInit = MainWindow.TopMostMessageBox.Show(strMessageOneEight, caption);
						return;
					}
				}
				catch
				{

				}

				// Each mailbox gets its own try, so one bad file does not stop label reading for
				// the rest.
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						if( privateItemFound == true )
						{
							break;
						}

						string strPartitionName = string.Empty;
						int lastIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
						if (lastIndex != -1)
						{
							strPartitionName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
						}
						string targetFolderName = destinationTextBox.Text;
						relativePath = string.Empty;
						if (includeAllFiles == true || strPartitionName.IndexOf("Inbox", 0, StringComparison.OrdinalIgnoreCase) == 0)
						{
							try
							{
								int nLength = strSourceDirectory.Length;
								string strInputPSTName = srcMboxFiles[i].ToString();
								relativePath = strInputPSTName.Substring(nLength + 1);
							}
							catch (Exception)
							{
								continue;
							}
						}
						else
						{
							if (rbFullHierarchyOutlook.Checked == true)
							{
								targetFolderName = destinationTextBox.Text;
							}
							else
							{
								targetFolderName = destinationTextBox.Text + "\\" + strPartitionName;
								System.IO.Directory.CreateDirectory(targetFolderName);
							}
						}

						// Label reading uses the same target folder and relative path rules as the
						// conversions.
						ReadFolderStructure(ConvertMode.ReadMailLabel, null, targetFolderName, srcMboxFiles[i].ToString(), "", null, null, null, null, relativePath, srchItemDB[i]);
					}
					catch (Exception ex)
					{
						showExtraMessage = true;
						WriteLog(srcMboxFiles[i] + ": " + ex.Message);
					}
				}
				try
				{
					// This is the only cleanup for the InitWord call above, and it is reached only
					// when the method did not return early.
					wordConverter.CloseWord();
				}
				catch
				{

				}

				string strMessage;
				if (privateItemFound == false)
					strMessage = Constants.MSG_CONVERSION_COMPLETED;
				else
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED;

				strMessage = strMessage + Constants.MSG_CHECK_IN_LOCATION + destinationTextBox.Text.Trim();
				try
				{
					string str = "Microsoft Outlook start at : " + destinationTextBox.Text.Trim();
					WriteLog(str);
					if (privateItemFound == true)
					{
						str = "Existing Microsoft Outlook opened.";
					}
					else
					{
						str = "New Microsoft Outlook opened.";
					}

					WriteLog(str);
				}
				catch
				{

				}

				string savedFolder = destinationTextBox.Text;
				// The form is reset before the dialogs and Explorer windows, matching the other
				// methods.
				ResetControls();
				MainWindow.TopMostMessageBox.Show(strMessage, caption);
				if (isPrivateItemCopied == true)
				{
					strMessage = Constants.MSG_PRIVATE_ITEM_DETECTED_COPIED;
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}
				if (showExtraMessage)
				{
					strMessage = "Some items could not be processed. Please check the log file.";
					MainWindow.TopMostMessageBox.Show(strMessage, caption);
				}

				string strZipFilePath = strDestPstFileDir + Constants.ZIP_FILE_NAME;

				// When both the zip file and the destination folder exist, two Explorer windows
				// open, the zip first.
				if (File.Exists(strZipFilePath))
				{
					Process.Start(@"c:\windows\explorer.exe", strZipFilePath);
				}

				if (Directory.Exists(savedFolder))
				{
					Process.Start(@"c:\windows\explorer.exe", savedFolder);
				}
			}
			catch (Exception ex)
			{
				// Errors after ResetControls land here too, so a failure while opening Explorer
				// shows only the exception text.
				MessageBox.Show(ex.Message);
			}
		}
		#endregion
	}
}
