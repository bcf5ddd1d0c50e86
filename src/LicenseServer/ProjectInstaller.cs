/*
 * Installer that InstallUtil finds through RunInstaller(true). It registers the process as a
 * service named LicenseServer, running as LocalSystem and starting automatically. The tray icon it
 * creates is not added to Installers. Once the install transaction commits,
 * ServiceInstaller_Committed starts the service by name. That name must stay equal to
 * serviceInstaller1.ServiceName, or the controller cannot find the service.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace LicenseServer
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectInstaller));
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "LicenseServer";
            this.serviceInstaller1.ServiceName = "LicenseServer";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});



        }


        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public ProjectInstaller()
        {
            InitializeComponent();
            // Committed fires only after every installer has succeeded, so the service is
            // registered by the time Start is called.
            this.Committed += new InstallEventHandler(ServiceInstaller_Committed);
        }

        private void ServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            ServiceController sc = new ServiceController("LicenseServer");

            sc.Start();
        }
    } 
}
