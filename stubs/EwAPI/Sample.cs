// Stand-in for SWE's API (EwAPI): the sample environment and open project written into an empty
// SWE_DATA_DIR on first use.
using System;
using System.IO;
using EwAPI.State;

namespace EwAPI
{
    internal static class Sample
    {
        internal static void Create(Store store)
        {
            var env = new EnvData
            {
                Host = "localhost", User = "tew", Password = "standin", Language = "en", Copy3DParts = true,
                PartsFolder = "3D parts", CurrentProject = 1, LastProjectId = 1
            };
            Directory.CreateDirectory(Path.Combine(store.Dir, "templates", "bom"));
            Directory.CreateDirectory(Path.Combine(store.Dir, "templates", "projects"));
            env.Settings.Add(new Prop { Name = "EPDMBOMTemplateFolderPath", Value = Path.Combine(store.Dir, "templates", "bom") });
            env.Settings.Add(new Prop { Name = "ProjectTemplateFolderPath", Value = Path.Combine(store.Dir, "templates", "projects") });
            env.Settings.Add(new Prop { Name = "CatalogDbName", Value = "tew_catalog" });
            env.Settings.Add(new Prop { Name = "CableCatalogDbName", Value = "tew_catalog" });
            env.Settings.Add(new Prop { Name = "ClassificationDbName", Value = "tew_classification" });
            env.AddIns.Add(new AddInData { Assembly = "swe_addin.dll" });
            env.Libraries.AddRange(new[] { "Standard", "Connectors" });

            Class(env, 1, 100, 0, EwClassificationType.swClassificationTypePart, "Electrical", "Elektrik");
            Class(env, 2, 110, 1, EwClassificationType.swClassificationTypePart, "Relays", "Relais");
            Class(env, 3, 120, 1, EwClassificationType.swClassificationTypePart, "Protection", "Schutz");
            Class(env, 4, 130, 1, EwClassificationType.swClassificationTypePart, "Connectors", "Steckverbinder");
            Class(env, 5, 200, 0, EwClassificationType.swClassificationTypeCable, "Cables", "Kabel");
            Class(env, 6, 210, 5, EwClassificationType.swClassificationTypeCable, "Power cables", "Leistungskabel");
            Class(env, 7, 220, 5, EwClassificationType.swClassificationTypeCable, "Control cables", "Steuerkabel");

            Part(store, env, 1, "Acme", "ACM-100", "Standard", 110, "Relay 24 V DC", Path.Combine("acme", "ACM-100.prt"));
            Part(store, env, 2, "Acme", "ACM-200", "Standard", 120, "Circuit breaker 16 A", Path.Combine("acme", "ACM-200.prt"));
            Part(store, env, 3, "Bolt", "BT-10", "Connectors", 130, "Connector 10 pins", null);
            Part(store, env, 4, "Acme", "ACM-300", "Standard", 110, "Contactor 9 A", null);
            Cable(env, 1, "Wireco", "WC-3G1.5", 210, "Power cable 3G1.5", 1.5);
            Cable(env, 2, "Wireco", "WC-2x0.75", 220, "Control cable 2x0.75", 0.75);
            Cable(env, 3, "Wireco", "WC-4x2.5", 210, "Power cable 4x2.5", 2.5);
            store.Save(env);

            var project = new ProjectData { Id = 1, Name = "Sample project" };
            project.Languages.AddRange(new[] { "en", "de" });
            project.Set("ContractNumber", "C-1001");
            project.Set("CustomerName", "Sample customer");
            project.Set("tra_0_en", "Sample machine wiring");
            project.Set("tra_0_de", "Beispielmaschine Verdrahtung");
            project.Books.Add(new Item { Id = 1, Tag = "B1" });
            project.Books.Add(new Item { Id = 2, Tag = "B2" });
            project.Locations.Add(new LocationData { Id = 1, Tag = "L1", TagPath = "L1", BookId = 1, Assembly3D = Path.Combine("3D", "L1 cabinet.ewl") });
            project.Locations.Add(new LocationData { Id = 2, Tag = "L2", TagPath = "L2", BookId = 2 });
            File(store, project, 1, Path.Combine("B1", "01 Cover.ewg"), EwFileType.kFileScheme, 1, 1, 0, "Cover page");
            File(store, project, 2, Path.Combine("B1", "02 Power.ewg"), EwFileType.kFileScheme, 1, 2, 1, "Power supply");
            File(store, project, 3, Path.Combine("B2", "01 Control.ewg"), EwFileType.kFileScheme, 2, 1, 2, "Control circuit");
            File(store, project, 4, Path.Combine("3D", "L1 cabinet.ewl"), EwFileType.kFileSWCabinetLayout, 1, 3, 1, "Cabinet L1");
            project.Components.Add(new ComponentData { Id = 1, Tag = "K1", TagPath = "L1-K1", LocationId = 1 });
            project.Components.Add(new ComponentData { Id = 2, Tag = "Q1", TagPath = "L2-Q1", LocationId = 2 });
            project.Components.Add(new ComponentData { Id = 3, Tag = "X1", TagPath = "L1-X1", LocationId = 1 });
            project.Parts.Add(new PartData { Id = 1, Manufacturer = "Acme", Reference = "ACM-100", ComponentId = 1 });
            project.Parts.Add(new PartData { Id = 2, Manufacturer = "Acme", Reference = "ACM-200", ComponentId = 2 });
            project.Parts.Add(new PartData { Id = 3, Manufacturer = "Bolt", Reference = "BT-10", ComponentId = 3, HarnessId = 1 });
            project.Parts.Add(new PartData { Id = 4, Manufacturer = "Acme", Reference = "ACM-100", LocationId = 2 });
            project.Cables.Add(new CableData { Id = 1, Tag = "W1", Manufacturer = "Wireco", Reference = "WC-3G1.5", LocationFromId = 1 });
            project.Cables.Add(new CableData { Id = 2, Tag = "W2", Manufacturer = "Wireco", Reference = "WC-2x0.75", LocationFromId = 2, HarnessId = 1 });
            project.Harnesses.Add(new Item { Id = 1, Tag = "H1" });
            store.Save(project);
        }

