/*
 * Plain holder for the local game installation's details, user settings and installed custom
 * content, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace OpenNWNPatcher.Domain
{
    class ClientInfo
    {
        public String ClientPath { get; set; }
        public String GameVersion { get; set; }
        public String HakFolder { get; set; }
        public String TlkFolder { get; set; }
        public String PortraitFolder { get; set; }
        public String OverrideFolder { get; set; }
        public SizeF VidRes { get; set; }
        public String VidFullscreen { get; set; }
        public String UserName { get; set; }
        public String UserPassword { get; set; }
        public String SavePassword { get; set; }
        public int Build { get; set; }

        public List<CustomContentInfo> HakPacks { get; set; }
        public List<CustomContentInfo> TlkFiles { get; set; }
        public List<CustomContentInfo> Portraits { get; set; }
        public List<CustomContentInfo> Overrides { get; set; }

        /// <summary>
        /// Starts all four content lists empty, so CustomContent can iterate them even when nothing
        /// is installed, unless a caller later replaces a list with null.
        /// </summary>
        public ClientInfo()
        {
            HakPacks = new List<CustomContentInfo>();
            TlkFiles = new List<CustomContentInfo>();
            Portraits = new List<CustomContentInfo>();
            Overrides = new List<CustomContentInfo>();
        }
    }
}
