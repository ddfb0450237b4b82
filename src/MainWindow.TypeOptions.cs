/*
 * Reconfigures the options form each time the user picks a conversion format in the combo box. It
 * first puts a fixed set of controls back to hidden or cleared and removes the email-account tab
 * page. It then stores the selected index in the shared conversionType field and branches on it:
 * index 0, the range 22–34, index 15, and all other indices, where 18 and 19 have their own cases.
 * Each branch decides which destination, account, password, host and port controls appear, fills
 * destinationTextBox with a default path or a time-stamped name, and sets statusText and, for the
 * file branches, saveFileDialog. Branches 18 and 19 also look for a profile folder on disk and
 * record the result in blnOEClassicDirectoryFound and OEClassicDirectory.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each call rebuilds the layout from the reset block below. The result therefore depends
        /// only on the new index and on the current state of chkCustomOption, chkAlternateMode,
        /// chkPreview and strSourceDirectory, not on the previously selected format.
        /// </summary>
        private void formatComboBox_SelectedIndexChanged(System.Object eventSender, System.EventArgs eventArgs)
        {
			DateTime dateTime;
			string strDateTime;
			string strFileName;

			// These resets hide controls that only some formats show, so switching formats never
			// leaves the previous format's extras visible. btnDestinationPath is re-enabled here
			// because the preview path further down disables it.
			lblExportStatus.Text = Strings.ChooseOptionsPrompt;
			hostLabel.Visible = false;
			hostTextBox.Visible = false;
			portLabel.Visible = false;
			portTextBox.Visible = false;
			txtLotusNotesMailIDFileLocation.Visible = false;
			txtLotusNotesMailIDPassword.Visible = false;
			destinationTextBox.Text = "";
			btnDestinationPath.Enabled = true;
			chkLMOfflineOption.Visible = false;
			tabPgRefine.Visible = false;
			lblAdditionalOption.Visible = false;
			txtAdditionalOption.Visible = false;
			chkServerOption.Visible = false;

			// The email-account tab is removed on every selection, and no branch of this handler
			// adds it back.
			tabCtrlOptions.TabPages.Remove(tabLotusEmailAccountPage);

			// conversionType is a class field rather than a local, so other members of the form
			// can read the chosen format after this handler returns.
			conversionType = this.formatComboBox.SelectedIndex;
            if (conversionType == 0)
            {
                lblDestinationPath.Visible = true;
                destinationTextBox.Visible = true;
                btnDestinationPath.Visible = true;
                accountLabel.Visible = false;
                accountTextBox.Visible = false;
                passwordLabel.Visible = false;
                passwordTextBox.Visible = false;
                hostLabel.Visible = false;
                portLabel.Visible = false;
                hostTextBox.Visible = false;
                portTextBox.Visible = false;
                chkCustomOption.Visible = true;
                txtCustomOption.Visible = true;
                chkCustomOption.Enabled = true;
                // The text box follows the checkbox's state only at the moment of selection. Later
                // toggling of the checkbox is not handled here.
                txtCustomOption.Enabled = chkCustomOption.Checked;
                chkRetainPSTHierarchy.Enabled = false;
                chkRetainPSTHierarchy.Visible = false;
                lblRetainPSTHierarchy.Visible = false;
                destinationTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveFileDialog.InitialDirectory = destinationTextBox.Text;
                statusText = Strings.FileDestinationStatus;
                saveFileDialog.Filter = Strings.PstFileFilter;
                // The same time stamp names both the dialog's default file and the text box path.
                // With the Desktop at D and a stamp S, the text becomes D + "\" + "\S" +
                // PSTFormat, because strFileName already begins with a backslash.
                dateTime = DateTime.Now;
                strDateTime = dateTime.ToString(Strings.DateTimeFileFormat);
                strFileName = @"\" + strDateTime;
                saveFileDialog.FileName = strFileName;
                destinationTextBox.Text = destinationTextBox.Text + @"\" + strFileName + Strings.PSTFormat;
                // Only index 0 enables the source-server controls. Every other index disables them
                // in the else branch.
                lblSourceServer.Visible = true;
                lblSourceServer.Enabled = true;
                cboSourceServer.Enabled = true;
                btnSourceServer.Enabled = true;
                txtLotusNotesMailIDPassword.Enabled = false;
            }
            else
            {
				chkCustomOption.Visible = false;
				txtCustomOption.Visible = false;
				chkCustomOption.Enabled = false;
				txtCustomOption.Enabled = false;
				txtLotusNotesMailIDPassword.Enabled = true;
				lblSourceServer.Visible = false;
				lblSourceServer.Enabled = false;
				cboSourceServer.Enabled = false;
				btnSourceServer.Enabled = false;

				// Indices 22 through 30 each set their own account label. Any index from 31 to 34
				// falls through to the final else and uses the Option31 label.
				if (conversionType >= 22 && conversionType <= 34)
				{
					if (conversionType == 22)
					{
						accountLabel.Text = Strings.ServerLabelOption22;
						chkLMOfflineOption.Visible = true;
						chkServerOption.Visible = true;
					}
					else if (conversionType == 23)
					{
						accountLabel.Text = Strings.ServerLabelOption23;
					}
					else if (conversionType == 24)
					{
						accountLabel.Text = Strings.ServerLabelOption24;
						chkLMOfflineOption.Visible = true;
					}
					else if (conversionType == 25)
					{
						tabLotusEmailAccountPage.Text = Strings.EmailAccountTabTitle;
						lblEmailAccountTitle.Text = Strings.EmailAccountTitle;
						accountLabel.Text = Strings.ServerLabelOption25;
						chkLMOfflineOption.Visible = true;
						chkCustomOption.Visible = true;
						txtCustomOption.Visible = true;
						chkCustomOption.Enabled = true;
						txtCustomOption.Enabled = chkCustomOption.Checked;
						chkAlternateMode.Visible = true;
						txtLotusNotesMailIDFileLocation.Visible = true;
						txtLotusNotesMailIDFileLocation.Text = Strings.AccountOptionTextOption25;
						// While alternate mode is unchecked, this status text replaces the
						// ChooseOptionsPrompt set in the reset block.
						if (!chkAlternateMode.Checked)
						{
							lblExportStatus.Text = Strings.ConversionStatusAlternateMode;
						}
					}
					else if (conversionType == 26)
					{
						tabLotusEmailAccountPage.Text = Strings.EmailAccountTabTitle;
						lblEmailAccountTitle.Text = Strings.EmailAccountTitle;
						accountLabel.Text = Strings.ServerLabelOption26;
						chkLMOfflineOption.Visible = true;
						chkCustomOption.Visible = true;
						txtCustomOption.Visible = true;
						chkCustomOption.Enabled = true;
						txtCustomOption.Enabled = chkCustomOption.Checked;
						chkAlternateMode.Visible = true;
						txtLotusNotesMailIDFileLocation.Visible = true;
						txtLotusNotesMailIDFileLocation.Text = Strings.AccountOptionText;
						if (!chkAlternateMode.Checked)
						{
							lblExportStatus.Text = Strings.ConversionStatusAlternateMode;
						}
					}
					else if (conversionType == 27)
					{
						tabLotusEmailAccountPage.Text = Strings.EmailAccountTabTitle;
						lblEmailAccountTitle.Text = Strings.EmailAccountTitle;
						accountLabel.Text = Strings.ServerLabelOption27;
						chkLMOfflineOption.Visible = true;
						chkCustomOption.Visible = true;
						txtCustomOption.Visible = true;
						chkCustomOption.Enabled = true;
						txtCustomOption.Enabled = chkCustomOption.Checked;
						chkAlternateMode.Visible = true;
						txtLotusNotesMailIDFileLocation.Visible = true;
						txtLotusNotesMailIDFileLocation.Text = Strings.AccountOptionText;
						if (!chkAlternateMode.Checked)
						{
							lblExportStatus.Text = Strings.ConversionStatusAlternateMode;
						}
					}
					else if (conversionType == 28)
					{
						accountLabel.Text = Strings.ServerLabelOption28;
						chkLMOfflineOption.Visible = true;
						chkServerOption.Visible = true;
					}
					else if (conversionType == 29)
					{
						accountLabel.Text = Strings.ServerLabelOption29;
						chkLMOfflineOption.Visible = true;
					}
					else if (conversionType == 30)
					{
						accountLabel.Text = Strings.ServerLabelOption30;
						chkLMOfflineOption.Visible = true;
					}
					else
					{
						accountLabel.Text = Strings.ServerLabelOption31;
						chkLMOfflineOption.Visible = true;
					}

					// Settings shared by the whole 22–34 range: no destination path, the account
					// box shown, and the refine tab shown for every index except 23, 25, 26 and
					// 27.
					statusText = Strings.FolderDestinationStatus;
					chkRetainPSTHierarchy.Enabled = false;
					chkRetainPSTHierarchy.Visible = false;
					lblRetainPSTHierarchy.Visible = false;
					if ((conversionType != 23) && (conversionType != 25) 
						&& (conversionType != 26) && (conversionType != 27))
					{
						tabPgRefine.Visible = true;
					}
					else
					{
						tabPgRefine.Visible = false;
					}
					lblDestinationPath.Visible = false;
					destinationTextBox.Visible = false;
					btnDestinationPath.Visible = false;
					accountLabel.Visible = true;
					accountTextBox.Visible = true;
					// Index 25 is the only index in this range that hides the password field.
					if (conversionType == 25)
					{
						passwordLabel.Visible = false;
						passwordTextBox.Visible = false;
					}
					else
					{
						passwordLabel.Visible = true;
						passwordTextBox.Visible = true;
					}
					// In this range destinationTextBox is hidden and holds only the formatted time
					// stamp, with no folder or extension.
					dateTime = DateTime.Now;
					strDateTime = dateTime.ToString(Strings.DateTimeFileFormat);
					destinationTextBox.Text = strDateTime;
					// Host and port by index: 25 only enables alternate mode; 26 and 27 show the
					// host box with the profile label but no port; 31 and above show both host and
					// port; 22–24 and 28–30 hide both.
					if (conversionType == 25)
					{
						chkAlternateMode.Enabled = true;
					}
					else if ((conversionType == 26) || (conversionType == 27))
					{
						hostLabel.Visible = true;
						hostLabel.Text = Strings.ProfileLabelOption26;
						hostTextBox.Visible = true;
						portLabel.Visible = false;
						portTextBox.Visible = false;
						chkAlternateMode.Enabled = true;
					}
					else if (conversionType >= 31)
					{
						hostLabel.Visible = true;
						hostLabel.Text = Strings.ProfileLabelOption31;
						portLabel.Visible = true;
						hostTextBox.Visible = true;
						portTextBox.Visible = true;
					}
					else
					{
						hostLabel.Visible = false;
						portLabel.Visible = false;
						hostTextBox.Visible = false;
						portTextBox.Visible = false;
					}
				}
				else if (conversionType == 15)
				{
					// Laid out like index 0 but with its own filter and file extension. The
					// source-server controls stay disabled and the custom option stays hidden from
					// the else-branch setup.
					lblDestinationPath.Visible = true;
					destinationTextBox.Visible = true;
					btnDestinationPath.Visible = true;
					accountLabel.Visible = false;
					accountTextBox.Visible = false;
					passwordLabel.Visible = false;
					passwordTextBox.Visible = false;
					hostLabel.Visible = false;
					portLabel.Visible = false;
					hostTextBox.Visible = false;
					portTextBox.Visible = false;
					chkRetainPSTHierarchy.Enabled = false;
					chkRetainPSTHierarchy.Visible = false;
					lblRetainPSTHierarchy.Visible = false;
					destinationTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					saveFileDialog.InitialDirectory = destinationTextBox.Text;
					statusText = Strings.FileDestinationStatus;
					dateTime = DateTime.Now;
					strDateTime = dateTime.ToString(Strings.DateTimeFileFormat);
					strFileName = @"\" + strDateTime;
					saveFileDialog.FileName = strFileName;
					saveFileDialog.Filter = Strings.FileFilterOption15;
					destinationTextBox.Text = destinationTextBox.Text + @"\" + strFileName + Strings.FileFormatOption15;
				}
				else
				{
					// Default for the remaining indices: a visible destination path with the
					// retain-hierarchy option shown. The cases below hide that option again where
					// it does not apply.
					chkRetainPSTHierarchy.Enabled = true;
					chkRetainPSTHierarchy.Visible = true;
					lblRetainPSTHierarchy.Visible = true;
					lblDestinationPath.Visible = true;
					destinationTextBox.Visible = true;
					btnDestinationPath.Visible = true;
					accountLabel.Visible = false;
					accountTextBox.Visible = false;
					passwordLabel.Visible = false;
					passwordTextBox.Visible = false;
					hostLabel.Visible = false;
					portLabel.Visible = false;
					hostTextBox.Visible = false;
					portTextBox.Visible = false;

					if (conversionType == 18)
					{
						// The flag is cleared first, so any early return or failed lookup leaves
						// it false.
						blnOEClassicDirectoryFound = false;
						chkRetainPSTHierarchy.Enabled = false;
						chkRetainPSTHierarchy.Visible = false;
						lblRetainPSTHierarchy.Visible = false;
						// The profile folder is looked up under the roaming application data
						// folder. If it is missing, the handler returns at once, so statusText and
						// the destination path keep the values set by the reset block.
						string strProfileRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
						strProfileRoot += Strings.AppDataProfileFolder;
						if (!Directory.Exists(strProfileRoot))
						{
							MessageBox.Show(Strings.ProfileFolderNotFound, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							return;
						}

						// The second line of the settings file, with the prefix removed, is taken
						// as the profile name. If the file is missing or has fewer than two lines,
						// the exception is swallowed and the name stays empty or null. The
						// IsNullOrEmpty test below handles both cases.
						string strProfileName = string.Empty;
						try
						{
							string strSettingsFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
							strSettingsFile += Strings.AppDataProfileSettingsFile;
							using (var reader = new StreamReader(strSettingsFile))
							{
								reader.ReadLine();
								strProfileName = reader.ReadLine();
								strProfileName = strProfileName.Replace(Strings.ProfileSettingPrefix, "");
							}
						}
						catch
						{
						}

						statusText = Strings.FolderDestinationStatus;
						var profileRoot = new DirectoryInfo(strProfileRoot);
						string strMailFolder = string.Empty;
						// A named profile folder is used when it exists. Otherwise the first
						// subfolder, in enumeration order, whose name ends with
						// DefaultProfileSuffix is used, and if none matches the name stays empty.
						if (Directory.Exists(strProfileRoot + @"\" + strProfileName) && !string.IsNullOrEmpty(strProfileName))
						{
							strMailFolder = strProfileRoot + @"\" + strProfileName;
						}
						else
						{
							foreach (DirectoryInfo folder in profileRoot.EnumerateDirectories())
							{
								if (folder.Name.EndsWith(Strings.DefaultProfileSuffix))
								{
									strMailFolder = folder.FullName;
									break;
								}
							}
						}

						// MailFolderSubPath is appended without checking that it exists. The
						// result is stored in OEClassicDirectory and shown as the destination.
						if (strMailFolder.Length > 0)
						{
							blnOEClassicDirectoryFound = true;
							strMailFolder += Strings.MailFolderSubPath;
							OEClassicDirectory = strMailFolder;
							destinationTextBox.Text = OEClassicDirectory;
						}
						else
						{
							MessageBox.Show(Strings.MailFolderNotFound, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					else if (conversionType == 19)
					{
						// The flag becomes true only if both the profile folder and its mail
						// subfolder exist. Unlike index 18, no message is shown on failure, and
						// statusText keeps whatever value an earlier selection left.
						blnOEClassicDirectoryFound = false;
						chkRetainPSTHierarchy.Enabled = false;
						chkRetainPSTHierarchy.Visible = false;
						lblRetainPSTHierarchy.Visible = false;
						string strProfileRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
						strProfileRoot += Strings.LocalAppDataProfileFolder;
						if (Directory.Exists(strProfileRoot))
						{
							statusText = Strings.FolderDestinationStatus;
							strProfileRoot += Strings.MailFolderSubPath;
							if (Directory.Exists(strProfileRoot))
							{
								blnOEClassicDirectoryFound = true;
								OEClassicDirectory = strProfileRoot;
								destinationTextBox.Text = OEClassicDirectory;
							}
						}
					}
					else
					{
						// Listed indices hide the retain-hierarchy option. Index 12 also shows the
						// additional-option field.
						if ((conversionType == 5) || (conversionType == 12) || (conversionType == 13) 
							|| (conversionType == 16) || (conversionType == 18) || (conversionType == 19))
						{
							chkRetainPSTHierarchy.Enabled = false;
							chkRetainPSTHierarchy.Visible = false;
							lblRetainPSTHierarchy.Visible = false;
							if (conversionType == 12)
							{
								lblAdditionalOption.Visible = true;
								txtAdditionalOption.Visible = true;
								txtAdditionalOption.Enabled = true;
							}
						}
						else
						{
							chkRetainPSTHierarchy.Enabled = true;
							chkRetainPSTHierarchy.Visible = true;
							lblRetainPSTHierarchy.Visible = true;
						}

						// In preview mode the destination is the parent folder of
						// strSourceDirectory, for example "C:\data\mail" becomes "C:\data". If
						// there is no backslash, the whole string is used. The browse button is
						// disabled so this path cannot be changed.
						if (chkPreview.Checked)
						{
							int intLastSeparator = strSourceDirectory.LastIndexOf('\\');
							if (intLastSeparator != -1)
							{
								destinationTextBox.Text = strSourceDirectory.Substring(0, intLastSeparator);
							}
							else
							{
								destinationTextBox.Text = strSourceDirectory;
							}
							statusText = Strings.FolderDestinationStatus;
							btnDestinationPath.Enabled = false;
						}
						else
						{
							// Otherwise the destination is a log path on the Desktop named
							// Process_Log_ plus the time stamp. Only index 20 adds the TXTFormat
							// extension; all other indices get a name with no extension.
							dateTime = DateTime.Now;
							strDateTime = dateTime.ToString(Strings.DateTimeFileFormat);
							var strPreviewResults = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
							if (conversionType == 20)
							{
								strPreviewResults += @"\Process_Log_" + strDateTime + Strings.TXTFormat;
							}
							else
							{
								strPreviewResults += @"\Process_Log_" + strDateTime;
							}
							destinationTextBox.Text = strPreviewResults;
							statusText = Strings.FolderDestinationStatus;
						}
					}
				}
			}
		}
    }
}
