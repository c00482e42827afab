/*
 * Checks how WADSManager keeps a profile in a file's "user.profile" alternate stream and in a
 * backup named the file's path plus ".profile", and how WOLELinkManager builds its WDocument from
 * either. The cases show the rules: a write that reaches the stream returns false and leaves the
 * file's content and write time alone, a write that falls back to the backup returns true, a
 * backup that isn't JSON is never replaced, and removal or empty text deletes both copies.
 */
using System;
using System.IO;
using weldaVo.IWInterfaces;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    public class ProfileTests : TempFolder
    {
        /// <summary>
        /// weldaVoLink matches no WDocument member, so it lands in AdditionalProperties and makes
        /// HasweldaVoLink true.
        /// </summary>
        const string Profile = "{\"id\":\"DB!12.3\",\"database\":\"DB\",\"docnum\":12,\"versionnumber\":3,\"weldaVoLink\":\"iwl:BrivaVo=DB!12.3\"}";

        [Fact]
        public void AlternateStream_WriteThenReadUnicodeLines()
        {
            string file = NewFile("memo.txt");
            // Non-ASCII letters, a symbol beyond the basic plane and both line-ending kinds must
            // come back unchanged.
            const string text = "{\"name\":\"Grüße\",\n\"note\":\"€ 𝄞\"}\r\nline 2";

            Assert.False(WADSManager.WriteAlternateStream(file, "user.profile", text));

            Assert.True(WADSManager.DefaultAlternateStreamExists(file, "user.profile"));
            Assert.Equal(text, WADSManager.ReadAlternateStream(file, "user.profile").ToString());
            Assert.False(File.Exists(file + ".profile"));
            Assert.Equal("content", File.ReadAllText(file));

            var written = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // A known write time set first shows that a second stream write leaves it as it was.
            File.SetLastWriteTimeUtc(file, written);
            Assert.False(WADSManager.WriteAlternateStream(file, "user.profile", text));
            Assert.Equal(written, File.GetLastWriteTimeUtc(file));
        }

        [Fact]
        public void AlternateStream_FallsBackToBackupWhenStreamCannotBeWritten()
        {
            string file = NewFile("memo.txt");
            // A directory at the stream's path makes the stream write fail, so the text goes to
            // the backup.
            Directory.CreateDirectory(file + ":user.profile");

            Assert.True(WADSManager.WriteAlternateStream(file, "user.profile", Profile));

            Assert.Equal(Profile, WADSManager.ReadBackupProfile(file, "user.profile").ToString());
            // With false as the fourth argument the call returns false.
            Assert.False(WADSManager.WriteAlternateStream(file, "user.profile", Profile, false));

            File.WriteAllText(file + ".profile", "profile_id=1");
            // A non-JSON backup makes the write report false and is left as it was.
            Assert.False(WADSManager.WriteAlternateStream(file, "user.profile", Profile));
            Assert.Equal("profile_id=1", File.ReadAllText(file + ".profile"));
        }

        [Fact]
        public void AlternateStream_RemoveAndEmptyTextDeleteStreamAndBackup()
        {
            string file = NewFile("memo.txt");
            WADSManager.WriteBackupProfile(file, "user.profile", "{\"a\":1}");
            WADSManager.WriteAlternateStream(file, "user.profile", Profile);
            // Writing the stream also overwrote the existing JSON backup.
            Assert.Equal(Profile, File.ReadAllText(file + ".profile"));

            WADSManager.RemoveAlternateStream(file, "user.profile");
            Assert.False(WADSManager.DefaultAlternateStreamExists(file, "user.profile"));
            Assert.False(File.Exists(file + ".profile"));

            WADSManager.WriteAlternateStream(file, "user.profile", Profile);
            WADSManager.WriteBackupProfile(file, "user.profile", Profile);
            Assert.False(WADSManager.WriteAlternateStream(file, "user.profile", ""));
            Assert.False(WADSManager.DefaultAlternateStreamExists(file, "user.profile"));
            Assert.False(File.Exists(file + ".profile"));
            Assert.Equal("", WADSManager.ReadAlternateStream(file, "user.profile").ToString());
        }

        [Fact]
        public void LinkManager_TakesDocumentFromProfileStream()
        {
            string file = NewFile("memo.txt");
            WADSManager.WriteAlternateStream(file, "user.profile", Profile);

            IWDocument doc = new WOLELinkManager(file).WDocument;

            Assert.Equal(new object[] { file, "DB!12.3", 12L }, new object[] { doc.FilePath, doc.ID, doc.DocNum });
            Assert.True(doc.HasweldaVoLink);
        }

        [Fact]
        public void WriteBackupProfile_CreatesBackupBesideFile()
        {
            string file = NewFile("memo.txt");

            Assert.Equal(file + ".profile", WADSManager.GetWritableAltStreamName(file, "user.profile"));
            // The true flag only replaces a backup that exists: here there is none, so false comes
            // back, and the plain call then creates it.
            Assert.False(WADSManager.WriteBackupProfile(file, "user.profile", Profile, true));
            Assert.True(WADSManager.WriteBackupProfile(file, "user.profile", Profile));
            Assert.Equal(Profile, File.ReadAllText(file + ".profile"));
            Assert.Equal(Profile, WADSManager.ReadBackupProfile(file, "user.profile").ToString());
        }

        [Fact]
        public void WriteBackupProfile_ReplacesOnlyJsonBackup()
        {
            string file = NewFile("memo.txt");
            WADSManager.WriteBackupProfile(file, "user.profile", "{\"a\":1}");
            Assert.True(WADSManager.WriteBackupProfile(file, "user.profile", "{\"a\":2}", true));
            Assert.Equal("{\"a\":2}", File.ReadAllText(file + ".profile"));

            File.WriteAllText(file + ".profile", "profile_id=1");
            // A backup that isn't JSON is kept and the call reports false.
            Assert.False(WADSManager.WriteBackupProfile(file, "user.profile", "{\"a\":3}"));
            Assert.Equal("profile_id=1", File.ReadAllText(file + ".profile"));
        }

        [Fact]
        public void LinkManager_TakesDocumentFromBackupProfile()
        {
            string file = NewFile("memo.txt");
            WADSManager.WriteBackupProfile(file, "user.profile", Profile);

            // Json.NET matches names without regard to case, so docnum and versionnumber fill
            // DocNum and VersionNumber.
            IWDocument doc = new WOLELinkManager(file).WDocument;

            Assert.Equal(file, doc.FilePath);
            Assert.Equal("DB", doc.Database);
            Assert.Equal(12, doc.DocNum);
            Assert.Equal(3, doc.VersionNumber);
            Assert.True(doc.HasweldaVoLink);
            Assert.Equal("iwl:BrivaVo=DB!12.3", doc.AdditionalProperties.ItemByName("weldaVoLink").Value);
        }

        [Fact]
        public void LinkManager_WithoutProfileGivesPlainDocument()
        {
            string file = NewFile("memo.txt");
            // A backup that isn't JSON still gives a document with FilePath set and no link.
            File.WriteAllText(file + ".profile", "not json");

            IWDocument doc = new WOLELinkManager(file).WDocument;

            Assert.Equal(file, doc.FilePath);
            Assert.False(doc.HasweldaVoLink);
        }
    }
}
