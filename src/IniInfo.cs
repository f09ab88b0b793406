using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OpenNWNPatcher.Gui;

namespace OpenNWNPatcher.Domain
{
	
	/// <summary>
	/// Class to structure strings returned from reading ini files with information regarding the client's collected information
	/// </summary>
	internal class IniInfo
	{
		/// <summary>
		/// Property to set the key, of the readed string from ini through the list
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// Property to hold the value, of the readed string from ini through the list
		/// </summary>
		public string Value { get; set; }
		/// <summary>
		/// Property to set the section, of the readed string from ini through the list
		/// </summary>
		public string Section { get; set; }

		/// <summary>
		/// Publicly available constructor to create instance of class
		/// </summary>
		public IniInfo() { }
		/// <summary>
		/// Publicly available constructor with all details about the ini string to create the class with details imputed
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="section"></param>
		public IniInfo(string key, string value, string section)
		{
			Key = key;
			Value = value;
			Section = section;
		}
	}

	/// <summary>
	/// Loads nwn.ini, nwnplayer.ini and nwconfig.ini from the client folder into flat key/value
	/// lists and copies the values the patcher needs into the ClientInfo it was given. Only nwn.ini
	/// and nwnplayer.ini are ever written back.
	/// </summary>
	internal class NwnSettings
	{
		private string _pathIniNwn = "";
		private string _pathIniNwnPlayer = "";
		private string _pathIniNwConfig = "";

		/// <summary>
		/// Public constructor for the client settings
		/// </summary>
		/// <param name="clientInfo">The client information holding the path to the local nwn directory</param>
		public NwnSettings(ClientInfo clientInfo)
		{
			string clientPath = clientInfo.ClientPath;
			// The paths are built by plain concatenation, so ClientPath must end with a separator.
			// For example, "C:\Games\NWN\" gives "C:\Games\NWN\nwn.ini".
			_pathIniNwn = clientPath + "nwn.ini";
			_pathIniNwnPlayer = clientPath + "nwnplayer.ini";
			_pathIniNwConfig = clientPath + "nwconfig.ini";
			try
			{
				// The files are read in this order. The first missing one raises
				// FileNotFoundException, the message box below is shown and the exception is
				// rethrown, so the constructor fails.
				NwnIni = this.iniList(_pathIniNwn);
				NwnPlayerIni = this.iniList(_pathIniNwnPlayer);
				NwConfigIni = this.iniList(_pathIniNwConfig);
			}
			catch (Exception ex)
			{
				if (MainFrame.DebugMode)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
				}
				else
				{
					System.Windows.Forms.MessageBox.Show(ex.Message);
				}
				throw;
			}
			// getClientInfo must run first, because getNwnCustomCont builds paths from the folder
			// values it sets. Parse failures in getClientInfo are not caught here.
			this.getClientInfo(clientInfo);
			this.getNwnCustomCont(clientInfo);
		}
		public List<IniInfo> NwnIni { get; set; }
		public List<IniInfo> NwnPlayerIni { get; set; }
		public List<IniInfo> NwConfigIni { get; set; }

		/// <summary>
		/// Method to set the value of a key from a list of ini values
		/// </summary>
		/// <param name="iniList">The IniList to fond the key</param>
		/// <param name="key">The Key to look for</param>
		/// <param name="value">The value to set the key to</param>
		public void SetKeyValueIni(List<IniInfo> iniList, string key, string value)
		{
			// Matches the key exactly and case-sensitively in every section and updates all
			// matches. An absent key is not added, so its value is lost on save.
			foreach (var iniInfo in iniList)
			{
				if (iniInfo.Key == key)
				{
					iniInfo.Value = value;
				}
			}
		}
		/// <summary>
		/// Function to get the value of an key in a Ini info list
		/// </summary>
		/// <param name="iniList">The List to seek the key on</param>
		/// <param name="key">The key to look for</param>
		/// <returns></returns>
		public string GetKeyValueIni(List<IniInfo> iniList, string key)
		{
			// Returns the first match in file order, ignoring the section. A missing key yields
			// the string "NOT FOUND", which makes numeric parsing by callers throw
			// FormatException.
			foreach (var iniInfo in iniList)
			{
				if (iniInfo.Key == key)
				{
					return iniInfo.Value;
				}
			}
			return "NOT FOUND";
		}

