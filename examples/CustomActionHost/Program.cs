using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CustomActionHost
{
    /// <summary>
    /// Plays the installer's part for the custom action, and no more: loads the installer class
    /// from CustomActionsClass.dll, hands it an InstallContext whose parameters hold targetdir, and
    /// runs Install then Commit (Commit starts the tools found in that folder).
    /// Usage: CustomActionHost.exe &lt;target folder&gt;
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1) {
                Console.Error.WriteLine("usage: CustomActionHost.exe <target folder>");
                return 2;
            }

            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomActionsClass.dll"));
            var type = assembly.GetTypes().Single(t => typeof(Installer).IsAssignableFrom(t) &&
                                                       t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
            var installer = (Installer)Activator.CreateInstance(type);
            var targetDir = Path.GetFullPath(args[0]);
            // Set directly: Mono's InstallContext keeps the '/' of "/targetdir=..." in the key.
            installer.Context = new InstallContext();
            installer.Context.Parameters["targetdir"] = targetDir;

            var state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);
            Console.WriteLine($"{type.FullName}: Install and Commit done, targetdir = {targetDir}");
            return 0;
        }
    }
}
