using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

using EnvDTE;
using EnvDTE100;
using EnvDTE90;
using EnvDTE80;

namespace Cpp4Robots_Extension
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration("#110", "#112", "1.2.0", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(Cpp4RobotsPackage.PackageGuidString)]
    [ProvideAutoLoad("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}", PackageAutoLoadFlags.BackgroundLoad)]
    public sealed class Cpp4RobotsPackage : Package
    {
        /// <summary>
        /// Cpp4RobotsPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "0eb266f1-8a9d-446b-b285-2dba47f179da";

        #region Package Members
        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            // The DTE is fetched first, since the Cpp4Robots constructor throws when it is null.
            var dte = (EnvDTE.DTE)GetGlobalService(typeof(SDTE));
            Cpp4Robots.Initialize(this, dte);

            // The base Initialize runs after the commands are added, so an exception in
            // Cpp4Robots.Initialize stops the package from finishing initialization.
            base.Initialize();
        }
        #endregion

    }
}
