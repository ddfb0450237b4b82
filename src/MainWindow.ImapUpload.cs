/*
 * Uploads each selected source mailbox file to an IMAP server through one of three clients,
 * Chilkat, Aspose ImapClient or MailBee Imap, picked by otherImapClientCheckBox and
 * imapClientChoice. For each file it works out a destination folder name or a relative path and
 * passes the open client to ReadFolderStructure. After the loop it builds a summary from
 * isCancelled, accountFoldersCheckBox and conversionType, then writes it to the log and shows it.
 * Fields such as currentChilkatImap, currentImapClient, currentMailBeeImap and currentSourceStore
 * are set just before ReadFolderStructure runs, and usesFallbackTopFolder carries across files and
 * calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Clients.Imap;
using MailBee.ImapMail;
using ResourceStore;

namespace WelneLix
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Processes each source file in srcMboxFiles in order, pairing index i with
		/// srchItemDB[i]; srchItemDB must have at least as many entries as srcMboxFiles. Returns
		/// early on a failed library unlock, a failed folder creation or an uncaught exception;
		/// otherwise it builds the summary, logs it, shows it and opens the log file if it exists.
		/// </summary>
		private void RunMigration()
		{
			try
			{
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						// Cleared for every file so that a file uploaded without includeAllFiles
						// never gets the previous file's relative path.
						relativePath = string.Empty;
						if (otherImapClientCheckBox.Checked)
						{
							Chilkat.Imap chilkatImap;
							try
							{
								chilkatImap = new Chilkat.Imap();
								// A false unlock result or an exception both show the same message
								// and leave the method, with no summary and no log.
								if (!chilkatImap.UnlockComponent(ResourceStrings.GetString(20382)))
								{
									MessageBoxButtons okay = MessageBoxButtons.OK;
									MessageBox.Show(ResourceStrings.GetString(20437), caption, okay, MessageBoxIcon.Hand);
									return;
								}
							}
							catch
							{
								MessageBoxButtons okay2 = MessageBoxButtons.OK;
								MessageBox.Show(ResourceStrings.GetString(20437), caption, okay2, MessageBoxIcon.Hand);
								return;
							}
							chilkatImap.Ssl = true;
							chilkatImap.Port = imapPort;
							// When Connect or Login returns false, nothing in this branch runs for
							// the file and the loop moves on to the next one without a message.
							bool connected = chilkatImap.Connect(imapHost);
							bool succeeded = true;
							if (connected)
							{
								succeeded = chilkatImap.Login(imapUser, imapPassword);
								if (succeeded)
								{
									if (isCancelled)
									{
										// This break leaves the for loop, so a cancelled run still
										// reaches the summary below.
										break;
									}
									string fileName = string.Empty;
									// Takes the file name after the last backslash; with no
									// backslash fileName stays empty and only the separator is
									// appended to the folder name.
									int lastSlash = srcMboxFiles[i].ToString().LastIndexOf('\\');
									if (lastSlash != -1)
									{
										fileName = srcMboxFiles[i].ToString().Substring(lastSlash + 1);
									}
									string folderName = destinationTextBox.Text;
									try
									{
										if (!includeAllFiles)
										{
											if (!accountFoldersCheckBox.Checked)
											{
												// With conversionType 29 the folder name stays the
												// bare destination text and no mailbox is created
												// here, so succeeded keeps the true from Login.
												if (conversionType != 29)
												{
													folderName = folderName + ResourceStrings.GetString(19587) + fileName;
													succeeded = chilkatImap.CreateMailbox(folderName);
													if (!succeeded)
													{
														// When the first create fails, a top folder is built
														// from another prefix plus the destination text. If
														// that works, the file's folder goes under it with a
														// different separator, and usesFallbackTopFolder is
														// set so that the later Aspose and MailBee paths use
														// the same layout.
														folderName = ResourceStrings.GetString(22387) + destinationTextBox.Text;
														succeeded = chilkatImap.CreateMailbox(folderName);
														if (succeeded)
														{
															SetInfoText(folderName);
															usesFallbackTopFolder = true;
															folderName = folderName + ResourceStrings.GetString(22491) + fileName;
															succeeded = chilkatImap.CreateMailbox(folderName);
														}
													}
												}
											}
											else
											{
												folderName = string.Empty;
											}
										}
										else
										{
											if (accountFoldersCheckBox.Checked)
											{
												folderName = string.Empty;
											}
											// Drops the source directory and the one separator
											// after it. For example, with the directory C:\Mail (7
											// characters) and the file C:\Mail\a\b.mbox, the
											// relative path is a\b.mbox. A shorter path would
											// throw in Substring, and the empty catch below would
											// swallow it.
											int length = strSourceDirectory.Length;
											string sourceFile = srcMboxFiles[i].ToString();
											relativePath = sourceFile.Substring(length + 1);
										}
									}
									catch
									{
									}
									if (succeeded)
									{
										currentChilkatImap = chilkatImap;
										currentSourceStore = srcMboxFiles[i].ToString();
										// The Chilkat client goes in the Chilkat slot, and the
										// Aspose and MailBee slots get null.
										ReadFolderStructure(21, null, folderName, srcMboxFiles[i].ToString(), "", exchangeDestinationFolder, null, chilkatImap, null, relativePath, srchItemDB[i]);
										try
										{
											chilkatImap.Disconnect();
										}
										catch
										{
										}
									}
									else
									{
										// Each failure message depends on the value of
										// conversionType; for 22 and 28 a
										// second string is also passed to Process.Start. The run
										// then ends for all remaining files.
										if (conversionType == 22 || conversionType == 28)
										{
											// Besides the warning, a second resource string is
											// started as a process.
											MessageBox.Show(ResourceStrings.GetString(21002), caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
											Process.Start(new ProcessStartInfo(ResourceStrings.GetString(21442)));
										}
										else if (conversionType == 24)
										{
											MessageBox.Show(ResourceStrings.GetString(21584), caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
										}
										else if (conversionType == 29 || conversionType == 30 || conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
										{
											MessageBox.Show(ResourceStrings.GetString(22090), caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
										}
										ResetControls();
										return;
									}
								}
							}
						}
						else
						{
							string folderName = destinationTextBox.Text;
							ImapClient imapClient = null;
							Imap imap = new Imap();
							if (isCancelled)
							{
								break;
							}
							string fileName = string.Empty;
							int lastSlash = srcMboxFiles[i].ToString().LastIndexOf('\\');
							if (lastSlash != -1)
							{
								fileName = srcMboxFiles[i].ToString().Substring(lastSlash + 1);
							}
							if (imapClientChoice == 0)
							{
								imapClient = new ImapClient(imapHost, imapPort, imapUser, imapPassword);
								// Aspose timeouts are in milliseconds, so this allows 400 seconds
								// per operation.
								imapClient.Timeout = 400000;
								try
								{
									if (!includeAllFiles)
									{
										if (!accountFoldersCheckBox.Checked)
										{
											if (conversionType != 29)
											{
												if (usesFallbackTopFolder)
												{
													// Any separator text already in the file name is
													// replaced first, so that joining with the same
													// separator adds exactly one level under the top
													// folder.
													fileName = fileName.Replace(ResourceStrings.GetString(22491), ResourceStrings.GetString(5798));
													folderName = folderName + ResourceStrings.GetString(22491) + fileName;
												}
												else
												{
													folderName = folderName + ResourceStrings.GetString(19587) + fileName;
												}
											}
											// With conversionType 29 this checks for the
											// destination folder itself and creates it if it is
											// missing. Errors from the check or the create are
											// swallowed by the empty catch.
											if (!imapClient.ExistFolder(folderName))
											{
												imapClient.CreateFolder(folderName);
											}
										}
										else
										{
											folderName = string.Empty;
										}
									}
									else
									{
										if (accountFoldersCheckBox.Checked)
										{
											folderName = string.Empty;
										}
										int length = strSourceDirectory.Length;
										string sourceFile = srcMboxFiles[i].ToString();
										relativePath = sourceFile.Substring(length + 1);
									}
								}
								catch
								{
								}
								currentImapClient = imapClient;
							}
							else
							{
								try
								{
									// Replaces the Imap created above, so this path uses a fresh
									// instance.
									imap = new Imap();
									if (imap.Connect(imapHost, imapPort))
									{
										if (imap.Login(imapUser, imapPassword))
										{
											if (!includeAllFiles)
											{
												if (!accountFoldersCheckBox.Checked)
												{
													if (conversionType != 29)
													{
														if (usesFallbackTopFolder)
														{
															fileName = fileName.Replace(ResourceStrings.GetString(22491), ResourceStrings.GetString(5798));
															folderName = folderName + ResourceStrings.GetString(22491) + fileName;
														}
														else
														{
															folderName = folderName + ResourceStrings.GetString(19587) + fileName;
														}
													}
													// Lists server folders that match folderName as a
													// pattern. An empty result is taken to mean the
													// folder does not exist, so it is created.
													FolderCollection folderCollection = imap.DownloadFolders(false, (string)null, folderName);
													if (folderCollection.Count == 0)
													{
														imap.CreateFolder(folderName);
													}
												}
												else
												{
													folderName = string.Empty;
												}
											}
											else
											{
												if (accountFoldersCheckBox.Checked)
												{
													folderName = string.Empty;
												}
												int length = strSourceDirectory.Length;
												string sourceFile = srcMboxFiles[i].ToString();
												relativePath = sourceFile.Substring(length + 1);
											}
											currentMailBeeImap = imap;
											try
											{
												if (logImapSession)
												{
													imap.Log.Enabled = true;
													imap.Log.Filename = reportFilePath + ResourceStrings.GetString(23449);
													// 5242880 bytes is 5 × 1024 × 1024, a 5 MiB cap on
													// the session log.
													imap.Log.MaxSize = 5242880;
												}
											}
											catch
											{
											}
										}
									}
								}
								catch
								{
								}
							}
							currentSourceStore = srcMboxFiles[i].ToString();
							// Both clients are passed; only the one chosen by
							// imapClientChoice was connected, and imapClient is
							// null on the MailBee path.
							ReadFolderStructure(21, null, folderName, srcMboxFiles[i].ToString(), "", exchangeDestinationFolder, imapClient, null, imap, relativePath, srchItemDB[i]);
							try
							{
								if (imapClientChoice == 0)
								{
									// Only the client chosen above is closed. An error while
									// closing is ignored so that the loop can go on.
									imapClient.Dispose();
								}
								else
								{
									imap.Disconnect();
								}
							}
							catch
							{
							}
						}
					}
					catch (Exception ex)
					{
						// Any other error for a file shows its message and ends the whole run,
						// with no summary and no log opened; a Chilkat session left open by the
						// upload is closed first.
						currentChilkatImap?.Disconnect();
						MessageBox.Show(ex.Message);
						ResetControls();
						return;
					}
				}
				// The summary is a prefix chosen by isCancelled plus a suffix chosen by
				// conversionType, followed by the mailbox name. Any other conversionType leaves
				// only the prefix.
				string summary;
				string mailbox = destinationTextBox.Text.Trim();
				if (accountFoldersCheckBox.Checked)
				{
					// With account folders, no single destination folder applies, so the name is
					// blanked for both the summary and the log line.
					mailbox = "";
					if (isCancelled)
					{
						summary = ResourceStrings.GetString(22846);
					}
					else
					{
						summary = ResourceStrings.GetString(22885);
					}
					switch (conversionType)
					{
					case 22:
						summary = summary + ResourceStrings.GetString(23466) + mailbox;
						break;
					case 28:
						summary = summary + ResourceStrings.GetString(23630) + mailbox;
						break;
					case 24:
						summary = summary + ResourceStrings.GetString(23798) + mailbox;
						break;
					case 29:
						summary = summary + ResourceStrings.GetString(23962) + mailbox;
						break;
					case 30:
						summary = summary + ResourceStrings.GetString(24134) + mailbox;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						summary = summary + ResourceStrings.GetString(24318) + mailbox;
						break;
					}
				}
				else
				{
					if (isCancelled)
					{
						summary = ResourceStrings.GetString(22846);
					}
					else
					{
						summary = ResourceStrings.GetString(22885);
					}
					switch (conversionType)
					{
					case 22:
						summary = summary + ResourceStrings.GetString(24470) + mailbox;
						break;
					case 28:
						summary = summary + ResourceStrings.GetString(24602) + mailbox;
						break;
					case 24:
						summary = summary + ResourceStrings.GetString(24738) + mailbox;
						break;
					case 29:
						summary = summary + ResourceStrings.GetString(24870) + mailbox;
						break;
					case 30:
						summary = summary + ResourceStrings.GetString(25010) + mailbox;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						summary = summary + ResourceStrings.GetString(25162) + mailbox;
						break;
					}
				}
				try
				{
					string logLine = string.Empty;
					// Any conversionType not listed leaves logLine empty, and WriteLog still gets
					// called with it.
					switch (conversionType)
					{
					case 22:
						logLine = ResourceStrings.GetString(25281) + mailbox;
						break;
					case 28:
						logLine = ResourceStrings.GetString(25312) + mailbox;
						break;
					case 24:
						logLine = ResourceStrings.GetString(25347) + mailbox;
						break;
					case 29:
						logLine = ResourceStrings.GetString(25378) + mailbox;
						break;
					case 30:
						logLine = ResourceStrings.GetString(25417) + mailbox;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						logLine = ResourceStrings.GetString(25468) + mailbox;
						break;
					}
					WriteLog(logLine);
					if (isCancelled)
					{
						WriteLog(ResourceStrings.GetString(23060));
					}
					else
					{
						WriteLog(ResourceStrings.GetString(23115));
					}
				}
				catch
				{
				}
				// Controls are reset before the modal summary box, so the form is back in its idle
				// state while the message is shown.
				ResetControls();
				TopMostMessageBox.Show(summary, caption);
				// showExtraMessage replaces the summary text with a second message, shown in its
				// own box.
				if (showExtraMessage)
				{
					summary = ResourceStrings.GetString(23200);
					TopMostMessageBox.Show(summary, caption);
				}
				string logFile = reportFilePath + ResourceStrings.GetString(3320);
				if (File.Exists(logFile))
				{
					// The log file is passed as the argument to the program named by the resource
					// string, and only if it exists on disk.
					Process.Start(ResourceStrings.GetString(23424), logFile);
				}
			}
			catch (Exception ex)
			{
				// Catches errors from the summary and display code, and errors outside the
				// per-file try. It shows the message and resets controls, but no summary is shown.
				MessageBox.Show(ex.Message);
				ResetControls();
			}
		}
	}
}
