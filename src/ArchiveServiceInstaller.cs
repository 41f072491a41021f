/*
 * Registers the service with Windows at install time. The constructor sets the defaults: the
 * LocalSystem account, manual start and the service name. Just before installation runs, the
 * BeforeInstall handler can switch the account to a user account taken from the installer
 * parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace ArchiveService
{
    [RunInstaller(true)]
    public partial class ArchiveServiceInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller ProcInstaller = new System.ServiceProcess.ServiceProcessInstaller();
        private System.ServiceProcess.ServiceInstaller SvcInstaller = new System.ServiceProcess.ServiceInstaller();       
        public ArchiveServiceInstaller()
        {
            this.BeforeInstall  += new InstallEventHandler(ArchiveServiceInstaller_BeforeInstall);
            ProcInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            ProcInstaller.Password = null;
            ProcInstaller.Username = null;
            SvcInstaller.Description = "Archive service of Recording Server software";
            SvcInstaller.DisplayName = "Recording Server Archive Service";
            // Uses the same name that ArchiveService assigns to its ServiceName, so the installed
            // entry matches the running service.
            SvcInstaller.ServiceName = SystemControl.m_strServiceName;
            SvcInstaller.StartType = System.ServiceProcess.ServiceStartMode.Manual;
            Installers.AddRange(new System.Configuration.Install.Installer[] { SvcInstaller, ProcInstaller });
        }

        private void ArchiveServiceInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            if (Context != null)
            {
                // The match is exact and case-sensitive, so "user", any other value or a missing
                // Account parameter falls to LocalSystem, while UserName and Password are taken as
                // given.
                if (Context.Parameters["Account"] == "User")
                {
                    ProcInstaller.Account = System.ServiceProcess.ServiceAccount.User;
                    ProcInstaller.Username = Context.Parameters["UserName"];
                    ProcInstaller.Password = Context.Parameters["Password"];
                }
                else
                {
                    ProcInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
                    ProcInstaller.Password = null;
                    ProcInstaller.Username = null;
                }
            }
            else
            {
                // With no install context, the constructor's LocalSystem defaults are set again.
                ProcInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
                ProcInstaller.Password = null;
                ProcInstaller.Username = null;
            }
        }
    }
}
