/*
 * Wraps a ZipArchive to read or write the application's zip-format files. The path-only
 * constructor opens an archive for reading and ExtractAll unpacks every entry. The three-argument
 * constructor creates or updates an archive, which Add then fills. Dispose must be called to
 * release the file and finish writing.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// ZIPファイル(.ppg)の読み書きを行うクラス。
    /// </summary>
    public class ZipFile : IDisposable
    {
        private readonly ZipArchive _archive;
        private readonly CompressionLevel _level;

        /// <summary>
        /// 既存のZIPファイルを読み込み用に開きます。
        /// </summary>
        /// <param name="path">ZIPファイルのパス</param>
        public ZipFile(string path)
        {
            // The full name is needed because this class is itself called ZipFile and would
            // otherwise hide the framework's static helper.
            _archive = System.IO.Compression.ZipFile.OpenRead(path);
        }

        /// <summary>
        /// ZIPファイルを書き込み用に開きます。
        /// </summary>
        /// <param name="path">ZIPファイルのパス</param>
        /// <param name="compressionLevel">圧縮レベル（0 は無圧縮）</param>
        /// <param name="mode">ファイルモード</param>
        public ZipFile(string path, int compressionLevel, FileMode mode)
        {
            // Only 0 means no compression; any other value, such as 1, 9 or -1, selects Optimal.
            _level = compressionLevel == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
            // FileMode.Open updates an existing archive, and every other mode writes a new one.
            // The archive takes ownership of the FileStream and closes it on Dispose.
            _archive = new ZipArchive(new FileStream(path, mode), mode == FileMode.Open ? ZipArchiveMode.Update : ZipArchiveMode.Create);
        }

        /// <summary>
        /// すべてのエントリをフォルダに展開します。
        /// </summary>
        /// <param name="dir">展開先フォルダ</param>
        public void ExtractAll(string dir)
        {
            string root = Path.GetFullPath(dir.TrimEnd('\\', '/'));
            foreach (ZipArchiveEntry entry in _archive.Entries)
            {
                string target = Path.Combine(root, entry.FullName.Replace('\\', '/'));
                // Entries whose names end in a slash are folder entries and only create the
                // folder. File entries get their parent folders created first and overwrite any
                // existing file.
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }

        /// <summary>
        /// ファイルをエントリとして追加します。
        /// </summary>
        /// <param name="file">追加するファイル</param>
        /// <param name="entryName">エントリ名</param>
        public void Add(string file, string entryName)
        {
            // Works only on an archive opened for writing or updating; in read mode ZipArchive
            // refuses to create entries.
            _archive.CreateEntryFromFile(file, entryName, _level);
        }

        /// <summary>
        /// ZIPファイルを閉じます。
        /// </summary>
        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
