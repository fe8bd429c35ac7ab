/*
 * Tests that P4.Run_Set reads, writes and clears a setting, using a name no real setting can have.
 */
using System;
using LORVIVIO.SourceControl.Perforce;
using Microsoft.Win32;
using Xunit;

namespace LORVIVIO.Tests
{
    public class PerforceTests
    {
        [Fact]
        public void RunSetReadsWritesAndClearsASetting()
        {
            String name = "P4TEST_" + Guid.NewGuid().ToString("N");
            using (P4 p4 = new P4())
            {
                try
                {
                    Assert.Null(p4.Run_Set(name));
                    p4.Run_Set(name, ".p4config");
                    // Reading back under the lowercased name finds the value, so the name lookup
                    // ignores case.
                    Assert.Equal(".p4config", p4.Run_Set(name.ToLowerInvariant()));
                    // Setting an empty value clears the setting, so the read afterwards returns
                    // null.
                    p4.Run_Set(name, String.Empty);
                    Assert.Null(p4.Run_Set(name));
                }
                finally
                {
                    // This cleanup runs even if an assertion fails. Passing false to DeleteValue
                    // means a value that is already gone raises no exception.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Perforce\Environment", true))
                        key.DeleteValue(name, false);
                }
            }
        }
    }
}
