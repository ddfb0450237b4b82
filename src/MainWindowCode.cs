using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.Identity.Client;

namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Copies column 1 of the current row in 2048-byte chunks until GetBytes reports no more
        /// data; a NULL or empty blob gives an empty array.
        /// </summary>
        private static Byte[] ReadByteArray(SQLiteDataReader reader)
        {

            byte[] buffer = new byte[2048]; // Reads 2048 bytes at a time
            long dataIndex = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                // Read bytes into buffer
                while (true)
                {
                    long bytesRead = reader.GetBytes(1, dataIndex, buffer, 0, buffer.Length);
                    if (bytesRead <= 0)
                        break;
                    stream.Write(buffer, 0, (int)bytesRead); // Write bytes to data buffer
                    // Advances the source offset so the next GetBytes call continues where this
                    // one stopped, e.g. 2048 then 4096.
                    dataIndex += bytesRead; // Populate dataIndex
                }
                return stream.ToArray(); // returns all bytes to convert into string
            }
        }
        public string BinaryToText(byte[] data) // Return Bytes to Text
        {
            // Invalid UTF-8 sequences become replacement characters rather than throwing.
            return System.Text.Encoding.UTF8.GetString(data);
        }

        private void CreateEWSClientDest()
        {
            try
            {
                // Disposal failures are swallowed so a broken previous client cannot block
                // reconnecting.
                try { Client?.Dispose(); } catch { }
                string[] scopes = new string[] { "https://outlook.office365.com/EWS.AccessAsUser.All" };
                var accounts = publicClientApp.GetAccountsAsync().Result;
                // With no cached account FirstOrDefault passes null, and the silent call then
                // fails into the outer catch, which drops the client and its mailbox info and
                // passes the error on to the caller.
                var result = publicClientApp.AcquireTokenSilent(scopes, accounts.FirstOrDefault())
                  .WithForceRefresh(true)
                  .ExecuteAsync().Result;

                var strToken = result.AccessToken;

                oauthCredential = new OAuthNetworkCredential(strToken);
                if (oauthCredential != null)
                {
                    Client = EWSClient.GetEWSClient(ewsUrl, (System.Net.ICredentials)oauthCredential);
                }
                else
                {
                    Client = EWSClient.GetEWSClient(ewsUrl, accountTextBox.Text, passwordTextBox.Text);
                }

                // Folder paths given to this client are expected to use '/' between levels.
                Client.UseSlashAsFolderSeparator = true;
                currentMailboxInfo = Client.GetMailboxInfo(accountTextBox.Text);
            }
            catch
            {
                Client = null;
                currentMailboxInfo = null;
                throw;
            }

            return;
        }
    }
}
