// Stand-in for the maker's EllaVanLib.XmlUtility, which cannot be had: XML (de)serialization and
// file text helpers, only the members PENLib and sessioninterfaces call, written from those callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace EllaVanLib
{
    public static class XmlUtility
    {
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        public static string Obj2XmlStr<T>(T obj)
        {
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T XmlStr2Obj<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string ReadFromFile(string fileName)
        {
            return File.ReadAllText(fileName, Encoding.UTF8);
        }

        /// <summary>
        /// Writes text to fileName (the callers pass the text first); false when the file cannot be
        /// written.
        /// </summary>
        public static bool WriteToFile(string text, string fileName)
        {
            try
            {
                File.WriteAllText(fileName, text, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("WriteToFile: " + ex.Message);
                return false;
            }
        }
    }
}
