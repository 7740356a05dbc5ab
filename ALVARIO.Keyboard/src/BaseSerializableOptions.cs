/*
 * Persists an options object of type T as XML in a file beside the running assembly, with load,
 * save and delete helpers that all resolve the file name against the same directory. Every failure
 * is caught and written to a shared event log instead of being thrown. Loading falls back to a
 * freshly constructed T, so callers always get a usable object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using ALVARIO.Log;

namespace ALVARIO.Keyboard
{
    /// <summary>
    /// T must have a public parameterless constructor, both for XmlSerializer and for the default
    /// that LoadFromXml returns when it has nothing to read.
    /// </summary>
    public abstract class BaseSerializableOptions<T> where T : new()
    {
        private static readonly ALVARIOEventLog eventLog = new ALVARIOEventLog();

        private static string AssemblyDirectory
        {
            get
            {
                // Takes the assembly location as an escaped URI, turns it back into a plain file
                // path, and keeps only the directory part.
                var codeBase = Assembly.GetExecutingAssembly().EscapedCodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static T LoadFromXml(string fileName)
        {
            var serializer = new XmlSerializer(typeof(T));
            var filepath = AssemblyDirectory + "//" + fileName;
            if (File.Exists(filepath))
            {
                try
                {
                    StreamReader reader = new StreamReader(filepath);
                    T elem = (T) serializer.Deserialize(reader);
                    reader.Close();
                    return elem;
                }
                catch (Exception e)
                {
                    eventLog?.LogEntry("Exception while deserializing options file (" + filepath + "). " + e, EventLogEntryType.Error);
                }
            }

            // Reached when the file is absent or deserialization threw, so a deleted or corrupt
            // file yields default settings.
            return new T();
        }

        public static void SaveToXml(T t, string fileName)
        {
            var serializer = new XmlSerializer(typeof(T));
            var filepath = AssemblyDirectory + "//" + fileName;
            try
            {
                StreamWriter writer = new StreamWriter(filepath);
                serializer.Serialize(writer, t);
                writer.Close();
            }
            catch (Exception e)
            {
                eventLog?.LogEntry("Exception while serializing options file (" + filepath + "). " + e, EventLogEntryType.Error);
            }
        }

        public static void DeleteXml(string fileName)
        {
            var filepath = AssemblyDirectory + "//" + fileName;
            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch (Exception e)
            {
                eventLog?.LogEntry("Exception while trying to remove options file (" + filepath + "). " + e, EventLogEntryType.Error);
            }
        }
    }
}