		/// <summary>
		/// Method to read the ini and return the collected results into a list
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private List<IniInfo> iniList(string path)
		{
			//Create the list to return at the end
			var tmpIniList = new List<IniInfo>();
			//the current section
			string currentSection = null;
			//Check if file exists
			if (File.Exists(path))
			{
				//Create new reader
				TextReader readFile = new StreamReader(path);
				//Try parsing information into list
				try
				{
					//Variable to use as the current line read from reader
					string line = readFile.ReadLine();
					//Variable for checking if the videosize has been read yet
					var videoPropTaken = false;
					//Read each line of the file
					while (line != null)
					{
						//Find each group label
						if (line.StartsWith("[") && line.EndsWith("]"))
						{
							//Start the section of the ini
							currentSection = line.Substring(1, line.Length - 2);
						}
						//Find each key = value pair
						else if (line.Contains('='))
						{
							//Split the string in two at the equals sign
							var tmpSplit = line.Split(new char[] { '=' }, 2);
							//Check if the section is unlabeled and label as root
							if (currentSection == null) currentSection = "ROOT";
							//Check if there is a value, this indicates the patch updated game
							if (tmpSplit[1] == null) tmpSplit[1] = "";
							//Perform this check to so to enable video options the order of declaration has to be correct
							if ((tmpSplit[0] == "UseLargeFont") && !videoPropTaken)
							{
								// Every UseLargeFont read before any AllowWindowedMode line gets
								// an AllowWindowedMode=1 entry inserted just ahead of it, in the
								// same section. The inserted entry does not set videoPropTaken;
								// only a key read from the file does.
								tmpIniList.Add(new IniInfo("AllowWindowedMode", "1", currentSection));
							}
							//Add the key = value pair to the list
							tmpIniList.Add(new IniInfo(tmpSplit[0], tmpSplit[1], currentSection));

							if (tmpSplit[0] == "AllowWindowedMode")
							{
								videoPropTaken = true;
							}
						}
						//Read next line
						line = readFile.ReadLine();
					}
				}
				catch (Exception e)
				{
					throw e;
				}
				//Close the reader
				finally
				{
					// The reader is closed whether parsing succeeded or threw.
					if (readFile != null)
						readFile.Close();
				}
			}
			//Throw exception if unable to find the file
			else
			{
				throw new FileNotFoundException("Unable to locate " + path);
			}
			//Return the filled list
			return tmpIniList;
		}

		/// <summary>
		/// Function to save the settings to the nwnplayer and nwn ini files
		/// </summary>
		public void SaveSettings(ClientInfo clientInfo)
		{
			//Set player options in nwnplayer.ini
			SetKeyValueIni(this.NwnPlayerIni, "Player Name", clientInfo.UserName);
			SetKeyValueIni(this.NwnPlayerIni, "Password", clientInfo.UserPassword);
			SetKeyValueIni(this.NwnPlayerIni, "Remember Password", clientInfo.SavePassword);
			//Set video options in nwn.ini
			SetKeyValueIni(this.NwnIni, "Width", clientInfo.VidRes.Width.ToString());
			// Written with float ToString under the current culture. Whole values print without
			// decimals, so 1024f becomes "1024".
			SetKeyValueIni(this.NwnIni, "Height", clientInfo.VidRes.Height.ToString());
			SetKeyValueIni(this.NwnIni, "FullScreen", clientInfo.VidFullscreen);
			//Save all of the ini files
			this.saveList(this.NwnIni, this._pathIniNwn);
			// Each file is rewritten entirely from its list. A [section] header is written
			// whenever the section differs from the previous entry, and entries read before any
			// header come out under [ROOT]. Lines that were neither headers nor key=value pairs,
			// such as blank lines, are not written back.
			this.saveList(this.NwnPlayerIni, this._pathIniNwnPlayer);
		}

		/// <summary>
		/// Function to save the list of an ini file to the original ini file
		/// </summary>
		/// <param name="iniListSave">The list of information to save into the file</param>
		/// <param name="iniPath"></param>
		private void saveList(List<IniInfo> iniListSave, string iniPath)
		{
			//Create new writer for the file
			TextWriter saveToFile = new StreamWriter(iniPath);
			//Variable to keep track of the current section when parsing through the list
			var curSection = "";
			//Loop through each property on the list
			foreach (var iniInfo in iniListSave)
			{
				//Check for when the section has changed
				if (curSection != iniInfo.Section)
				{
					//Write the new section string
					saveToFile.WriteLine(@"[" + iniInfo.Section + @"]");
					//Set the section to the current section for writing into the file
					curSection = iniInfo.Section;
				}
				//Write the key and value to the file
				saveToFile.WriteLine(iniInfo.Key + @"=" + iniInfo.Value);
			}
			//Close the connection to the file
			saveToFile.Close();
		}

