using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace CustomActionsClass
{
    [RunInstaller(true)]
    public class CustomActions : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            Execute();
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        private void Execute()
        {
            string adbManagerPath = Path.Combine(Context.Parameters["targetdir"], "RTADBManager.exe");
            string vioKeeperPath = Path.Combine(Context.Parameters["targetdir"], "I2C VIO Keeper.exe");

            if (File.Exists(adbManagerPath))
            {
                System.Diagnostics.Process.Start(adbManagerPath);
            }

            if (File.Exists(vioKeeperPath))
            {
                System.Diagnostics.Process.Start(vioKeeperPath);
            }
        }
    }
}
