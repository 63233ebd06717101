/*
 * Installs the service through the .NET installer framework: the RunInstaller attribute lets the
 * install tool find this class, and InitializeComponent adds a process installer and a service
 * installer to Installers. The service runs as LocalSystem, starts automatically and depends on
 * the EventLog and winmgmt services. Commit and Uninstall write an event log entry after the base
 * step finishes; Install and Rollback only call the base.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;

namespace ChildGuardianService
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller ChildGuardianServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller ChildGuardianServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            DALDAZA.AppLog.WriteEventEntry("Został zainstalowany Limit na komputer.", EventLogEntryType.Information, DALDAZA.AppLog.LogAction.InstallService);

        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            DALDAZA.AppLog.WriteEventEntry("Limit na komputer został odinstalowany.", EventLogEntryType.Information, DALDAZA.AppLog.LogAction.UninstallService);

        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }


        #region Component Designer generated code

        private void ChildGuardianServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        private void ChildGuardianServiceProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name given here equals the one ChildGuardianService sets on itself, so the
        /// registered service and the running ServiceBase share one name.
        /// </summary>
        private void InitializeComponent()
        {
            this.ChildGuardianServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.ChildGuardianServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // ChildGuardianServiceProcessInstaller
            // 
            this.ChildGuardianServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.ChildGuardianServiceProcessInstaller.Password = null;
            this.ChildGuardianServiceProcessInstaller.Username = null;
            this.ChildGuardianServiceProcessInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ChildGuardianServiceProcessInstaller_AfterInstall);
            // 
            // ChildGuardianServiceInstaller
            // 
            this.ChildGuardianServiceInstaller.Description = "Limit czasowy na komputer";
            this.ChildGuardianServiceInstaller.DisplayName = "Child Guardian Service";
            this.ChildGuardianServiceInstaller.ServiceName = "Child Guardian Service";
            this.ChildGuardianServiceInstaller.ServicesDependedOn = new string[] { "EventLog", "winmgmt" };
            this.ChildGuardianServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.ChildGuardianServiceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ChildGuardianServiceInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.ChildGuardianServiceProcessInstaller,
                this.ChildGuardianServiceInstaller});
        }

        #endregion
    }
}
