/*
 * Keeps string values in two files. The index file holds one serialized Dictionary<string, long>
 * mapping each key to a byte offset, and the content file holds each value serialized at that
 * offset. Reads check the pending changed map before the index, and values set with no later Flush
 * or Dispose never reach disk. Rewriting a key appends a new copy and repoints the index, leaving
 * the old bytes in place. Both files go through one BinaryFormatter whose binder admits only a few
 * core types.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

// simple file based disk storage of string values keyed by string
// changes are kept in memory until Flush is called or the store is disposed
namespace ContentModel
{
    public class FileDictionary : IDisposable
    {
        private bool disposed;
        private readonly Dictionary<string, long> index;
        private readonly FileStream contentStream;
        private readonly FileStream indexStream;
        private readonly Dictionary<string, string> changed = new Dictionary<string, string>(); // cache changes (may be a set also)
        private readonly BinaryFormatter bf = new BinaryFormatter { Binder = new RestrictedBinder() };

        /// <summary>
        /// Limits what the formatter may create while reading either file. It accepts only String,
        /// Int64 or a System.Collections.Generic type, and only when the resolved type comes from
        /// the same core assembly as string. Any other name throws SerializationException.
        /// </summary>
        private sealed class RestrictedBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == "System.String" || typeName == "System.Int64" || typeName.StartsWith("System.Collections.Generic."))
                {
                    Type type = Type.GetType(typeName + ", " + assemblyName);
                    if (type != null && type.Assembly == typeof(string).Assembly)
                        return type;
                }
                throw new SerializationException("Unexpected type in dictionary file: " + typeName);
            }
        }

        public FileDictionary(string indexFileName, string contentFileName)
        {
        	if(indexStream != null)
    			indexStream.Close();
            if (File.Exists(indexFileName))
            {
                // Open the stream and read it back.
                indexStream = File.Open(indexFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                // The index file must hold a serialized Dictionary<string, long>; anything
                // RestrictedBinder rejects makes the constructor throw.
                index = (Dictionary<string, long>)bf.Deserialize(indexStream);
            }
            else
            {
                indexStream = File.Open(indexFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                index = new Dictionary<string, long>();
            }

            // Both files are opened with FileShare.None, so no second FileDictionary or other
            // process can open them while this instance holds them.
            contentStream = File.Open(contentFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        public string this[string key]
        {
            get
            {
                string result;
                // read changed if present
                if (changed.TryGetValue(key, out result))
                {
                	return result;
                }
                // else read from disk
                long offset;
                if (index.TryGetValue(key, out offset))
                {
                    // set pointer to position, read content
                    contentStream.Seek(offset, SeekOrigin.Begin);
                    return bf.Deserialize(contentStream) as string;
                }
                // An unknown key gives null instead of throwing.
                return null;
            }
            set
            {
                changed[key] = value; // accumulate changes
            }
        }

        // only accumulated changes are appended to the content file, then the whole index is rewritten
        public void Flush()
        {
            if (changed.Count > 0)
            {
                // set to end
                contentStream.Seek(0, SeekOrigin.End);
                foreach (KeyValuePair<string, string> pair in changed)
                {
                    // The offset is recorded before the value is serialized, so it points at the
                    // start of that value's data.
                    index[pair.Key] = contentStream.Position; // save position
                    bf.Serialize(contentStream, pair.Value);
                }

                indexStream.Seek(0, SeekOrigin.Begin);
                bf.Serialize(indexStream, index);
                indexStream.Flush();
                contentStream.Flush();

                changed.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Flush();

                    // Close streams
                    indexStream.Close();
                    contentStream.Close();
                }

                // Setting the flag turns a second Dispose into a no-op, so the files are flushed
                // and closed only once.
                disposed = true;
            }
        }
    }
}
