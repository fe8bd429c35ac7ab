using System;
using Microsoft.Win32;

namespace LORVIVIO.Tests
{
    /// <summary>
    /// An application's install key under HKEY_LOCAL_MACHINE (64-bit view), with a value naming
    /// its folder when one is given; removed when disposed.
    /// </summary>
    public sealed class InstalledKey : IDisposable
    {
        private readonly RegistryKey m_Hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        private readonly String m_Key;

        public InstalledKey(String key, String valueName, Object value)
        {
            this.m_Key = key;
            using (RegistryKey created = this.m_Hive.CreateSubKey(key))
            {
                if (null != value)
                    created.SetValue(valueName, value);
            }
        }

        public void Dispose()
        {
            this.m_Hive.DeleteSubKeyTree(this.m_Key);
        }
    }
}
