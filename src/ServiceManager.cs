/*
 * Controls the Windows service named PettiWorker through a ServiceController. Every check
 * refreshes the cached status first. Start and Stop return without acting when the service is
 * already in the requested state, while other states, including pending ones, go through to the
 * controller.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using PettiCommonLib;

namespace Petti
{
    public class ServiceManager
    {
        private readonly ServiceController _serviceController;

        public ServiceManager()
        {
            try
            {
                _serviceController = new ServiceController("PettiWorker");
                // Reading the status makes a missing or inaccessible service fail here, inside
                // this catch, instead of at first use.
                GetCurrentState();
            }
            catch (Exception x)
            {
                Logger.LogError("Failed to initialize ServiceManager. Reason: " + x);
                MessageBox.Show("Critical component is missing. Please reinstall the program and try again.", "Petti - Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Ends the process, so no caller ever receives an instance without a controller.
                Environment.Exit(1);
            }
        }

        private ServiceControllerStatus GetCurrentState()
        {
            // ServiceController caches Status until Refresh is called.
            _serviceController.Refresh();
            return _serviceController.Status;
        }

        public bool IsServiceRunning()
        {
            return GetCurrentState() == ServiceControllerStatus.Running;
        }

        public bool IsServiceStopped()
        {
            return GetCurrentState() == ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            if (IsServiceRunning())
            {
                return;
            }
            _serviceController.Start();
        }

        public void Stop()
        {
            if (IsServiceStopped())
            {
                return;
            }
            _serviceController.Stop();
        }
    }
}
