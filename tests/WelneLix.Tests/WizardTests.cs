using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WelneLix.Tests
{
    public class WizardTests
    {
        [Fact]
        public void AnEmptySourcePathIsRefusedAtStepThree()
        {
            using (var ui = new Ui())
            {
                ui.Set("targetLabelIndex", 2);
                ui.Get<TextBox>("sourcePathTextBox").Text = "";
                ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
                Assert.Single(ui.Boxes);
                Assert.Equal(2, ui.Get<int>("targetLabelIndex"));
            }
        }
    }
}
