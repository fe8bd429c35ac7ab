/*
 * Checks that WindowsExplorer's separate-process setting round-trips through the current user's
 * Explorer Advanced key. The existing SeparateProcess value is saved first and put back in a
 * finally block.
 */
using System;
using LORVIVIO.Interop.Microsoft;
using Microsoft.Win32;
using Xunit;

namespace LORVIVIO.Tests
{
    public class WindowsExplorerTests
    {
        [Fact]
        public void SeparateProcessSettingRoundTrips()
        {
            const String KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
            Object previous;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
                previous = key.GetValue("SeparateProcess");
            try
            {
                WindowsExplorer.SetSeparateProcess(true);
                Assert.True(WindowsExplorer.IsSeparateProcessesSet());
                WindowsExplorer.SetSeparateProcess(false);
                Assert.False(WindowsExplorer.IsSeparateProcessesSet());
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
                {
                    // With no prior value, the test's value is deleted rather than written; the
                    // false argument stops DeleteValue throwing if it is already gone.
                    if (null == previous)
                        key.DeleteValue("SeparateProcess", false);
                    else
                        key.SetValue("SeparateProcess", previous);
                }
            }
        }
    }
}
