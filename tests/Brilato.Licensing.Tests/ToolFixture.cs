/*
 * Shares one temporary folder and one generated key pair among all test classes of the "Tool"
 * collection. The constructor runs LicenseTool /CreateKeys into the folder and keeps its result,
 * and Run starts the tool as a separate process, returning exit code and standard output.
 * WriteOldLicense signs old-format text with the private key, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Brilato.Licensing.Tests
{
    /// <summary>
    /// A temp folder with a key pair that LicenseTool /CreateKeys made; runs LicenseTool.exe as
    /// its own process (it ends with Environment.Exit).
    /// </summary>
    public class ToolFixture : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "LicTests_" + Guid.NewGuid().ToString("N"));
        public string PrivateKey => Path.Combine(Dir, "test.private");
        public string PublicKey => Path.Combine(Dir, "test.public");
        public (int Code, string Output) CreateKeys { get; }

        public ToolFixture()
        {
            Directory.CreateDirectory(Dir);
            // The tool gets the base name "test"; PrivateKey and PublicKey expect it to add
            // ".private" and ".public".
            CreateKeys = Run("/CreateKeys", "/KeyFile", Path.Combine(Dir, "test"));
        }

        public static (int Code, string Output) Run(params string[] args)
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseTool.exe");
            // Every argument is wrapped in double quotes so that paths with spaces stay one
            // argument.
            string line = string.Join(" ", args.Select(a => "\"" + a + "\""));
            // Under Mono, detected by the Mono.Runtime type being present, the exe is handed to
            // the mono command as its first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : tool, mono ? "\"" + tool + "\" " + line : line)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>Writes an old-format licence ("*.lic") signed with the given private key.</summary>
        public static void WriteOldLicense(string file, string privateKeyFile, string text)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(File.ReadAllText(privateKeyFile));
            // The signature is RSA over the SHA-256 hash of the UTF-8 text, appended in Base64 as
            // a final "Signature: " line.
            string signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), SHA256.Create()));
            File.WriteAllText(file, text + "Signature: " + signature + Environment.NewLine);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Binds the fixture to the "Tool" collection, so xUnit creates it once for all classes in it
    /// and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("Tool")]
    public class ToolCollection : ICollectionFixture<ToolFixture>
    {
    }
}
