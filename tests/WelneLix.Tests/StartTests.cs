/*
 * Shows the main window and checks that the Shown work creates a temporary folder on disk and
 * ticks chkReccursive.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WelneLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShownMakesTheTempFolderAndSetsTheSource()
        {
            using (var ui = new Ui(show: true))
            {
                Assert.True(Ui.WaitFor(() => ui.Get<string>("strTempDirectory") != null, 5000));
                // Backslashes become forward slashes so that Directory.Exists can resolve the path
                // on a platform whose separator is '/'.
                string temp = ui.Get<string>("strTempDirectory").Replace('\\', '/');
                Assert.True(Directory.Exists(temp));
                Assert.True(ui.Get<CheckBox>("chkReccursive").Checked);
            }
        }
    }
}
