/*
 * Given "check" and a size, makes the WebClient service's FileSizeLimitInBytes registry DWORD
 * equal that size and restarts the service only when it had to write the value. Main reads,
 * compares and writes the value, then calls StopService and StartService with a 30-second wait
 * each. Exit code 1 means the value could not be written.
 */
using System;

namespace DriveMakerAssistant
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                try
                {
                    // The size is parsed before the verb is checked, so a missing second argument
                    // or a non-uint value such as "-1" throws into the outer catch and Main just
                    // returns.
                    uint sizeLimit = uint.Parse(args[1]);
                    if (string.Compare(args[0], "check", true) == 0)
                    {
                        int value = 0;
                        bool limitWritten = false;
                        try
                        {
                            // Write access is requested because this handle is also used for
                            // SetValue; for a missing key OpenSubKey gives null, and a needed
                            // write then throws into the catch below.
                            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WebClient\Parameters", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                            try
                            {
                                value = (int)key.GetValue("FileSizeLimitInBytes");
                            }
                            catch (Exception)
                            {
                            }
                            // The DWORD reads as an int, so it is compared with its 32 bits as a
                            // uint; a missing or non-DWORD value leaves 0, which forces a write
                            // unless the size is 0.
                            if ((uint)value != sizeLimit)
                            {
                                key.SetValue("FileSizeLimitInBytes", (int)sizeLimit, Microsoft.Win32.RegistryValueKind.DWord);
                                limitWritten = true;
                            }
                        }
                        catch (Exception)
                        {
                            // No key or no right to write it: the limit is not set.
                            Environment.Exit(1);
                        }
                        // StopService also reports success when the service was not running, so
                        // the service is started then too; if stopping times out, no start is
                        // attempted.
                        if (limitWritten && StopService("webclient", 30000))
                        {
                            // The start result is ignored; the exit code is 0 either way.
                            StartService("webclient", 30000);
                        }
                        Environment.Exit(0);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns true only if this call started the service and it reached Running in time; an
        /// already running service gives false.
        /// </summary>
        internal static bool StartService(string serviceName, int timeoutMilliseconds)
        {
            bool result = false;
            System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                if (controller.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    controller.Start();
                    controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, timeout);
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// False comes only from an exception, such as the stop exceeding the timeout.
        /// </summary>
        internal static bool StopService(string serviceName, int timeoutMilliseconds)
        {
            bool result = false;
            System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                if (controller.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    controller.Stop();
                    controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);
                }
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
