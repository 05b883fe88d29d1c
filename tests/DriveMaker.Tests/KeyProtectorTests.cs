/*
 * Checks that KeyProtector's protected text differs from its input yet comes back unchanged, and
 * that DriveSettings writes the key only in protected form while Save and Load keep the key and
 * protocol. Another test runs the built executable under mono with the install argument and
 * expects exit code 255.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace DriveMaker.Tests
{
    public class KeyProtectorTests
    {
        [Fact]
        public void ProtectedTextRoundTripsAndEmptyStaysEmpty()
        {
            // The output of Protect goes to both Unprotect and Decrypt, so both must accept the
            // same stored form.
            var stored = KeyProtector.Protect("wJalr/K7MDENG+bPxRfiCY");
            Assert.NotEqual("wJalr/K7MDENG+bPxRfiCY", stored);
            Assert.Equal("wJalr/K7MDENG+bPxRfiCY", KeyProtector.Unprotect(stored));
            Assert.Equal("wJalr/K7MDENG+bPxRfiCY", KeyProtector.Decrypt(stored));
            // A non-ASCII input checks that characters outside ASCII survive EncryptString and
            // DecryptString.
            Assert.Equal("grüße", KeyProtector.DecryptString(KeyProtector.EncryptString("grüße")));
            Assert.Equal("", KeyProtector.DecryptString(KeyProtector.EncryptString("")));
            // An empty string given straight to DecryptString comes back empty rather than
            // throwing, unlike the input in the install test.
            Assert.Equal("", KeyProtector.DecryptString(""));
        }

        [Fact]
        public void DriveSettingsSaveAndLoadRoundTripTheKeyAndProtocol()
        {
            var file = Path.GetTempFileName();
            var settings = new DriveSettings { SecretKey = "open sesame", UseKey = true, Protocol = SecurityProtocolType.Tls12 };
            Assert.True(settings.Save(file));
            // Reading the raw file proves the key is not stored as plain text, while Load still
            // returns it.
            Assert.DoesNotContain("open sesame", File.ReadAllText(file));
            string error;
            var loaded = DriveSettings.Load(file, out error);
            Assert.Equal("", error);
            Assert.True(loaded.UseKey);
            Assert.Equal("open sesame", loaded.SecretKey);
            Assert.Equal(SecurityProtocolType.Tls12, loaded.Protocol);

            // A key that is not in use is dropped from the file.
            settings.UseKey = false;
            Assert.True(settings.Save(file));
            loaded = DriveSettings.Load(file, out error);
            Assert.False(loaded.UseKey);
            Assert.Equal("", loaded.SecretKey);
            Assert.Equal(SecurityProtocolType.Tls12, loaded.Protocol);
        }

        [Fact]
        public void InstallEndsWithMinusOneBecauseTheHiddenNameIsNotDecoded()
        {
            // ThrowsAny accepts any exception type, so the test does not depend on which error
            // DecryptString raises for this input.
            Assert.ThrowsAny<Exception>(() => KeyProtector.DecryptString("xjFg65M1Dq1Z9C9FWAmqoA=="));
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriveMaker.exe");
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" install") { UseShellExecute = false });
            p.WaitForExit();
            // Unix exit codes are one byte, so a process that ends with -1 reports 255 here.
            Assert.Equal(255, p.ExitCode);
        }
    }
}
