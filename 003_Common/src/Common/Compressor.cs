/*
 * Compresses and decompresses byte arrays and strings with GZip in memory. The text overloads
 * convert with an encoding, UTF-8 by default, and then call the byte-array methods, so text must
 * be decompressed with the encoding it was compressed with. The output is a complete gzip stream
 * with header and trailer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Common
{
    public class Compressor
    {
        public static byte[] Compress(byte[] byteArrayToCompress)
        {
            if (byteArrayToCompress == null)
            {
                throw new ArgumentNullException("byteArrayToCompress");
            }

            MemoryStream memoryStream = null;
            GZipStream gzipStream = null;
            try
            {
                memoryStream = new MemoryStream();
                // leaveOpen is true, so closing the gzip stream does not dispose the memory stream
                // before its bytes are taken.
                gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);

                gzipStream.Write(byteArrayToCompress, 0, byteArrayToCompress.Length);
                // Closing flushes the last compressed block and the gzip trailer; calling ToArray
                // before this would return incomplete data.
                gzipStream.Close();
                return memoryStream.ToArray();
            }
            finally
            {
                if (gzipStream != null)
                {
                    gzipStream.Close();
                }
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
        }

        public static byte[] CompressText(string textToCompress)
        {
            return CompressText(textToCompress, Encoding.UTF8);
        }

        public static byte[] CompressText(string textToCompress, Encoding encoding)
        {
            return Compress(encoding.GetBytes(textToCompress));
        }

        public static byte[] Decompress(byte[] compressedByteArray)
        {
            if (compressedByteArray == null)
            {
                throw new ArgumentNullException("compressedByteArray");
            }

            MemoryStream memoryStream = new MemoryStream(compressedByteArray);
            GZipStream gzipStream = null;
            try
            {
                gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress, true);

                // Each read asks for ten times the compressed length, e.g. 200 bytes for a 20-byte
                // input; an empty input makes every read ask for zero bytes, so the result is
                // empty.
                int bufferSize = compressedByteArray.Length * 10;

                int index = 0;
                byte[] buffer;
                List<byte> byteList = new List<byte>();
                while (true)
                {
                    // Each pass reads at offset index into a new buffer large enough for it, then
                    // copies only the bytes read into byteList, which collects the whole output.
                    buffer = new byte[index + bufferSize];
                    int readCount = gzipStream.Read(buffer, index, bufferSize);
                    // Zero from Read marks the end of the data; a short read just loops again.
                    if (readCount == 0)
                    {
                        break;
                    }

                    for (int i = index; i < index + readCount; i++)
                    {
                        byteList.Add(buffer[i]);
                    }

                    index += readCount;
                }
                return byteList.ToArray();
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
                if (gzipStream != null)
                {
                    gzipStream.Close();
                }
            }
        }

        public static string DecompressText(byte[] compressedByteArray)
        {
            return DecompressText(compressedByteArray, Encoding.UTF8);
        }

        public static string DecompressText(byte[] compressedByteArray, Encoding encoding)
        {
            return encoding.GetString(Decompress(compressedByteArray));
        }
    }
}
