// Stand-in for the PC store SDK (Galaxy.Api): application and DLC queries; no DLC is installed.
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class IApps
    {
        private readonly HashSet<ulong> m_InstalledForTests = new HashSet<ulong>();

        public bool IsDlcInstalled(ulong productID)
        {
            lock (m_InstalledForTests)
            {
                return m_InstalledForTests.Contains(productID);
            }
        }

        /// <summary>
        /// Test hook only: nothing in the game or its data calls this, so by default no DLC is
        /// ever installed.
        /// </summary>
        public void SetDlcInstalledForTest(ulong productID, bool installed)
        {
            lock (m_InstalledForTests)
            {
                if (installed)
                {
                    m_InstalledForTests.Add(productID);
                }
                else
                {
                    m_InstalledForTests.Remove(productID);
                }
            }
        }
    }
}
