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
                        // Start on a service in a pending or paused state can throw; any exception
                        // is turned into a false result.
                        case ServiceControllerStatus.Paused:
                            {
                                scServiceController.Start();
                                // WaitForStatus has no timeout here, so this call blocks until the
                                // service reports Running.
                                scServiceController.WaitForStatus(ServiceControllerStatus.Running);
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
                                    // Blocks without a timeout until the service reports Stopped.
                                    scServiceController.WaitForStatus(ServiceControllerStatus.Stopped);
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
        /// Every exception from the archive manager is swallowed, so callers cannot tell whether
        /// starting the archiving work succeeded.
        /// </summary>
        public void StartService()
        {
            try
            {
                {
                    try
                    {
                        ArchiveServiceManager.GetInstance().StartService();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Failures while stopping the archiving work are ignored in the same way.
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
