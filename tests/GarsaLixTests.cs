/*
 * Checks the GarsaLix helpers one behaviour at a time: URL escaping, the reversible id and string
 * ciphers, quote cleaning, reading an integer cell from a DataTable, and the logger's
 * append-then-roll-over cycle. The log test works in a fresh temporary folder and deletes it at
 * the end.
 */
using System;
using System.Data;
using System.IO;
using GarsaLix;
using Xunit;

namespace MapAuthor.Tests
{
    public class GarsaLixTests
    {
        [Fact]
        public void URLEncodeEscapesReservedCharactersOnly()
        {
            // Letters pass through unchanged. The space becomes %20 and each listed punctuation
            // mark becomes its hex code, so ',' gives %2C and '/' gives %2F.
            Assert.Equal("a%20b%2C%2B%21%2A%27%2F%3F%23%26%3A%40%3Dz", GARLERAUtilities.URLEncode("a b,+!*'/?#&:@=z"));
        }

        [Fact]
        public void EncryptedIdDecryptsToTheSameId()
        {
            foreach (int id in new[] { 0, 7, 1000001, -42 })
            {
                string s = GARLERAUtilities.encryptID(id);
                // The encoded text is 8 characters plus 4 per character of the decimal id: 7 gives
                // 12, 1000001 gives 36, and -42 (three characters with the minus sign) gives 20.
                Assert.Equal(8 + 4 * id.ToString().Length, s.Length);
                Assert.Equal(id, GARLERAUtilities.decryptID(s));
            }
            // Text too short to be an encoded id decodes to -1.
            Assert.Equal(-1, GARLERAUtilities.decryptID("ab"));
            string letters = "Hello World, Mapping ABCDEFGHIJKLMNOPQRSTUVWXYZ abcdefghijklmnopqrstuvwxyz";
            Assert.Equal(letters, GARLERAUtilities.decryptString(GARLERAUtilities.encryptString(letters)));
        }

        [Fact]
        public void CleanersReplaceQuotes()
        {
            Assert.Equal("O`Brien", GARLERAUtilities.cleanSQL("O'Brien"));
            // Single quotes become backquotes, and the expected "b>" shows '<' dropped while '>'
            // is kept.
            Assert.Equal("O`Brien b>", GARLERAUtilities.cleanString("O'Brien <b>"));
            // Null input yields an empty string.
            Assert.Equal("", GARLERAUtilities.cleanString(null));
        }

        [Fact]
        public void TIntReadsAFieldOrGivesZero()
        {
            DataTable t = new DataTable();
            t.Columns.Add("n", typeof(string));
            // With no rows at all, tInt gives 0 instead of failing on the missing row.
            Assert.Equal(0, GARLERAUtilities.tInt(t, 0, "n"));
            t.Rows.Add("12");
            t.Rows.Add("x");
            Assert.Equal(12, GARLERAUtilities.tInt(t, 0, "n"));
            // A cell that does not parse as an integer also gives 0.
            Assert.Equal(0, GARLERAUtilities.tInt(t, 1, "n"));
        }

        [Fact]
        public void CreateLogAppendsAndRollsOverPastMaxSize()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "err.log");
            GARLERALogger l = new GARLERALogger();
            // The 100-byte limit lets the short entries share one file but forces a rollover once
            // the long entry is in.
            l.MaxLogSize = 100;
            l.CreateLog(log, "first");
            // the 24-hour clock, in the entry and in the rolled-over name
            string hour = DateTime.Now.ToString("yyyy/MM/dd;HH");
            Assert.StartsWith(hour, File.ReadAllText(log));
            l.CreateLog(log, "second");
            Assert.Contains("first", File.ReadAllText(log));
            Assert.Contains("second", File.ReadAllText(log));
            Assert.Single(Directory.GetFiles(dir));
            // This 60-character entry takes the file past 100 bytes, so the next write moves it
            // aside.
            l.CreateLog(log, new string('x', 60));
            l.CreateLog(log, "third");
            Assert.Equal(2, Directory.GetFiles(dir).Length);
            // The rolled-over name is the log name plus the date and hour, with '/' and ';' turned
            // into dots, then a further suffix.
            Assert.Single(Directory.GetFiles(dir, "err.log." + hour.Replace('/', '.').Replace(';', '.') + ".*"));
            // After rollover the live log starts fresh and holds only the newest entry.
            Assert.DoesNotContain("first", File.ReadAllText(log));
            Assert.Contains("third", File.ReadAllText(log));
            Directory.Delete(dir, true);
        }
    }
}
