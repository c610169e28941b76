using System;
using System.Collections.Generic;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The event is created
    /// </summary>
    public class InstallEventArgs : EventArgs
    {
        /// <summary>
        /// Decides whether install or not
        /// </summary>
        /// <param name="savedState">Install state</param>
        public InstallEventArgs(System.Collections.IDictionary savedState)
        {
            // The dictionary is stored as passed, with no copy and no null check.
            SavedState = savedState;
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Collections.IDictionary"/> object
        /// </summary>
        public System.Collections.IDictionary SavedState { get; }
    }

    /// <summary>
    /// Contains and manages contexts with class scope
    /// </summary>
    public class InstallContext
    {
        public InstallContext()
        {
            // StringDictionary treats keys case-insensitively, so parameters that differ only in
            // case share one entry.
            Parameters = new System.Collections.Specialized.StringDictionary();
        }

        public System.Collections.Specialized.StringDictionary Parameters { get; }
    }

    /// <summary>
    /// Runs installation
    /// </summary>
    public class Installer : System.ComponentModel.Component
    {
        public Installer()
        {
            // Context is created once and has no setter, so every user of this installer sees the
            // same Parameters.
            Context = new InstallContext();
        }

        /// <summary>
        /// Gets or sets <see cref="InstallContext"/> object
        /// </summary>
        public InstallContext Context { get; }

        /// <summary>
        /// Occurs after an installer has performed an install
        /// </summary>
        public event InstallEventHandler AfterInstall;


        protected virtual void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            // Nothing is raised when there are no subscribers. Each call wraps the given state in
            // new event args.
            AfterInstall?.Invoke(this, new InstallEventArgs(savedState));
        }
    }
}
