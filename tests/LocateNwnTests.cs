/*
 * Checks that the NWN folder found in the registry is kept. With an empty NwnPath in the settings
 * file, ApplicationSettings reads the folder from the Location value of a registry key, and a
 * later instance keeps returning that folder after the registry value changes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using OpenNWNPatcher.Domain;
using Xunit;

namespace OpenNWNPatcher.Tests
{
    public class LocateNwnTests
    {
        [Fact]
        public void NwnFolderFromTheRegistry_IsSavedToTheSettingsFileAndReadFromItAtTheNextStart()
        {
            const String key = @"SOFTWARE\BioWare\NWN\Neverwinter";
            using (var workspace = new Workspace())
            {
                File.WriteAllText("Res/ApplicationSettings.xml", "<Settings><NwnPath Path=\"\" /><Servers /></Settings>");
                String nwnFolder = Path.Combine(workspace.Folder, "nwn");
                try
                {
                    Registry.LocalMachine.CreateSubKey(key).SetValue("Location", nwnFolder);
                    // GetNwnPath returns the registry folder with a trailing directory separator
                    // appended.
                    Assert.Equal(nwnFolder + Path.DirectorySeparatorChar, new ApplicationSettings().GetNwnPath());

                    Registry.LocalMachine.CreateSubKey(key).SetValue("Location", "elsewhere");
                    // A new instance still returns the first folder although the registry now
                    // names another, so the path comes from the settings file the first instance
                    // saved.
                    Assert.Equal(nwnFolder + Path.DirectorySeparatorChar, new ApplicationSettings().GetNwnPath());
                }
                finally
                {
                    // Runs even when an assertion fails, so the key does not carry over into other
                    // tests.
                    Registry.LocalMachine.DeleteSubKeyTree(key);
                }
                Assert.False(File.Exists(Path.Combine(workspace.Folder, "Res\\ApplicationSettings.xml")));
            }
        }
    }
}
