/*
 * Runs the upload program two ways against a folder-backed site named through environment
 * variables. First it runs as a separate process with the accepted password, and the test checks
 * the exit code and the copied file. Then Program.Main is invoked in this process with a wrong
 * password, and a timer cancels the credentials dialog that appears. Each test gets its own temp
 * folder holding report.pdf, deleted with its contents in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SharePointUpload.Tests
{
    /// <summary>
    /// Runs SharePointUpload against the SharePoint stand-in (stubs/SharePointAccess), whose site is a
    /// temp folder and whose one accepted password the test sets.
    /// </summary>
    public class SharePointUploadTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "SharePointUploadTests", Guid.NewGuid().ToString("N"));
        private readonly string file;

        public SharePointUploadTests()
        {
            Directory.CreateDirectory(root);
            file = Path.Combine(root, "report.pdf");
            File.WriteAllText(file, "report");
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void UploadWithGoodCredentialsPutsTheFileIntoTheTargetFolder()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePointUpload.exe");
            string args = $"/User operator /Password secret /File \"{file}\" /TargetFolder Reports /TargetFile roll1.pdf";
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // On Windows the exe starts directly; elsewhere it runs through mono, with the quoted
            // exe path as the first argument.
            var info = new ProcessStartInfo(windows ? exe : "mono", windows ? args : $"\"{exe}\" {args}") { UseShellExecute = false };
            // The child process reads the site folder and the accepted password from its
            // environment, set only on this start info.
            info.EnvironmentVariables["SHAREPOINT_STANDIN_FOLDER"] = root;
            info.EnvironmentVariables["SHAREPOINT_STANDIN_PASSWORD"] = "secret";
            Process p = Process.Start(info);
            // Waits up to 60 seconds, so a hung upload fails here instead of blocking the run.
            Assert.True(p.WaitForExit(60000));

            Assert.Equal(0, p.ExitCode);
            // The upload lands under sites, the site folder and Reports, with the name given by
            // /TargetFile and the original content.
            Assert.Equal("report", File.ReadAllText(Path.Combine(root, "sites", "Contoso-Files", "Reports", "roll1.pdf")));
        }

        [Fact]
        public void BadCredentialsShowTheDialogAndCancelGivesMinusOne()
        {
            // Main runs in this process, so the variables are set on the test process itself.
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FOLDER", root);
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_PASSWORD", "secret");
            string dialogShown = null;
            // A Windows Forms timer ticks on this thread's message loop while the dialog is modal.
            // Every 100 ms it looks for the credentials dialog, records its title and cancels it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "CredentialsDialog");
                if (dialog == null) return;
                dialogShown = dialog.Text;
                dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            // Main is static and non-public, so it is found by reflection and called with the
            // arguments split as a command line would give them.
            MethodInfo main = Assembly.Load("SharePointUpload").GetType("SharePointUpload.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);

            object result = main.Invoke(null, new object[] { new[] { "/User", "operator", "/Password", "wrong", "/File", file, "/TargetFolder", "Reports", "/TargetFile", "roll1.pdf" } });
            timer.Dispose();

            Assert.Equal(-1, result);
            Assert.NotNull(dialogShown);
            // No sites folder means nothing was uploaded after the cancel.
            Assert.False(Directory.Exists(Path.Combine(root, "sites")));
        }
    }
}
