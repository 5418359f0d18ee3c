/*
 * Reads and writes objects as XML files under one process-wide lock. Serialize writes into a
 * timestamped temporary file in the configured temp directory. It then deletes the target and
 * moves the new file into place, so a failed write leaves the old file intact. Any failure is
 * rethrown with the path attached.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace CapPerformer.Other
{
    public static class Serializer
    {
        /// <summary>
        /// A single lock is shared by both methods and every T, so even unrelated files are read
        /// and written one at a time.
        /// </summary>
        static readonly object FileLock = new object();

        public static void Deserialize<T>(out T output, string path)
        {
            lock (FileLock)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    using (TextReader reader = new StreamReader(path))
                    {
                        output = (T)serializer.Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    // The original exception is kept as InnerException.
                    throw new Exception("Deserializer error occurred for " + path, e);
                }
            }
        }

        public static void Serialize<T>(this T value, string path)
        {
            lock (FileLock)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // The name is a timestamp down to milliseconds with a .cpi extension.
                    string newFilePath = Path.Combine(Configuration.CapPerformerInfoTempDir, $"{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}.cpi");

                    using (TextWriter writer = new StreamWriter(newFilePath))
                    {
                        serializer.Serialize(writer, value);
                    }

                    // File.Move fails if the destination exists, hence the delete. File.Delete
                    // does not throw for a missing file, so a first save also works.
                    File.Delete(path);
                    File.Move(newFilePath, path);
                }
                catch (Exception e)
                {
                    throw new Exception($"An error occurred during serialization: {value}, {path}", e);
                }
            }
        }
    }

}
