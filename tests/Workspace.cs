using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenNWNPatcher.Tests
{
    /// <summary>
    /// A temporary working folder, made the current one, with copies of the stand-in NWN install and its Res folder;
    /// the server file points at the given port
    /// </summary>
    class Workspace : IDisposable
    {
        /// <summary>
        /// This is captured before the constructor changes the current directory, so Dispose can
        /// restore it.
        /// </summary>
        private readonly String _previous = Environment.CurrentDirectory;
        public String Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Workspace(int serverPort = 5121)
        {
            String stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");
            foreach (String file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
            {
                // The substring keeps the leading separator, so the copy mirrors the stubs tree
                // under Folder.
                String copy = Folder + file.Substring(stubs.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            String serverFile = Path.Combine(Folder, "Res", "StandinServer.xml");
            // The stub file holds 5121 as element text, so the default port leaves it unchanged.
            File.WriteAllText(serverFile, File.ReadAllText(serverFile).Replace(">5121<", ">" + serverPort + "<"));
            // The current directory is process-wide, which is why test parallelization is disabled
            // for the assembly.
            Environment.CurrentDirectory = Folder;
        }

        /// <summary>
        /// Closes each message box shown on this thread, as a user's OK, until disposed
        /// </summary>
        public static Timer AnswerMessageBoxes()
        {
            // A Windows Forms timer ticks on this thread's message loop, which keeps running while
            // a modal dialog is open.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(form => form.Close());
            timer.Start();
            return timer;
        }

        public void Dispose()
        {
            // The directory is restored before deleting, since Windows cannot delete a folder that
            // is the current directory.
            Environment.CurrentDirectory = _previous;
            Directory.Delete(Folder, true);
        }
    }
}
