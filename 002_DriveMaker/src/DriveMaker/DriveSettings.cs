/*
 * Saves drive settings (an optional secret key and a security protocol) to a Unicode text file of
 * three CRLF-separated lines, and reads them back. Save writes a flag line, the key line run
 * through KeyProtector.EncryptString, and the protocol as an integer. Load reads the same lines in
 * that order and decrypts the key with KeyProtector.DecryptString. Save reports failure through
 * LastError, Load through its out parameter.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Security;

using DriveMaker;

namespace DriveMaker
{
    public class DriveSettings
    {
        public String SecretKey = string.Empty;
        public bool UseKey = false;
        public SecurityProtocolType Protocol;

        public bool Save(String fileName)
        {
            LastError = "";
            bool ok = false;

            try
            {
                string s = "";
                // The key is written only when it is non-empty and UseKey is set. Otherwise "0"
                // and a blank line keep the protocol on the third line.
                if (!String.IsNullOrEmpty(SecretKey) && UseKey)
                {
                    s += "1\r\n";
                    s += KeyProtector.EncryptString(SecretKey) + "\r\n";
                }
                else
                {
                    s += "0\r\n\r\n";
                }

                // The enum is stored as its numeric value, for example 3072 for Tls12.
                s += (int)Protocol + "\r\n";

                File.WriteAllText(fileName, s, System.Text.Encoding.Unicode);
                ok = true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return ok;
        }
        public string LastError = "";

        public static DriveSettings Load(String fileName, out string error)
        {
            error = "";
            DriveSettings info = null;
            try
            {
                info = new DriveSettings();
                if (File.Exists(fileName))
                {
                    using (TextReader reader = new StreamReader(fileName, Encoding.Unicode))
                    {
                        string useKeyLine = reader.ReadLine();
                        string keyLine = reader.ReadLine();

                        // UseKey follows the decrypted key's length, so a key that decrypts to
                        // empty leaves UseKey false.
                        if (!String.IsNullOrEmpty(useKeyLine) && useKeyLine == "1" && !String.IsNullOrEmpty(keyLine))
                        {
                            info.SecretKey  = KeyProtector.DecryptString(keyLine);
                            info.UseKey = info.SecretKey.Length > 0;
                        }

                        string protocolLine = reader.ReadLine();
                        if (!String.IsNullOrEmpty(protocolLine))
                        {
                            try
                            {
                                // An unparsable protocol line is ignored, and Protocol stays 0.
                                info.Protocol = (SecurityProtocolType)int.Parse(protocolLine);
                            }
                            catch { }
                        }

                        reader.Dispose();
                        return info;
                    }
                }

                // A missing file yields default settings, not an error.
                info = new DriveSettings();
            }
            catch (Exception e)
            {
                // If reading throws, the partly filled instance is still returned.
                error = e.Message;
            }

            return info;
        }
    }
}
