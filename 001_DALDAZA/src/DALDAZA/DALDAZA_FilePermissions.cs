using System.IO;
using System.Security.AccessControl;

namespace DALDAZA
{
    /// <summary>
    /// Access rules of files.
    /// </summary>
    public static class FilePermissions
    {
        /// <summary>
        /// Adds an access rule for the account to the file
        /// </summary>
        public static void AddFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fileSecurity = File.GetAccessControl(fileName);
            fileSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(fileName, fileSecurity);
        }
    }
}
