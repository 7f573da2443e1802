using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Xunit;

namespace CustomActionsClass.Tests
{
    public class CustomActionsTests
    {
        // Saves a managed exe at dir/name that, when run, writes an empty file "<its path>.ran".
        static void MakeTool(string dir, string name)
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Tool"), AssemblyBuilderAccess.Save, dir);
            var type = assembly.DefineDynamicModule("Tool", name).DefineType("Tool", TypeAttributes.Public);
            var il = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static).GetILGenerator();
            il.Emit(OpCodes.Call, typeof(Assembly).GetMethod(nameof(Assembly.GetEntryAssembly)));
            il.Emit(OpCodes.Callvirt, typeof(Assembly).GetProperty(nameof(Assembly.Location)).GetGetMethod());
            il.Emit(OpCodes.Ldstr, ".ran");
            il.Emit(OpCodes.Call, typeof(string).GetMethod(nameof(string.Concat), new[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ldstr, "");
            il.Emit(OpCodes.Call, typeof(File).GetMethod(nameof(File.WriteAllText), new[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ret);
            assembly.SetEntryPoint(type.CreateType().GetMethod("Main"), PEFileKinds.ConsoleApplication);
            assembly.Save(name);
        }

        [Fact]
        public void CommitStartsTheToolPresentInTargetDirAndPassesOverTheMissingOne()
        {
            var dir = Path.Combine(Path.GetTempPath(), "customactions_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            MakeTool(dir, "I2C VIO Keeper.exe");

            // As the installer does it: a context holding targetdir, then Install and Commit.
            var actions = new CustomActions { Context = new InstallContext() };
            actions.Context.Parameters["targetdir"] = dir;
            var state = new Hashtable();
            actions.Install(state);
            actions.Commit(state);

            var marker = Path.Combine(dir, "I2C VIO Keeper.exe.ran");
            for (int i = 0; i < 300 && !File.Exists(marker); i++) {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker), "I2C VIO Keeper.exe was not started");
            Assert.False(File.Exists(Path.Combine(dir, "RTADBManager.exe")));
        }
    }
}
