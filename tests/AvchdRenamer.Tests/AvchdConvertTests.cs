/*
 * Runs AvchdConvert end to end on throwaway card folders and checks its results. Each test builds
 * a card with Card.Make and Card.Mpls, calls RenameFolder, and then inspects the output folder,
 * file times, the source STREAM folder and the ErrorMessageList and NormalMessageList. xUnit
 * creates a new instance for every test, so the constructor gives each test its own empty root and
 * out folders and Dispose removes them. TwoClips puts a linking record (null clip name) between
 * two real clips, so the conversion must skip it and write no file for it.
 */
using System;
using System.IO;
using System.Linq;
using WpfApplication1;
using Xunit;

namespace AvchdRenamer.Tests
{
    public class AvchdConvertTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) keeps each test's root separate, so
        /// tests running in parallel never share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "avchd-" + Guid.NewGuid().ToString("N"));
        private readonly string outDir;

        // 2クリップの間に結合情報があるプレイリスト
        private static readonly string[][] TwoClips =
        {
            new[] { "00001", "Birthday", "20261214102030" },
            new string[] { null },
            new[] { "00002", "Park", "20261215081500" },
        };

        public AvchdConvertTests()
        {
            outDir = Path.Combine(root, "out");
            Directory.CreateDirectory(outDir);
        }

        public void Dispose()
        {
            // The recursive delete removes the cards and the output together.
            Directory.Delete(root, true);
        }

        // Window1と同じ設定で変換する
        private AvchdConvert Renamer(bool isCopy, string dateFormat = "yyyy-MM-dd HH-mm-ss")
        {
            return new AvchdConvert { DestDir = outDir, IsCopy = isCopy, DateFormat = dateFormat };
        }

        [Fact]
        public void CopyRenamesEachClipByRecordingDateAndSkipsLinkingRecord()
        {
            // Card.Make returns the BDMV path, but RenameFolder is given the card root, so it has
            // to find BDMV on its own.
            string bdmv = Card.Make(Path.Combine(root, "card"), Card.Mpls(TwoClips), "00001.m2ts", "00002.m2ts");
            AvchdConvert renamer = Renamer(true);

            Assert.True(renamer.RenameFolder(Path.Combine(root, "card")));

            Assert.Empty(renamer.ErrorMessageList);
            string first = Path.Combine(outDir, "2026-12-14 10-20-30 - Birthday.m2ts");
            string second = Path.Combine(outDir, "2026-12-15 08-15-00 - Park.m2ts");
            // Each name is the recording date in DateFormat, then " - ", then the record name. For
            // example, 20261214102030 with "yyyy-MM-dd HH-mm-ss" becomes "2026-12-14 10-20-30 -
            // Birthday.m2ts". Exactly two files means the linking record produced nothing.
            Assert.Equal(new[] { first, second }, Directory.GetFiles(outDir).OrderBy(f => f));
            // The output's last write time must equal the recording date taken from the playlist.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 20, 30), File.GetLastWriteTime(first));
            Assert.Equal(new DateTime(2026, 12, 15, 8, 15, 0), File.GetLastWriteTime(second));
            // Copy mode must leave both sources in STREAM.
            Assert.True(File.Exists(Path.Combine(bdmv, "STREAM", "00001.m2ts")));
            Assert.True(File.Exists(Path.Combine(bdmv, "STREAM", "00002.m2ts")));
        }

        [Fact]
        public void MoveTakesTheSourceAway()
        {
            string bdmv = Card.Make(Path.Combine(root, "card"), Card.Mpls(TwoClips), "00001.m2ts", "00002.m2ts");

            Assert.True(Renamer(false).RenameFolder(Path.Combine(root, "card")));

            Assert.Empty(Directory.GetFiles(Path.Combine(bdmv, "STREAM")));
            // The content "data of 00002.m2ts" written by Card.Make proves that the same data
            // arrived under the new name.
            Assert.Equal("data of 00002.m2ts", File.ReadAllText(Path.Combine(outDir, "2026-12-15 08-15-00 - Park.m2ts")));
        }

        [Fact]
        public void StartsFromCardRootPrivateOrBdmvFolder()
        {
            // An empty string makes Path.Combine return the card root itself, so the three starts
            // are the root, PRIVATE and BDMV.
            string[] starts = { "", "PRIVATE", Path.Combine("PRIVATE", "AVCHDL", "BDMV") };
            for (int i = 0; i < starts.Length; i++)
            {
                string card = Path.Combine(root, "card" + i);
                Card.Make(card, Card.Mpls(new[] { new[] { "00001", "Clip" + i, "20261214102030" } }), "00001.m2ts");

                Assert.True(Renamer(true).RenameFolder(Path.Combine(card, starts[i])));
                Assert.True(File.Exists(Path.Combine(outDir, "2026-12-14 10-20-30 - Clip" + i + ".m2ts")));
            }

            // outDir holds no card tree, and noPlaylist has BDMV but no PLAYLIST folder, so both
            // runs must return false.
            Assert.False(Renamer(true).RenameFolder(outDir));
            string noPlaylist = Path.Combine(root, "noplaylist", "PRIVATE", "AVCHDL", "BDMV");
            Directory.CreateDirectory(noPlaylist);
            Assert.False(Renamer(true).RenameFolder(noPlaylist));
        }

        [Fact]
        public void EachBrokenPlaylistOrClipGivesOneErrorAndNoFile()
        {
            string[][] clip = { new[] { "00001", "Clip", "20261214102030" } };
            string[][] outside = { new[] { "00001", "/../../escape", "20261214102030" } };
            // The five cases are a wrong type indicator, an extension data length of zero, a wrong
            // PLEX indicator, a clip 00009 that has no stream, and a name that climbs out of the
            // output folder.
            byte[][] playlists =
            {
                Card.Mpls(clip, typeIndicator: "XXXX0100"),
                Card.Mpls(clip, extensionData: false),
                Card.Mpls(clip, indicator: "XXXX"),
                Card.Mpls(new[] { new[] { "00009", "Clip", "20261214102030" } }),
                Card.Mpls(outside),
            };
            for (int i = 0; i < playlists.Length; i++)
            {
                string card = Path.Combine(root, "card" + i);
                Card.Make(card, playlists[i], "00001.m2ts");
                AvchdConvert renamer = Renamer(true);

                // The return value is ignored here, because the test judges only the errors and
                // the output folder.
                renamer.RenameFolder(card);

                Assert.Single(renamer.ErrorMessageList);
                Assert.Empty(Directory.GetFileSystemEntries(outDir));
            }
            // Joined as it stands, out/"2026-12-14 10-20-30 - /../../escape.m2ts" would resolve to
            // root/escape.m2ts, so that file must not exist.
            Assert.False(File.Exists(Path.Combine(root, "escape.m2ts")));
        }

        [Fact]
        public void ExistingOutputFileIsLeftAsItIs()
        {
            string bdmv = Card.Make(Path.Combine(root, "card"), Card.Mpls(TwoClips), "00001.m2ts", "00002.m2ts");
            string existing = Path.Combine(outDir, "2026-12-14 10-20-30 - Birthday.m2ts");
            File.WriteAllText(existing, "old");

            // This is a move, so if the clip had been processed its source would have gone. The
            // test asserts that the source is still there.
            Renamer(false).RenameFolder(Path.Combine(root, "card"));

            Assert.Equal("old", File.ReadAllText(existing));
            Assert.True(File.Exists(Path.Combine(bdmv, "STREAM", "00001.m2ts")));
        }

        [Fact]
        public void OneRenamerKeepsTheMessagesOfEveryCard()
        {
            // card1 lacks 00002.m2ts, and card2 has a bad PLEX indicator. Both are read by the
            // same renamer, so the messages accumulate in that order.
            Card.Make(Path.Combine(root, "card1"), Card.Mpls(TwoClips), "00001.m2ts");
            Card.Make(Path.Combine(root, "card2"), Card.Mpls(TwoClips, indicator: "XXXX"), "00001.m2ts", "00002.m2ts");
            AvchdConvert renamer = Renamer(true);

            renamer.RenameFolder(Path.Combine(root, "card1", "PRIVATE"));
            renamer.RenameFolder(Path.Combine(root, "card2", "PRIVATE"));

            Assert.Equal(2, renamer.ErrorMessageList.Count);
            Assert.Contains("00002.m2ts", renamer.ErrorMessageList[0]);
            Assert.Contains("card2", renamer.ErrorMessageList[1]);
            // Assert.Single returns the only normal message, which must come from card1's Birthday
            // clip.
            Assert.Contains("Birthday.m2ts", Assert.Single(renamer.NormalMessageList));
        }

        [Fact]
        public void EmptyDateFormatGivesClipNameOnly()
        {
            Card.Make(Path.Combine(root, "card"), Card.Mpls(TwoClips), "00001.m2ts", "00002.m2ts");

            // An empty DateFormat leaves out both the date and the " - " separator.
            Renamer(true, "").RenameFolder(Path.Combine(root, "card"));

            Assert.True(File.Exists(Path.Combine(outDir, "Birthday.m2ts")));
        }
    }
}
