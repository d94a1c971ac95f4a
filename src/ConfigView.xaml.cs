/*
 * Edits a JSON settings file and is shown as a page inside the main window. RefreshForm copies the
 * file into the text boxes each time the page opens. Save trims the inputs, splits the database
 * list, writes the file and asks the main window to resync, which restarts the service. Every
 * failure is only logged, so the form stays as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PettiCommonLib;

namespace Petti
{
    public partial class ConfigView : SpaView
    {
        /// <summary>
        /// Shape of the settings file. System.Text.Json matches these lowercase property names
        /// exactly, so the file's keys are token, databaseServerName, databaseNames and saaviPath.
        /// </summary>
        private class ConfigFileJson
        {
            public string? token { get; set; }
            public string? databaseServerName { get; set; }
            public string[]? databaseNames { get; set; }
            public string? saaviPath { get; set; }
        }

        public ConfigView(MainWindow mainWindow) : base(mainWindow)
        {
            InitializeComponent();
        }

        public static string GetConfigFilePath()
        {
            // Resolved against the process's current working directory, not the executable's
            // folder, so the file's location depends on where the program was started from.
            return Directory.GetCurrentDirectory() + "\\.pettiworkerconfig";
        }

        public static bool ConfigFileExists()
        {
            return File.Exists(GetConfigFilePath());
        }

        public void RefreshForm()
        {
            try
            {
                // A missing or unreadable file throws here and lands in the catch, which leaves
                // the boxes unchanged.
                string jsonText = File.ReadAllText(GetConfigFilePath());
                ConfigFileJson? configFile = JsonSerializer.Deserialize<ConfigFileJson>(jsonText);

                // Deserialize returns null when the file holds the JSON literal null.
                if (configFile == null)
                {
                    throw new Exception("Missing JSON data");
                }
                
                // A field absent from the file leaves whatever text its box already had.
                if (configFile.token != null)
                {
                    TokenTextBox.Text = configFile.token;
                }
                if (configFile.databaseServerName != null)
                {
                    ServerNameTextBox.Text = configFile.databaseServerName;
                }
                if (configFile.databaseNames != null)
                {
                    // Example: ["Sales","Hr"] becomes "Sales,Hr", the same form that
                    // ParseDatabaseNames splits on save.
                    DatabaseNamesTextBox.Text = string.Join(",", configFile.databaseNames);
                }
                if (configFile.saaviPath != null)
                {
                    SaaviPathTextBox.Text = configFile.saaviPath;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("RefreshForm failed. Reason: " + e);
            }
        }

        private void BackArrowButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowMainView();
        }

        /// <summary>
        /// Null becomes empty, so every saved field is a string and never null.
        /// </summary>
        private string CleanString(string? str)
        {
            if (str == null)
            {
                return "";
            }
            return str.Trim();
        }

        private void ToggleFormInteractivity(bool enabled)
        {
            TokenTextBox.IsEnabled = enabled;
            ServerNameTextBox.IsEnabled = enabled;
            DatabaseNamesTextBox.IsEnabled = enabled;
            SelectSaaviButton.IsEnabled = enabled;
            SaveButton.IsEnabled = enabled;
        }

        private string[] ParseDatabaseNames(string commaSeparatedDbNames)
        {
            // Trims each piece and drops empty ones. For example, " a, ,b," gives ["a","b"], and
            // an empty box gives an empty array.
            return commaSeparatedDbNames.Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
        }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Turns the controls off while saving. The finally block turns them back on
                // whether the save succeeds or throws.
                ToggleFormInteractivity(false);

                // Serialize as JSON
                ConfigFileJson configFile = new ConfigFileJson
                {
                    token = CleanString(TokenTextBox.Text),
                    databaseServerName = CleanString(ServerNameTextBox.Text),
                    databaseNames = ParseDatabaseNames(CleanString(DatabaseNamesTextBox.Text)),
                    saaviPath = CleanString(SaaviPathTextBox.Text)
                };
                var jsonText = JsonSerializer.Serialize(configFile);

                // Write to file
                File.WriteAllText(GetConfigFilePath(), jsonText);

                // Runs only after the write succeeded. A write failure skips the resync, the page
                // switch and the success box, and is only logged.
                MainWindow.Resync();
                MainWindow.ShowMainView();
                // The box is modal, so the finally re-enables the form only after it is dismissed.
                MessageBox.Show(MainWindow, "Config saved successfully. Resync in progress...", "Petti - Success", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception f)
            {
                Logger.LogError("Failed to save config. Reason: " + f);
            }
            finally
            {
                ToggleFormInteractivity(true);
            }
        }

        private void SelectSaaviButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog saaviFileSelectFileDialog = new OpenFileDialog
                {
                    Filter = "Petti - Saavi File (*.saavi)|*.saavi",
                };

                try
                {
                    // The starting folder comes from the entered path when there is one. Any error
                    // in deriving it is swallowed so the dialog still opens.
                    if (CleanString(SaaviPathTextBox.Text) != "")
                    {
                        saaviFileSelectFileDialog.InitialDirectory = Path.GetDirectoryName(SaaviPathTextBox.Text);
                    }
                }
                catch (Exception) { }

                bool? dialogResult = saaviFileSelectFileDialog.ShowDialog();
                // ShowDialog returns true only when a file was chosen, so cancelling keeps the
                // existing path.
                if (dialogResult == true)
                {
                    SaaviPathTextBox.Text = saaviFileSelectFileDialog.FileName;
                }
            }
            catch (Exception f)
            {
                Logger.LogError("Failed to select Saavi. Reason: " + f);
            }
        }
    }
}
