/*
 * Checks how the service installer picks its account by driving its BeforeInstall step directly: a
 * test subclass sets the install context and calls OnBeforeInstall, and the tests read the
 * settings back from the process installer. A User account must take the user name and password
 * from the context. Any other account, a missing account, or no context at all must give
 * LocalSystem with no credentials, even on an installer that was first set up for a user.
 */
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using Xunit;

namespace ArchiveService.Tests
{
    public class ArchiveServiceInstallerTests
    {
        #region Helpers

        /// <summary>
        /// Raises BeforeInstall as installutil does, without installing anything.
        /// </summary>
        private class TestArchiveServiceInstaller : ArchiveServiceInstaller
        {
            public ServiceProcessInstaller ProcessInstaller
            {
                // Index 1 is the process installer; the first test also checks that index 0 holds
                // the service installer and that there are exactly two.
                get { return (ServiceProcessInstaller)Installers[1]; }
            }

            public void RaiseBeforeInstall(InstallContext objContext)
            {
                Context = objContext;
                OnBeforeInstall(new Hashtable());
            }
        }

        /// <summary>
        /// Parameters are set directly: Mono's InstallContext(string, string[]) changes their case.
        /// </summary>
        private static InstallContext NewContext(params string[] astrParameters)
        {
            InstallContext objContext = new InstallContext();
            // Parameters come in name, value pairs; an odd count would read past the end of the
            // array.
            for (int iIndex = 0; iIndex < astrParameters.Length; iIndex += 2)
            {
                objContext.Parameters[astrParameters[iIndex]] = astrParameters[iIndex + 1];
            }
            return objContext;
        }

        private static readonly InstallContext m_objUserContext = NewContext("Account", "User", "UserName", "archiver", "Password", "secret");

        #endregion

        [Fact]
        public void UserAccountTakesTheCredentialsOfTheContext()
        {
            TestArchiveServiceInstaller objInstaller = new TestArchiveServiceInstaller();
            objInstaller.RaiseBeforeInstall(m_objUserContext);

            Assert.Equal(ServiceAccount.User, objInstaller.ProcessInstaller.Account);
            Assert.Equal("archiver", objInstaller.ProcessInstaller.Username);
            Assert.Equal("secret", objInstaller.ProcessInstaller.Password);
            Assert.Equal(2, objInstaller.Installers.Count);
            ServiceInstaller objServiceInstaller = (ServiceInstaller)objInstaller.Installers[0];
            Assert.Equal(SystemControl.m_strServiceName, objServiceInstaller.ServiceName);
            Assert.Equal(ServiceStartMode.Manual, objServiceInstaller.StartType);
        }

        [Fact]
        public void AnyOtherAccountOrNoContextSelectsLocalSystem()
        {
            foreach (InstallContext objContext in new[] { NewContext("Account", "Admin"), NewContext("UserName", "archiver"), null })
            {
                TestArchiveServiceInstaller objInstaller = new TestArchiveServiceInstaller();
                // The user context is applied first so that the second call has to reset the
                // account and clear the credentials rather than just keep the defaults.
                objInstaller.RaiseBeforeInstall(m_objUserContext);
                objInstaller.RaiseBeforeInstall(objContext);

                Assert.Equal(ServiceAccount.LocalSystem, objInstaller.ProcessInstaller.Account);
                Assert.Null(objInstaller.ProcessInstaller.Username);
                Assert.Null(objInstaller.ProcessInstaller.Password);
            }
        }
    }
}
