/*
 * Tests that RsConsoleApplication reads registered and built-in options from the command line,
 * returns ConsoleMain's result from Run, also sets it as Environment.ExitCode, and writes a log
 * file. Run points XDG_DATA_HOME at a fresh scratch folder so the log lands where it can be
 * checked. Afterwards it restores the variable and resets the exit code, so later tests are not
 * affected.
 */
using System;
using System.IO;
using LORVIVIO.Base.OS;
using Xunit;

namespace LORVIVIO.Tests
{
    public class ConsoleApplicationTests
    {
        /// <summary>
        /// Registers default_branch as an option whose value is optional, and hands ConsoleMain to
        /// the lambda supplied by each test.
        /// </summary>
        private class TestApplication : RsConsoleApplication
        {
            public Func<TestApplication, int> Main { get; set; }

            public TestApplication()
            {
                this.RegisterCommandlineArg("default_branch", LongOption.ArgType.Optional, "Branch.");
            }

            protected override int ConsoleMain()
            {
                return (this.Main(this));
            }
        }

        private static void Run(String[] args, Func<TestApplication, int> main, int expectedExitCode)
        {
            String dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            using (ScratchFolder folder = new ScratchFolder(Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid())))
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder.Path);
                try
                {
                    Assert.Equal(expectedExitCode, new TestApplication() { Main = main }.Run(args));
                    Assert.Equal(expectedExitCode, Environment.ExitCode);
                    Assert.True(File.Exists(Path.Combine(folder.Path, "LORVIVIO", "logs", "LORVIVIO.Tests.log")));
                }
                finally
                {
                    // Run sets the exit code for the whole process, so it is reset here; otherwise
                    // the process keeps this test's code.
                    Environment.ExitCode = 0;
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                }
            }
        }

        [Theory]
        [InlineData("--default_branch dev --nopopups", "dev", true)]
        [InlineData("--nopopups --default_branch=dev", "dev", true)]
        [InlineData("--default_branch --nopopups", "", true)]
        [InlineData("--unknown --default_branch release", "release", false)]
        [InlineData("", null, false)]
        public void OptionsAreReadFromTheCommandLine(String commandLine, String branch, bool noPopups)
        {
            Run(commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), app =>
            {
                Assert.Equal(null != branch, app.CommandLineOptions.HasOption("default_branch"));
                Assert.Equal(branch, app.CommandLineOptions["default_branch"]);
                Assert.Equal(noPopups, app.CommandOptions.NoPopups);
                return (2);
            }, 2);
        }

        [Fact]
        public void ExceptionFromConsoleMainExitsWithOne()
        {
            // Run catches the exception from ConsoleMain and turns it into exit code 1; the log
            // file is still written.
            Run(new String[0], app => { throw new InvalidOperationException("failed"); }, 1);
        }
    }
}
