// Stand-in for the media-center program's Settings: an XML file of sections and entries.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MediaPortal.Profile
{
    public class Settings : IDisposable
    {
        private readonly string path;
        private readonly XDocument document;

        /// <summary>
        /// The isCached argument is ignored: each SetValue rewrites the whole file at once and
        /// Dispose does nothing, whereas the program's Settings can hold writes in a cache.
        /// </summary>
        public Settings(string fileName, bool isCached)
        {
            path = fileName;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("profile"));
        }

        public string GetValue(string section, string entry)
        {
            XElement found = Entry(section, entry);
            return found == null ? "" : found.Value;
        }

        public void SetValue(string section, string entry, object value)
        {
            XElement found = Entry(section, entry);
            if (found == null)
            {
                XElement parent = Section(section);
                if (parent == null)
                {
                    parent = new XElement("section", new XAttribute("name", section));
                    document.Root.Add(parent);
                }
                found = new XElement("entry", new XAttribute("name", entry));
                parent.Add(found);
            }
            found.Value = value.ToString();
            document.Save(path);
        }

        public void Dispose()
        {
        }

        private XElement Section(string section)
        {
            return document.Root.Elements("section").FirstOrDefault(s => (string) s.Attribute("name") == section);
        }

        private XElement Entry(string section, string entry)
        {
            XElement parent = Section(section);
            return parent?.Elements("entry").FirstOrDefault(e => (string) e.Attribute("name") == entry);
        }
    }
}
