/*
 * Tests the custom installer against a fresh temporary target directory holding a copy of
 * Web.config. The constructor creates that directory, and Dispose removes it along with the
 * Programs-menu group and the two desktop shortcuts that Install creates outside it. Each test
 * builds an installer with fixed context parameters and calls Install or Uninstall directly. It
 * reaches the protected after-event methods by reflection, and the shared state Hashtable carries
 * what Install saved into Uninstall.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Xunit;

namespace CustomAction.Tests
{
    // Runs with MONO_IOMAP=all, as root, with $HOME/Desktop present and the IE stand-in installed (see README).
    public class CustomInstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own directory; the trailing
        /// slash matters because file names are appended by plain concatenation.
        /// </summary>
        string target=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"))+"/";
        string desktop=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        string group=Environment.GetFolderPath(Environment.SpecialFolder.Programs)+"/盘古教育软件";
        /// <summary>
        /// Install fills this with keys such as target, desShortCut, HelpLink and OurDir, and the
        /// uninstall test passes the same object back.
        /// </summary>
        Hashtable state=new Hashtable();

        public CustomInstallerTests()
        {
            Directory.CreateDirectory(target);
            // The Web.config comes from the test output directory; Install rewrites it in place,
            // and the tests read it back from target.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Web.config"),target+"Web.config");
        }

        public void Dispose()
        {
            foreach (string dir in new[]{target,group})
                if (Directory.Exists(dir))
                    Directory.Delete(dir,true);
            File.Delete(desktop+"/盘古通用报名系统.url");
            File.Delete(desktop+"/盘古通用报名系统帮助.url");
        }

        CustomInstaller Installer()
        {
            CustomInstaller installer=new CustomInstaller();
            installer.Context=new InstallContext(null,new[]{"smtpServer=smtp.example.com","port=25","userId=admin","password=secret","webdir=pangu","target="+target});
            return installer;
        }

        /// <summary>
        /// The after-event methods are non-public on Installer, hence the NonPublic lookup; any
        /// exception they throw arrives wrapped in TargetInvocationException.
        /// </summary>
        static void Call(Installer installer,string name,IDictionary state)
        {
            typeof(Installer).GetMethod(name,BindingFlags.Instance|BindingFlags.NonPublic).Invoke(installer,new object[]{state});
        }

        [Fact]
        public void InstallWritesWebConfigShortcutsAndProgramsGroup()
        {
            Installer().Install(state);

            XmlDocument xmlDoc=new XmlDocument();
            xmlDoc.Load(target+"Web.config");
            Assert.Equal("/pangu/treepath/",xmlDoc.SelectSingleNode("configuration/MicrosoftWebControls/add[@key='CommonFiles']/@value").Value);
            Assert.Equal("SMTPSERVER=smtp.example.com;PORT=25;UID=admin;PWD=secret",xmlDoc.SelectSingleNode("configuration/appSettings/add[@key='JMAIL']/@value").Value);
            Assert.Contains("URL=http://localhost/pangu/login.aspx",File.ReadAllText(desktop+"/盘古通用报名系统.url"));
            Assert.Contains("URL=http://localhost/pangu/help.html",File.ReadAllText(desktop+"/盘古通用报名系统帮助.url"));
            // The file names are sorted ordinally so the comparison does not depend on the order
            // in which GetFiles returns them.
            Assert.Equal(new[]{"技术支持论坛.url","盘古教育软件.url","盘古通用报名系统.url"},Array.ConvertAll(Directory.GetFiles(group),Path.GetFileName).OrderBy(n=>n,StringComparer.Ordinal));
            Assert.Equal(target,state["target"]);
            Assert.True(File.Exists((string)state["desShortCut"]) && File.Exists((string)state["HelpLink"]) && Directory.Exists((string)state["OurDir"]));
        }

        [Theory]
        [InlineData("CommonFiles","web.config文件缺少TreeView的配置信息")]
        [InlineData("JMAIL","web.config文件缺少SMTP的配置信息")]
        public void InstallStopsWhenWebConfigLacksAnEntry(string key,string message)
        {
            XmlDocument xmlDoc=new XmlDocument();
            xmlDoc.Load(target+"Web.config");
            // The // path matches the add element whichever section holds it; saving without it
            // makes Install throw the expected message.
            XmlNode node=xmlDoc.SelectSingleNode("//add[@key='"+key+"']");
            node.ParentNode.RemoveChild(node);
            xmlDoc.Save(target+"Web.config");

            Assert.Equal(message,Assert.Throws<InstallException>(()=>Installer().Install(state)).Message);
        }

        [Fact]
        public void AfterInstallOpensHelpPageInInternetExplorer()
        {
            // Both the log and the expected help.html path lie under target, which becomes the
            // current directory first.
            Directory.SetCurrentDirectory(target);
            Call(Installer(),"OnAfterInstall",state);

            string log=target+"iexplore.log";
            // Polls at most 100 times, 100 ms apart (about 10 s), until the log exists and ends in
            // a newline, which marks a finished write.
            for (int i=0;i<100 && !(File.Exists(log) && File.ReadAllText(log).EndsWith("\n"));i++)
                Thread.Sleep(100);
            Assert.Equal(target+"help.html\n",File.ReadAllText(log));
        }

        [Fact]
        public void UninstallRemovesTargetProgramsGroupAndShortcuts()
        {
            CustomInstaller installer=Installer();
            installer.Install(state);
            // Uninstall reads back what Install stored in the same state object.
            installer.Uninstall(state);
            Call(installer,"OnAfterUninstall",state);

            Assert.False(Directory.Exists(target));
            Assert.False(Directory.Exists(group));
            Assert.False(File.Exists(desktop+"/盘古通用报名系统.url"));
            Assert.False(File.Exists(desktop+"/盘古通用报名系统帮助.url"));
        }
    }
}
