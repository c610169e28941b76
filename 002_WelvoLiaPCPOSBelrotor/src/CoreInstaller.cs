using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Represents the installer of the service.
    /// </summary>
    [RunInstaller(true)]
    public class CoreInstaller : Installer
    {
        #region Data Members

        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CoreInstaller class.
        /// </summary>
        public CoreInstaller()
        {
            // Wires AfterInstall, so the permission step runs only after the install has
            // succeeded.
            InitializeComponent();
        }

        /// <summary>
        /// Invoked after having been installed successfuly.
        /// </summary>
        public void CoreInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                string appLocation = Context.Parameters["targetdir"];
                // The library only reads its configuration files, so every user may read them but
                // not change them.
                FileSystemAccessRule everyone = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                       FileSystemRights.Read, AccessControlType.Allow);
                // A missing or empty targetdir parameter, or a folder that does not exist, leaves
                // every file unchanged.
                if (!string.IsNullOrEmpty(appLocation) && Directory.Exists(appLocation))
                {
                    // Matches every file whose name starts with sadadconfig, in the install folder
                    // and all of its subfolders.
                    string[] files = Directory.GetFiles(appLocation, "sadadconfig*", SearchOption.AllDirectories);
                    foreach(var filePath in files)
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        // The current ACL is read first, so the new rule is added to the existing
                        // entries rather than replacing them.
                        FileSecurity fileSecurity = fileInfo.GetAccessControl();
                        fileSecurity.AddAccessRule(everyone);
                        // The rule takes effect only when the modified ACL is written back to the
                        // file.
                        fileInfo.SetAccessControl(fileSecurity);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterInstall += new InstallEventHandler(this.CoreInstaller_AfterInstall);
        }
    }
}
