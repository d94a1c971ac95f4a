/*
 * Tests PettiCommonLib as App.xaml.cs uses it at startup.
 */
using System;
using System.IO;
using PettiCommonLib;
using Xunit;

namespace Petti.Tests
{
    public class PettiCommonLibTests
    {
        [Fact]
        public void LoggerWritesInfoAndErrorToTheFileOfTheAppsConfig()
        {
            Logger.Init(typeof(PettiCommonLibTests).Assembly, "Petti.nlog.config");
            // A fresh id ties the checked lines to this run, so lines left in the log file by
            // earlier runs cannot pass the asserts.
            string id = Guid.NewGuid().ToString();

            Logger.LogInfo("Started " + id);
            Logger.LogError("Failed " + id);

            string log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", "petti.log"));
            Assert.Contains("INFO Started " + id, log);
            Assert.Contains("ERROR Failed " + id, log);
        }

        [Fact]
        public void ElevateToAdminIfNeededCallsTheCallbackOnceWhenTheIdentityCannotBeVerified()
        {
            // On Linux the Windows identity cannot be read.
            int calls = 0;

            // GetCurrent throws here, so the catch logs, runs the callback and returns before
            // Environment.Exit, which would otherwise end the test process.
            CommonUtils.ElevateToAdminIfNeeded(() => calls++);

            Assert.Equal(1, calls);
        }
    }
}
