// Stand-in for the SharePoint site access (a server that can't be had here): a "site" is a folder.
// Settings (environment): SHAREPOINT_STANDIN_FOLDER names the folder that stands for the server
// (default: a "SharePoint" folder in the temp folder); SHAREPOINT_STANDIN_PASSWORD is the one
// password it takes (unset: any non-empty password). A wrong sign-in throws, as a refused login does.
namespace SharePointAccess
{
    using System;
    using System.IO;

    public class ElexisContext
    {
        private readonly string siteFolder;

        public ElexisContext(string siteUrl, string user, string password)
        {
            string expected = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_PASSWORD");
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) || (expected != null && password != expected))
                throw new UnauthorizedAccessException("The sign-in to " + siteUrl + " was refused.");
            string root = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_FOLDER") ?? Path.Combine(Path.GetTempPath(), "SharePoint");
            siteFolder = Path.Combine(root, siteUrl);
        }

        public void UploadFile(string targetFolder, string localPath, string targetFile)
        {
            string folder = Path.Combine(siteFolder, targetFolder ?? string.Empty);
            Directory.CreateDirectory(folder);
            File.Copy(localPath, Path.Combine(folder, targetFile ?? Path.GetFileName(localPath)), true);
        }
    }
}
