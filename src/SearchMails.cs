using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.PersonalInfo;

namespace WelneLix
{
    /// <summary>
    /// Picks the mailboxes to map when there are too many to list in a menu: a search box over
    /// the mailboxes, each with a check box that keeps its tick while the search changes. OK
    /// (button 2) hands back the ticked names and addresses, paired by index.
    /// </summary>
    public class SearchMails : Form
    {
        public string strMessageBoxCaption;
        public int conversionType;
        public int iButtonPressed;
        public List<string> strUserName = new List<string>();
        public List<string> strAccountsSelected = new List<string>();

        private readonly Contact[] mailboxes;
        /// <summary>
        /// Holds indexes into mailboxes, not list rows, so a tick survives the list being cleared
        /// and refilled by a new search.
        /// </summary>
        private readonly HashSet<int> ticked = new HashSet<int>();
        private readonly TextBox searchTextBox = new TextBox();
        private readonly ListView mailboxList = new ListView();

        public SearchMails(Contact[] contacts, int conversionType)
        {
            mailboxes = contacts;
            this.conversionType = conversionType;
            Text = "Mailboxes";
            ClientSize = new Size(440, 400);
            searchTextBox.SetBounds(8, 8, 424, 24);
            searchTextBox.TextChanged += delegate { FillList(); };
            mailboxList.SetBounds(8, 40, 424, 312);
            mailboxList.View = View.Details;
            mailboxList.CheckBoxes = true;
            mailboxList.Columns.Add("Name", 200);
            mailboxList.Columns.Add("Address", 200);
            // A HashSet makes a repeated add or remove of the same index harmless, whatever order
            // the check events come in.
            mailboxList.ItemChecked += (sender, e) =>
            {
                if (e.Item.Checked)
                    ticked.Add((int)e.Item.Tag);
                else
                    ticked.Remove((int)e.Item.Tag);
            };
            // The caller sets the caption after construction, so it is applied on Load; null or
            // empty keeps "Mailboxes".
            Load += delegate { Text = string.IsNullOrEmpty(strMessageBoxCaption) ? Text : strMessageBoxCaption; };
            var okButton = new Button { Text = "OK", Bounds = new Rectangle(256, 364, 84, 28) };
            okButton.Click += delegate { Choose(2); };
            var cancelButton = new Button { Text = "Cancel", Bounds = new Rectangle(348, 364, 84, 28) };
            cancelButton.Click += delegate { Choose(1); };
            Controls.AddRange(new Control[] { searchTextBox, mailboxList, okButton, cancelButton });
            // Filled once here so that every mailbox is listed before anything is typed.
            FillList();
        }

        /// <summary>Lists the mailboxes whose name or address holds the search text.</summary>
        private void FillList()
        {
            string search = searchTextBox.Text.Trim();
            mailboxList.Items.Clear();
            for (int i = 0; i < mailboxes.Length; i++)
            {
                string address = Address(mailboxes[i]);
                // Text that is empty after trimming lists every mailbox; matching ignores case and
                // may hit the name or the address.
                if (search.Length == 0 || mailboxes[i].DisplayName.IndexOf(search, StringComparison.OrdinalIgnoreCase) != -1
                    || address.IndexOf(search, StringComparison.OrdinalIgnoreCase) != -1)
                    mailboxList.Items.Add(new ListViewItem(new[] { mailboxes[i].DisplayName, address }) { Tag = i, Checked = ticked.Contains(i) });
            }
        }

        /// <summary>
        /// Button 2 is OK and 1 is Cancel; both fill the lists from the ticks, so callers must
        /// check iButtonPressed before using them.
        /// </summary>
        private void Choose(int button)
        {
            iButtonPressed = button;
            strUserName.Clear();
            strAccountsSelected.Clear();
            for (int i = 0; i < mailboxes.Length; i++)
            {
                // Walking the mailboxes in order keeps both lists in source order, not tick order,
                // and of equal length, so index i pairs a name with its address.
                if (ticked.Contains(i))
                {
                    strUserName.Add(mailboxes[i].DisplayName);
                    strAccountsSelected.Add(Address(mailboxes[i]));
                }
            }
            Close();
        }

        private static string Address(Contact contact)
        {
            // A contact without an address gives an empty string, so the two lists never fall out
            // of step.
            return contact.EmailAddresses.Count > 0 ? contact.EmailAddresses[0].Address : string.Empty;
        }
    }
}
