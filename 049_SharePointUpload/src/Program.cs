/*
 * Reads user, password, source file, target folder and target file from the command line, opens a
 * SharePointAccess.ElexisContext for a fixed site path, and uploads the file through it. When the
 * first connection attempt throws, a CredentialsDialog asks for new credentials and one retry is
 * made. The process returns 0 after the upload call and -1 when no context could be created.
 */
using AuxiliaryFunctions.CommandLineParser;
using System.Windows.Forms;

namespace SharePointUpload
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            Arguments.Instance.AddArgument(SharePointArguments.User, 1)
                                .AddArgument(SharePointArguments.Password, 1)
                                .AddArgument(SharePointArguments.File, 1)
                                .AddArgument(SharePointArguments.TargetFolder, 1)
                                .AddArgument(SharePointArguments.TargetFile, 1)
                                .EvaluateArguments(args);

            // An option that was not given leaves its variable null, and that null is passed on
            // unchanged to the context or the upload.
            string user = Arguments.Instance[SharePointArguments.User].IsSet ? Arguments.Instance[SharePointArguments.User].Values[0] : null;
            string password = Arguments.Instance[SharePointArguments.Password].IsSet ? Arguments.Instance[SharePointArguments.Password].Values[0] : null;
            string filePath = Arguments.Instance[SharePointArguments.File].IsSet ? Arguments.Instance[SharePointArguments.File].Values[0] : null;
            string targetFolder = Arguments.Instance[SharePointArguments.TargetFolder].IsSet ? Arguments.Instance[SharePointArguments.TargetFolder].Values[0] : null;
            string targetFile = Arguments.Instance[SharePointArguments.TargetFile].IsSet ? Arguments.Instance[SharePointArguments.TargetFile].Values[0] : null;

            SharePointAccess.ElexisContext context = null;

            try
            {
                context = new SharePointAccess.ElexisContext("sites/Contoso-Files/", user, password);
            }
            catch
            {
                CredentialsDialog dialog = new CredentialsDialog();
                // Any exception from the constructor leads here; cancelling the dialog leaves
                // context null, so the check below returns -1.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    user = dialog.User;
                    password = dialog.Password;
                    try
                    {
                        context = new SharePointAccess.ElexisContext("sites/Contoso-Files/", user, password);
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }

            // Context is null here only when the dialog was not confirmed with OK.
            if (context == null)
            {
                return -1;
            }

            context.UploadFile(targetFolder, filePath, targetFile);
            return 0;
        }
    }
}