        private static void Class(EnvData env, int id, int classId, int parentId, EwClassificationType type, string en, string de)
        {
            var c = new ClassData { Id = id, ClassId = classId, ParentId = parentId, Type = type, ClassificationId = (int)type + 1 };
            c.Set("tra_0_en", en);
            c.Set("tra_0_de", de);
            env.Classes.Add(c);
        }

        private static void Part(Store store, EnvData env, int id, string manufacturer, string reference, string library, int classId, string description, string path3D)
        {
            var part = Catalog(id, "cre", manufacturer, reference, library, classId, description);
            part.Set("cre_3dpartpath", path3D);
            if (path3D != null)
            {
                var file = Path.Combine(store.Dir, env.PartsFolder, path3D);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                System.IO.File.WriteAllText(file, "3D part " + reference);
            }

            env.Parts.Add(part);
        }

        private static void Cable(EnvData env, int id, string manufacturer, string reference, int classId, string description, double section)
        {
            var cable = Catalog(id, "car", manufacturer, reference, "Standard", classId, description);
            cable.Set("car_section", section);
            env.Cables.Add(cable);
        }

        private static Item Catalog(int id, string prefix, string manufacturer, string reference, string library, int classId, string description)
        {
            var item = new Item { Id = id };
            item.Set(prefix + "_uid", $"{prefix}-{id:D4}");
            item.Set(prefix + "_manufacturer", manufacturer);
            item.Set(prefix + "_reference", reference);
            item.Set(prefix + "_lib_name", library);
            item.Set(prefix + "_classnode", classId);
            item.Set(prefix + "_description_en", description);
            item.Set(prefix + "_articlenumber", reference.Replace("-", ""));
            item.Set(prefix + "_creationdate", "2024-01-15T09:00:00");
            return item;
        }

        private static void File(Store store, ProjectData project, int id, string path, EwFileType type, int bookId, int orderNo, int locationId, string title)
        {
            var file = new FileData { Id = id, Path = path, Type = type, BookId = bookId, OrderNo = orderNo, LocationId = locationId };
            file.Set("fil_title", title);
            project.Files.Add(file);
            var fullPath = Path.Combine(store.ProjectDir(project.Id), path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            System.IO.File.WriteAllText(fullPath, $"{title}{Environment.NewLine}");
        }
    }
}
