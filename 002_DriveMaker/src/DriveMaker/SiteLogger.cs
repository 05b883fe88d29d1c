using System;
using System.IO;

namespace DriveMaker
{
    /// <summary>
    /// The one logger of a site: Log, WriteLine and Write append one time-stamped line to the
    /// log file; with no file (null or empty path) the lines are dropped.
    /// </summary>
    public class SiteLogger
    {
        private readonly string filePath;

        public SiteLogger(string path)
        {
            filePath = path;
        }

        public void Log(string text)
        {
            if (String.IsNullOrEmpty(filePath))
                return;
            lock (this)
            {
                try
                {
                    File.AppendAllText(filePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + "\r\n");
                }
                catch
                {
                }
            }
        }

        public void WriteLine(string text)
        {
            Log(text);
        }

        public void Write(string text)
        {
            Log(text);
        }
    }
}
