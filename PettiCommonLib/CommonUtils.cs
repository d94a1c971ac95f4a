/*
 * Makes sure the program runs as administrator, which controlling the PettiWorker service needs.
 * A process without those rights starts the same program again elevated, in the same working
 * directory, and ends itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace PettiCommonLib
{
    public static class CommonUtils
    {
        /// <summary>
        /// Returns at once when the process already runs as administrator. When the identity
        /// cannot be verified, or elevation fails or is refused, logs the reason, calls onFailure
        /// and returns.
        /// </summary>
        public static void ElevateToAdminIfNeeded(Action onFailure)
        {
            try
            {
                using WindowsIdentity identity = WindowsIdentity.GetCurrent();
                if (new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return;
                }

                Logger.LogInfo("Not running as administrator. Restarting elevated...");
                Process.Start(new ProcessStartInfo
                {
                    FileName = Environment.ProcessPath,
                    Verb = "runas",
                    UseShellExecute = true,
                    // The settings file is resolved against the working directory.
                    WorkingDirectory = Directory.GetCurrentDirectory()
                });
            }
            catch (Exception x)
            {
                Logger.LogError("Failed to elevate to administrator. Reason: " + x);
                onFailure();
                return;
            }
            Environment.Exit(0);
        }
    }
}
