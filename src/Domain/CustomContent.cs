/*
 * Compares a server's required custom content with what the client has, category by category, and
 * keeps the server entries the client lacks. The four lists are computed once in the constructor,
 * so later changes to either side are not reflected. GetMissingContentType hands back the stored
 * list itself, not a copy.
 */
using System.Collections.Generic;

namespace OpenNWNPatcher.Domain
{
    class CustomContent
    {
        public enum enCustomContType { hak, tlk, over, port }

        private List<CustomContentInfo> _missingHaks;
        private List<CustomContentInfo> _missingTlks;
        private List<CustomContentInfo> _missingOver;
        private List<CustomContentInfo> _missingPort;

        public CustomContent(ServerInfo servInfo, ClientInfo clientInfo)
        {
            _missingHaks = getMissingContent(servInfo.HakPacks, clientInfo.HakPacks);
            _missingTlks = getMissingContent(servInfo.TlkFiles, clientInfo.TlkFiles);
            _missingOver = getMissingContent(servInfo.Overrides, clientInfo.Overrides);
            _missingPort = getMissingContent(servInfo.Portraits, clientInfo.Portraits);
        }

        /// <summary>
        /// Matches only by exact, case-sensitive Name and ignores DLLocation; for example, a server
        /// list of A and B against a client list of B yields A. Duplicate server entries are each
        /// kept.
        /// </summary>
        private List<CustomContentInfo> getMissingContent(List<CustomContentInfo> serverCustomCont,
                                                          List<CustomContentInfo> clientCustomCont)
        {
            List<CustomContentInfo> missing = new List<CustomContentInfo>();

            foreach (CustomContentInfo servCont in serverCustomCont)
            {
                bool found = false;

                foreach (CustomContentInfo clieCont in clientCustomCont)
                {
                    if (clieCont.Name == servCont.Name) found = true;
                }

                if (!found) missing.Add(servCont);
            }

            return missing;
        }

        public List<CustomContentInfo> GetMissingContentType(enCustomContType contType)
        {
            switch (contType)
            {
                case enCustomContType.hak: return _missingHaks;
                case enCustomContType.tlk: return _missingTlks;
                case enCustomContType.over: return _missingOver;
                case enCustomContType.port: return _missingPort;
                // Reached only by values outside the enum's four names, which then get the hak
                // list.
                default: return _missingHaks;
            }
        }
    }
}
