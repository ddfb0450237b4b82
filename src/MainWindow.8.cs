using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Clients.Imap;
using MailBee.ImapMail;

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
						ce759e623d00b318b74053b885a90eb56 = string.Empty;
						if (cfb7492bb89460e68718bab36d301cc56.Checked)
						{
							Chilkat.Imap chilkatImap;
							try
							{
								chilkatImap = new Chilkat.Imap();
								// A failed unlock or an exception while unlocking both show the
								// same message and abandon the whole run, not just this file.
								if (!chilkatImap.UnlockComponent(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(20382)))
								{
									MessageBoxButtons okay = MessageBoxButtons.OK;
									MessageBox.Show(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(20437), c25119f163043f0132cb3fee469b946a2, okay, MessageBoxIcon.Hand);
									return;
								}
							}
							catch
							{
								MessageBoxButtons okay2 = MessageBoxButtons.OK;
								MessageBox.Show(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(20437), c25119f163043f0132cb3fee469b946a2, okay2, MessageBoxIcon.Hand);
								return;
							}
							// The Chilkat path always uses SSL on the configured port.
							chilkatImap.Ssl = true;
							chilkatImap.Port = c30b9012c0fd7a8559fd623cef8cae5de;
							bool flag2 = chilkatImap.Connect(cdeec3f781de14287ffb0b9db08f5d581);
							// Stays true when Connect fails, so a failed connect skips the whole
							// block below and the loop moves on to the next file with no message.
							bool flag = true;
							if (flag2)
							{
								flag = chilkatImap.Login(c8449151e3a7dda5bd0131e4910951461, c7161631cb9d2dafdcaeef4b721fed5e1);
								if (flag)
								{
									// Checked after sign-in, so a stop request still costs one
									// connect and login; break leaves the loop and falls through
									// to the summary.
									if (c04bab1e3ef40a2429bde80fb14fbd41c)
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
									string text2 = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString();
									try
									{
										if (!cb6f0a15932f22e4e4c1bb6ce0433bb1e)
										{
											if (!c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
											{
												if (c6c296a97cfa039092061f6d0129f78e5 != 29)
												{
													text2 = text2 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(19587) + text;
													flag = chilkatImap.CreateMailbox(text2);
													if (!flag)
													{
														// If creating the nested folder fails, a second
														// attempt builds a different top-level name from the
														// same text box value. On success that folder is
														// registered and the flag is set that changes how
														// later files name their subfolders.
														text2 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22387) + c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString();
														flag = chilkatImap.CreateMailbox(text2);
														if (flag)
														{
															RegisterCreatedFolder(text2);
															// This flag persists across loop iterations, so
															// every later file on the Aspose or MailBee path
															// also uses the 22491 separator and its Replace.
															cb0ffe7a78b3eca713224e1b564e00485 = true;
															text2 = text2 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22491) + text;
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
											if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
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
											ce759e623d00b318b74053b885a90eb56 = text3.Substring(length + 1);
										}
									}
									catch
									{
									}
									if (flag)
									{
										c86f9a57258f7ff9f9470de1bcf2751c9 = chilkatImap;
										ca5bdfb6645dc5d7d0d7791d27d584286 = srcMboxFiles[num].ToString();
										// The connection is stored in a field before the upload so
										// other code can reach the live session; it is
										// disconnected right after.
										ReadFolderStructure(21, null, text2, srcMboxFiles[num].ToString(), "", ccd7b2b2ae9ae1f3c037bc3a921b9464d, null, chilkatImap, null, ce759e623d00b318b74053b885a90eb56, srchItemDB[num]);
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
										// c6c296a97cfa039092061f6d0129f78e5; for 22 and 28 a
										// second string is also passed to Process.Start. The run
										// then ends for all remaining files.
										if (c6c296a97cfa039092061f6d0129f78e5 == 22 || c6c296a97cfa039092061f6d0129f78e5 == 28)
										{
											DialogResult dialogResult = MessageBox.Show(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(21002), c25119f163043f0132cb3fee469b946a2, okay3, MessageBoxIcon.Exclamation);
											Process.Start(new ProcessStartInfo(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(21442)));
										}
										else if (c6c296a97cfa039092061f6d0129f78e5 == 24)
										{
											MessageBox.Show(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(21584), c25119f163043f0132cb3fee469b946a2, okay3, MessageBoxIcon.Exclamation);
										}
										else if (c6c296a97cfa039092061f6d0129f78e5 == 29 || c6c296a97cfa039092061f6d0129f78e5 == 30 || c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
										{
											DialogResult dialogResult = MessageBox.Show(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22090), c25119f163043f0132cb3fee469b946a2, okay3, MessageBoxIcon.Exclamation);
										}
										ResumeInActivity();
										return;
									}
								}
							}
						}
						else
						{
							string text4 = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString();
							ImapClient imapClient = null;
							// Created even when the Aspose path is used, so the disconnect in the
							// else branch below always has an object.
							Imap imap = new Imap();
							if (c04bab1e3ef40a2429bde80fb14fbd41c)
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
							if (c395513ff1b135cd27625b12930062b1b == 0)
							{
								imapClient = new ImapClient(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de, c8449151e3a7dda5bd0131e4910951461, c7161631cb9d2dafdcaeef4b721fed5e1);
								// The timeout is in milliseconds, so 400000 is 400 seconds.
								imapClient.Timeout = 400000;
								try
								{
									if (!cb6f0a15932f22e4e4c1bb6ce0433bb1e)
									{
										if (!c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
										{
											if (c6c296a97cfa039092061f6d0129f78e5 != 29)
											{
												if (cb0ffe7a78b3eca713224e1b564e00485)
												{
													// Once the fallback top-level folder exists,
													// occurrences of the 22491 separator in the file
													// name are replaced before the name is appended, so
													// the name does not add extra hierarchy levels.
													text5 = text5.Replace(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22491), A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(5798));
													text4 = text4 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22491) + text5;
												}
												else
												{
													text4 = text4 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(19587) + text5;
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
										if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
										{
											text4 = string.Empty;
										}
										int length2 = strSourceDirectory.Length;
										string text6 = srcMboxFiles[num].ToString();
										ce759e623d00b318b74053b885a90eb56 = text6.Substring(length2 + 1);
									}
								}
								catch
								{
								}
								cfe599f85e995bef7680105468bab3cbd = imapClient;
							}
							else
							{
								try
								{
									imap = new Imap();
									// If Connect or Login fails, nothing is reported and
									// ReadFolderStructure still runs with an unconnected client.
									if (imap.Connect(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de))
									{
										if (imap.Login(c8449151e3a7dda5bd0131e4910951461, c7161631cb9d2dafdcaeef4b721fed5e1))
										{
											if (!cb6f0a15932f22e4e4c1bb6ce0433bb1e)
											{
												if (!c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
												{
													if (c6c296a97cfa039092061f6d0129f78e5 != 29)
													{
														if (cb0ffe7a78b3eca713224e1b564e00485)
														{
															text5 = text5.Replace(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22491), A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(5798));
															text4 = text4 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22491) + text5;
														}
														else
														{
															text4 = text4 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(19587) + text5;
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
												if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
												{
													text4 = string.Empty;
												}
												int length3 = strSourceDirectory.Length;
												string text7 = srcMboxFiles[num].ToString();
												ce759e623d00b318b74053b885a90eb56 = text7.Substring(length3 + 1);
											}
											c3a31e7b0fb8ffabb25f8f7543cf11239 = imap;
											try
											{
												if (cd9f2c8beba4cf407cb9e88326e1e8c33)
												{
													imap.Log.Enabled = true;
													imap.Log.Filename = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23449);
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
							ca5bdfb6645dc5d7d0d7791d27d584286 = srcMboxFiles[num].ToString();
							// Both clients are passed; only the one chosen by
							// c395513ff1b135cd27625b12930062b1b was connected, and imapClient is
							// null on the MailBee path.
							ReadFolderStructure(21, null, text4, srcMboxFiles[num].ToString(), "", ccd7b2b2ae9ae1f3c037bc3a921b9464d, imapClient, null, imap, ce759e623d00b318b74053b885a90eb56, srchItemDB[num]);
							try
							{
								if (c395513ff1b135cd27625b12930062b1b == 0)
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
						c86f9a57258f7ff9f9470de1bcf2751c9?.Disconnect();
						DialogResult dialogResult = MessageBox.Show(ex.Message);
						ResumeInActivity();
						return;
					}
				}
				string text9;
				string text10 = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
				// The summary prefix depends on whether the run was stopped; the suffix is chosen
				// by the same code as the error messages. A code outside the listed cases leaves
				// only the prefix.
				if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
				{
					text10 = "";
					if (c04bab1e3ef40a2429bde80fb14fbd41c)
					{
						text9 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22846);
					}
					else
					{
						text9 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22885);
					}
					switch (c6c296a97cfa039092061f6d0129f78e5)
					{
					case 22:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23466) + text10;
						break;
					case 28:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23630) + text10;
						break;
					case 24:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23798) + text10;
						break;
					case 29:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23962) + text10;
						break;
					case 30:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24134) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24318) + text10;
						break;
					}
				}
				else
				{
					if (c04bab1e3ef40a2429bde80fb14fbd41c)
					{
						text9 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22846);
					}
					else
					{
						text9 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(22885);
					}
					switch (c6c296a97cfa039092061f6d0129f78e5)
					{
					case 22:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24470) + text10;
						break;
					case 28:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24602) + text10;
						break;
					case 24:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24738) + text10;
						break;
					case 29:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(24870) + text10;
						break;
					case 30:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25010) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text9 = text9 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25162) + text10;
						break;
					}
				}
				try
				{
					string text11 = string.Empty;
					// A code outside the listed cases logs an empty line.
					switch (c6c296a97cfa039092061f6d0129f78e5)
					{
					case 22:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25281) + text10;
						break;
					case 28:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25312) + text10;
						break;
					case 24:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25347) + text10;
						break;
					case 29:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25378) + text10;
						break;
					case 30:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25417) + text10;
						break;
					case 31:
					case 32:
					case 33:
					case 34:
						text11 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(25468) + text10;
						break;
					}
					logEntries(text11);
					if (c04bab1e3ef40a2429bde80fb14fbd41c)
					{
						string[] obj = new string[1]
						{
							A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23060)
						};
						logEntries(string.Concat(obj));
					}
					else
					{
						string[] obj2 = new string[1]
						{
							A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23115)
						};
						logEntries(string.Concat(obj2));
					}
				}
				catch
				{
				}
				// Called before the summary boxes, so the form is reset even while the top-most
				// message is showing.
				ResumeInActivity();
				TopMostMessageBox.Show(text9, c25119f163043f0132cb3fee469b946a2);
				if (c721707ea0309798d92a7f2e816906b5d)
				{
					text9 = A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23200);
					TopMostMessageBox.Show(text9, c25119f163043f0132cb3fee469b946a2);
				}
				string text12 = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(3320);
				// The log file is opened only if it exists, so a run that wrote no log opens
				// nothing.
				if (File.Exists(text12))
				{
					Process.Start(A.cd44fb10a93d46a27f949830c1abc0854.cbe7787607476c2627c3960f85c5e502f(23424), text12);
				}
			}
			catch (Exception ex2)
			{
				DialogResult dialogResult = MessageBox.Show(ex2.Message);
				ResumeInActivity();
			}
		}
	}
}
