/*
 * Holds one server's settings entry and its last queried status. Address, port and name come from
 * the settings files, and the four content lists are filled from the server XML. ServerStatus
 * overwrites the name and fills the remaining status fields from the server's reply. Fields it
 * never reaches keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace OpenNWNPatcher.Domain
{
    class ServerInfo
    {
        /// <summary>
        /// Null when the address could not be parsed or resolved; connecting to the server then
        /// fails.
        /// </summary>
        public IPAddress ServerIP { get; set; }
        public int ServerPort { get; set; }

        public String ServerName { get; set; }
        public String ServerStatus { get; set; }
        public String GameName { get; set; }
        public String ModuleName { get; set; }
        public int CurrentPlaying { get; set; }
        public int MaxPlayers { get; set; }
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; }
        public String PvP { get; set; }
        public Boolean PasswrdProt { get; set; }
        public Boolean OneParty { get; set; }
        public Boolean PlayerPause { get; set; }
        public int Build { get; set; }
        public String ServerDescript { get; set; }
        public String GameCategory { get; set; }
        public Boolean EnfLegChars { get; set; }
        public Boolean ItemLvlRest { get; set; }
        public String CharacterVault { get; set; }
        public String Expansion { get; set; }

        public List<CustomContentInfo> HakPacks { get; set; }
        public List<CustomContentInfo> TlkFiles { get; set; }
        public List<CustomContentInfo> Portraits { get; set; }
        public List<CustomContentInfo> Overrides { get; set; }

        /// <summary>
        /// Both constructors create the four content lists empty, so callers may add to them
        /// directly, as the settings loader does.
        /// </summary>
        public ServerInfo() 
        {
            HakPacks = new List<CustomContentInfo>();
            TlkFiles = new List<CustomContentInfo>();
            Portraits = new List<CustomContentInfo>();
            Overrides = new List<CustomContentInfo>();
        }

        public ServerInfo(String serverName, IPAddress serverIP, int port)
        {
            this.ServerName = serverName;
            this.ServerIP = serverIP;
            this.ServerPort = port;

            HakPacks = new List<CustomContentInfo>();
            TlkFiles = new List<CustomContentInfo>();
            Portraits = new List<CustomContentInfo>();
            Overrides = new List<CustomContentInfo>();
        }

        /// <summary>
        /// Any text display of the object shows the server name, which is null until it is set.
        /// </summary>
        public override string ToString()
        {
            return ServerName;
        }
    }
}
