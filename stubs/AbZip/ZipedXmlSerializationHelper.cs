// Stand-in for the maker's AbZip library: stores an object as XML in one password-protected
// entry of a zip file (DotNetZip does the zip work).
using System;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;

namespace AbZip.Serialization
{
    public static class ZipedXmlSerializationHelper
    {
        /// <summary>
        /// Writes the entry, replacing an earlier one of that name; the folder is created.
        /// </summary>
        public static void SerializeToFileInZip(object value, string entryName, string zipPath, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            var xml = new MemoryStream();
            new XmlSerializer(value.GetType()).Serialize(xml, value);
            using (var zip = File.Exists(zipPath) ? ZipFile.Read(zipPath) : new ZipFile())
            {
                if (zip.ContainsEntry(entryName)) zip.RemoveEntry(entryName);
                zip.Password = password;
                zip.AddEntry(entryName, xml.ToArray());
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// Reads the entry back; a missing file or entry, a wrong password or unreadable XML give null.
        /// </summary>
        public static object DeserializeFromFileInZip(Type type, string entryName, string zipPath, string password)
        {
            if (!File.Exists(zipPath)) return null;
            try
            {
                using (var zip = ZipFile.Read(zipPath))
                {
                    var entry = zip[entryName];
                    if (entry == null) return null;
                    var xml = new MemoryStream();
                    entry.ExtractWithPassword(xml, password);
                    xml.Position = 0;
                    return new XmlSerializer(type).Deserialize(xml);
                }
            }
            catch (Exception e) when (e is ZipException || e is InvalidOperationException || e is IOException)
            {
                return null;
            }
        }
    }
}
