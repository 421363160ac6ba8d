using System.Windows.Forms;
using MCall.Forms;
using Xunit;

namespace MCall.Tests
{
    public class HauptfensterTests
    {
        [Fact]
        public void Start_OeffnetHauptfensterMitTitelBenutzerUndInfobereich()
        {
            using (new Arbeitsplatz("Anna"))
            {
                MainForm fenster = Intern.ZeigeHauptfenster();
                try
                {
                    Assert.Equal("M-Call - Support Protokollierung  v5.0.0.0", fenster.Text);
                    Assert.Equal("Anna", Intern.Feld<TextBox>(fenster, "txtWerHatSupportBegonnen").Text);
                    Assert.True(Intern.Feld<NotifyIcon>(fenster, "_notifyIcon").Visible);
                    Assert.Equal("Bereit", Intern.Feld<ToolStripStatusLabel>(fenster, "lblStatus").Text);
                }
                finally
                {
                    Intern.Schliesse(fenster);
                }
            }
        }
    }
}
