/*
 * Gives two static helpers: the folder of the executable's configuration file, and a directory
 * creation that polls until the new directory is seen or a timeout runs out. RTLogger.Initialize
 * calls DirectoryCreate when the log directory is missing.
 */
using System.Configuration;
using System.IO;
using System.Threading;

namespace RTLogger
{
    /// <summary>
    /// System helper function
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// Program executing directory
        /// </summary>
        /// <value>The executing directory.</value>
        public static string ExecutingDirectory
        {
            get
            {
                // The folder comes from the configuration file path, so it is that file's
                // directory.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                return Path.GetDirectoryName(config.FilePath);
            }
        }

        /// <summary>
        /// Create directory and wait until it exists
        /// </summary>
        /// <param name="directory">Directory.</param>
        /// <param name="timeout">Timeout.</param>
        public static DirectoryInfo DirectoryCreate(string directory, int timeout = 10000)
        {
            if (Directory.Exists(directory)) {
                return new DirectoryInfo(directory);
            }
            
            DirectoryInfo info = Directory.CreateDirectory(directory);
            
            // Checks every 100 ms; with the default 10000 that is at most 100 refreshes.
            while (timeout > 0) {
                if (info.Exists) {
                    break;
                }
                info.Refresh();
                Thread.Sleep(100);
                timeout -= 100;
            }

            // A zero or negative timeout skips the wait, so only the first result decides.
            if (!info.Exists) {
                throw new System.InvalidOperationException($"Create directory ({directory}) fail");
            }

            return info;
        }        
    }
}
