/*
 * Builds fake card folders and synthetic .mpls byte arrays for the conversion tests. Make creates
 * PRIVATE/AVCHDL/BDMV with a PLAYLIST folder holding one 00000.mpls and a STREAM folder of text
 * files. Each stream file contains "data of " plus its name, so tests can tell which one arrived
 * where. Mpls lays out a header, one play item per clip, extension data with one PLEX entry, and
 * one 66-byte record per input row. Its optional parameters let a test break one part at a time.
 * All integers are big-endian (Int), and text is raw UTF-8 (Text).
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace AvchdRenamer.Tests
{
    /// <summary>
    /// テスト用のカード（PRIVATE/AVCHDL/BDMV）と、RenameFileが読む配置の.mplsファイルを作る
    /// </summary>
    public static class Card
    {
        /// <summary>
        /// root以下にカードを作り、BDMVフォルダを返す。streamsはSTREAMフォルダに置くファイル名
        /// </summary>
        public static string Make(string root, byte[] mpls, params string[] streams)
        {
            string bdmv = Path.Combine(root, "PRIVATE", "AVCHDL", "BDMV");
            Directory.CreateDirectory(Path.Combine(bdmv, "PLAYLIST"));
            Directory.CreateDirectory(Path.Combine(bdmv, "STREAM"));
            File.WriteAllBytes(Path.Combine(bdmv, "PLAYLIST", "00000.mpls"), mpls);
            foreach (string stream in streams)
            {
                File.WriteAllText(Path.Combine(bdmv, "STREAM", stream), "data of " + stream);
            }
            return bdmv;
        }

        /// <summary>
        /// records: {クリップ名, 名前, 撮影日時"yyyyMMddHHmmss"}。クリップ名がnullなら結合情報（0xFF/0xFF）
        /// </summary>
        public static byte[] Mpls(string[][] records, string typeIndicator = "MPLS0100", bool extensionData = true, string indicator = "PLEX")
        {
            // Linking rows get no play item, but they still get a record in the table.
            var clips = records.Where(r => r[0] != null).ToArray();
            // For TwoClips there are 2 clips, so extensionStart is 94, plex is 110, table is 190,
            // and the array is 190 + 66 × 3 = 388 bytes.
            int extensionStart = 50 + 22 * clips.Length;
            int plex = extensionStart + 16;
            int table = plex + 80;
            // The new array is zero-filled, so reserved fields and the playlist length at offset
            // 40 stay 0.
            byte[] b = new byte[table + 66 * records.Length];

            Text(b, 0, typeIndicator);
            // Offset 8 points at 40, where the playlist section starts: a 4-byte length, 2
            // reserved bytes, the item count at 46, 2 more reserved bytes, then the items from 50.
            Int(b, 8, 40, 4);
            Int(b, 16, extensionStart, 4);

            //プレイリスト：長さ、予約、プレイアイテム数、予約、プレイアイテム（長さ20）
            Int(b, 46, clips.Length, 2);
            for (int i = 0; i < clips.Length; i++)
            {
                // Each item takes 22 bytes: a 2-byte length of 20, a 5-character clip name at +2
                // and "M2TS" at +7.
                int item = 50 + 22 * i;
                Int(b, item, 20, 2);
                Text(b, item + 2, clips[i][0]);
                Text(b, item + 7, "M2TS");
            }

            //拡張データ：長さ、データのある場所（拡張データの先頭から）、エントリ数
            Int(b, extensionStart, extensionData ? b.Length - extensionStart - 4 : 0, 4);
            // The data starts 16 bytes after extensionStart, which is exactly plex. Byte +11 sets
            // the entry count to one.
            Int(b, extensionStart + 4, 16, 4);
            b[extensionStart + 11] = 1;
            Text(b, plex, indicator);
            // The record table's offset is stored relative to plex, and it is always 80.
            Int(b, plex + 8, table - plex, 4);

            //66バイトのレコード：長さ、数、予約8、種別、シーン番号、タイムゾーン、BCDの撮影日時、文字コード、名前
            for (int i = 0; i < records.Length; i++)
            {
                int record = table + 66 * i;
                // Every record, linking or not, carries the total record count at +4.
                Int(b, record + 4, records.Length, 2);
                if (records[i][0] == null)
                {
                    b[record + 14] = 0xFF;
                    b[record + 15] = 0xFF;
                    continue;
                }
                // Real records carry their row index at +15, so they never look like the 0xFF/0xFF
                // linking marker.
                b[record + 15] = (byte)i;
                for (int d = 0; d < 7; d++)
                {
                    // Each digit pair is parsed as hex to give BCD. For example, "20261214102030"
                    // becomes the bytes 20 26 12 14 10 20 30.
                    b[record + 17 + d] = Convert.ToByte(records[i][2].Substring(d * 2, 2), 16);
                }
                byte[] name = Encoding.UTF8.GetBytes(records[i][1]);
                // The name length is a single byte, and the name must fit in the 40 bytes left
                // after +26. A longer name makes CopyTo throw.
                b[record + 25] = (byte)name.Length;
                name.CopyTo(b, record + 26);
            }
            return b;
        }

        private static void Int(byte[] b, int pos, int value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                // The most significant byte is written first. For example, 0x0102 with size 2
                // gives 01 02, and bits above size bytes are dropped.
                b[pos + i] = (byte)(value >> (8 * (size - 1 - i)));
            }
        }

        private static void Text(byte[] b, int pos, string s)
        {
            // Only the UTF-8 bytes are written, with no length and no terminator.
            Encoding.UTF8.GetBytes(s).CopyTo(b, pos);
        }
    }
}
