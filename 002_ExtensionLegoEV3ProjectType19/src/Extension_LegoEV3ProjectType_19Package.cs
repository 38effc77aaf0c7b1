using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Extension_LegoEV3ProjectType_19 {
    /// <summary>
    /// AllowsBackgroundLoading lets the IDE load this AsyncPackage off the UI thread.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true,
        AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    public sealed class Extension_LegoEV3ProjectType_19Package
        : AsyncPackage {
        /// <summary>
        /// The Guid attribute reads this value, so changing it gives the package a new identity.
        /// </summary>
        public const string PackageGuidString = "61fea447-3a2e-430b-a9a4-61ee93433a2f";

        /// <summary>
        /// Initializes the package.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization.</returns>
        protected override async Task InitializeAsync(
            CancellationToken cancellationToken,
            IProgress<ServiceProgressData> progress) {
            // Any work added after this await runs on the UI thread; work that does not need it
            // belongs before the switch. Cancellation during shutdown ends the await with an
            // exception instead of switching.
            await base.JoinableTaskFactory.SwitchToMainThreadAsync(
                cancellationToken);
        }
    }
}
