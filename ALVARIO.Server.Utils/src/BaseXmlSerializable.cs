using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ALVARIO.Server.Utils {
    /// <summary>
    /// This class implements serialization and deserialization of any XML-serializable class to and from XML.
    /// Base class of any XML serialized class, handles the most basic I/O operations like serializing and deserializing objects of
    /// generic type T.
    /// </summary>
    /// <typeparam name="T">
    /// XML-serializable class
    /// The constructor of the inherit class may initialize its attributes.
    /// </typeparam>
    public abstract class BaseXmlSerializable<T> where T : new() {

        /**
         * Deserialize XML to an instance of type T. Could be used either by inherited or client class.
         * <param name="fileName">XML file name</param>
         * <returns>Instance of type T that is deserialized from settings under path specified by fileName</returns>
         */
        public static T LoadFromXml(string fileName) {
            // Any read or parse failure falls through to a fresh default T, so callers never see
            // an exception and cannot tell a missing file from a corrupt one.
            var reader = new XmlSerializer(typeof(T));
            // The path is built from the assembly directory, not the working directory, so
            // services started elsewhere still find files next to the program.
            string path = AssemblyDirectory + "//" + fileName;
            if (File.Exists(path)) {
                try {
                    using (var file = new StreamReader(path)) {
                        T settings = (T)reader.Deserialize(file);
                        file.Close();
                        return settings;
                    }

                } catch (Exception) { }
            }
            // Reached both when the file does not exist and when deserialization throws.
            return new T();
        }


        /**
         * Serialize an instance of type T to XML. Could be used either by inherited or client class.
         * <param name="t">Instance of type T</param>
         * <param name="fileName">XML file name</param>
         */
        public static void SaveToXml(T t, string fileName) {
            var serializer = new XmlSerializer(typeof(T));
            string path = AssemblyDirectory + "//" + fileName;
            try {

                // StreamWriter truncates an existing file; a failure part way through can leave an
                // incomplete XML file that the next load replaces with defaults.
                using (var file = new StreamWriter(path)) {
                    serializer.Serialize(file, t);
                    file.Close();
                }
            } catch (Exception) { }
        }


        /**
         * Delete an XML settings file with given file name.
         * <param name="fileName">XML file name</param>
         */ 
        public static void DeleteXml(string fileName) {
            // Deleting a file that is absent is a no-op, and errors such as a locked file are
            // ignored.
            string path = AssemblyDirectory + "//" + fileName;
            try {
                if (File.Exists(path)) {
                    File.Delete(path);
                }
            } catch (Exception) { }
        }


        /**
         * Returns the absolute path to where the executing assembly is located on the system.
         * <returns>Absolute path to the executing assembly</returns>
         */
        private static string AssemblyDirectory {
            get {
                // The code base is a file URI, so it is unescaped to turn sequences such as "%20"
                // back into spaces before taking the directory.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
