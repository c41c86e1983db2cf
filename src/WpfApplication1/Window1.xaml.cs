/*
 * The window fills its controls from saved settings and, on the run button, checks both folders
 * and the date pattern, saves settings, then hands the input folder to AvchdConvert, trying each
 * subfolder's PRIVATE folder if the folder itself is not an AVCHD tree. AvchdConvert steps from
 * PRIVATE to BDMV, parses every playlist file with a big-endian MyBinaryReader to pair each clip
 * file with a recording date and name, then copies or moves each clip from STREAM into the output
 * folder under a name built from them. Successes and failures accumulate in two message lists that
 * the window joins into one message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using Path = System.IO.Path;

namespace WpfApplication1
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            // The controls exist only after InitializeComponent, so settings are loaded after it.
            InitializeComponent();
            // Without a saved file the folder boxes get null and the date box gets the default
            // pattern.
            Settings.LoadFromXmlFile();
            inTB.Text = Settings.Instance.InDir;
            outTB.Text = Settings.Instance.OutDir;
            copyCheckBox.IsChecked = Settings.Instance.IsCopy;
            dateFormatCB.Text = Settings.Instance.DateFormat;
        }

        /// <summary>
        /// Nothing is saved or touched on disk unless both folders exist and the date pattern
        /// formats without error.
        /// </summary>
        private void button1_Click_2(object sender, RoutedEventArgs e)
        {
            //ストアの存在チェック
            if (!Directory.Exists(inTB.Text))
            {
                MessageBox.Show("入力フォルダがありません。");
                return;
            }
            if (!Directory.Exists(outTB.Text))
            {
                MessageBox.Show("出力フォルダがありません。");
                return;
            }

            //日付形式のチェック
            try
            {
                // An invalid custom pattern makes ToString throw FormatException, rejecting it
                // before any file is moved; the formatted text itself is discarded.
                DateTime.Now.ToString(dateFormatCB.Text);
            }
            catch(Exception ex)
            {
                MessageBox.Show("日付フォーマットの形式が正しくありません。");
                return;
            }

            // Settings are stored only after all checks pass, so the config file never holds a
            // rejected entry.
            Settings.Instance.InDir = inTB.Text;
            Settings.Instance.OutDir = outTB.Text;
            Settings.Instance.IsCopy = copyCheckBox.IsChecked.Value;
            Settings.Instance.DateFormat = dateFormatCB.Text;
            Settings.SaveToXmlFile();

            // One converter serves every folder tried in this click, so its message lists gather
            // results from all of them.
            AvchdConvert renamer = new AvchdConvert();
            renamer.DestDir = outTB.Text;
            renamer.IsCopy = copyCheckBox.IsChecked.Value;
            renamer.DateFormat = dateFormatCB.Text;

            string outMsg = "";
            string dir = inTB.Text;

            // True means a BDMV folder with a PLAYLIST folder was found, even if individual clips
            // then failed; such failures show only in ErrorMessageList.
            if (renamer.RenameFolder(dir))
            {
                outMsg = "1フォルダの変換：成功しました。";
            }
            else
            {
                bool flgSomeTrue = false;
                bool flgSomeFalse = false;

                // Only direct children are searched, e.g. input\CARD1\PRIVATE; deeper nesting is
                // not reached.
                string[] dirs = Directory.GetDirectories(dir);

                foreach (string dirName in dirs)
                {
                    string path = Path.Combine(dirName, "PRIVATE");
                    if (Directory.Exists(path))
                    {
                        if (renamer.RenameFolder(path))
                        {
                            flgSomeTrue = true;
                        }
                        else
                        {
                            flgSomeFalse = true;
                        }
                    }
                }

                // With subfolders A (converted) and B (no PLAYLIST), both flags are set and the
                // partial-failure message is chosen; if no subfolder succeeded, the not-detected
                // message wins even when some failed.
                if (!flgSomeTrue)
                {
                    outMsg = "AVCHDのフォルダが検知できませんでした。";
                }
                else if (flgSomeFalse)
                {
                    outMsg = "複数フォルダの変換：変換しましたが一部フォルダで失敗しました。";
                }
                else
                {
                    outMsg = "複数フォルダの変換：成功しました。";
                }
            }

            // Errors are listed before processed files, one per line.
            outMsg += "\r\n";

            //エラーメッセージ
            foreach (string msg in renamer.ErrorMessageList)
            {
                outMsg += msg + "\r\n";
            }

            //処理内容
            foreach (string msg in renamer.NormalMessageList)
            {
                outMsg += msg + "\r\n";
            }

            MessageBox.Show(outMsg);
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // The text box changes only when the user confirms the folder picker with OK.
            System.Windows.Forms.FolderBrowserDialog fsd = new System.Windows.Forms.FolderBrowserDialog();
            if (fsd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                inTB.Text = fsd.SelectedPath;
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fsd = new System.Windows.Forms.FolderBrowserDialog();
            if (fsd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                outTB.Text = fsd.SelectedPath;
            }
        }
    }

    /// <summary>
    /// Set DestDir, IsCopy and DateFormat before calling RenameFolder; the message lists are never
    /// cleared, so they grow across calls on one instance.
    /// </summary>
    public class AvchdConvert
    {
        public List<string> NormalMessageList = new List<string>();
        public List<string> ErrorMessageList = new List<string>();

        public string DestDir;          // 出力先ルートディレクトリ
        public bool IsCopy;             // ファイルをコピーして変換する
        public string DateFormat;       // 変換後のファイル日付形式

        /// <summary>
        /// Splits on the platform separator and returns the last piece, so a trailing separator,
        /// e.g. "E:\PRIVATE\", yields an empty string.
        /// </summary>
        private string GetDirectoryName(string dir)
        {
            string[] dirTmp = dir.Split(Path.DirectorySeparatorChar);
            return dirTmp[dirTmp.Length - 1];
        }

        /// <summary>
        /// 指定ディレクトリ以下の全MPLSファイルを変換する
        /// </summary>
        /// <param name="dir">AVCHDフォルダのPRIVATEフォルダまたはPRIVATEフォルダの親フォルダ</param>
        public bool RenameFolder(string dir)
        {
            //親フォルダが渡された場合、PRIVATEフォルダに切り替える
            if (Directory.Exists(Path.Combine(dir, "PRIVATE")))
            {
                // The path is advanced one level at a time, so the parent of PRIVATE, PRIVATE,
                // AVCHDL or BDMV itself all end at BDMV, e.g. E:\ becomes E:\PRIVATE\AVCHDL\BDMV.
                dir = Path.Combine(dir, "PRIVATE");
            }

            //変換対象のフォルダ以下にBDMVフォルダがありそう
            string dirtmp = GetDirectoryName(dir);
            // Comparisons are case-sensitive, so a folder spelled differently is not stepped into.
            if (dirtmp == "PRIVATE")
            {
                dir = Path.Combine(dir, "AVCHDL");
            }
            dirtmp = GetDirectoryName(dir);
            if (dirtmp == "AVCHDL")
            {
                dir = Path.Combine(dir, "BDMV");
            }

            //BDMVフォルダが基準になります。
            dirtmp = GetDirectoryName(dir);
            // Any other last segment, including the empty one from a trailing separator, rejects
            // the folder.
            if (dirtmp != "BDMV")
            {
                return false;
            }

            if (Directory.Exists(Path.Combine(dir, "PLAYLIST")))
            {
                //PLAYLISTフォルダ
                string playlistDir = Path.Combine(dir, "PLAYLIST");
                //変換対象のファイル一覧：.mplsファイルを取得する
                string[] mplsFileList = Directory.GetFiles(playlistDir);

                //STREAMフォルダ
                string streamDir = Path.Combine(dir, "STREAM");

                // Every file in PLAYLIST is tried; files without a valid header are reported by
                // RenameFile and skipped. STREAM is not checked here, so missing clips are
                // reported per file.
                foreach (string mplsFile in mplsFileList)
                {
                    RenameFile(mplsFile, streamDir);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// .mplsファイルの変換
        /// </summary>
        /// <param name="mplsFile">.mplsファイル</param>
        /// <param name="streamDir">.m2tsファイルが存在するフォルダ</param>
        public void RenameFile(string mplsFile, string streamDir)
        {
            // Parses the header, then the play item list, then the extension data that carries
            // recording dates and names, and only afterwards renames the clips; play items and
            // metadata entries are paired purely by order.
            Console.WriteLine("mplsFile=" + mplsFile);

            //確度は不明だが良いプレイリスト一覧
            List<PlayItem> playItemList = new List<PlayItem>();

            // ファイル読込
            using (var bin = new MyBinaryReader(File.Open(mplsFile, FileMode.Open, FileAccess.Read)))
            {
                // Multi-byte fields here are big-endian, so the reader reverses bytes on
                // little-endian machines.
                bin.Endian = Endian.Big;

                //MPLSファイルかチェック
                var typeIndicator = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(8));
                Console.WriteLine("typeIndicator=" + typeIndicator);
                // Only these two 8-byte type indicators are accepted; any other file is reported
                // and none of its clips are touched.
                if (typeIndicator != "MPLS0100" && typeIndicator != "MPLS0200")
                {
                    ErrorMessageList.Add("mplsファイルと認識できませんでした。file=" + mplsFile);
                    return;
                }

                //プレイリスト開始アドレス（playListStartAddress）
                var playListStartAddress = bin.ReadInt32();
                Console.WriteLine("playListStartAddress=" + playListStartAddress);

                //プレイリストマーク開始アドレス（playListMarkStartAddress）
                var playListMarkStartAddress = bin.ReadInt32();
                Console.WriteLine("playListMarkStartAddress=" + playListMarkStartAddress);

                //拡張データ開始アドレス（extensionDataStartAddress）
                var extensionDataStartAddress = bin.ReadInt32();
                // All three header values are absolute offsets from the start of the file and are
                // used to seek rather than read on.
                Console.WriteLine("extensionDataStartAddress=" + extensionDataStartAddress);

                // miscFlags 省略
                //playListStartAddressの部分まで磁気ヘッドを移動
                bin.BaseStream.Position = playListStartAddress;
                {
                    //プレイリスト情報の長さ（playListLength）
                    var playListLength = bin.ReadInt32();
                    // The length is only logged; the item count bounds the loop.
                    Console.WriteLine("playListLength=" + playListLength);

                    //予約領域
                    bin.BaseStream.Position += 2;

                    //プレイアイテムの数（playItemCount）
                    var playItemCount = bin.ReadInt16();
                    Console.WriteLine("playItemCount=" + playItemCount);

                    //予約領域
                    bin.BaseStream.Position += 2;

                    //プレイリストの数分処理を繰り返す
                    for (var i = 0; i < playItemCount; i++) {
                        //ハンドルの位置を記録
                        var lastPosition = bin.BaseStream.Position;
                        // Each item's start is kept so the reader can jump to the next item no
                        // matter how many of its bytes were parsed.
                        Console.WriteLine("lastPosition=" + Convert.ToString(lastPosition, 16));

                        //プレイアイテムの長さ（playItemLength）
                        var playItemLength = bin.ReadInt16();
                        // The 16-bit length excludes its own two bytes, e.g. an item at 0x3A with
                        // length 82 means the next starts at 0x3A + 82 + 2 = 0x8E.
                        Console.WriteLine("playItemLength=" + playItemLength);

                        //インポイントアウトポイントに、どのファイルが紐づいているか取得する
                        var clipInformationFileName = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(5));
                        Console.WriteLine("clipInformationFileName=" + clipInformationFileName);
                        var clipCodecIdentifier = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(4));
                        Console.WriteLine("clipCodecIdentifier=" + clipCodecIdentifier);

                        //予約領域
                        bin.BaseStream.Position += 3;

                        //インポイント・アウトポイントは一応保存だけしておく
                        var inTime = bin.ReadInt32();
                        // In and out times are stored but never used for naming.
                        Console.WriteLine("inTime=" + inTime);
                        var outTime = bin.ReadInt32();
                        Console.WriteLine("outTime=" + outTime);

                        //ハンドルを次のデータへ移動
                        bin.BaseStream.Position = lastPosition + playItemLength + 2;

                        // The 5-byte clip name and 4-byte codec tag are joined and lowered, e.g.
                        // "00001" and "M2TS" give "00001.m2ts", the file looked up in STREAM.
                        playItemList.Add(new PlayItem
                        {
                            FileName = (clipInformationFileName + "." + clipCodecIdentifier).ToLower(),
                            InTime = inTime,
                            OutTime = outTime,
                        });
                    }
                }

                //拡張データ（extensionDataStartAddress）
                //extensionDataStartAddressの部分まで磁気ヘッドを移動
                bin.BaseStream.Position = extensionDataStartAddress;
                {
                    //拡張データの長さ
                    var extensionDataLength = bin.ReadInt32();
                    Console.WriteLine("extensionDataLength=" + extensionDataLength);

                    //拡張データがない場合もあるらしい
                    if (extensionDataLength == 0)
                    {
                        // Returning here leaves every clip of this playlist untouched even though
                        // its play items were read.
                        ErrorMessageList.Add("extensionDataがありませんでした。file=" + mplsFile);
                        return;
                    }


                    //データのある場所
                    var dataBlockStartAddress = bin.ReadInt32();
                    // This offset is relative to extensionDataStartAddress and is combined with it
                    // below.
                    Console.WriteLine("dataBlockStartAddress=" + dataBlockStartAddress);

                    //拡張データ領域
                    bin.BaseStream.Position = extensionDataStartAddress + 11;
                    // The entry count and the identifiers after it are only logged; the data block
                    // offset read above is used whatever they hold.
                    var dataEntriesCount = bin.ReadByte();
                    Console.WriteLine("dataEntriesCount=" + dataEntriesCount);

                    //avchd識別子（avchdId）
                    var avchdId = bin.ReadInt16();
                    Console.WriteLine("avchdId=" + avchdId);

                    //バージョン識別子（versionId）
                    var versionId = bin.ReadInt16();
                    Console.WriteLine("versionId=" + versionId);

                    // e.g. extension data at 0x200 with a block offset of 0x30 puts the expected
                    // "PLEX" tag at 0x230.
                    var indexExtensionDataAddressAbs = extensionDataStartAddress + dataBlockStartAddress;
                    Console.WriteLine("indexExtensionDataAddressAbs=" + indexExtensionDataAddressAbs);
                    bin.BaseStream.Position = indexExtensionDataAddressAbs;
                    var indexExtensionDataIndicator = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(4));
                    Console.WriteLine("indexExtensionDataIndicator=" + indexExtensionDataIndicator);
                    // Without this tag there are no recording dates, so the playlist is reported
                    // and its clips are left as they are.
                    if (indexExtensionDataIndicator != "PLEX")
                    {
                        ErrorMessageList.Add("撮影日時データがありませんでした。file=" + mplsFile);
                        return;
                    }

                    //予約領域
                    bin.BaseStream.Position += 4;

                    //avchdIndList一覧のある位置
                    var tableOfPlayListsStartAddress = bin.ReadInt32();
                    Console.WriteLine("tableOfPlayListsStartAddress=" + tableOfPlayListsStartAddress);
                    // The table offset is relative to the start of the PLEX block.
                    var avchdIndListAddressStart = indexExtensionDataAddressAbs + tableOfPlayListsStartAddress;
                    Console.WriteLine("tableOfPlayListsStartAddressAbs=" + avchdIndListAddressStart);
                    bin.BaseStream.Position = avchdIndListAddressStart;

                    //「avchdInd」リストの繰り返し
                    var avchdIndCount = 1;
                    // Counts entries that fill a play item, so the n-th entry not marked 255/255
                    // updates playItemList[n-1]; more such entries than play items throws
                    // ArgumentOutOfRangeException.
                    var playItemCounter = 0;
                    byte timeZone_tmp;
                    string recordTimeAndDate;
                    byte avchdCharacterSet;
                    byte avchdNameLength;
                    string avchdName;
                    // The bound starts at 1 so the first entry can be read, then becomes that
                    // entry's scene count, e.g. 3 gives entries 0, 1 and 2.
                    for (var avchdIndNo = 0; avchdIndNo < avchdIndCount; avchdIndNo++) {
                        Console.WriteLine("bin.BaseStream.Position=" + Convert.ToString(bin.BaseStream.Position, 16));
                        // Each entry occupies 66 bytes from this start, so the reader returns to
                        // start + 66 whatever the name length was.
                        var addrAvchdIndNo = bin.BaseStream.Position;

                        var sceneTotalLenTmp = bin.ReadInt32();
                        Console.WriteLine("sceneTotalLenTmp=" + sceneTotalLenTmp);

                        var sceneCountTmp = bin.ReadInt16();
                        Console.WriteLine("sceneCountTmp=" + sceneCountTmp);

                        // Counts carried by later entries are ignored.
                        if (avchdIndNo == 0)
                        {
                            avchdIndCount = sceneCountTmp;
                        }

                        //予約領域
                        bin.BaseStream.Position += 8;

                        var x30 = bin.ReadByte();
                        var sceneNo = bin.ReadByte();
                        Console.WriteLine("nanikasiranodata=" + x30);
                        Console.WriteLine("sceneNo=" + sceneNo);

                        timeZone_tmp = bin.ReadByte();
                        // Consumes seven bytes, one per date and time part.
                        recordTimeAndDate = GetRecordTimeAndDate(bin);
                        Console.WriteLine("recordTimeAndDate=" + recordTimeAndDate);
                        avchdCharacterSet = bin.ReadByte();
                        Console.WriteLine("avchdCharacterSet=" + avchdCharacterSet);
                        avchdNameLength = bin.ReadByte();
                        Console.WriteLine("avchdNameLength=" + avchdNameLength);

                        Console.WriteLine("bin.BaseStream.Position=" + Convert.ToString(bin.BaseStream.Position, 16));
                        // The name is decoded as UTF-8 whatever the character set byte says.
                        avchdName = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(avchdNameLength));
                        Console.WriteLine("avchdName=" + avchdName);
                        Console.WriteLine("bin.BaseStream.Position=" + Convert.ToString(bin.BaseStream.Position, 16));

                        //結合情報のため、削除する

                        if (!(x30 == 255 && sceneNo == 255))
                        {
                            playItemCounter++;
                            // PlayItem is a class, so setting properties here updates the item
                            // held in the list.
                            var tmpPlayItem = playItemList[playItemCounter - 1];
                            tmpPlayItem.TimeZone = timeZone_tmp;
                            try
                            {
                                // DateTime.Parse reads text such as "2012/03/04 05:06:07" using
                                // the current culture.
                                tmpPlayItem.RecordDateTime = DateTime.Parse(recordTimeAndDate);
                            }
                            catch(Exception ex){
                                // An unparsable date falls back to 1 January 2000, so the clip is
                                // still renamed and its timestamps set to that day.
                                tmpPlayItem.RecordDateTime = DateTime.Parse("2000/1/1");
                            }
                            tmpPlayItem.CharacterSet = avchdCharacterSet;
                            tmpPlayItem.Name = avchdName;
                        }

                        bin.BaseStream.Position = addrAvchdIndNo + 66;
                    }

                    //リストメーカーリスト
                    bin.BaseStream.Position = indexExtensionDataAddressAbs + 16 + 24;

                    //uiAppInfoAvchdLength	UInt32	書込情報の長さ（UI_AppInfoAVCHDLength）
                    var uiAppInfoAvchdLength = bin.ReadInt32();
                    Console.WriteLine("uiAppInfoAvchdLength=" + uiAppInfoAvchdLength);

                    //makerId	UInt16	メーカーID（MakerID）
                    var makerId = bin.ReadInt16();
                    Console.WriteLine("makerId=" + makerId);

                    //makerModelCode	UInt16	メーカーモデルコード（MakerModelCode）
                    var makerModelCode = bin.ReadInt16();
                    Console.WriteLine("makerModelCode=" + makerModelCode);

                    var addr0x2F01 = bin.ReadBytes(2);

                    bin.BaseStream.Position += 4;
                    timeZone_tmp = bin.ReadByte();
                    Console.WriteLine("timeZone=" + timeZone_tmp);

                    recordTimeAndDate = GetRecordTimeAndDate(bin);
                    Console.WriteLine("recordTimeAndDate=" + recordTimeAndDate);
                    bin.BaseStream.Position += 1;

                    avchdCharacterSet = bin.ReadByte();
                    Console.WriteLine("avchdCharacterSet=" + avchdCharacterSet);
                    avchdNameLength = bin.ReadByte();
                    Console.WriteLine("avchdNameLength=" + avchdNameLength);

                    avchdName = System.Text.Encoding.UTF8.GetString(bin.ReadBytes(avchdNameLength));
                    Console.WriteLine("avchdName=" + avchdName);
                }
            }

            // Renaming starts after the reader is disposed. Play items never matched by an entry
            // keep the default date and a null name.
            foreach (PlayItem playItem in playItemList)
            {
                string fromFile = Path.Combine(streamDir, playItem.FileName);
                //output
                string toFile;
                // An empty format names the clip after the scene only, e.g. "Trip.m2ts"; the
                // default format gives e.g. "2012-03-04 05-06-07 - Trip.m2ts".
                if (DateFormat == "")
                {
                    toFile = Path.Combine(DestDir,
                        playItem.Name + Path.GetExtension(playItem.FileName));
                }
                else
                {
                    toFile = Path.Combine(DestDir,
                        playItem.RecordDateTime.ToString(DateFormat) + " - " + playItem.Name + Path.GetExtension(playItem.FileName));
                }

                Console.WriteLine("ori m2ts file=" + fromFile);
                Console.WriteLine("new m2ts file=" + toFile);
                Console.WriteLine("");

                //ファイルチェック
                if(!IsInsideDirectory(streamDir, fromFile) || !File.Exists(fromFile))
                {
                    // The source must resolve inside STREAM and exist, and the target inside
                    // DestDir, so a name containing separators or ".." that leads elsewhere is
                    // reported instead of written.
                    ErrorMessageList.Add("映像データが見つかりませんでした。file=" + fromFile);
                }
                else if (!IsInsideDirectory(DestDir, toFile))
                {
                    ErrorMessageList.Add("出力先が出力フォルダの外になります。file=" + toFile);
                }
                else if (!File.Exists(toFile))
                {
                    // An existing target is skipped without any message, so a second run neither
                    // overwrites nor duplicates.
                    if (IsCopy)
                    {
                        File.Copy(fromFile, toFile);
                    }
                    else
                    {
                        File.Move(fromFile, toFile);
                    }
                    // Both copied and moved files get the recording time as creation and write
                    // time.
                    File.SetCreationTime(toFile, playItem.RecordDateTime);
                    File.SetLastWriteTime(toFile, playItem.RecordDateTime);
                    NormalMessageList.Add("映像データを変換しました。file=" + toFile);
                }
            }
        }

        /// <summary>
        /// 撮影日時を返す
        /// </summary>
        /// <param name="bin">撮影日時の位置に磁気ヘッドを移動したreader</param>
        /// <returns></returns>
        private string GetRecordTimeAndDate(MyBinaryReader bin)
        {
            //撮影日時
            return Convert16TimeTo10(bin.ReadByte()) +
            Convert16TimeTo10(bin.ReadByte()).ToString("00") + "/" +
            Convert16TimeTo10(bin.ReadByte()).ToString("00") + "/" +
            Convert16TimeTo10(bin.ReadByte()).ToString("00") + " " +
            Convert16TimeTo10(bin.ReadByte()).ToString("00") + ":" +
            Convert16TimeTo10(bin.ReadByte()).ToString("00") + ":" +
            Convert16TimeTo10(bin.ReadByte()).ToString("00");
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // Trimming then appending one separator stops a sibling folder matching by prefix,
            // e.g. base C:\Out rejects C:\Output\a.m2ts; case is ignored.
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads a byte as two binary-coded decimal digits: 0x12 prints as "12" in hex and parses
        /// to 12, so bytes 20 12 03 04 05 06 07 give "2012/03/04 05:06:07". A nibble above 9, e.g.
        /// 0x1A, gives "1a" and int.Parse throws FormatException.
        /// </summary>
        private int Convert16TimeTo10(int num)
        {
            return int.Parse(Convert.ToString(num, 16));
        }

        /// <summary>
        /// One per play item in playlist order; file name and times come from the play item list,
        /// the rest from the matching metadata entry.
        /// </summary>
        class PlayItem
        {
            public string FileName { get; set; }
            public int InTime { get; set; }
            public int OutTime { get; set; }

            //撮影日
            public int TimeZone { get; set; }
            public DateTime RecordDateTime { get; set; }
            public int CharacterSet { get; set; }

            //ファイル名
            public string Name { get; set; }
        }
    }

    public enum Endian
    {
        Big,
        Little
    }

    /// <summary>
    /// Reads bytes and integers straight from a stream, reversing multi-byte values when Endian
    /// differs from the machine's order; disposing closes the stream.
    /// </summary>
    public class MyBinaryReader : IDisposable
    {
        public Stream BaseStream;

        private Endian machineEndian =
            (BitConverter.IsLittleEndian) ? Endian.Little : Endian.Big;
        /// <summary>
        /// Little unless the caller changes it, as RenameFile does with Big.
        /// </summary>
        public Endian Endian = Endian.Little;

        public MyBinaryReader(Stream input) {
            this.BaseStream = input;
        }

        public byte[] ReadBytes(int count) {
            byte[] b = new byte[count];
            // The count returned by Read is not checked, so bytes past the end of the stream stay
            // zero.
            this.BaseStream.Read(b, 0, count);
            return b;
        }

        public byte ReadByte() {
            return this.ReadBytesInternal(1)[0];
        }

        public Int16 ReadInt16() {
            return BitConverter.ToInt16(this.ReadBytesInternal(2), 0);
        }

        public Int32 ReadInt32() {
            return BitConverter.ToInt32(this.ReadBytesInternal(4), 0);
        }
        private byte[] ReadBytesInternal(int count) {
            byte[] ret = this.ReadBytes(count);
            // e.g. on a little-endian machine with Endian.Big, bytes 00 00 01 2C are reversed so
            // BitConverter yields 300. Public ReadBytes never reverses, which keeps text fields in
            // file order.
            if (this.machineEndian != this.Endian) {
                Array.Reverse(ret);
            }
            return ret;
        }

        void IDisposable.Dispose() {
            this.BaseStream.Close();
        }
    }
}
