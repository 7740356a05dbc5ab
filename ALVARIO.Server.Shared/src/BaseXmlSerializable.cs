/*
 * Loads, saves and deletes an XML copy of a T through XmlSerializer. File names are resolved
 * against the directory that holds the executing assembly, not the working directory. Every
 * failure is swallowed: loading falls back to a new T, and saving or deleting does nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace ALVARIO.Server.Shared
{
    public abstract class BaseXmlSerializable<T> where T : new()
    {
        private static string AssemblyDirectory
        {
            get
            {
                // CodeBase is an escaped file URI, so its path is unescaped before the directory
                // is taken; otherwise a space in a folder name would stay as %20.
                var uri = new UriBuilder (Assembly.GetExecutingAssembly().EscapedCodeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static T LoadFromXml(string fileName)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var filePath = BaseXmlSerializable<T>.AssemblyDirectory + "//" + fileName;
            if (File.Exists(filePath))
            {
                try
                {
                    var fileReader = new StreamReader(filePath);
                    var t = (T)xmlSerializer.Deserialize(fileReader);
                    fileReader.Close();
                    return t;
                }
                catch (Exception) { }
            }
            // Reached both when the file is absent and when reading or parsing fails, so callers
            // get default values and cannot tell the two cases apart.
            return new T();
        }

        public static void SaveToXml(T t, string fileName)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var filePath = BaseXmlSerializable<T>.AssemblyDirectory + "//" + fileName;
            try
            {
                var fileWriter = new StreamWriter(filePath);
                xmlSerializer.Serialize(fileWriter, t);
                fileWriter.Close();
            }
            catch (Exception) { }
        }

        public static void DeleteXml(string fileName)
        {
            var filePath = BaseXmlSerializable<T>.AssemblyDirectory + "//" + fileName;
            try
            {
                if(File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch(Exception) {}
        }
    }
}
