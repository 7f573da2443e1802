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
            string path1 = Path.Combine(Context.Parameters["targetdir"], "RTADBManager.exe");
            string path2 = Path.Combine(Context.Parameters["targetdir"], "I2C VIO Keeper.exe");

            if (File.Exists(path1))
            {
                System.Diagnostics.Process.Start(path1);
            }

            if (File.Exists(path2))
            {
                System.Diagnostics.Process.Start(path2);
            }
        }
    }
}
