// Stand-in for SWE's API (EwAPI): its state on disk in SWE_DATA_DIR, environment.xml (settings, catalog,
// classifications, add-ins, current project) and projects/<id>/ (project.xml, sheets, metadata.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("System.Data.SqlClient.Stand-in")]

namespace EwAPI.State
{
    public class Prop
    {
        [XmlAttribute] public string Name;
        [XmlText] public string Value;
    }

    public class Item
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Tag;
        public List<Prop> Props = new List<Prop>();

        internal string Get(string name) => Props.Find(p => p.Name == name)?.Value;

        internal void Set(string name, object value)
        {
            Props.RemoveAll(p => p.Name == name);
            if (value != null)
            {
                Props.Add(new Prop { Name = name, Value = Convert.ToString(value, CultureInfo.InvariantCulture) });
            }
        }

        internal virtual object Field(string name) => Get(name);
    }

    public class ClassData : Item
    {
        [XmlAttribute] public int ClassId, ClassificationId, ParentId;
        [XmlAttribute] public EwClassificationType Type;
    }

    public class AddInData
    {
        [XmlAttribute] public string Assembly;
    }

    public class EnvData
    {
        public string Host, User, Password, PartsFolder, Language;
        public bool Copy3DParts;
        public int CurrentProject, LastProjectId;
        public List<Prop> Settings = new List<Prop>();
        public List<string> Libraries = new List<string>();
        public List<Item> Parts = new List<Item>();
        public List<Item> Cables = new List<Item>();
        public List<ClassData> Classes = new List<ClassData>();
        public List<AddInData> AddIns = new List<AddInData>();
    }

    public class ProjectData : Item
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public bool PdfPerBook;
        public List<string> Languages = new List<string>();
        public List<Item> Books = new List<Item>();
        public List<LocationData> Locations = new List<LocationData>();
        public List<FileData> Files = new List<FileData>();
        public List<ComponentData> Components = new List<ComponentData>();
        public List<PartData> Parts = new List<PartData>();
        public List<CableData> Cables = new List<CableData>();
        public List<Item> Harnesses = new List<Item>();
    }

    public class FileData : Item
    {
        [XmlAttribute] public string Path;
        [XmlAttribute] public EwFileType Type;
        [XmlAttribute] public int BookId, LocationId, OrderNo;

        internal override object Field(string name) =>
            name == "fil_bun_id" ? BookId : name == "fil_orderno" ? OrderNo : base.Field(name);
    }

    public class LocationData : Item
    {
        [XmlAttribute] public string TagPath, Assembly3D;
        [XmlAttribute] public int BookId;

        internal override object Field(string name) => name == "loc_bun_id" ? BookId : base.Field(name);
    }

    public class ComponentData : Item
    {
        [XmlAttribute] public string TagPath;
        [XmlAttribute] public int LocationId;

        internal override object Field(string name) => name == "com_loc_id" ? LocationId : base.Field(name);
    }

    public class PartData : Item
    {
        [XmlAttribute] public string Manufacturer, Reference;
        [XmlAttribute] public int ComponentId, LocationId, HarnessId;
        [XmlAttribute] public bool ExcludeFromBom;

        internal override object Field(string name) => name == "bom_har_id" ? HarnessId : base.Field(name);
    }

    public class CableData : Item
    {
        [XmlAttribute] public string Manufacturer, Reference;
        [XmlAttribute] public int LocationFromId, HarnessId;

        internal override object Field(string name) =>
            name == "cab_har_id" ? HarnessId : name == "cab_loc_id_from" ? LocationFromId : base.Field(name);
    }

    /// <summary>
    /// Every call reads the files afresh and every change is written at once, so all application
    /// objects on one folder (in any process) see the same state.
    /// </summary>
    internal sealed class Store
    {
        internal readonly string Dir;

        internal Store()
        {
            Dir = Environment.GetEnvironmentVariable("SWE_DATA_DIR");
            if (string.IsNullOrEmpty(Dir))
            {
                Dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "swe_standin");
            }

            if (!File.Exists(EnvFile))
            {
                Sample.Create(this);
            }
        }

        private string EnvFile => System.IO.Path.Combine(Dir, "environment.xml");

        internal string ProjectDir(int id) => System.IO.Path.Combine(Dir, "projects", id.ToString());

        private string ProjectFile(int id) => System.IO.Path.Combine(ProjectDir(id), "project.xml");

        internal EnvData Env() => Load<EnvData>(EnvFile);

        internal void Save(EnvData env) => Write(EnvFile, env);

        internal void EditEnv(Action<EnvData> change)
        {
            var env = Env();
            change(env);
            Save(env);
        }

        internal ProjectData Project(int id) => id > 0 && File.Exists(ProjectFile(id)) ? Load<ProjectData>(ProjectFile(id)) : null;

        internal void Save(ProjectData project) => Write(ProjectFile(project.Id), project);

        internal IEnumerable<int> ProjectIds()
        {
            var root = System.IO.Path.Combine(Dir, "projects");
            return Directory.Exists(root)
                ? Directory.GetDirectories(root).Select(d => int.TryParse(System.IO.Path.GetFileName(d), out var id) ? id : 0)
                    .Where(id => File.Exists(ProjectFile(id))).OrderBy(id => id).ToList()
                : new List<int>();
        }

        internal int NewProjectId()
        {
            int id = 0;
            EditEnv(env => id = ++env.LastProjectId);
            return id;
        }

        internal string Setting(string name) => Env().Settings.Find(s => s.Name == name)?.Value;

        /// <summary>
        /// Tables (name, rows of column values) of SQL database <paramref name="name"/>, built from
        /// the state; null when there is no such database.
        /// </summary>
        internal Dictionary<string, List<Dictionary<string, object>>> Database(string name)
        {
            // Unlike the real application, whose databases are served by SQL Server, this stub
            // builds each table afresh from the XML state on every call, so a table holds only the
            // columns that its records carry here.
            var env = Env();
            var tables = new Dictionary<string, List<Dictionary<string, object>>>();
            const string projectPrefix = "tew_project_data_";
            if (name.StartsWith(projectPrefix) && int.TryParse(name.Substring(projectPrefix.Length), out var id))
            {
                var project = Project(id);
                if (project == null)
                {
                    return null;
                }

                tables["tew_configdata"] = project.Languages.Take(3).Select((lang, i) =>
                    new Dictionary<string, object> { ["cod_no"] = 9 + i, ["cod_value"] = lang }).ToList();
            }

            if (name == Setting("CatalogDbName"))
            {
                tables["tew_catreference"] = env.Parts.Select(Row).ToList();
            }

            if (name == Setting("CableCatalogDbName"))
            {
                tables["tew_cablereference"] = env.Cables.Select(Row).ToList();
            }

            if (name == Setting("ClassificationDbName"))
            {
                tables["tew_node"] = env.Classes.Select(c => new Dictionary<string, object>
                    { ["nod_id"] = c.Id, ["nod_cla_id"] = c.ClassificationId, ["nod_nod_id"] = c.ParentId, ["nod_clauid"] = c.ClassId }).ToList();
                tables["tew_translatedtext"] = env.Classes.SelectMany(c => c.Props.Where(p => p.Name.StartsWith("tra_0_")).Select(p =>
                    new Dictionary<string, object> { ["tra_objectid"] = c.Id, ["tra_lan_strid"] = p.Name.Substring(6), ["tra_0"] = p.Value })).ToList();
            }

            return tables.Count > 0 ? tables : null;
        }

        private static Dictionary<string, object> Row(Item item) => item.Props.ToDictionary(p => p.Name, p => (object)p.Value);

        private static T Load<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)Serializer<T>.Instance.Deserialize(stream);
            }
        }

        private static void Write<T>(string path, T value)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var buffer = new MemoryStream();
            Serializer<T>.Instance.Serialize(buffer, value);
            File.WriteAllBytes(path, buffer.ToArray());
        }

        private static class Serializer<T>
        {
            internal static readonly XmlSerializer Instance = new XmlSerializer(typeof(T));
        }
    }
}
