/*
 * Checks the main form's startup from the copied NWN folder. The login, video and server fields
 * are filled from the ini files and the server file, and a missing nwnplayer.ini stops
 * construction with FileNotFoundException. NwnSettings is then driven directly for key lookup,
 * saving and rereading nwn.ini.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenNWNPatcher.Domain;
using OpenNWNPatcher.Gui;
using Xunit;

namespace OpenNWNPatcher.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_FillsLoginVideoAndServersFromTheNwnFolder()
        {
            using (new Workspace())
            using (var form = new MainFrame())
            {
                form.Show();

                // Login values come from nwnplayer.ini in the copied nwn folder.
                Assert.Equal("StandinPlayer", form.Controls["tbLoginUsr"].Text);
                Assert.Equal("standin", form.Controls["tbLoginPswrd"].Text);
                Assert.True(((CheckBox)form.Controls["cbSavePass"]).Checked);
                Assert.Equal("1024", form.Controls["tbVidWidth"].Text);
                Assert.Equal("768", form.Controls["tbVidHeight"].Text);
                // nwn.ini holds FullScreen=1, so the windowed box starts unchecked.
                Assert.False(((CheckBox)form.Controls["cbWindowed"]).Checked);
                Assert.Equal("Status:\r\nApplication settings set, NWN folder located\r\nNeverwinter nights local settings loaded" +
                    "\r\nNeverwinter nights server loaded", form.Controls["tboxStatus"].Text);
                // The server file holds exactly one server, so Single fails if any more are
                // loaded.
                Assert.Equal("Stand-in Server", ((ComboBox)form.Controls["cboxServerSel"]).Items.Cast<object>().Single().ToString());
            }
        }

        [Fact]
        public void StartWithoutAnIniFile_StopsWithTheMissingFile()
        {
            using (new Workspace())
            using (Workspace.AnswerMessageBoxes())
            {
                File.Delete("nwn/nwnplayer.ini");
                // The constructor throws before the form is shown, and the message names the
                // missing file.
                Assert.Contains("nwnplayer.ini", Assert.Throws<FileNotFoundException>(() => new MainFrame()).Message);
            }
        }

        [Fact]
        public void IniRules_SectionsKeptWindowedModeAddedOnceUnknownKeyNotFound()
        {
            using (new Workspace())
            {
                var clientInfo = new ClientInfo { ClientPath = "nwn/" };
                var settings = new NwnSettings(clientInfo);
                // An unknown key yields the text NOT FOUND rather than null or an exception.
                Assert.Equal("NOT FOUND", settings.GetKeyValueIni(settings.NwnIni, "NoSuchKey"));

                settings.SaveSettings(clientInfo);
                // Saving keeps the sections in order and adds AllowWindowedMode=1 at the start of
                // Display Options.
                Assert.Equal("[Alias]\nHAK=.\\hak\nOVERRIDE=.\\override\n[Display Options]\nAllowWindowedMode=1\nUseLargeFont=0" +
                    "\nWidth=1024\nHeight=768\nFullScreen=1\n", File.ReadAllText("nwn/nwn.ini").Replace("\r\n", "\n"));

                var reread = new NwnSettings(new ClientInfo { ClientPath = "nwn/" });
                // After a reread, AllowWindowedMode appears exactly once, under Display Options.
                Assert.Single(reread.NwnIni, info => info.Key == "AllowWindowedMode" && info.Section == "Display Options");
            }
        }
    }
}
