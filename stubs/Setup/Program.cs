// Stand-in for Windows Installer, the host of the CustomAction custom action: it hands the installer
// its parameters, calls install or uninstall with the after-events, and keeps the saved state.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using CustomAction;

namespace Setup
{
    class Program
    {
        static int Main(string[] args)
        {
            string stateFile=Path.Combine(Path.GetDirectoryName(typeof(CustomInstaller).Assembly.Location),"CustomAction.InstallState");
            CustomInstaller installer=new CustomInstaller();
            try
            {
                if (args.Length>0 && args[0]=="install")
                {
                    installer.Context=new InstallContext(null,args);
                    IDictionary state=new Hashtable();
                    installer.Install(state);
                    Call(installer,"OnAfterInstall",state);
                    using(FileStream fs=File.Create(stateFile))
                        new BinaryFormatter().Serialize(fs,state);
                }
                else if (args.Length>0 && args[0]=="uninstall")
                {
                    IDictionary state;
                    using(FileStream fs=File.OpenRead(stateFile))
                        state=(IDictionary)new BinaryFormatter().Deserialize(fs);
                    installer.Uninstall(state);
                    Call(installer,"OnAfterUninstall",state);
                    File.Delete(stateFile);
                }
                else
                {
                    Console.Error.WriteLine("usage: Setup.exe install smtpServer=.. port=.. userId=.. password=.. webdir=.. target=.. | uninstall");
                    return 2;
                }
                return 0;
            }
            catch (Exception e)
            {
                // Here a failure only prints the message and returns 1, with no rollback and no
                // state file left behind, whereas Windows Installer would roll the installation
                // back.
                if (e is TargetInvocationException)
                    e=e.InnerException;
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static void Call(Installer installer,string name,IDictionary state)
        {
            typeof(Installer).GetMethod(name,BindingFlags.Instance|BindingFlags.NonPublic).Invoke(installer,new object[]{state});
        }
    }
}
