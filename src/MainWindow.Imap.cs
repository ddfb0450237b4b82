using System;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// The IMAP upload through the second client (the option box under Refine): like
        /// GmailOption it checks the licence and the sign-in fields, takes the host and port
        /// from the window and starts the conversion through type_Lite.
        /// </summary>
        public void IMAPOption()
        {
            if (LicenseEndDateExpire())
            {
                c395513ff1b135cd27625b12930062b1b = 1;
                type_Lite();
                return;
            }
            c395513ff1b135cd27625b12930062b1b = 0;
            string message = string.Empty;
            if (c5cd83dddbbcfddccdfc7c32c1a5b2197.Text.Trim() == String.Empty || c9effdbf166c14fefdf1a712afda8189d.Text.Trim() == String.Empty)
                message = DataReader.listMessages(20287);
            else if (c7d33814af34045bd452b73daa38145a3.Text.Trim() == String.Empty)
                message = DataReader.listMessages(20754);
            else if (c5bc5f660d3103f428ead98687f5bd072.Text.Trim() == String.Empty)
                message = DataReader.listMessages(20811);
            else
            {
                cdeec3f781de14287ffb0b9db08f5d581 = c7d33814af34045bd452b73daa38145a3.Text.Trim();
                int.TryParse(c5bc5f660d3103f428ead98687f5bd072.Text, out c30b9012c0fd7a8559fd623cef8cae5de);
                c8449151e3a7dda5bd0131e4910951461 = c5cd83dddbbcfddccdfc7c32c1a5b2197.Text;
                c7161631cb9d2dafdcaeef4b721fed5e1 = c9effdbf166c14fefdf1a712afda8189d.Text;
                type_Lite();
                return;
            }
            MessageBox.Show(message, c25119f163043f0132cb3fee469b946a2, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Btn_Lite_StatusChanges();
        }
    }
}
