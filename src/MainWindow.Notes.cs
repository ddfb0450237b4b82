/*
 * Sets up the main window's Notes export path: it resets the form's options, builds per-message
 * file names and converts the selected mailbox files into Notes databases. ResetControls2 puts the
 * form back into a start state, including a default Desktop target of the form
 * mboxmail-dd-MM-yyyy.nsf, and trims the format list. BuildMessageFileName turns a message's
 * subject, sender and date into a name laid out by the fileNameFormat field. ConvertMailboxes
 * opens a Notes session, creates the target database from a template and passes each file in
 * srcMboxFiles to ReadFolderStructure. It then reports the outcome and opens the result in
 * Explorer.
 */
namespace WelneLix
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Domino;
  using ResourceStore;

  public partial class MainWindow : Form
  {
    private bool ResetControls2()
    {
      try
      {
        // Index 0 is chosen in each combo box and both numeric settings are zeroed, so a later
        // BuildMessageFileName uses layout 0 (subject-day-month-year) until the user picks
        // another.
        this.modeComboBox.SelectedIndex = 0;
        this.fileNameFormat = 0;
        this.accountComboBox.SelectedIndex = 0;
        this.formatComboBox.SelectedIndex = 0;
        this.conversionType = 0;
        this.authComboBox.SelectedIndex = 0;
        this.accountComboBox.Enabled = false;
        this.accountComboBox.Visible = false;
        this.optionLabel.Visible = false;
        // The Desktop folder is written first so the save dialog can start there; the default file
        // name is added to the text box only afterwards.
        this.destinationTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        this.saveFileDialog.InitialDirectory = this.destinationTextBox.Text;
        this.statusText = ResourceStore.ResourceStrings.GetString(5268);
        string dateText = DateTime.Now.ToString("dd-MM-yyyy");
        string fileName = "mboxmail-" + dateText;
        this.saveFileDialog.FileName = fileName;
        this.destinationTextBox.Text = this.destinationTextBox.Text + "\\" + fileName + ".nsf";
        this.openResultCheckBox.Visible = true;
        this.openResultCheckBox.Enabled = true;
        this.convertCheckBox.Enabled = true;
        this.sourceComboBox.Enabled = true;
        this.chkPreview.Enabled = false;
        // Each RemoveAt shifts the later items down, so ten calls at index 25 drop the ten items
        // that sat at indexes 25 to 34. If the list is too short, the exception ends the removals,
        // and the empty catch lets the method go on to reset the source box.
        if (this.isDominoFormat && !this.allowNotesFormat)
        {
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
          this.formatComboBox.Items.RemoveAt(25);
        }
        else if (!this.isDominoFormat)
        {
          // Twenty-one calls at index 14 remove the items that sat at indexes 14 to 34.
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
          this.formatComboBox.Items.RemoveAt(14);
        }
      }
      catch
      {
      }
      // This runs outside the try, so the source box is reset even when an earlier step threw.
      this.sourceComboBox.SelectedIndex = 0;
      return true;
    }

    /// <summary>
    /// Each part is built on its own and falls back to an empty string when reading it throws. So a
    /// message with no subject still gets a name from its other parts, e.g. layout 1 gives
    /// "sender--year-month-day".
    /// </summary>
    private string BuildMessageFileName(
      Aspose.Email.Mapi.MapiMessage agMapiMsg,
      Aspose.Email.MailMessage agMailMsg,
      int iItemCount)
    {
      string subject = string.Empty;
      string sender = string.Empty;
      string day = string.Empty;
      string month = string.Empty;
      string year = string.Empty;
      string hour = string.Empty;
      string minute = string.Empty;
      string second = string.Empty;
      try
      {
        // Characters that Windows forbids in file names, plus tab and newline, become underscores;
        // e.g. subject " Re: Plan? " gives "Re_ Plan_". Trim runs first, so outer spaces are
        // dropped rather than replaced. A null Subject throws on Length, and the catch leaves
        // subject empty.
        if (agMailMsg.Subject.Length > 0)
        {
          subject = agMailMsg.Subject;
          subject = subject.Trim();
          subject = subject.Replace(':', '_');
          subject = subject.Replace('*', '_');
          subject = subject.Replace('?', '_');
          subject = subject.Replace('>', '_');
          subject = subject.Replace('<', '_');
          subject = subject.Replace('|', '_');
          subject = subject.Replace('"', '_');
          subject = subject.Replace('\\', '_');
          subject = subject.Replace('/', '_');
          subject = subject.Replace('\t', '_');
          subject = subject.Replace('\n', '_');
        }
      }
      catch
      {
      }
      try
      {
        // The sender string goes through the same cleaning as the subject.
        if (agMailMsg.From.ToString().Length > 0)
        {
          sender = agMailMsg.From.ToString();
          sender = sender.Trim();
          sender = sender.Replace(':', '_');
          sender = sender.Replace('*', '_');
          sender = sender.Replace('?', '_');
          sender = sender.Replace('>', '_');
          sender = sender.Replace('<', '_');
          sender = sender.Replace('|', '_');
          sender = sender.Replace('"', '_');
          sender = sender.Replace('\\', '_');
          sender = sender.Replace('/', '_');
          sender = sender.Replace('\t', '_');
          sender = sender.Replace('\n', '_');
        }
      }
      catch
      {
      }
      try
      {
        // Date parts are not zero-padded, so day 5 gives "5" rather than "05". If reading the MAPI
        // delivery time throws, the mail message's Date is used instead.
        day = agMapiMsg.DeliveryTime.Day.ToString();
        month = agMapiMsg.DeliveryTime.Month.ToString();
        year = agMapiMsg.DeliveryTime.Year.ToString();
        hour = agMapiMsg.DeliveryTime.Hour.ToString();
        minute = agMapiMsg.DeliveryTime.Minute.ToString();
        second = agMapiMsg.DeliveryTime.Second.ToString();
      }
      catch
      {
        day = agMailMsg.Date.Day.ToString();
        month = agMailMsg.Date.Month.ToString();
        year = agMailMsg.Date.Year.ToString();
        hour = agMailMsg.Date.Hour.ToString();
        minute = agMailMsg.Date.Minute.ToString();
        second = agMailMsg.Date.Second.ToString();
      }
      string s;
      // In layouts 5 and 6, hour and minute are joined with no separator; e.g. 14 and 30 give
      // "1430". Layout 9 uses the item count that was passed in, and any value above 9 gives an
      // empty name.
      if (this.fileNameFormat == 0)
        s = subject + "-" + day + "-" + month + "-" + year;
      else if (this.fileNameFormat == 1)
        s = sender + "-" + subject + "-" + year + "-" + month + "-" + day;
      else if (this.fileNameFormat == 2)
        s = sender + "-" + subject + "-" + day + "-" + month + "-" + year;
      else if (this.fileNameFormat == 3)
        s = day + "-" + month + "-" + year + "-" + sender + "-" + subject;
      else if (this.fileNameFormat == 4)
        s = year + "-" + month + "-" + day + "-" + hour + "-" + minute + "-" + second + "-" + sender + "-" + subject;
      else if (this.fileNameFormat == 5)
        s = year + "-" + month + "-" + day + "-" + hour + minute;
      else if (this.fileNameFormat == 6)
        s = sender + "-" + year + "-" + month + "-" + day + "-" + hour + minute;
      else if (this.fileNameFormat == 7)
        s = month + "-" + day + "-" + year + "-" + subject + "-" + sender;
      else if (this.fileNameFormat == 8)
        s = year + "-" + month + "-" + day + "-" + sender + "-" + subject;
      else
        s = this.fileNameFormat == 9 ? iItemCount.ToString() : string.Empty;
      return s;
    }

    private void ConvertMailboxes()
    {
      try
      {
        string version = string.Empty;
        string notesVersion;
        NotesDatabase templateDatabase;
        try
        {
          // The bar is set to -1 before the session starts. If the session, its version or the
          // substring fails, the user is told a Notes client is needed and the form is reset
          // before returning.
          this.UpdateProgressBar(-1);
          this.notesSession = new NotesSession();
          this.notesSession.Initialize("");
          notesVersion = this.notesSession.NotesVersion;
          // Only the first three characters of the version are kept; e.g. "Release 9.0.1" becomes
          // "9.0". These name the template database used below.
          notesVersion = notesVersion.Replace("Release ", "");
          version = notesVersion.Substring(0, 3);
          if (version.Length > 0)
          {
            version = version.Replace("[AD]", "");
            version = version.Replace("[Admin]", "");
          }
        }
        catch
        {
          string text = "PSTConverter need Lotus Notes Client on your machine, for this activity";
          TopMostMessageBox.Show(text, this.caption, MessageBoxButtons.OK);
          this.ResetControls();
          return;
        }
        templateDatabase = null;
        try
        {
          this.sourceDatabase = null;
          this.createdDatabase = null;
          // Types 4 and 17 hand in the output folder, which the Run step has made, and type 15 a
          // file. In a folder the shared database is document.nsf, the name the message below gives.
          string databasePath = Directory.Exists(this.destinationTextBox.Text) ? this.destinationTextBox.Text + "\\document.nsf" : this.destinationTextBox.Text;
          string templatePath = "CN=Trash/O=" + version + ".nsf";
          // The template is opened with the flag set to true. The copy made from it gives the
          // -Default- entry reader access, and if any step fails the form is reset and the method
          // returns.
          templateDatabase = this.notesSession.GetDatabase("", templatePath, true);
          this.createdDatabase = templateDatabase.CreateFromTemplate("", databasePath, true, 0);
          this.createdDatabase.GrantAccess("-Default-", ACLLEVEL.ACLLEVEL_READER);
        }
        catch
        {
          TopMostMessageBox.Show("Failed to create document.nsf on Notes Client", this.caption, MessageBoxButtons.OK);
          this.ResetControls();
          return;
        }
        // The cancel flag is checked only at the start of each pass, so a file already being read
        // finishes before the loop stops.
        for (int index = 0; index < this.srcMboxFiles.Count; ++index)
        {
          try
          {
            if (this.isCancelled)
              break;
            string fileName = string.Empty;
            // A path with no backslash leaves fileName empty.
            int slashIndex = this.srcMboxFiles[index].ToString().LastIndexOf('\\');
            if (slashIndex != -1)
              fileName = this.srcMboxFiles[index].ToString().Substring(slashIndex + 1);
            try
            {
              this.relativePath = string.Empty;
              // For these files the path relative to the source folder is passed on. A path no
              // longer than the source folder plus its separator makes Substring throw, and that
              // file is skipped.
              if (this.includeAllFiles || fileName.IndexOf("NewTrash", 0, StringComparison.OrdinalIgnoreCase) == 0)
              {
                try
                {
                  this.relativePath = this.srcMboxFiles[index].ToString().Substring(this.strSourceDirectory.Length + 1);
                }
                catch
                {
                  continue;
                }
              }
              else
              {
                this.targetFilePath = this.destinationTextBox.Text + "\\" + fileName + "_PSTExporter.nsf";
                string destMailFile = this.destinationTextBox.Text + "\\" + fileName + "-mboxmail.nsf";
                string templatePath = "CN=Trash/O=" + version + ".nsf";
                templateDatabase = this.notesSession.GetDatabase("", templatePath, true);
                this.createdDatabase = templateDatabase.CreateFromTemplate("", destMailFile, true, 0);
                this.createdDatabase.GrantAccess("-Default-", ACLLEVEL.ACLLEVEL_READER);
              }
              // A failure while reading one file is logged and sets showExtraMessage, which
              // changes the final message; the loop then goes on to the next file.
              this.ReadFolderStructure(10, null, "", this.srcMboxFiles[index].ToString(), fileName, null, null, null, null, this.relativePath, this.srchItemDB[index]);
            }
            catch (Exception ex)
            {
              this.showExtraMessage = true;
              this.WriteLog(this.srcMboxFiles[index] + ": " + ex.Message);
            }
          }
          catch
          {
          }
        }
        try
        {
          // The references are cleared so that the session and databases are no longer held by the
          // form.
          this.sourceDatabase = null;
          this.createdDatabase = null;
          templateDatabase = null;
          this.notesSession = null;
        }
        catch
        {
        }
        // A mailbox that failed (see the log) is no success.
        string message = this.showExtraMessage ? "Mboxes Copied With Errors" : !this.isCancelled ? "Mboxes Copied Successfully" : "MboxItems Copied Successfully";
        string destination = this.destinationTextBox.Text.Trim();
        string resultText = message + "\nDestination File [" + destination;
        try
        {
          // Which resource string is logged depends only on whether the run was cancelled.
          string attachInfo = "Attachments DIR [" + this.destinationTextBox.Text.Trim();
          this.WriteLog(attachInfo);
          if (this.isCancelled)
            this.WriteLog(ResourceStore.ResourceStrings.GetString(23060));
          else
            this.WriteLog(ResourceStore.ResourceStrings.GetString(23115));
        }
        catch
        {
        }
        string folderPath = string.Empty;
        // The text is cut just after its last backslash; e.g. "C:\Out\x.nsf" gives "C:\Out\". With
        // no backslash the path stays empty, and no folder is opened.
        int slashPos = this.destinationTextBox.Text.LastIndexOf('\\');
        if (slashPos != -1)
        {
          folderPath = this.destinationTextBox.Text;
          folderPath = folderPath.Remove(slashPos + 1);
        }
        // The form is reset before the result box is shown, so the controls are back in their
        // start state while the user reads the outcome.
        this.ResetControls();
        TopMostMessageBox.Show(resultText, this.caption);
        if (this.showExtraMessage)
        {
          string supportText = "Customer Support Services\n\n1-800-555-0100\nsupport@mailtools.example\nWebsite - mailtools.example ";
          TopMostMessageBox.Show(supportText, this.caption);
        }
        // files.csv and the folder are opened only if they exist on disk.
        string csvPath = this.reportFilePath + "\\files.csv";
        if (File.Exists(csvPath))
          Process.Start("Explorer.exe", csvPath);
        if (Directory.Exists(folderPath))
          Process.Start("Explorer.exe", folderPath);
      }
      catch (Exception ex)
      {
        // Any error not caught inside is shown with its message, and the form is reset.
        MessageBox.Show(ex.Message);
        this.ResetControls();
      }
    }
  }
}
