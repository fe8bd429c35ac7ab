/*
 * Builds a throwaway tools root for the config and installer tests. The two XML files give the
 * values those tests expect, and the project and DLC roots are absolute paths inside the temp
 * folder. Because RS_TOOLSROOT is set for the whole process, only one instance should be live at a
 * time, which is why parallel runs are turned off for the assembly.
 */
using System;
using System.IO;

namespace LORVIVIO.Tests
{
    /// <summary>
    /// A tools root in a temporary folder, with etc/config.xml and etc/installer.xml, that
    /// RS_TOOLSROOT points at until disposed.
    /// </summary>
    public sealed class TestToolsRoot : IDisposable
    {
        /// <summary>
        /// The studio elements are pasted verbatim into config.xml, so a test can pass its own
        /// fragment to change which studio matches.
        /// </summary>
        public const String STUDIOS = @"
  <studio friendlyName='Nowhere' domain='nowhere.test' perforceServer='nowhere:1666'><subnet>198.51.100.0/24</subnet></studio>
  <studio friendlyName='Here' domain='here.test' perforceServer='localhost:1666'><subnet>10.1.0.0/16</subnet><subnet>127.0.0.0/8</subnet></studio>";

        public String Root { get; private set; }

        public TestToolsRoot(String studios = STUDIOS)
        {
            // The GUID gives each instance its own folder, so saved local values never carry over
            // between tests.
            this.Root = Path.Combine(Path.GetTempPath(), "toolsroot-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(this.Root, "etc"));
            // main is the default branch and lists XboxOne plus a disabled Win64. dev lists PS4
            // and Win64 and no XboxOne, which is what produces the placeholders in the view model
            // tests.
            File.WriteAllText(Path.Combine(this.Root, "etc", "config.xml"), @"<config>
  <project name='proj' friendlyName='Project' root='" + Path.Combine(this.Root, "proj") + @"' defaultBranch='main'>
    <branch name='main' build='b/main' code='c/main' script='s/main' rageCode='r/main'>
      <target platform='XboxOne' /><target platform='Win64' enabled='false' />
    </branch>
    <branch name='dev' build='b/dev' code='c/dev' script='s/dev' rageCode='r/dev'>
      <target platform='PS4' /><target platform='Win64' />
    </branch>
  </project>
  <dlc name='extra' root='" + Path.Combine(this.Root, "dlc", "extra") + @"' />" + studios + @"
  <usertype friendlyName='Tools' flags='8' />
  <usertype friendlyName='Artist' flags='2' />
  <usertype friendlyName='Everyone' flags='10' pseudo='true' />
  <user versionControl='false' />
</config>");
            // The version without an enabled attribute reads as enabled, and the one with
            // enabled='false' as disabled.
            File.WriteAllText(Path.Combine(this.Root, "etc", "installer.xml"), @"<installer>
  <install name='Autodesk3dsmax'><version name='Autodesk3dsmax2014' /><version name='Autodesk3dsmax2099' enabled='false' /></install>
  <install name='AutodeskMotionBuilder'><version name='AutodeskMotionBuilder2014' enabled='true' /></install>
</installer>");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", this.Root);
        }

        public void Dispose()
        {
            // The variable is cleared before the folder is deleted, so nothing that reads it later
            // points at a removed root.
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", null);
            Directory.Delete(this.Root, true);
        }
    }
}
