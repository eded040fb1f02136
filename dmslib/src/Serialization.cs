using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace dmslib
{
    // Settings files (XML). File names: 3-letter kind + sortable id.
    public static class Serialization
    {
        public static T DeserializeObject<T>(string filepath)
        {
            try
            {
                using (FileStream fs = File.OpenRead(filepath))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
            catch
            {
                return default(T);
            }
        }

        public static void SerializeObject<T>(string filepath, T obj)
        {
            using (FileStream fs = File.Create(filepath))
                new XmlSerializer(obj.GetType()).Serialize(fs, obj);
        }

        // A new bare file name "<kind><yyyyMMddHHmmssfff>.cfg", not yet used in the LS temp folder.
        public static string GetFilename(MainData mainData, string extension)
        {
            string dir = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            long id = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            while (File.Exists(Path.Combine(dir, extension + id + ".cfg"))) id++;
            return extension + id + ".cfg";
        }

        // Full paths ordered by the id that follows the 3-letter kind.
        public static string[] GetFilesOrderById(string directory)
        {
            return Directory.GetFiles(directory).OrderBy(f => Path.GetFileName(f).Length > 3 ? Path.GetFileName(f).Substring(3) : "", StringComparer.Ordinal).ToArray();
        }
    }
}
