/*
 * Turns an exception into one log line that combines its message, the last Win32 error code with
 * text from NativeErrors, and the stack traces of the exception and its inner exception. Each step
 * sits in its own try/catch, so a failing piece falls back to raw or empty text instead of
 * aborting. If the outer block still throws, a shorter "Code: error, message" line is built, and a
 * fixed message is the last resort. Stack traces pass through StackTraceFormatter, wrapped by
 * DetailsPrefix and a trailing "~".
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ErrorLogging
{
    public class ExceptionFormatter
    {
        public string BuildLogText(ref System.Exception exception)
        {
            string result = "";
            try
            {
                string stackText = "";
                if (exception.StackTrace != null)
                    try
                    {
                        // If formatting throws, the unformatted trace is used without the prefix
                        // and trailing marker.
                        stackText = DetailsPrefix + StackTraceFormatter.Format(exception.StackTrace) + "~";
                    }
                    catch
                    {
                        stackText = exception.StackTrace;
                    }
                string innerStackText = "";
                if (exception.InnerException != null && exception.InnerException.StackTrace != null)
                    try
                    {
                        innerStackText = DetailsPrefix + StackTraceFormatter.Format(exception.InnerException.StackTrace) + "~";
                    }
                    catch
                    {
                        innerStackText = exception.InnerException.StackTrace;
                    }
                // Stays -1234 when GetLastWin32Error throws; being nonzero, it then selects the
                // "Windows Error" branch below.
                Int32 win32Error = -1234;
                try
                {
                    // Reads the last error recorded by a platform invoke call on this thread, not
                    // a code taken from the exception.
                    win32Error = Marshal.GetLastWin32Error();
                }
                catch { }
                string message = "";

                if (exception.Message != null)
                {
                    message = exception.Message;
                }
                string errorMessage = "";
                try
                {
                    errorMessage = NativeErrors.GetErrorMessage(win32Error);
                }
                catch
                {
                }
                try
                {
                    // Zero means no Win32 error was recorded, so the line carries only the message
                    // and traces.
                    if (win32Error != 0)
                    {
                        result =
                            "Windows Error: " + win32Error.ToString() + ", " + errorMessage + " " + message + " " + innerStackText + " " + stackText;
                    }
                    else
                    {
                        result =
                            "Code: " + message + " " + innerStackText + " " + stackText;
                    }
                }
                catch
                {
                    result = "Cannot create exception log text";
                }

            }
            catch
            {
                // Repeats the error and message reads but leaves out stack traces and the error
                // text.
                Int32 fallbackError = -1234;
                try
                {
                    fallbackError = Marshal.GetLastWin32Error();
                }
                catch { }
                string fallbackMessage = "";

                if (exception.Message != null)
                {
                    fallbackMessage = exception.Message;
                }
                try
                {
                    result =
                                    "Code: " + fallbackError.ToString() + ", " + fallbackMessage;
                }
                catch
                {
                    result = "Cannot create exception log text (2)";
                }
            }
            return result;
        }

        public const string DetailsPrefix = "Details: ~";
    }
}
