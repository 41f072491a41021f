using System;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using System.Timers;
using DllArchiveServiceManager;


namespace ArchiveService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new ArchiveService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }

    /// <summary>
    /// The service that Program hands to ServiceBase.Run; it starts and stops the archiving work
    /// through SystemControl.
    /// </summary>
    public class ArchiveService : ServiceBase
    {
        #region Fields

        private SystemControl m_objSystemControl = new SystemControl();

        #endregion

        #region Constructors

        public ArchiveService()
        {
            this.ServiceName = SystemControl.m_strServiceName;
        }

        #endregion

        #region Protected Methods

        protected override void OnStart(string[] args)
        {
            m_objSystemControl.StartService();
        }

        protected override void OnStop()
        {
            m_objSystemControl.StopService();
        }

        #endregion
    }

    internal class SystemControl
    {
        #region Static Fields

        public static string m_strServiceName = @"Recording Server Archive";

        /// <summary>
        /// How long StartWin32Service and StopWin32Service wait for the service to reach Running or
        /// Stopped before they return false.
        /// </summary>
        private static TimeSpan m_tsStatusTimeout = TimeSpan.FromSeconds(30);

        #endregion

        #region Public Methods

        public static bool StartWin32Service(string strServiceName)
        {
            try
            {
                // A ServiceController is used only after its ServiceName is set; Status queries
                // the service control manager and throws if the service is not installed.
                using (ServiceController scServiceController = new ServiceController())
                {
                    scServiceController.ServiceName = strServiceName;
                    ServiceControllerStatus eServiceStatus = scServiceController.Status;

                    // Running falls through with no action, so starting an already running service
                    // returns true.
                    switch (eServiceStatus)
                    {
                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.StopPending:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        // Start on a service in a pending state can throw, and a paused service is
                        // continued instead; any exception, or no Running within the timeout, is
                        // turned into a false result.
                        case ServiceControllerStatus.Paused:
                            {
                                if (eServiceStatus == ServiceControllerStatus.Paused)
                                {
                                    scServiceController.Continue();
                                }
                                else
                                {
                                    scServiceController.Start();
                                }
                                scServiceController.WaitForStatus(ServiceControllerStatus.Running, m_tsStatusTimeout);
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool StopWin32Service(String strServiceName)
        {
            try
            {
                // The name is placed in single quotes, so a name containing a quote yields a
                // different management path.
                String strPath = String.Format("Win32_Service.Name='{0}'", strServiceName);
                ManagementPath objManagementPath = new ManagementPath(strPath);
                // The ManagementPath is only checked against null and not queried further.
                if (objManagementPath != null)
                {
                    using (ServiceController scServiceController = new ServiceController())
                    {
                        scServiceController.ServiceName = strServiceName;
                        ServiceControllerStatus eServiceStatus = scServiceController.Status;

                        switch (eServiceStatus)
                        {
                            case ServiceControllerStatus.StartPending:
                            case ServiceControllerStatus.StopPending:
                            case ServiceControllerStatus.Running:
                            case ServiceControllerStatus.ContinuePending:
                            case ServiceControllerStatus.PausePending:
                            case ServiceControllerStatus.Paused:
                                {
                                    scServiceController.Stop();
                                    // A service that reports no Stopped within the timeout gives false.
                                    scServiceController.WaitForStatus(ServiceControllerStatus.Stopped, m_tsStatusTimeout);
                                    break;
                                }
                            // An already stopped service counts as success.
                            case ServiceControllerStatus.Stopped:
                                {
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An exception from the archive manager is passed on to OnStart, so that the service
        /// fails to start instead of running with no archiving work.
        /// </summary>
        public void StartService()
        {
            ArchiveServiceManager.GetInstance().StartService();
        }

        /// <summary>
        /// Failures while stopping the archiving work are ignored.
        /// </summary>
        public void StopService()
        {
            try
            {
                ArchiveServiceManager.GetInstance().StopService();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
