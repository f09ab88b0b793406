/*
 * Queries a game server over UDP and copies the fields of its reply into a ServerInfo.
 * GetServerStatus sends one datagram to the stored address and port and waits up to 1.5 seconds
 * for a reply in a 1024-byte buffer. It then hands the decoded text to GenerateServerInfo, which
 * splits it on NUL characters and maps each field by position. Failures are reported by writing a
 * message into GameName instead of throwing, and the exception text is shown only in debug mode.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OpenNWNPatcher.Gui;

namespace OpenNWNPatcher.Domain
{
    class ServerStatus
    {
        public void GetServerStatus(ServerInfo servInfo)
        {
            Socket newSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                ProtocolType.Udp);

            // Timeout in milliseconds; a reply that does not arrive within 1.5 seconds makes
            // ReceiveFrom throw, which lands in the receive catch below.
            newSock.SetSocketOption(SocketOptionLevel.Socket,
                SocketOptionName.ReceiveTimeout, 1500);

            IPEndPoint epServer = null;
            String recdServerInfo = "";

            // Connect
            try
            {
                // Connecting a UDP socket sends nothing and only fixes the remote endpoint, so
                // failures here come from a bad endpoint, such as a null address.
                epServer = new IPEndPoint(servInfo.ServerIP, servInfo.ServerPort);
                newSock.Connect(epServer);
            }
            catch (Exception ex)
            {
                servInfo.GameName = "Couldn't connect to server IP";

                if (MainFrame.DebugMode)
                {
                    MessageBox.Show(ex.ToString());
                }
                return;
            }

            // Send request
            try
            {
                String sendMess = "";
                byte[] messageSent = Encoding.Default.GetBytes(sendMess);

                newSock.SendTo(messageSent, epServer);
            }
            catch (Exception ex)
            {
                newSock.Close();
                servInfo.GameName = "Couldn't send request string to server";

                if (MainFrame.DebugMode)
                {
                    MessageBox.Show(ex.ToString());
                }

                return;
            }

            // Recive info
            try
            {
                // ReceiveFrom overwrites Remote with the sender's endpoint; the value is not used
                // afterwards.
                EndPoint Remote = epServer;
                byte[] messageReceived = new byte[1024];

                newSock.ReceiveFrom(messageReceived, ref Remote);
                // Decodes the whole buffer rather than just the received byte count, so unused
                // bytes become trailing NUL characters and add empty entries after the split.
                recdServerInfo = Encoding.Default.GetString(messageReceived);
            }
            catch (Exception ex)
            {
                newSock.Close();
                servInfo.GameName = "Couldn't recive server info from server";

                if (MainFrame.DebugMode)
                {
                    MessageBox.Show(ex.ToString());
                }

                return;
            }

            // Closed before parsing, since the reply has already been copied into a string.
            newSock.Close();

            // Generate Serverinfo
            if (!String.IsNullOrEmpty(recdServerInfo))
            {
                try
                {
                    // Fields are assigned in order, so a parse error partway through leaves the
                    // earlier fields updated and the later ones unchanged. GameName is then
                    // overwritten with the error text.
                    GenerateServerInfo(recdServerInfo, servInfo);
                }
                catch (Exception ex)
                {
                    servInfo.GameName = "Couldn't read server info from server";

                    if (MainFrame.DebugMode)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Field 0, the text before the first NUL, is not used; for example, a reply beginning X,
        /// NUL, Alpha, NUL sets ServerName to Alpha. Numeric fields go through int.Parse, so a
        /// non-numeric value throws FormatException to the caller. Too few fields throws
        /// IndexOutOfRangeException to the caller.
        /// </summary>
        private void GenerateServerInfo(String infoString, ServerInfo serverInfo)
        {
            // Split the server info string to it's categories.
            String[] response = Regex.Split(infoString, "\0");

            serverInfo.ServerName = response[1];
            serverInfo.ServerStatus = response[2];
            serverInfo.GameName = response[3];
            serverInfo.ModuleName = response[4];
            serverInfo.CurrentPlaying = int.Parse(response[5]);
            serverInfo.MaxPlayers = int.Parse(response[6]);
            serverInfo.MinLevel = int.Parse(response[7]);
            serverInfo.MaxLevel = int.Parse(response[8]);
            serverInfo.PvP = response[9];
            // Flag fields are integers where zero means false and any other value true.
            serverInfo.PasswrdProt = Convert.ToBoolean(int.Parse(response[10]));
            serverInfo.OneParty = Convert.ToBoolean(int.Parse(response[12]));
            serverInfo.PlayerPause = Convert.ToBoolean(int.Parse(response[13]));
            serverInfo.Build = int.Parse(response[14]);
            serverInfo.ServerDescript = response[15];

            int GameCategory = int.Parse(response[16]);
            // Numeric category codes are mapped to display names; any code not listed gets the
            // fallback text rather than an error.
            switch(GameCategory)
            {
                case 274:
                    serverInfo.GameCategory = "Action";
                    break;
                case 363:
                    serverInfo.GameCategory = "Story";
                    break;
                case 364:
                    serverInfo.GameCategory = "Story Lite";
                    break;
                case 275:
                    serverInfo.GameCategory = "Role Play";
                    break;
                case 276:
                    serverInfo.GameCategory = "Team";
                    break;
                case 365:
                    serverInfo.GameCategory = "Melee";
                    break;
                case 366:
                    serverInfo.GameCategory = "Arena";
                    break;
                case 277:
                    serverInfo.GameCategory = "Social";
                    break;
                case 279:
                    serverInfo.GameCategory = "Alternative";
                    break;
                case 278:
                    serverInfo.GameCategory = "PW Action";
                    break;
                case 367:
                    serverInfo.GameCategory = "PW Story";
                    break;
                case 368:
                    serverInfo.GameCategory = "Solo";
                    break;
                case 370:
                    serverInfo.GameCategory = "Tech Support";
                    break;
                default:
                    serverInfo.GameCategory = "CATEGORY NOT RECONIZED";
                    break;
            }
            

            serverInfo.EnfLegChars = Convert.ToBoolean(int.Parse(response[17]));
            serverInfo.ItemLvlRest = Convert.ToBoolean(int.Parse(response[18]));

            int CharacterVault = int.Parse(response[19]);
            // Only 0 and 1 are recognized; other values get the fallback label.
            switch(CharacterVault)
            {
                case 0:
                    serverInfo.CharacterVault = "Server Vault";
                    break;
                case 1:
                    serverInfo.CharacterVault = "Local Vault";
                    break;
                default:
                    serverInfo.CharacterVault = "CHARACTER VAULT NOT RECONIZED";
                    break;
            }
            

            int ServerExpansion = int.Parse(response[20]);
            // Value 3 is shown as both expansions combined; values outside 0 to 3 get the fallback
            // label.
            switch (ServerExpansion)
            {
                case 0:
                    serverInfo.Expansion = "XP-0";
                    break;
                case 1:
                    serverInfo.Expansion = "XP-1";
                    break;
                case 2:
                    serverInfo.Expansion = "XP-2";
                    break;
                case 3:
                    serverInfo.Expansion = "XP-1/XP-2";
                    break;
                default:
                    serverInfo.Expansion = "NO EXPANSIONS FOUND";
                    break;
            }
        }
    }
}
