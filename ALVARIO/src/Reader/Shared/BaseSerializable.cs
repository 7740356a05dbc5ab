/*
 * Reads, writes and deletes an XML copy of a T object kept in the folder of the assembly that
 * holds this code. A class derives from one of the two generic bases with itself as T, then calls
 * the static methods on its own type. Each call builds a new XmlSerializer for T and resolves the
 * path through AssemblyDirectory. File work sits inside catch-all blocks, so a failure ends in a
 * default T or in no change rather than an exception. The second base joins paths with a backslash
 * and has no delete.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared
{
    [ComVisible(false)]
    public abstract class BaseXmlSerializable<T> where T : new()
    {
        public static T LoadFromXml(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string path = $@"{AssemblyDirectory}//{fileName}";
            if (File.Exists(path))
            {
                try
                {
                    StreamReader reader = new StreamReader(path);
                    // XML that is malformed or does not match T throws here, and control falls
                    // through to the default below.
                    T t = (T)serializer.Deserialize(reader);
                    reader.Close();

                    return t;
                }
                catch (Exception)
                {
                    //Error serializing... reconfigure settings
                }
            }

            // Also reached when the file is absent; the new() constraint on T is what allows this
            // construction.
            return new T();
        }

        public static void SaveToXml(T t, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string path = $@"{AssemblyDirectory}//{fileName}";
            try
            {
                // StreamWriter creates the file or truncates an existing one, so the old contents
                // are replaced.
                StreamWriter sw = new StreamWriter(path);
                serializer.Serialize(sw, t);
                sw.Close();
            }
            catch (Exception)
            {

            }
        }

        public static void DeleteXml(string fileName)
        {
            string path = $@"{AssemblyDirectory}//{fileName}";
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {

            }
        }

        private static string AssemblyDirectory
        {
            get
            {
                // EscapedCodeBase gives this assembly's location as an escaped file URI. The path
                // is read from it and unescaped, turning %20 back into a space, before the file
                // name is dropped.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }

    [ComVisible(false)]
    public abstract class BaseSerializableXml<T> where T : new()
    {
        public static T LoadFromXml(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string path = $@"{AssemblyDirectory}\{fileName}";
            if (File.Exists(path))
            {
                try
                {
                    StreamReader reader = new StreamReader(path);
                    T t = (T)serializer.Deserialize(reader);
                    reader.Close();

                    return t;
                }
                catch (Exception)
                {
                    //Error serializing... reconfigure settings
                }
            }

            return new T();
        }

        public static void SaveToXml(T t, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string path = $@"{AssemblyDirectory}\{fileName}";
            try
            {
                StreamWriter sw = new StreamWriter(path);
                serializer.Serialize(sw, t);
                sw.Close();
            }
            catch (Exception)
            {

            }
        }

        private static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
