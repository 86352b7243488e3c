/*
 * After the base install, reads the setup parameters (mail server settings, web directory, target
 * folder) and writes two settings into the target folder's Web.config. It then creates Internet
 * shortcut files on the desktop and in a new folder under the Start menu Programs folder. Install
 * records the paths of what it creates in the saved-state dictionary, and OnAfterUninstall reads
 * those entries back to delete the items along with the target folder. Once installation has
 * finished, OnAfterInstall opens the installed help page in Internet Explorer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Configuration.Install;
using System.ComponentModel;
using System.Collections;  

namespace CustomAction
{
    /// <summary>
    /// Marks the class so the installer host discovers it and runs it during setup.
    /// </summary>
    [RunInstaller(true)]
    public class CustomInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Holds designer components; InitializeComponent creates it and Dispose releases it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public CustomInstaller()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The parameter names read below must match the ones the setup passes to this custom
        /// action.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install (stateSaver);
            string smtpServer=Context.Parameters["smtpServer"];
            string port=Context.Parameters["port"];
            string userId=Context.Parameters["userId"];
            string password=Context.Parameters["password"];
            string webdir=Context.Parameters["webdir"];
            // "target" is used as a prefix with no separator added, so it must end in a backslash:
            // for example, "C:\Site\" gives "C:\Site\Web.config".
            string dir=Context.Parameters["target"];
            string prog=System.Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            string desP=System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // These saved-state keys are what OnAfterUninstall reads back to find what to remove.
            stateSaver.Add("target",dir);
            stateSaver.Add("PF",System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            XmlDocument xmlDoc=new XmlDocument();
            xmlDoc.Load(dir +"Web.config");
            // Both nodes must exist. If either one is missing, an InstallException stops the
            // install before Save runs, so Web.config is left unchanged.
            XmlNode treeViewNode=xmlDoc.SelectSingleNode("configuration/MicrosoftWebControls/add[@key='CommonFiles']");
            XmlNode smtpNode=xmlDoc.SelectSingleNode("configuration/appSettings/add[@key='JMAIL']");
            if (treeViewNode!= null)
            {
                // For example, a webdir of "app" gives "/app/treepath/".
                treeViewNode.Attributes["value"].Value="/"+webdir+"/treepath/";
            }
            else
                throw new InstallException("web.config文件缺少TreeView的配置信息");
            if (smtpNode!= null)
            {
                // Packs the mail settings into one semicolon-separated value, for example
                // "SMTPSERVER=mail;PORT=25;UID=u;PWD=p".
                smtpNode.Attributes["value"].Value="SMTPSERVER="+smtpServer+";PORT="+port+";UID="+userId+";PWD="+password;
            }
            else
                throw new InstallException("web.config文件缺少SMTP的配置信息");
            xmlDoc.Save(dir +"Web.config");

            stateSaver.Add("desShortCut",desP +"\\盘古通用报名系统.url");
            // Writes a .url file in INI form: an [InternetShortcut] section with URL and icon
            // keys.
            using(StreamWriter sw=new StreamWriter(desP + "\\盘古通用报名系统.url"))
            {   
                // Points at the login page under the web directory on the local machine.
                string str="URL=http://localhost/"+ webdir +"/login.aspx" ;      
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine(str);
                sw.WriteLine("modified=228928983");
                sw.WriteLine("IconIndex=0");
                sw.WriteLine("IconFile=" + dir +"img\\\\Setup3_16.ico");
                sw.Flush();
                sw.Close();
            }

            stateSaver.Add("HelpLink",desP +"\\盘古通用报名系统帮助.url");

            using(StreamWriter sw=new StreamWriter(desP + "\\盘古通用报名系统帮助.url"))
            {   
                string str="URL=http://localhost/"+ webdir +"/help.html" ;      
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine(str);
                sw.WriteLine("modified=228928983");
                sw.WriteLine("IconIndex=0");
                sw.WriteLine("IconFile=" + dir +"img\\\\Setup3_16.ico");
                sw.Flush();
                sw.Close();
            }

            // Only the folder is recorded. Uninstall deletes it recursively, which also removes
            // the shortcuts written into it below and the copy made at the end of Install.
            stateSaver.Add("OurDir",prog+"\\盘古教育软件");
            Directory.CreateDirectory(prog+"\\盘古教育软件");

            using(StreamWriter sw=new StreamWriter(prog + "\\盘古教育软件\\盘古教育软件.url"))
            {
                string str="URL=http://www.galdeto.com";
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine(str);
                sw.WriteLine("modified=228928983");
                sw.WriteLine("IconIndex=0");
                sw.WriteLine("IconFile=" + dir +"img\\\\Setup3_16.ico");
                sw.Flush();
                sw.Close();
            }
            using(StreamWriter sw=new StreamWriter(prog + "\\盘古教育软件\\技术支持论坛.url"))
            {
                string str="URL=http://www.galdeto.com/bbs";
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine(str);
                sw.WriteLine("modified=228928983");
                sw.WriteLine("IconIndex=0");
                sw.WriteLine("IconFile=" + dir +"img\\\\Setup3_16.ico");
                sw.Flush();
                sw.Close();
            }

            // Puts a second copy of the desktop login shortcut in the program folder; passing true
            // overwrites an existing file.
            File.Copy(desP +"\\盘古通用报名系统.url",prog +"\\盘古教育软件\\盘古通用报名系统.url",true);
        }
        private void WriteFile(string fileName)
        {

        }
        #region Overrides
        /// <summary>
        /// Cleanup of the created files is done in OnAfterUninstall, which runs after this.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);		
        }	
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall (savedState);


            // Reads back the paths that Install stored under the same keys.
            if (savedState!=null)
            {
                string ourDir=savedState["OurDir"].ToString();
                string desShortCut=savedState["desShortCut"].ToString();
                string targetDir=savedState["target"].ToString();
                    
                // Errors from deleting the target folder are swallowed so the rest of the cleanup
                // still runs. The deletions that follow are not guarded, so an exception in one of
                // them stops the remaining steps.
                try
                {
                    if (Directory.Exists(targetDir))
                        Directory.Delete(targetDir,true);
                }
                catch
                {
                }

                if (Directory.Exists(ourDir))
                    Directory.Delete(ourDir,true);
                if (File.Exists(desShortCut))
                    File.Delete(desShortCut);
                if (File.Exists(savedState["HelpLink"].ToString()))
                    File.Delete(savedState["HelpLink"].ToString());
            }
        }
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall (savedState);
            // Runs only after the base class has completed its after-install handling.
            OpenWin();
        }
        #endregion
        /// <summary>
        /// Launches Internet Explorer from the Program Files folder with target + "help.html". That
        /// argument is a local file path, not the localhost URL used by the desktop help shortcut.
        /// </summary>
        private void OpenWin()
        {
            string programFilesDir=Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            Process p=new Process();
            p.StartInfo.FileName=programFilesDir+"\\Internet Explorer\\IEXPLORE.exe";
            string target=Context.Parameters["target"];
            p.StartInfo.Arguments=target+"help.html";
            p.StartInfo.WindowStyle=ProcessWindowStyle.Maximized;

            p.Start();
        }

        /// <summary>
        /// Releases the component container only when called through Dispose(true), not from a
        /// finalizer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
