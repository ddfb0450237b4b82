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
		/// Processes each source file in srcMboxFiles in order, pairing index num with
		/// srchItemDB[num]; srchItemDB must have at least as many entries as srcMboxFiles. Returns
		/// early on a failed library unlock, a failed folder creation or an uncaught exception;
		/// otherwise it builds the summary, logs it, shows it and opens the log file if it exists.
		/// </summary>
		private void RunMigration()
		{
			try
			{
				for (int num = 0; num < srcMboxFiles.Count; num++)
				{
					try
					{
						// Reset on every file so a relative path from the previous file never
						// reaches ReadFolderStructure for this one.
						relativePath = string.Empty;
						if (otherImapClientCheckBox.Checked)
						{
							Chilkat.Imap chilkatImap;
							try
							{
								chilkatImap = new Chilkat.Imap();
								// A failed unlock or an exception while unlocking both show the
								// same message and abandon the whole run, not just this file.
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
							// The Chilkat path always uses SSL on the configured port.
							chilkatImap.Ssl = true;
							chilkatImap.Port = imapPort;
							bool flag2 = chilkatImap.Connect(imapHost);
							// Stays true when Connect fails, so a failed connect skips the whole
							// block below and the loop moves on to the next file with no message.
							bool flag = true;
							if (flag2)
							{
								flag = chilkatImap.Login(imapUser, imapPassword);
								if (flag)
								{
									// Checked after sign-in, so a stop request still costs one
									// connect and login; break leaves the loop and falls through
									// to the summary.
									if (isCancelled)
									{
										break;
									}
									string text = string.Empty;
									// Takes the file name after the last backslash; with no
									// backslash text stays empty and only the separator is
									// appended to the folder name.
									int num3 = srcMboxFiles[num].ToString().LastIndexOf('\\');
									if (num3 != -1)
									{
										text = srcMboxFiles[num].ToString().Substring(num3 + 1);
									}
									string text2 = destinationTextBox.Text.ToString();
									try
									{
										if (!includeAllFiles)
										{
											if (!accountFoldersCheckBox.Checked)
											{
												if (conversionType != 29)
												{
													text2 = text2 + ResourceStrings.GetString(19587) + text;
													flag = chilkatImap.CreateMailbox(text2);
													if (!flag)
													{
														// If creating the nested folder fails, a second
														// attempt builds a different top-level name from the
														// same text box value. On success that folder is
														// registered and the flag is set that changes how
														// later files name their subfolders.
														text2 = ResourceStrings.GetString(22387) + destinationTextBox.Text.ToString();
														flag = chilkatImap.CreateMailbox(text2);
														if (flag)
														{
															SetInfoText(text2);
															// This flag persists across loop iterations, so
															// every later file on the Aspose or MailBee path
															// also uses the 22491 separator and its Replace.
															usesFallbackTopFolder = true;
															text2 = text2 + ResourceStrings.GetString(22491) + text;
															flag = chilkatImap.CreateMailbox(text2);
														}
													}
												}
											}
											else
											{
												// An empty target folder name is passed on when the
												// checkbox is set.
												text2 = string.Empty;
											}
										}
										else
										{
											if (accountFoldersCheckBox.Checked)
											{
												text2 = string.Empty;
											}
											// Assumes every source file lies under
											// strSourceDirectory; Substring(length + 1) skips the
											// separator after the directory. For example, a
											// directory of length 10 and a file path of length 20
											// leave the last 9 characters. A shorter path throws,
											// and the empty catch below swallows it.
											int length = strSourceDirectory.Length;
											string text3 = srcMboxFiles[num].ToString();
											relativePath = text3.Substring(length + 1);
										}
									}
									catch
									{
									}
									if (flag)
									{
										currentChilkatImap = chilkatImap;
										currentSourceStore = srcMboxFiles[num].ToString();
										// The connection is stored in a field before the upload so
										// other code can reach the live session; it is
										// disconnected right after.
										ReadFolderStructure(21, null, text2, srcMboxFiles[num].ToString(), "", exchangeDestinationFolder, null, chilkatImap, null, relativePath, srchItemDB[num]);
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
										MessageBoxButtons okay3 = MessageBoxButtons.OK;
										// Each failure message depends on the value of
										// conversionType; for 22 and 28 a
										// second string is also passed to Process.Start. The run
										// then ends for all remaining files.
										if (conversionType == 22 || conversionType == 28)
										{
											DialogResult dialogResult = MessageBox.Show(ResourceStrings.GetString(21002), caption, okay3, MessageBoxIcon.Exclamation);
											Process.Start(new ProcessStartInfo(ResourceStrings.GetString(21442)));
										}
										else if (conversionType == 24)
										{
											MessageBox.Show(ResourceStrings.GetString(21584), caption, okay3, MessageBoxIcon.Exclamation);
										}
										else if (conversionType == 29 || conversionType == 30 || conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
										{
											DialogResult dialogResult = MessageBox.Show(ResourceStrings.GetString(22090), caption, okay3, MessageBoxIcon.Exclamation);
										}
										ResetControls();
										return;
									}
								}
							}
						}
						else
						{
							string text4 = destinationTextBox.Text.ToString();
							ImapClient imapClient = null;
							// Created even when the Aspose path is used, so the disconnect in the
							// else branch below always has an object.
							Imap imap = new Imap();
							if (isCancelled)
							{
								break;
							}
							string text5 = string.Empty;
							int num5 = srcMboxFiles[num].ToString().LastIndexOf('\\');
							if (num5 != -1)
							{
								text5 = srcMboxFiles[num].ToString().Substring(num5 + 1);
							}
							// Zero selects the Aspose ImapClient; any other value selects MailBee.
							if (imapClientChoice == 0)
							{
								imapClient = new ImapClient(imapHost, imapPort, imapUser, imapPassword);
								// The timeout is in milliseconds, so 400000 is 400 seconds.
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
													// Once the fallback top-level folder exists,
													// occurrences of the 22491 separator in the file
													// name are replaced before the name is appended, so
													// the name does not add extra hierarchy levels.
													text5 = text5.Replace(ResourceStrings.GetString(22491), ResourceStrings.GetString(5798));
													text4 = text4 + ResourceStrings.GetString(22491) + text5;
												}
												else
												{
													text4 = text4 + ResourceStrings.GetString(19587) + text5;
												}
											}
											// Creating the folder only when it is missing keeps a
											// rerun from failing on folders that already exist.
											if (!imapClient.ExistFolder(text4))
											{
												imapClient.CreateFolder(text4);
											}
										}
										else
										{
											text4 = string.Empty;
										}
									}
									else
									{
										if (accountFoldersCheckBox.Checked)
										{
											text4 = string.Empty;
										}
										int length2 = strSourceDirectory.Length;
										string text6 = srcMboxFiles[num].ToString();
										relativePath = text6.Substring(length2 + 1);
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
									imap = new Imap();
									// If Connect or Login fails, nothing is reported and
									// ReadFolderStructure still runs with an unconnected client.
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
															text5 = text5.Replace(ResourceStrings.GetString(22491), ResourceStrings.GetString(5798));
															text4 = text4 + ResourceStrings.GetString(22491) + text5;
														}
														else
														{
															text4 = text4 + ResourceStrings.GetString(19587) + text5;
														}
													}
													// An empty listing for the exact name is taken to
													// mean the folder is absent.
													FolderCollection folderCollection = imap.DownloadFolders(false, (string)null, text4);
													if (folderCollection.Count == 0)
													{
														imap.CreateFolder(text4);
													}
												}
												else
												{
													text4 = string.Empty;
												}
											}
											else
											{
												if (accountFoldersCheckBox.Checked)
												{
													text4 = string.Empty;
												}
												int length3 = strSourceDirectory.Length;
												string text7 = srcMboxFiles[num].ToString();
												relativePath = text7.Substring(length3 + 1);
											}
											currentMailBeeImap = imap;
											try
											{
												if (logImapSession)
												{
													imap.Log.Enabled = true;
													imap.Log.Filename = reportFilePath + ResourceStrings.GetString(23449);
													// 5242880 bytes is 5 MiB.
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
							currentSourceStore = srcMboxFiles[num].ToString();
							// Both clients are passed; only the one chosen by
							// imapClientChoice was connected, and imapClient is
							// null on the MailBee path.
							ReadFolderStructure(21, null, text4, srcMboxFiles[num].ToString(), "", exchangeDestinationFolder, imapClient, null, imap, relativePath, srchItemDB[num]);
							try
							{
								if (imapClientChoice == 0)
								{
									// Cleanup errors are swallowed so one file's disconnect
									// failure does not stop the next file.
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
						DialogResult dialogResult = MessageBox.Show(ex.Message);
						ResetControls();
						return;
					}
				}
				string text9;
				string text10 = destinationTextBox.Text.Trim();
				// The summary prefix depends on whether the run was stopped; the suffix is chosen
				// by the same code as the error messages. A code outside the listed cases leaves
				// only the prefix.
				if (accountFoldersCheckBox.Checked)
				{
					text10 = "";
					if (isCancelled)
					{
						text9 = ResourceStrings.GetString(22846);
					}
					else
					{
						text9 = ResourceStrings.GetString(22885);
					}
					switch (conversionType)
					{
					case 22:
						text9 = text9 + ResourceStrings.GetString(23466) + text10;
						break;
					case 28:
						text9 = text9 + ResourceStrings.GetString(23630) + text10;
						break;
					case 24:
						text9 = text9 + ResourceStrings.GetString(23798) + text10;
						break;
					case 29:
						text9 = text9 + ResourceStrings.GetString(23962) + text10;
						break;
					case 30:
						text9 = text9 + ResourceStrings.GetString(24134) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text9 = text9 + ResourceStrings.GetString(24318) + text10;
						break;
					}
				}
				else
				{
					if (isCancelled)
					{
						text9 = ResourceStrings.GetString(22846);
					}
					else
					{
						text9 = ResourceStrings.GetString(22885);
					}
					switch (conversionType)
					{
					case 22:
						text9 = text9 + ResourceStrings.GetString(24470) + text10;
						break;
					case 28:
						text9 = text9 + ResourceStrings.GetString(24602) + text10;
						break;
					case 24:
						text9 = text9 + ResourceStrings.GetString(24738) + text10;
						break;
					case 29:
						text9 = text9 + ResourceStrings.GetString(24870) + text10;
						break;
					case 30:
						text9 = text9 + ResourceStrings.GetString(25010) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text9 = text9 + ResourceStrings.GetString(25162) + text10;
						break;
					}
				}
				try
				{
					string text11 = string.Empty;
					// A code outside the listed cases logs an empty line.
					switch (conversionType)
					{
					case 22:
						text11 = ResourceStrings.GetString(25281) + text10;
						break;
					case 28:
						text11 = ResourceStrings.GetString(25312) + text10;
						break;
					case 24:
						text11 = ResourceStrings.GetString(25347) + text10;
						break;
					case 29:
						text11 = ResourceStrings.GetString(25378) + text10;
						break;
					case 30:
						text11 = ResourceStrings.GetString(25417) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text11 = ResourceStrings.GetString(25468) + text10;
						break;
					}
					WriteLog(text11);
					if (isCancelled)
					{
						string[] obj = new string[1]
						{
							ResourceStrings.GetString(23060)
						};
						WriteLog(string.Concat(obj));
					}
					else
					{
						string[] obj2 = new string[1]
						{
							ResourceStrings.GetString(23115)
						};
						WriteLog(string.Concat(obj2));
					}
				}
				catch
				{
				}
				// Called before the summary boxes, so the form is reset even while the top-most
				// message is showing.
				ResetControls();
				TopMostMessageBox.Show(text9, caption);
				if (showExtraMessage)
				{
					text9 = ResourceStrings.GetString(23200);
					TopMostMessageBox.Show(text9, caption);
				}
				string text12 = reportFilePath + ResourceStrings.GetString(3320);
				// The log file is opened only if it exists, so a run that wrote no log opens
				// nothing.
				if (File.Exists(text12))
				{
					Process.Start(ResourceStrings.GetString(23424), text12);
				}
			}
			catch (Exception ex2)
			{
				DialogResult dialogResult = MessageBox.Show(ex2.Message);
				ResetControls();
			}
		}
	}
}
