/*
 * Exercises the Common library piece by piece: the file logger and its size limit, the zip
 * package, the compressor, the red-black tree, and two NHibernate user types mapping nullable
 * longs and strings to database values. Each test builds its own inputs in temp folders or
 * in-memory tables and checks a round trip or the edge values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using Common.Collections;
using Common.Logger;
using NHibernate.UserTypes;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void FileLoggerAppendsLinesAndTruncatesAtItsLimit()
        {
            // The random folder is not created here, so the logger has to create it before
            // writing.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "game.log");
            var logger = new FileLogger(file) { FileLimit = 1 };
            // The static Logger.Append calls go to whatever Logger.Current holds, here the file
            // logger.
            Logger.Current = logger;
            Logger.Append(new NoteException("first"));
            Logger.Append("second");
            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            // An exception is written as an Error line with its type and message, a plain string
            // as Info.
            Assert.Contains("[Error] - Common.NoteException: first", lines[0]);
            Assert.EndsWith("[Info] - second", lines[1]);

            // The 2048 characters, with no line break, push the file past FileLimit; the next
            // write is expected to start the file over, so only the new line remains.
            File.AppendAllText(file, new string('x', 2048));
            logger.Append("Warning", "third");
            Assert.Single(File.ReadAllLines(file));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void ZipPackagePacksAndUnpacksAFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "Media"));
            File.WriteAllText(Path.Combine(source, "info.bin"), "info");
            File.WriteAllText(Path.Combine(source, "Media", "track.ogg"), "music");
            string zip = Path.Combine(root, "game.zip");

            var package = new ZipPackage();
            package.PackFolder(zip, source);
            // Two files are counted; the Media folder itself is not.
            Assert.Equal(2, package.GetPackageFilesCount(zip));
            Assert.True(package.FileExists("info.bin", zip));

            string target = Path.Combine(root, "target");
            package.UnpackFolder(target, zip);
            Assert.Equal("info", File.ReadAllText(Path.Combine(target, "info.bin")));
            Assert.Equal("music", File.ReadAllText(Path.Combine(target, "Media", "track.ogg")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void CompressorRoundTripsTextAndBytes()
        {
            string text = string.Concat(Enumerable.Repeat("Telmero ünïcode ", 100));
            byte[] packed = Compressor.CompressText(text);
            // Text repeated 100 times must shrink; the non-ASCII letters check that the text goes
            // through UTF-8 both ways.
            Assert.True(packed.Length < Encoding.UTF8.GetByteCount(text));
            Assert.Equal(text, Compressor.DecompressText(packed));
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            Assert.Equal(bytes, Compressor.Decompress(Compressor.Compress(bytes)));
        }

        [Fact]
        public void RedBlackTreeFindsEveryKeyAfterInsertsAndRemoves()
        {
            var tree = new RedBlackTree<int, string>();
            // 37 and 200 share no factor, so i*37 mod 200 visits every key from 0 to 199 once, in
            // a scrambled order: 0, 37, 74, 111, 148, 185, 22 and so on.
            var keys = Enumerable.Range(0, 200).Select(i => (i * 37) % 200).ToList();
            foreach (var key in keys)
            {
                tree.Insert(key, "v" + key);
            }
            foreach (var key in keys.Where(k => k % 3 == 0))
            {
                tree.Remove(key);
            }
            // The multiples of 3 from 0 to 198 are 67 keys, so 133 should remain; 199 is not among
            // them and keeps its value.
            Assert.Equal(200 - keys.Count(k => k % 3 == 0), tree.Count);
            foreach (var key in keys)
            {
                Assert.Equal(key % 3 != 0, tree.ContainsKey(key));
            }
            Assert.Equal("v199", tree[199]);
        }

        [Fact]
        public void NullableInt64TypeMapsDbNullToNullAndBack()
        {
            IUserType type = new NullableInt64Type();
            var table = new DataTable();
            table.Columns.Add("Id", typeof(long));
            table.Rows.Add(42L);
            table.Rows.Add(DBNull.Value);
            using (var reader = table.CreateDataReader())
            {
                reader.Read();
                // NullSafeGet reads the column named in the array from the reader's current row;
                // DBNull comes back as null.
                Assert.Equal(42L, type.NullSafeGet(reader, new[] { "Id" }, null, null));
                reader.Read();
                Assert.Null(type.NullSafeGet(reader, new[] { "Id" }, null, null));
            }

            var command = new SqlCommand();
            command.Parameters.Add(new SqlParameter());
            // Null is written as DBNull into the parameter at index 0; a value goes in as the long
            // itself.
            type.NullSafeSet(command, null, 0, null);
            Assert.Equal(DBNull.Value, command.Parameters[0].Value);
            type.NullSafeSet(command, (long?)7, 0, null);
            Assert.Equal(7L, command.Parameters[0].Value);
            // Values in separate boxes are equal when their numbers are.
            Assert.True(type.Equals(7L, 7L));
        }

        [Fact]
        public void StringBlobTypeStoresUtf8BytesAndEmptyAsNull()
        {
            IUserType type = new StringBlobType();
            var table = new DataTable();
            table.Columns.Add("Text", typeof(byte[]));
            table.Rows.Add(Encoding.UTF8.GetBytes("Größe"));
            table.Rows.Add(DBNull.Value);
            using (var reader = table.CreateDataReader())
            {
                reader.Read();
                Assert.Equal("Größe", type.NullSafeGet(reader, new[] { "Text" }, null, null));
                reader.Read();
                // A DBNull column reads as an empty string, and an empty string is written back as
                // DBNull, so both stand for no text.
                Assert.Equal(string.Empty, type.NullSafeGet(reader, new[] { "Text" }, null, null));
            }

            var command = new SqlCommand();
            command.Parameters.Add(new SqlParameter());
            type.NullSafeSet(command, "Größe", 0, null);
            Assert.Equal(Encoding.UTF8.GetBytes("Größe"), command.Parameters[0].Value);
            type.NullSafeSet(command, string.Empty, 0, null);
            Assert.Equal(DBNull.Value, command.Parameters[0].Value);
            // Two distinct string instances with the same characters compare equal, so equality
            // goes by value.
            Assert.True(type.Equals("Größe", new string("Größe".ToCharArray())));
        }
    }
}
