/*
 * Drives the main form against a UDP status server run on a background thread. The tests check
 * what selecting a server shows, what Play writes and launches, how unreachable or unreadable
 * servers are reported, and the status-code and missing-content rules called directly. Each test
 * that uses the server starts it on port 0 so the system picks a free port. It then builds a
 * Workspace whose server file points at that port before the form is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NwnServer;
using OpenNWNPatcher.Domain;
using OpenNWNPatcher.Gui;
using Xunit;

namespace OpenNWNPatcher.Tests
{
    public class ServerTests
    {
        private static StatusServer startServer(String settingsPath = "server.ini")
        {
            // Path.Combine returns settingsPath unchanged when it is absolute, which is how the
            // temporary file of the short-answer test is used; port 0 lets the system choose a
            // free loopback port.
            var server = new StatusServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settingsPath), 0);
            // A background thread cannot keep the test process alive; disposing the returned
            // server closes its socket and ends Run.
            new Thread(server.Run) { IsBackground = true }.Start();
            return server;
        }

        /// <summary>
        /// The assertions after this call read the form right away, so they rely on the selection
        /// having already queried the server and checked content.
        /// </summary>
        private static MainFrame showAndSelectServer()
        {
            var form = new MainFrame();
            form.Show();
            ((ComboBox)form.Controls["cboxServerSel"]).SelectedIndex = 0;
            return form;
        }

        [Fact]
        public void SelectingAServer_ShowsItsStatusAndTheMissingContentByType()
        {
            // Declared in this order because Workspace needs the server's port and the form needs
            // the workspace; disposal runs in reverse.
            using (var server = startServer())
            using (new Workspace(server.Port))
            using (var form = showAndSelectServer())
            {
                String info = form.Controls["tboxServerInfo"].Text;
                // Each field is a label, a tab and the value from the server record, with CRLF
                // between lines.
                Assert.Contains("Server Name:\tStand-in Persistent World\r\nGame Category:\tRole Play\r\nModule Name:\tStand-in Module", info);
                Assert.Contains("Players: \t\t0/64", info);
                Assert.Contains("Server Version:\t8109 XP-1/XP-2", info);
                // The status text ends with the selection messages, then one heading per content
                // type followed by the files the client lacks.
                Assert.EndsWith("Server selected\r\nNWN and Server are running same version\r\nMissing Hak(s):\r\ncep2_custom.hak" +
                    "\r\nMissing Tlk(s):\r\ncep2_v2.tlk\r\nMissing Portrait(s):\r\npo_dwarf_f_.tga\r\nMissing Override file(s):\r\nclasses.2da",
                    form.Controls["tboxStatus"].Text);
            }
        }

        [Fact]
        public void Play_SavesLoginAndVideoAndStartsTheClientWithItsArguments()
        {
            // Without the timer, a message box raised by Play would block this thread.
            using (var server = startServer())
            using (new Workspace(server.Port))
            using (Workspace.AnswerMessageBoxes())
            {
                var form = showAndSelectServer();
                // A blank width makes Play refuse: the form stays open and no client runs, so
                // nwmain.log is not created.
                form.Controls["tbVidWidth"].Text = "";
                ((Button)form.Controls["btnPlay"]).PerformClick();
                Assert.False(form.IsDisposed || File.Exists("nwn/nwmain.log"));

                ((CheckBox)form.Controls["cbDMClient"]).Checked = true;
                form.Controls["tbServPass"].Text = "secret";
                form.Controls["tbLoginUsr"].Text = "Other";
                ((CheckBox)form.Controls["cbSavePass"]).Checked = false;
                form.Controls["tbVidWidth"].Text = "800";
                form.Controls["tbVidHeight"].Text = "600";
                ((CheckBox)form.Controls["cbWindowed"]).Checked = true;

                ((Button)form.Controls["btnPlay"]).PerformClick();

                // A successful Play closes the form.
                Assert.True(form.IsDisposed);
                String nwnIni = File.ReadAllText("nwn/nwn.ini");
                Assert.Contains("Width=800\nHeight=600\nFullScreen=0\n", nwnIni.Replace("\r\n", "\n"));
                String playerIni = File.ReadAllText("nwn/nwnplayer.ini");
                Assert.Contains("Player Name=Other\nPassword=standin\nRemember Password=0\n", playerIni.Replace("\r\n", "\n"));
                // The test takes the first line of nwmain.log as the client's arguments: -dmc from
                // the DM check box, the server address from the server file and +password with the
                // typed password.
                Assert.Equal("-dmc +connect 127.0.0.1:" + server.Port + " +password secret", File.ReadAllLines("nwn/nwmain.log")[0]);
            }
        }

        [Fact]
        public void SelectingAServerThatDoesNotAnswer_ShowsTheMessageAndStillChecksContentAndEnablesPlay()
        {
            int port;
            // Binding and then releasing a socket yields a port that was free, so nothing answers
            // the query.
            using (var unused = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)unused.Client.LocalEndPoint).Port;
            }
            using (new Workspace(port))
            using (var form = showAndSelectServer())
            {
                Assert.Contains("Server Name:\tCouldn't recive server info from server", form.Controls["tboxServerInfo"].Text);
                // Even with no answer, the version message, the Missing Hak(s) heading and an
                // enabled Play button are expected.
                Assert.Contains("Server selected\r\nVersion conflict, you are not running same version as the serve\r\nMissing Hak(s):",
                    form.Controls["tboxStatus"].Text);
                Assert.True(form.Controls["btnPlay"].Enabled);
            }
        }

        [Fact]
        public void SelectingAServerWithAnUnknownHostOrAShortAnswer_SaysWhatCouldNotBeDone()
        {
            using (new Workspace())
            {
                // The reserved .invalid top-level domain does not resolve, which gives the connect
                // failure.
                File.WriteAllText("Res/StandinServer.xml", File.ReadAllText("Res/StandinServer.xml").Replace("127.0.0.1", "no.such.host.invalid"));
                using (var form = showAndSelectServer())
                {
                    Assert.Contains("Server Name:\tCouldn't connect to server IP", form.Controls["tboxServerInfo"].Text);
                }
            }
            String shortSettings = Path.GetTempFileName();
            // With only two fields the record is too short to read.
            File.WriteAllText(shortSettings, "Header=BNES\nServerName=Short\n");
            using (var server = startServer(shortSettings))
            using (new Workspace(server.Port))
            using (var form = showAndSelectServer())
            {
                Assert.Contains("Server Name:\tCouldn't read server info from server", form.Controls["tboxServerInfo"].Text);
                Assert.True(form.Controls["btnPlay"].Enabled);
            }
            File.Delete(shortSettings);
        }

        [Fact]
        public void StatusCodes_NameCategoryVaultAndExpansionOrSayUnknown()
        {
            // Builds a 21-field NUL-joined record in which the category is field 17, the vault
            // field 20 and the expansion field 21, then lets ServerStatus fill a ServerInfo from
            // it.
            Func<String, String, String, ServerInfo> generate = (category, vault, expansion) =>
            {
                var info = new ServerInfo();
                String record = String.Join("\0", "BNES", "Name", "openplaying", "Game", "Module", "0", "64", "1", "40", "Party",
                    "0", "0", "0", "1", "8109", "Text", category, "1", "1", vault, expansion);
                // GenerateServerInfo is a non-public instance method, so it is reached by
                // reflection with the record string and the ServerInfo to fill.
                typeof(ServerStatus).GetMethod("GenerateServerInfo", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new ServerStatus(), new object[] { record, info });
                return info;
            };

            // Expected: category 363 maps to Story, vault 1 to Local Vault and expansion 2 to
            // XP-2.
            var known = generate("363", "1", "2");
            Assert.Equal(new[] { "Story", "Local Vault", "XP-2" }, new[] { known.GameCategory, known.CharacterVault, known.Expansion });
            // Codes outside the known sets give the fallback texts instead of throwing.
            var unknown = generate("999", "2", "4");
            Assert.Equal(new[] { "CATEGORY NOT RECONIZED", "CHARACTER VAULT NOT RECONIZED", "NO EXPANSIONS FOUND" },
                new[] { unknown.GameCategory, unknown.CharacterVault, unknown.Expansion });
        }

        [Fact]
        public void CustomContent_IsMissingUnlessTheClientHoldsTheSameNameOfTheSameType()
        {
            var servInfo = new ServerInfo();
            servInfo.HakPacks.Add(new CustomContentInfo("top.hak", "http://localhost/top.hak"));
            servInfo.HakPacks.Add(new CustomContentInfo("extra.hak", "http://localhost/extra.hak"));
            servInfo.TlkFiles.Add(new CustomContentInfo("dialog.tlk", "http://localhost/dialog.tlk"));
            var clientInfo = new ClientInfo();
            clientInfo.HakPacks.Add(new CustomContentInfo("top.hak", ""));
            // dialog.tlk is held only as an override, which does not satisfy the server's tlk
            // entry.
            clientInfo.Overrides.Add(new CustomContentInfo("dialog.tlk", ""));

            var content = new CustomContent(servInfo, clientInfo);

            Assert.Equal(new[] { "extra.hak" }, content.GetMissingContentType(CustomContent.enCustomContType.hak).Select(c => c.Name));
            Assert.Equal(new[] { "dialog.tlk" }, content.GetMissingContentType(CustomContent.enCustomContType.tlk).Select(c => c.Name));
            // The server lists no overrides, so none can be missing.
            Assert.Empty(content.GetMissingContentType(CustomContent.enCustomContType.over));
        }
    }
}
