/*
 * Keeps the patcher's settings in an XML file under Res, creates a default file when none exists,
 * and exposes the game folder and the configured server list. The constructor loads or builds the
 * document, then reads the game path. When that path is empty it falls back to the registry or a
 * file dialog and saves the result. GetServers walks the server entries and loads a separate XML
 * file for each one to fill in its address, port and custom content lists. Every lookup is by
 * child and attribute position, so element order in both files matters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using OpenNWNPatcher.Gui;

namespace OpenNWNPatcher.Domain
{
    class ApplicationSettings
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory, which need not be
        /// the executable's folder.
        /// </summary>
        private const String APPSETT_XML_PATH = @"Res/ApplicationSettings.xml";
        /// <summary>
        /// The in-memory settings document; SetNwnPath edits and saves it, and GetServers reads
        /// from it.
        /// </summary>
        private XmlDocument xmlDocAppSettings;
        /// <summary>
        /// Cached game folder; a non-empty value from the lookup ends with a directory separator.
        /// </summary>
        private String _nwnGamePath;

        public ApplicationSettings()
        {
            xmlDocAppSettings = new XmlDocument();

            try
            {
                // Only a missing file is handled below; malformed XML or any other load error
                // propagates out of the constructor.
                xmlDocAppSettings.Load(APPSETT_XML_PATH);
            }
            catch (FileNotFoundException)
            {
                // Will only build the ApplicationSettings base structure
                XmlNode docNode = xmlDocAppSettings.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xmlDocAppSettings.AppendChild(docNode);
                xmlDocAppSettings.AppendChild(xmlDocAppSettings.CreateElement("Settings"));

                // Add the NWN game path element
                XmlElement nwnPath = xmlDocAppSettings.CreateElement("NwnPath");
                // Item(1) is the Settings root because Item(0) is the XML declaration appended
                // first.
                xmlDocAppSettings.ChildNodes.Item(1).AppendChild(nwnPath);

                // Add the NWN game path attribute
                XmlAttribute pathAtt = xmlDocAppSettings.CreateAttribute("Path");
                // An empty path makes the check after loading run the registry and dialog lookup.
                pathAtt.Value = "";
                nwnPath.SetAttributeNode(pathAtt);

                // Add the Server element structure
                XmlElement Servers = xmlDocAppSettings.CreateElement("Servers");
                // Servers must be the root's second child and NwnPath its first, because the game
                // path and GetServers read them by index.
                xmlDocAppSettings.ChildNodes.Item(1).AppendChild(Servers);

                // Save the file
                try
                {
                    // A failed save is silent outside debug mode; the defaults still live in
                    // memory for this run.
                    xmlDocAppSettings.Save(APPSETT_XML_PATH);
                }
                catch (Exception ex)
                {
                    if (MainFrame.DebugMode)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }

            // Load the game path
            _nwnGamePath = xmlDocAppSettings.DocumentElement.ChildNodes[0].Attributes[0].InnerText;
            // Empty means the path was never set or an earlier lookup found nothing; an empty
            // result is saved too, so the prompt repeats on the next start.
            if (String.IsNullOrEmpty(_nwnGamePath))
            {
                _nwnGamePath = getNWNGameLocation();
                this.SetNwnPath(_nwnGamePath);
            }
        }

        /// <summary>
        /// Writes the path into the first attribute of the root's first child and saves the file.
        /// The cache is updated in finally, so the new path is used even when the save fails.
        /// </summary>
        public void SetNwnPath(String path)
        {
            // Save the path in the xml
            xmlDocAppSettings.DocumentElement.ChildNodes[0].Attributes[0].InnerText = path;

            // Save the file
            try
            {
                xmlDocAppSettings.Save(APPSETT_XML_PATH);
            }
            catch (Exception ex)
            {
                if (MainFrame.DebugMode)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            finally
            {
                // Load the game path
                _nwnGamePath = path;
            }
        }

        public String GetNwnPath() { return _nwnGamePath; }

        /// <summary>
        /// Reads the install folder from the BioWare key under HKLM. Otherwise it asks the user to
        /// pick a file and uses that file's folder. It returns an empty string if neither step
        /// yields a path.
        /// </summary>
        private String getNWNGameLocation()
        {
            String gameLocation = "";
            // OpenSubKey returns null when the key is absent, which skips the registry read.
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BioWare\NWN\Neverwinter");

            if (reg != null)
            {
                gameLocation = reg.GetValue("Location").ToString();
            }

            if (String.IsNullOrEmpty(gameLocation))
            {
                DialogResult result;
                result = MessageBox.Show("Location of NWN not found, please find and select nwmain.exe file in your nwn installation folder.\r\n\r\n (If you've moved the game then try run the update program to update the registry location)", "Game location not found", MessageBoxButtons.OK, MessageBoxIcon.Question);
                if (result == DialogResult.OK)
                {
                    OpenFileDialog fd = new OpenFileDialog();
                    fd.InitialDirectory = "c:\\";
                    fd.Filter = "Neverwinter Main file (nwmain.exe)|nwmain.exe | Any executable (*.exe) | *.exe";
                    fd.FilterIndex = 1;
                    fd.RestoreDirectory = true;
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        // Only the folder is kept; for example, picking C:\NWN\nwmain.exe gives
                        // C:\NWN.
                        gameLocation = System.IO.Path.GetDirectoryName(fd.FileName);
                    }
                }
            }

            // Normalizes to a trailing separator, so C:\NWN becomes C:\NWN\, while an empty result
            // stays empty.
            if (gameLocation.Length > 0 && gameLocation[gameLocation.Length - 1] != '\\')
            {
                gameLocation += Path.DirectorySeparatorChar;
            }

            return gameLocation;
        }
        
        /// <summary>
        /// Builds a fresh list on each call. Each Servers child supplies its name from its first
        /// attribute and the path of its server XML from its second. Exceptions from
        /// fillServerInfo, such as a bad port number, are not caught here.
        /// </summary>
        public List<ServerInfo> GetServers()
        {
            List<ServerInfo> listServerInfo = new List<ServerInfo>();
            ServerInfo serverInfo;

            foreach (XmlNode serverNode in xmlDocAppSettings.DocumentElement.ChildNodes[1].ChildNodes)
            {
                serverInfo = new ServerInfo();
                serverInfo.ServerName = serverNode.Attributes[0].InnerText;
                fillServerInfo(serverNode.Attributes[1].InnerText, serverInfo);
                listServerInfo.Add(serverInfo);
            }

            return listServerInfo;
        }

        /// <summary>
        /// On a missing or unloadable file it shows a message and returns, leaving the entry with
        /// only its name and no address.
        /// </summary>
        private void fillServerInfo(String pathServerXML, ServerInfo serverInfo)
        {
            XmlDocument xmlServerDoc = new XmlDocument();

            // Open the XML
            if (File.Exists(pathServerXML))
            {
                try
                {
                    xmlServerDoc.Load(pathServerXML);
                }
                catch (Exception ex)
                {
                    if (MainFrame.DebugMode)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    else
                    {
                        MessageBox.Show("Not able to load the Server XML file.");
                    }
                    return;
                }
            }
            else
            {
                MessageBox.Show("Not able to find XML Settingfile for server. Make sure it's in the right location and crossrefrence it with the location given in the ApplicationSettings.xml file.");
                return;
            }

            // Retrieve the information about the server 
            String IP = xmlServerDoc.DocumentElement.ChildNodes[1].InnerText;
            try
            {
                serverInfo.ServerIP = IPAddress.Parse(IP);
            }
            catch (FormatException)
            {
                try
                {
                    serverInfo.ServerIP = Dns.GetHostEntry(IP).AddressList[0];
                }
                catch (Exception ex)
                {
                    // The server address stays unknown, its status then says it couldn't connect
                    if (MainFrame.DebugMode)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            
            // int.Parse throws on a missing or non-numeric port, and nothing in this method
            // catches it.
            serverInfo.ServerPort = int.Parse(xmlServerDoc.DocumentElement.ChildNodes[2].InnerText);

            CustomContentInfo custCont;
            String type;

            // Each content node carries its type, name and download location as its first three
            // attributes, in that order.
            foreach (XmlNode node in xmlServerDoc.DocumentElement.ChildNodes[3].ChildNodes)
            {
                custCont = new CustomContentInfo();
                type = node.Attributes[0].InnerText;
                custCont.Name = node.Attributes[1].InnerText;
                custCont.DLLocation = node.Attributes[2].InnerText;

                switch (type)
                {
                    case "hak":
                        serverInfo.HakPacks.Add(custCont);
                        break;
                    case "tlk":
                        serverInfo.TlkFiles.Add(custCont);
                        break;
                    case "override":
                        serverInfo.Overrides.Add(custCont);
                        break;
                    case "portrait":
                        serverInfo.Portraits.Add(custCont);
                        break;
                    // Any type other than the four listed is filed with the hak packs, the same as
                    // "hak".
                    default:
                        serverInfo.HakPacks.Add(custCont);
                        break;
                }
            }
        }
    }
}
