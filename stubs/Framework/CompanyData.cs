// Stand-in for the company database: the folder of a company holds its tables as one DataSet
// file, and every entity service on that folder shares the same loaded copy.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sage.Configuration;

namespace Sage.Business.AOF
{
    internal sealed class CompanyData
    {
        private const string DataFileName = "CompanyData.xml";
        private static readonly Dictionary<string, CompanyData> _open = new Dictionary<string, CompanyData>();

        private readonly string _file;

        private CompanyData(string file)
        {
            _file = file;
            Data = new DataSet();
            Data.ReadXml(file, XmlReadMode.ReadSchema);
            Data.AcceptChanges();
        }

        /// <summary>
        /// The committed tables of the company.
        /// </summary>
        public DataSet Data { get; set; }

        public static CompanyData Open(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("The company folder " + folder + " does not exist.");

            string file = Path.GetFullPath(Path.Combine(folder, DataFileName));
            lock (_open)
            {
                CompanyData data;
                if (!_open.TryGetValue(file, out data))
                {
                    data = new CompanyData(file);
                    _open.Add(file, data);
                }
                return data;
            }
        }

        public void Save()
        {
            Data.WriteXml(_file, XmlWriteMode.WriteSchema);
        }
    }

    /// <summary>
    /// One definition of the definitions file: an operation set of an entity, or a procedure of a
    /// service, over one table and the columns that must equal which parameters.
    /// </summary>
    internal sealed class Definition
    {
        public string Table;
        public bool SchemaOnly;
        public string Output;
        public List<KeyValuePair<string, string>> Filters = new List<KeyValuePair<string, string>>();

        private static readonly Dictionary<string, XDocument> _files = new Dictionary<string, XDocument>();

        /// <summary>
        /// Finds the definition named owner and name in MetaData/Entities.xml of the application
        /// data folder.
        /// </summary>
        public static Definition Find(string owner, string name)
        {
            string file = Path.Combine(PathRegistrar.ResolveUrl("tspath://accounting.applicationdata"), "MetaData", "Entities.xml");
            XDocument document;
            lock (_files)
            {
                if (!_files.TryGetValue(file, out document))
                {
                    document = XDocument.Load(file);
                    _files.Add(file, document);
                }
            }

            XElement element = document.Root.Elements().FirstOrDefault(e =>
                (string)e.Attribute("Owner") == owner && (string)e.Attribute("Name") == name);
            if (element == null)
                throw new ArgumentException("No definition " + name + " of " + owner + " in " + file + ".");

            Definition definition = new Definition();
            definition.Table = (string)element.Attribute("Table");
            definition.SchemaOnly = (bool?)element.Attribute("SchemaOnly") ?? false;
            definition.Output = (string)element.Attribute("Output");
            string filter = (string)element.Attribute("Filter") ?? "";
            foreach (string pair in filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                definition.Filters.Add(new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
            }
            return definition;
        }
    }
}
