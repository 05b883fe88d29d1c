/*
 * Runs the assistant executable under mono with "check" arguments, then reads FileSizeLimitInBytes
 * under the WebClient parameters key in the local machine registry. The test checks that a numeric
 * argument is stored as a DWORD, that repeating it leaves the same value, and that a missing or
 * non-numeric argument changes nothing.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Xunit;

namespace DriveMaker.Tests
{
    public class AssistantTests
    {
        const string KeyPath = @"SYSTEM\CurrentControlSet\Services\WebClient\Parameters";

        static int RunCheck(params string[] args)
        {
            // The executable is looked for beside the test assembly.
            var exe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DriveMakerAssistant.exe");
            // Mono 6.8 now and then deadlocks a process in its own exit; such a run is killed and
            // made again.
            for (int attempt = 0; ; attempt++)
            {
                var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false });
                // Each run gets 30 s. A run still going then is killed and retried, up to three
                // runs in all.
                if (p.WaitForExit(30000) || attempt == 2)
                    return p.ExitCode;
                p.Kill();
            }
        }

        static object Stored()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
                return key.GetValue("FileSizeLimitInBytes");
        }

        [Fact]
        public void CheckStoresTheSizeAsDwordAndIgnoresBadArguments()
        {
            // The value is removed first, so the assertions see only what the check writes; false
            // makes the delete quiet when the value is absent.
            using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
                key.DeleteValue("FileSizeLimitInBytes", false);

            Assert.Equal(0, RunCheck("check", "1048576"));
            // A DWORD comes back from the registry as a boxed int, so it equals the int literal.
            Assert.Equal(1048576, Stored());
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("FileSizeLimitInBytes"));

            Assert.Equal(0, RunCheck("check", "1048576"));
            Assert.Equal(1048576, Stored());

            // Exit codes of the bad calls are not checked; only that the stored 1048576 survives
            // them.
            RunCheck("check");
            RunCheck("check", "many");
            Assert.Equal(1048576, Stored());
        }
    }
}