		/// <summary>
		/// Function to set the values into the ClientInfo class with relevant values of the files
		/// </summary>
		private void getClientInfo(ClientInfo clientInfo)
		{
			clientInfo.HakFolder = GetKeyValueIni(NwnIni, "HAK");
			clientInfo.OverrideFolder = GetKeyValueIni(NwnIni, "OVERRIDE");
			// The portrait and tlk folders are fixed relative paths in the same ".\name" form that
			// getNwnCustomCont expects.
			clientInfo.PortraitFolder = @".\portraits";
			clientInfo.TlkFolder = @".\tlk";
			// int.Parse throws when Main is missing or not a whole number. This runs outside the
			// constructor's try block, so no message box is shown for it.
			clientInfo.Build = int.Parse(GetKeyValueIni(NwConfigIni, "Main"));
			clientInfo.GameVersion = GetKeyValueIni(NwConfigIni, "Game");
			clientInfo.UserName = GetKeyValueIni(NwnPlayerIni, "Player Name");
			clientInfo.UserPassword = GetKeyValueIni(NwnPlayerIni, "Password");
			clientInfo.SavePassword = GetKeyValueIni(NwnPlayerIni, "Remember Password");
			// The same applies to Width and Height with float.Parse, which uses the current
			// culture.
			clientInfo.VidRes = new SizeF(float.Parse(GetKeyValueIni(NwnIni, "Width")), float.Parse(GetKeyValueIni(NwnIni, "Height")));
			clientInfo.VidFullscreen = GetKeyValueIni(NwnIni, "FullScreen");
		}
		/// <summary>
		/// Function to retrieve the current local custom content with full path
		/// </summary>
		private void getNwnCustomCont(ClientInfo clientInfo)
		{
			// Substring(2) drops the leading ".\" of each folder value, so ".\hak" becomes
			// ClientPath + "hak". A value shorter than two characters throws.
			string localHakFolder = clientInfo.ClientPath + clientInfo.HakFolder.Substring(2);
			string localOverFolder = clientInfo.ClientPath + clientInfo.OverrideFolder.Substring(2);
			string localPortraitFolder = clientInfo.ClientPath + clientInfo.PortraitFolder.Substring(2);
			string localTlkFolder = clientInfo.ClientPath + clientInfo.TlkFolder.Substring(2);

			// Only file names are kept; the second CustomContentInfo argument is always empty
			// here.
			clientInfo.HakPacks = this.getCustomContClient(localHakFolder, CustomContent.enCustomContType.hak);
			clientInfo.TlkFiles = this.getCustomContClient(localTlkFolder, CustomContent.enCustomContType.tlk);
			clientInfo.Portraits = this.getCustomContClient(localPortraitFolder, CustomContent.enCustomContType.port);
			clientInfo.Overrides = this.getCustomContClient(localOverFolder, CustomContent.enCustomContType.over);

		}

		/// <summary>
		/// Function to retrieve the current local custom content of the client 
		/// </summary>
		/// <param name="pathContent"> The folder to get custom content</param>
		/// <returns></returns>
		private List<CustomContentInfo> getCustomContClient(string pathContent, CustomContent.enCustomContType type)
		{
			//List to return at end
			var contentRtrn = new List<CustomContentInfo>();
			//Directory info of clients local directory
			var dirInfo = new DirectoryInfo(pathContent);
			//Select the correct type of custom content
			FileInfo[] contentInfo;
			// GetFiles searches only the top folder and throws DirectoryNotFoundException if the
			// folder does not exist. Overrides take every file, while portraits take only .tga.
			switch (type)
			{
				case CustomContent.enCustomContType.hak:
					contentInfo = dirInfo.GetFiles("*.hak");
					break;
				case CustomContent.enCustomContType.tlk:
					contentInfo = dirInfo.GetFiles("*.tlk");
					break;
				case CustomContent.enCustomContType.over:
					contentInfo = dirInfo.GetFiles("*.*");
					break;
				case CustomContent.enCustomContType.port:
					contentInfo = dirInfo.GetFiles("*.tga");
					break;
				default:
					contentInfo = dirInfo.GetFiles("*.*");
					break;
			}
			
			//Parse information to list in order to return later
			foreach (var row in contentInfo)
			{

				//Create instance of custom content info to return in list
				var info = new CustomContentInfo(row.Name, "");
				//Add the information to list
				contentRtrn.Add(info);

			}
			//Return list
			return contentRtrn;
		}
		
	}
}
