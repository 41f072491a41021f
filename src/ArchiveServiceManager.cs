using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Timers;

namespace DllArchiveServiceManager
{
    /// <summary>
    /// The archiving work of the service: on a timer, moves every recording older than
    /// ArchiveAfterMinutes from RecordingFolder to the same relative path under ArchiveFolder.
    /// </summary>
    public class ArchiveServiceManager
    {
        #region Static Fields

        private static readonly ArchiveServiceManager m_objInstance = new ArchiveServiceManager();

        #endregion

        #region Fields

        private readonly System.Timers.Timer m_objTimer = new System.Timers.Timer();
        private readonly object m_objPassLock = new object();
        private string m_strRecordingFolder;
        private string m_strArchiveFolder;
        private TimeSpan m_tsArchiveAfter;

        #endregion

        #region Constructors

        private ArchiveServiceManager()
        {
            m_objTimer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The one archive manager of the process.
        /// </summary>
        public static ArchiveServiceManager GetInstance()
        {
            return m_objInstance;
        }

        /// <summary>
        /// Reads the settings from the service's config and starts the archive timer.
        /// </summary>
        public void StartService()
        {
            m_strRecordingFolder = GetFolder("RecordingFolder", "Recordings");
            m_strArchiveFolder = GetFolder("ArchiveFolder", "Archive");
            m_tsArchiveAfter = TimeSpan.FromMinutes(Int32.Parse(GetSetting("ArchiveAfterMinutes", "60")));
            m_objTimer.Interval = Int32.Parse(GetSetting("ArchiveIntervalSeconds", "60")) * 1000.0;
            m_objTimer.Start();
        }

        /// <summary>
        /// Stops the archive timer; StartService starts it again.
        /// </summary>
        public void StopService()
        {
            m_objTimer.Stop();
        }

        #endregion

        #region Private Methods

        private static string GetSetting(string strName, string strDefault)
        {
            return ConfigurationManager.AppSettings[strName] ?? strDefault;
        }

        /// <summary>
        /// A relative folder is taken from the folder of the exe, since a service runs in another
        /// working folder.
        /// </summary>
        private static string GetFolder(string strName, string strDefault)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetSetting(strName, strDefault)));
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A pass that is still running when the timer fires again is left to finish alone.
            if (!Monitor.TryEnter(m_objPassLock))
            {
                return;
            }
            try
            {
                ArchiveRecordings();
            }
            finally
            {
                Monitor.Exit(m_objPassLock);
            }
        }

        private void ArchiveRecordings()
        {
            // A missing recording folder holds nothing to archive.
            if (!Directory.Exists(m_strRecordingFolder))
            {
                return;
            }
            DateTime dtNewest = DateTime.UtcNow - m_tsArchiveAfter;
            foreach (string strFile in Directory.GetFiles(m_strRecordingFolder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    // A newer file may be a recording that is still being written.
                    if (File.GetLastWriteTimeUtc(strFile) >= dtNewest)
                    {
                        continue;
                    }
                    string strRelativePath = strFile.Substring(m_strRecordingFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string strTarget = Path.Combine(m_strArchiveFolder, strRelativePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                    File.Move(strFile, strTarget);
                }
                catch (IOException)
                {
                    // In use or already archived: the file stays for the next pass.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        #endregion
    }
}
