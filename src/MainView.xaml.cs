/*
 * A page of the main window that shows exactly one of four overlapping status panels (config
 * pending, connecting, connected, error) along with the Resync and Config buttons. Each Show
 * method first collapses every panel and resets the connected icons and text, then reveals its own
 * panel, so panels never stack. The main window calls these methods from its pipe thread through
 * the dispatcher.
 */
using System;
using System.Threading;
using System.Windows;

namespace Petti
{
    public partial class MainView : SpaView
    {
        
        /// <summary>
        /// One-shot timer that re-enables the Resync button. It is kept in a field so a later call
        /// can cancel a pending one.
        /// </summary>
        private Timer? _resyncBtnEnableTimer;
        
        public MainView(MainWindow mainWindow) : base(mainWindow)
        {
            InitializeComponent();
            // Nothing is visible until the main window sets a state.
            CollapseAllStateViews();
        }

        private void ConfigButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowConfigView();
        }

        private void CollapseAllStateViews()
        { 
            ConnectingStackPanel.Visibility = Visibility.Collapsed;
            ConnectedStackPanel.Visibility = Visibility.Collapsed;
            ConnectedStatusTextBlock.Text = "";
            ConnectionAffectedIcon.Visibility = Visibility.Collapsed;
            ConnectedIcon.Visibility = Visibility.Collapsed;
            ErrorStackPanel.Visibility = Visibility.Collapsed;
            ConfigPendingStackPanel.Visibility = Visibility.Collapsed;
        }

        public void ShowConfigPendingState()
        {
            CollapseAllStateViews();
            ConfigPendingStackPanel.Visibility = Visibility.Visible;
        }

        public void ShowConnectingState()
        {
            CollapseAllStateViews();
            ConnectingStackPanel.Visibility = Visibility.Visible;
        }

        public void ShowConnectedState(string backupName, string backupFrequency, string[] databaseNames, string activeSince, bool connectionAffected)
        {
            CollapseAllStateViews();
            
            // Example: ["Sales"] shows "Database:" and Sales, while ["Sales","Hr"] shows
            // "Databases:" and "Sales, Hr".
            DatabaseNameTitleTextBlock.Text = (databaseNames.Length > 1) ? "Databases:" : "Database:";
            BackupNameTextBlock.Text = backupName;
            BackupFrequencyTextBlock.Text = backupFrequency;
            DatabaseNameTextBlock.Text = string.Join(", ", databaseNames);
            ActiveSinceTextBlock.Text = activeSince;
            
            // Only one of the two icons becomes visible, because CollapseAllStateViews hid both.
            if (connectionAffected)
            {
                ConnectedStatusTextBlock.Text = "Server Not Reachable";
                ConnectionAffectedIcon.Visibility = Visibility.Visible;
            }
            else
            {
                ConnectedStatusTextBlock.Text = "Connected";
                ConnectedIcon.Visibility = Visibility.Visible;
            }
            
            ConnectedStackPanel.Visibility = Visibility.Visible;
        }

        public void ShowErrorState(string errorMessage)
        {
            CollapseAllStateViews();

            ErrorTextBlock.Text = errorMessage;
            ErrorStackPanel.Visibility = Visibility.Visible;
        }

        public void DisableResyncButtonForTenSeconds()
        {
            // Disposing the previous timer restarts the ten-second window on each call, so an
            // earlier timer cannot re-enable the button early.
            _resyncBtnEnableTimer?.Dispose();
            ResyncButton.IsEnabled = false;

            // The timer callback runs on a thread-pool thread, so the button change is marshalled
            // to the UI thread.
            _resyncBtnEnableTimer = new Timer(_ => {
                Application.Current.Dispatcher.Invoke(() => ResyncButton.IsEnabled = true);
            });
            // The timer was built without a due time, so it fires only after this sets 10 seconds.
            // The zero period makes it fire just once.
            _resyncBtnEnableTimer.Change(TimeSpan.FromSeconds(10), TimeSpan.Zero);
        }

        private void ResyncButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Resync();
        }
    }
}
