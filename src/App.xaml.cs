/*
 * Runs at application startup: it initializes logging from the executing assembly and a named
 * config file, then calls the elevation helper with a callback that shows an administrator error
 * box.
 */
using System.Reflection;
using System.Windows;
using PettiCommonLib;

namespace Petti
{
    public partial class App : Application
    {
        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            Logger.Init(Assembly.GetExecutingAssembly(), "Petti.nlog.config");

            // The callback only shows the message box.
            CommonUtils.ElevateToAdminIfNeeded(()  =>
            {
                MessageBox.Show("Unable to verify identity. Please run the program as administrator.", "Petti - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }
    }
}
