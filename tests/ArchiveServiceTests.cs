/*
 * Runs the archive service against real folders under the test output folder. Old and new
 * recordings are written with set write times, OnStart is raised as the service control manager
 * would raise it, and the test polls until the old file shows up in the archive. After OnStop it
 * checks that a file old enough to archive stays where it is. Both folders are cleared at the
 * start of the test so that files left by an earlier run don't affect the result.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ArchiveService.Tests
{
    public class ArchiveServiceTests
    {
        #region Helpers

        /// <summary>
        /// Reaches the service's OnStart and OnStop as the service control manager does.
        /// </summary>
        private class TestArchiveService : ArchiveService
        {
            public void RaiseStart()
            {
                OnStart(new string[0]);
            }

            public void RaiseStop()
            {
                OnStop();
            }
        }

        /// <summary>
        /// The folders of the tests' own App.config, taken from the tests' folder.
        /// </summary>
        private static readonly string m_strRecordings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestRecordings");
        private static readonly string m_strArchive = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestArchive");

        private static string WriteFile(string strFolder, string strRelativePath, TimeSpan tsAge)
        {
            string strPath = Path.Combine(strFolder, strRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            // The file's text is its relative path, so the archived copy can be checked to be the
            // same file.
            File.WriteAllText(strPath, strRelativePath);
            // The archive pass compares this backdated write time with its age limit.
            File.SetLastWriteTimeUtc(strPath, DateTime.UtcNow - tsAge);
            return strPath;
        }

        private static bool WaitForFile(string strPath)
        {
            // Polls up to 100 times, 100 ms apart, so it waits about ten seconds before giving up.
            for (int iTry = 0; iTry < 100 && !File.Exists(strPath); iTry++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(strPath);
        }

        #endregion

        [Fact]
        public void OnStartArchivesOldRecordingsUntilOnStop()
        {
            foreach (string strFolder in new[] { m_strRecordings, m_strArchive })
            {
                if (Directory.Exists(strFolder))
                {
                    Directory.Delete(strFolder, true);
                }
            }
            TimeSpan tsOld = TimeSpan.FromHours(2);
            string strOldRelativePath = Path.Combine("cam1", "old.rec");
            string strNew = WriteFile(m_strRecordings, "new.rec", TimeSpan.Zero);
            // Already in the archive: it can't be moved, and the pass goes on with the rest.
            string strTaken = WriteFile(m_strRecordings, "taken.rec", tsOld);
            WriteFile(m_strArchive, "taken.rec", tsOld);
            string strOld = WriteFile(m_strRecordings, strOldRelativePath, tsOld);

            TestArchiveService objService = new TestArchiveService();
            objService.RaiseStart();
            try
            {
                Assert.True(WaitForFile(Path.Combine(m_strArchive, strOldRelativePath)));
                Assert.Equal(strOldRelativePath, File.ReadAllText(Path.Combine(m_strArchive, strOldRelativePath)));
                Assert.False(File.Exists(strOld));
                Assert.True(File.Exists(strNew));
                Assert.True(File.Exists(strTaken));
            }
            finally
            {
                objService.RaiseStop();
            }

            // The pause lets a pass that was already running when the timer stopped finish before
            // the late file is written.
            Thread.Sleep(1500);
            string strLate = WriteFile(m_strRecordings, "late.rec", tsOld);
            Thread.Sleep(2500);
            // late.rec is as old as the file that was moved, so if it is still there, no pass ran
            // during the wait after OnStop.
            Assert.True(File.Exists(strLate));
        }

        [Fact]
        public void StartAndStopOfAServiceThatIsNotInstalledReturnFalse()
        {
            Assert.False(SystemControl.StartWin32Service("No Such Archive Service"));
            Assert.False(SystemControl.StopWin32Service("No Such Archive Service"));
        }
    }
}
