/*
 * Stores Properties.Settings values in UserDataBackup.config under the product's application data
 * path, keyed by that class's full name.
 */
using System.IO;
using BrineLia;

namespace UserDataBackup.Properties
{
    internal class BackupSettingsProvider : CustomSettingsProvider
    {
        public BackupSettingsProvider()
            : base(typeof(Properties.Settings).FullName, 
                   Path.Combine(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, "UserDataBackup.config"))
        {
        }
    }
}
