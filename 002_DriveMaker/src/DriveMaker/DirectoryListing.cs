using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DriveMaker
{
    /// <summary>
    /// The entries of one remote directory. Also the listing cache's element: Created is when the
    /// listing was made, and Clone copies the entries too, so a copy can be changed on its own.
    /// </summary>
    public class DirectoryListing : List<DriveEntryInfo>
    {
        // UNIX "ls -l": type and permissions, links, owner, group (some servers leave it out),
        // size, "Mmm dd" then "HH:mm" or a year, one space, the name.
        private static readonly Regex UnixLine = new Regex(
            @"^([\-dlbcps])\S{9}\S*\s+\d+\s+\S+\s+(?:\S+\s+)?(\d+)\s+([A-Za-z]{3})\s+(\d{1,2})\s+(\d{1,2}:\d{2}|\d{4})\s(.*)$");
        // DOS/IIS: "MM-dd-yy  hh:mmAM  <DIR>  name" or "... size name".
        private static readonly Regex DosLine = new Regex(
            @"^(\d{2})-(\d{2})-(\d{2}|\d{4})\s+(\d{1,2}):(\d{2})\s*([AaPp][Mm])?\s+(<DIR>|\d+)\s+(.*)$");

        public DateTime Created = DateTime.Now;

        /// <summary>An empty listing (an empty folder, or one filled through Add).</summary>
        public DirectoryListing(object source)
        {
        }

        public DirectoryListing(object source, bool flag, string folder)
        {
        }

        /// <summary>
        /// Parses the text of an FTP LIST reply for directory dir. Lines are separated by "\r" or
        /// "\n"; UNIX and DOS/IIS lines are read, "." and ".." and lines of any other form
        /// (such as "total 12") are skipped.
        /// </summary>
        public DirectoryListing(string text, string dir, FtpClient client)
        {
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DriveEntryInfo entry = ParseLine(line, DateTime.Now);
                if (entry == null || entry.Filename == "." || entry.Filename == "..")
                    continue;
                entry.SetPath(dir);
                Add(entry);
            }
        }

        private static DriveEntryInfo ParseLine(string line, DateTime now)
        {
            var entry = new DriveEntryInfo(null);
            Match m = UnixLine.Match(line);
            if (m.Success)
            {
                int month = Array.IndexOf(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames,
                    CultureInfo.InvariantCulture.TextInfo.ToTitleCase(m.Groups[3].Value.ToLowerInvariant())) + 1;
                if (month < 1) return null;
                int day = int.Parse(m.Groups[4].Value);
                string timeOrYear = m.Groups[5].Value;
                DateTime date;
                if (timeOrYear.Contains(":"))
                {
                    // No year: the most recent such date that is not more than a day ahead.
                    string[] hm = timeOrYear.Split(':');
                    date = new DateTime(now.Year, month, day, int.Parse(hm[0]), int.Parse(hm[1]), 0);
                    if (date > now.AddDays(1)) date = date.AddYears(-1);
                }
                else
                {
                    date = new DateTime(int.Parse(timeOrYear), month, day);
                }
                string name = m.Groups[6].Value;
                if (m.Groups[1].Value == "l" && name.Contains(" -> "))
                    name = name.Substring(0, name.IndexOf(" -> "));
                entry.SetType(m.Groups[1].Value == "d" ? DriveEntryInfo.EntryKind.Directory : DriveEntryInfo.EntryKind.File);
                entry.SetSize(long.Parse(m.Groups[2].Value));
                entry.SetDate(date);
                entry.SetName(name);
                return entry;
            }
            m = DosLine.Match(line);
            if (m.Success)
            {
                int year = int.Parse(m.Groups[3].Value);
                if (year < 100) year += year < 70 ? 2000 : 1900;
                int hour = int.Parse(m.Groups[4].Value);
                string ampm = m.Groups[6].Value.ToUpperInvariant();
                if (ampm == "PM" && hour < 12) hour += 12;
                if (ampm == "AM" && hour == 12) hour = 0;
                entry.SetDate(new DateTime(year, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), hour, int.Parse(m.Groups[5].Value), 0));
                bool isDir = m.Groups[7].Value == "<DIR>";
                entry.SetType(isDir ? DriveEntryInfo.EntryKind.Directory : DriveEntryInfo.EntryKind.File);
                entry.SetSize(isDir ? 0 : long.Parse(m.Groups[7].Value));
                entry.SetName(m.Groups[8].Value);
                return entry;
            }
            return null;
        }

        public DirectoryListing Clone()
        {
            var copy = new DirectoryListing(null);
            copy.Created = Created;
            foreach (DriveEntryInfo entry in this)
                copy.Add(entry.Clone());
            return copy;
        }

        public DriveEntryInfo[] GetDirectoryEntries()
        {
            return FindAll(e => e.Kind == DriveEntryInfo.EntryKind.Directory).ToArray();
        }

        public DriveEntryInfo[] GetFileEntries()
        {
            return FindAll(e => e.Kind == DriveEntryInfo.EntryKind.File).ToArray();
        }

        public DriveEntryInfo[] GetDirectories() { return GetDirectoryEntries(); }

        public DriveEntryInfo[] GetFiles() { return GetFileEntries(); }

        /// <summary>The folder of that name, ignoring case, or null.</summary>
        public DriveEntryInfo FindDirectory(string name)
        {
            return Find(e => e.Kind == DriveEntryInfo.EntryKind.Directory && string.Compare(e.Filename, name, true) == 0);
        }

        /// <summary>The file of that name, ignoring case, or null.</summary>
        public DriveEntryInfo FindFile(string name)
        {
            return Find(e => e.Kind == DriveEntryInfo.EntryKind.File && string.Compare(e.Filename, name, true) == 0);
        }

        /// <summary>The entry of exactly that name, file or folder, or null.</summary>
        public DriveEntryInfo Find(string name)
        {
            return Find(e => e.Filename == name);
        }
    }
}
