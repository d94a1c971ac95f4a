/*
 * Hosts the two pages and links the UI to the backup service. After the first render, a background
 * thread connects to a local named pipe, reads one JSON event per line and pushes each event onto
 * the main page through the dispatcher. When the pipe fails or closes, the thread reconnects.
 * Resync shows the connecting state and restarts the service through ServiceManager, which stops
 * it and then polls until it can be started.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PettiCommonLib;

namespace Petti
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cancelled when the window closes. PipeThread checks it only before each connection
        /// attempt.
        /// </summary>
        private readonly CancellationTokenSource _pipeThreadCancellationTokenSource;
        private NamedPipeClientStream? _pipeClientStream;

        private readonly ServiceManager _serviceManager;
        private Timer? _svcManagerStartTimer;

        private readonly MainView _mainView;
        private readonly ConfigView _configView;
        
        public MainWindow()
        {
            Logger.LogInfo("Petti started - Main Window Initialized.");
            
            _pipeThreadCancellationTokenSource = new CancellationTokenSource();
            // Created before the views. Its constructor ends the process when the service cannot
            // be queried.
            _serviceManager = new ServiceManager();
            InitializeComponent();
            _mainView = new MainView(this);
            _configView = new ConfigView(this);
            ShowMainView();
        }

        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            Thread pipeThread = new Thread(() => PipeThread(_pipeThreadCancellationTokenSource.Token));
            // A background thread does not keep the process alive, so a thread blocked in Connect
            // or ReadLine ends with the app even though cancellation cannot interrupt those calls.
            pipeThread.IsBackground = true;
            pipeThread.Start();
        }

        /// <summary>
        /// One event from the service. Property names match the JSON keys case-sensitively. State
        /// is -1 for connecting, 0 for connected and 1 for error.
        /// </summary>
        private class EventJson
        {
            public int State { get; set; }
            public string? ErrorMessage { get; set; }

            public string? BackupName { get; set; }
            public string? BackupFrequencyHr { get; set; }
            public bool ConnectionAffected { get; set; }
            public string[]? DatabaseNames { get; set; }
            public string? ActiveSince { get; set; }
        }

        private void OnEventReceived(string json)
        {
            try
            {
                // Runs on the pipe thread. Malformed JSON, the literal null and an unknown State
                // all reach the catch, which shows a generic error.
                EventJson? jsonObject = JsonSerializer.Deserialize<EventJson>(json);
                if (jsonObject == null)
                {
                    throw new Exception("Missing JSON data");
                }

                // Each Dispatcher.Invoke blocks until the UI thread has applied the update, so
                // events reach the page in the order they were read.
                switch (jsonObject.State)
                {
                    case -1:
                        // Connecting
                        Application.Current.Dispatcher.Invoke(() => _mainView.ShowConnectingState()); 
                        break;
                    case 0:
                        // Connected
                        Application.Current.Dispatcher.Invoke(() => _mainView.ShowConnectedState(jsonObject.BackupName, jsonObject.BackupFrequencyHr, jsonObject.DatabaseNames, jsonObject.ActiveSince, jsonObject.ConnectionAffected));
                        break;
                    case 1:
                        // Error
                        Application.Current.Dispatcher.Invoke(() => _mainView.ShowErrorState(jsonObject.ErrorMessage));
                        break;

                    default:
                        throw new Exception("Invalid state");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Event parsing failed. Reason: " + e);
                Application.Current.Dispatcher.Invoke(() => _mainView.ShowErrorState("Unable to communicate. Please check your configuration and sync again."));
            }
        }
        
        private void PipeThread(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Every attempt first resets the page: config pending when the settings file
                    // is missing, otherwise connecting.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Show Config Pending state if there is no config, otherwise Connecting
                        if (!ConfigView.ConfigFileExists())
                        {
                            _mainView.ShowConfigPendingState();
                        }
                        else
                        {
                            _mainView.ShowConnectingState();
                        }
                    });

                    // Close if previously connected
                    Logger.LogInfo("Connecting to PettiWorker...");
                    _pipeClientStream?.Close();

                    // Connect to PettiWorker
                    _pipeClientStream = new NamedPipeClientStream(".", "PettiWorker", PipeDirection.In);
                    // Read-only client on the local machine. It waits up to 5000 ms and throws
                    // TimeoutException if no server accepts, after which the loop retries straight
                    // away.
                    _pipeClientStream.Connect(5000);
                    Logger.LogInfo("Connected to PettiWorker!");

                    // Read from stream
                    var reader = new StreamReader(_pipeClientStream);
                    while (true)
                    {
                        Console.WriteLine("Reading from pipe...");
                        // Each line is one JSON event. ReadLine returns null at the end of the
                        // stream, when the other end has closed.
                        var readText = reader.ReadLine();
                        if (readText == null)
                        {
                            // Throwing leaves the read loop, logs the failure and sends the outer
                            // loop back to reconnect.
                            throw new Exception("Pipe closed.");
                        }
                        Console.WriteLine("Message: " + readText);
                        OnEventReceived(readText);
                    }
                }
                catch (Exception x)
                {
                    Logger.LogError("Pipe thread failed. Reason: " + x);
                }
            }
        }

        private void RestartService()
        {
            // Drops a start poller left from an earlier restart, so two pollers never run
            // together.
            _svcManagerStartTimer?.Dispose();

            try
            {
                // A failed stop is only logged, and polling starts anyway.
                _serviceManager.Stop();
            }
            catch (Exception x)
            {
                Logger.LogError("Failed to stop service. Reason: " + x);
            }

            // Polls every 500 ms, starting at once. Only when the status reads Stopped does it
            // start the service and dispose itself. Pending states wait for the next tick, and a
            // failed start is logged and retried on later ticks. The callback disposes its own
            // timer, not the field, which a later restart may already have replaced.
            Timer? startTimer = null;
            startTimer = new Timer(_ =>
            {
                try
                {
                    if (_serviceManager.IsServiceStopped())
                    {
                        _serviceManager.Start();
                        startTimer?.Dispose();
                    }
                }
                catch (Exception x)
                {
                    Logger.LogError("Failed to start service. Reason: " + x);
                }
            });
            _svcManagerStartTimer = startTimer;
            _svcManagerStartTimer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
        }

        public void Resync()
        {
            try
            {
                // Works from any thread. From the UI thread, as in the button handlers, Invoke
                // runs the action directly.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _mainView.ShowConnectingState();
                    _mainView.DisableResyncButtonForTenSeconds();
                });
                RestartService();
            }
            catch (Exception y)
            {
                Logger.LogError("Failed to resync. Reason: " + y);
            }
        }
        
        private void MainWindow_OnClosing(object? sender, CancelEventArgs e)
        {
            // Only signals the pipe loop. A Connect or ReadLine already in progress is not
            // interrupted.
            _pipeThreadCancellationTokenSource.Cancel();
        }

        public void ShowMainView()
        {
            ContentControl.Content = _mainView;
        }

        public void ShowConfigView()
        {
            // Reloads from the file each time the page opens. Fields missing from the file, or a
            // missing file, leave earlier text in place.
            _configView.RefreshForm();
            ContentControl.Content = _configView;
        }
    }
}
