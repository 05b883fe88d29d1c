/*
 * Parses Unix-style and DOS-style FTP listing text into a DirectoryListing for a given folder. The
 * tests check which lines become folders or files, names with spaces, sizes, dates, full paths and
 * case-insensitive lookup. They also check that a clone's entries can change without touching the
 * original.
 */
using System;
using System.Linq;
using Xunit;

namespace DriveMaker.Tests
{
    public class DirectoryListingTests
    {
        static DirectoryListing Parse(string text, string dir = "/docs")
        {
            return new DirectoryListing(text, dir, null);
        }

        [Fact]
        public void UnixLinesGiveKindSizeNameAndPath()
        {
            // Lines end in \r or \n. The "total" line and the "." and ".." entries yield nothing.
            // The symlink line counts as a file named "link" with its target dropped, and the last
            // line, which has only one owner column, still gives its size.
            var listing = Parse(
                "total 12\r" +
                "drwxr-xr-x   2 drive    drive        4096 Dec 14 23:10 .\r" +
                "drwxr-xr-x   5 drive    drive        4096 Dec 14 23:10 ..\r" +
                "drwxr-xr-x   2 drive    drive        4096 Dec 14 23:10 sub folder\r" +
                "-rw-r--r--   1 drive    drive     5000001 Mar 03  2021 two  spaces.bin\r" +
                "lrwxrwxrwx   1 drive    drive           6 Mar 03  2021 link -> target\n" +
                "-rw-r--r--   1 ftp          17 Jan 01  2020 nogroup.txt", "/docs/");

            Assert.Equal(new[] { "sub folder" }, listing.GetDirectoryEntries().Select(e => e.Filename));
            Assert.Equal(new[] { "two  spaces.bin", "link", "nogroup.txt" }, listing.GetFileEntries().Select(e => e.Filename));
            // Lookup ignores case, so the upper-case name finds the file.
            var file = listing.FindFile("TWO  SPACES.BIN");
            Assert.Equal(5000001L, file.Size);
            // A line with a year in place of a time gives midnight of that day.
            Assert.Equal(new DateTime(2021, 3, 3), file.FileDateTime);
            // The folder is given as "/docs/", yet the full name has only one slash before the
            // file name.
            Assert.Equal("/docs/two  spaces.bin", file.FullName);
            Assert.Equal(17L, listing.FindFile("nogroup.txt").Size);
            // FindDirectory does not return file entries.
            Assert.Null(listing.FindDirectory("two  spaces.bin"));
            Assert.Null(listing.Find("LINK"));
        }

        [Fact]
        public void UnixTimesWithoutYearAreNeverMoreThanADayAhead()
        {
            // A listing time without a year is placed in the current year unless that puts it more
            // than a day ahead, in which case it is moved back a year. So the entry 10 days old
            // keeps its year and the one 40 days ahead is a year earlier.
            DateTime now = DateTime.Now;
            DateTime past = now.AddDays(-10), ahead = now.AddDays(40);
            // Invariant culture gives English month abbreviations, the form Unix listings use.
            string fmt = "-rw-r--r--   1 drive    drive           1 {0:MMM} {0:dd} {0:HH}:{0:mm} {1}\r";
            var listing = Parse(string.Format(System.Globalization.CultureInfo.InvariantCulture, fmt, past, "past") +
                                string.Format(System.Globalization.CultureInfo.InvariantCulture, fmt, ahead, "ahead"));

            DateTime p = listing.FindFile("past").FileDateTime, a = listing.FindFile("ahead").FileDateTime;
            Assert.Equal(new DateTime(past.Year, past.Month, past.Day, past.Hour, past.Minute, 0), p);
            Assert.Equal(new DateTime(ahead.Year - 1, ahead.Month, ahead.Day, ahead.Hour, ahead.Minute, 0), a);
        }

        [Fact]
        public void DosLinesGiveFoldersFilesAnd24HourDates()
        {
            // The two-digit year 26 reads as 2026, 11:10PM as 23:10 and 12:05AM as 00:05. The line
            // that matches neither format is dropped, so Count is 2.
            var listing = Parse(
                "12-14-26  11:10PM       <DIR>          My Folder\r\n" +
                "01-02-2025  12:05AM                 1234 report final.txt\r\n" +
                "garbage line\r\n");

            var folder = listing.FindDirectory("my folder");
            Assert.Equal(new DateTime(2026, 12, 14, 23, 10, 0), folder.FileDateTime);
            Assert.Equal("/docs/My Folder", folder.FullName);
            var file = listing.FindFile("report final.txt");
            Assert.Equal(1234L, file.Size);
            Assert.Equal(new DateTime(2025, 1, 2, 0, 5, 0), file.FileDateTime);
            Assert.Equal(2, listing.Count);
        }

        [Fact]
        public void CloneCopiesEntriesAndStrippingTheSuffixChangesFullName()
        {
            // The suffix is matched ignoring case, so ".fnenc" strips ".FNENC".
            var listing = Parse("-rw-r--r--   1 u g 32 Jan 01  2020 a.txt.FNENC", "/");
            var copy = listing.Clone();
            copy[0].StripSuffix(".fnenc");

            // Only the clone's entry changes; the original keeps its full name, and Created is
            // copied over.
            Assert.Equal("/a.txt", copy[0].FullName);
            Assert.Equal("/a.txt.FNENC", listing[0].FullName);
            Assert.Equal(listing.Created, copy.Created);
        }
    }
}
