using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace dct
{
    // Translations from <program folder>/lng/<language>.txt: first line "#<language name>", then "key=text" lines.
    public class LngDictionary
    {
        Dictionary<string, string> texts = new Dictionary<string, string>();
        object resources;
        string language = "en-US";

        static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lng"); }
        }

        // resources: the application's ResourceDictionary; held as object so the class loads where WPF is absent.
        public LngDictionary(object resources)
        {
            this.resources = resources;
            Load(language);
        }

        void Load(string fiveCharLanguage)
        {
            language = fiveCharLanguage;
            texts.Clear();
            string file = Path.Combine(Folder, fiveCharLanguage + ".txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int i = line.IndexOf('=');
                if (i > 0 && !line.StartsWith("#")) texts[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }

        // The text of a key in the current language; the key itself when none is known.
        public string Translate(string key)
        {
            string text;
            return key != null && texts.TryGetValue(key, out text) ? text : key;
        }

        // Loads the language and returns the application resources with its texts added.
        public ResourceDictionary SetLanguage(string fiveCharLanguage)
        {
            Load(fiveCharLanguage);
            ResourceDictionary rd = resources as ResourceDictionary ?? new ResourceDictionary();
            foreach (KeyValuePair<string, string> t in texts) rd[t.Key] = t.Value;
            resources = rd;
            return rd;
        }

        public List<LangType> GetLanguageList()
        {
            List<LangType> list = new List<LangType>();
            if (!Directory.Exists(Folder)) return list;
            foreach (string file in Directory.GetFiles(Folder, "*.txt").OrderBy(f => f))
            {
                string first = File.ReadLines(file).FirstOrDefault() ?? "";
                string shortCut = Path.GetFileNameWithoutExtension(file);
                list.Add(new LangType { shortCut = shortCut, name = first.StartsWith("#") ? first.Substring(1) : shortCut });
            }
            return list;
        }

        // Picks the current language's name out of "en-US=Name;de-DE=Name2"; 'name' when it holds none.
        public string ExcludeTranslation(string translations, string name)
        {
            foreach (string entry in (translations ?? "").Split(';'))
                if (entry.StartsWith(language + "=")) return entry.Substring(language.Length + 1);
            return name;
        }
    }

    public class LangType
    {
        public string name { get; set; }
        public string shortCut { get; set; }
    }
}
