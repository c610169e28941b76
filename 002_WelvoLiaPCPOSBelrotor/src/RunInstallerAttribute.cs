using System;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Specifies whether the Installer class should automatically be run during installation of the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RunInstallerAttribute : Attribute
    {
        /// <summary>
        /// Determines whether an installer initializes
        /// </summary>
        /// <param name="runInstaller">Determines whether an installer initializes</param>
        public RunInstallerAttribute(bool runInstaller)
        {
            // The value is fixed at construction and has no setter, so the shared Yes and No
            // instances never change.
            RunInstaller = runInstaller;
        }

        /// <summary>
        /// True or false used for setting installation process
        /// </summary>
        public bool RunInstaller { get; }

        /// <summary>
        /// Runs installation
        /// </summary>
        public static readonly RunInstallerAttribute Yes = new RunInstallerAttribute(true);
        /// <summary>
        /// Does not run installation
        /// </summary>
        public static readonly RunInstallerAttribute No = new RunInstallerAttribute(false);
    }
}
