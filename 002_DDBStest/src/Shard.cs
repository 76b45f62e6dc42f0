/*
 * Describes one shard entry read from the XML config: its name, server URL and database name, plus
 * identifier and path fields. XmlSerializer maps each child element to the property with the same
 * element name, and InitStore turns Name, URL and DB into a DocumentStore keyed by Name.
 */
using System.Xml.Serialization;

namespace DDBS_test
{
    public class Shard
    {
        private string name;
        private string identifier;
        private string url;
        private string path;
        private string db;
        [XmlElement("Name")]
        public string Name { get => name; set => name = value; }

        [XmlElement("Identifier")]
        public string Identifier { get => identifier; set => identifier = value; }


        [XmlElement("URL")]
        public string URL { get => url; set => url = value; }

        [XmlElement("Path")]
        public string Path { get => path; set => path = value; }


        [XmlElement("DB")]
        public string DB { get => db; set => db = value; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// reading the config.
        /// </summary>
        public Shard() { }
        public Shard(string name)
        {
            Name = name;
        }
        public Shard(string name, string URL, string db)
        {
            Name = name;
            this.URL = URL;
            this.DB = db;
        }

        public Shard(string name, string Identifier, string URL, string db)
        {
            Name = name;
            this.Identifier = Identifier;
            this.URL = URL;
            this.DB = db;
        }



    }


}
