// Stand-in for SWE's API (EwAPI): a project and what it holds (files, books, locations, parts,
// components, cables, harnesses), read from and written to projects/<id>/project.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EwAPI.State;
using static EwAPI.Result;

namespace EwAPI
{
    /// <summary>
    /// Each project object keeps only the Store, a project id and an item id, and looks its record
    /// up again through Ref on every call. A wrapper for a missing id is therefore still built,
    /// while its getters give null or the type's default with the code Ref.Get reports. The
    /// project's manager getters return null once the project is gone, and the managers' array
    /// methods then give an empty array. Locking holds the file open with no sharing until unLock,
    /// so a second wrapper for the same file gets EW_FILE_LOCKED, while a repeated lock on the same
    /// wrapper reuses its stream and succeeds.
    /// </summary>
    public class EwProjectX
    {
        internal readonly Ref<ProjectData> Ref;

        internal EwProjectX(Store store, int id)
        {
            Ref = new Ref<ProjectData>(store, id, id, p => new List<ProjectData> { p });
        }

        private Store Store => Ref.Store;

        private int Id => Ref.Id;

        public int getID() => Id;

        public string getName(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Name;

        public EwErrorCode setName(string name) => Ref.Edit(p => p.Name = name);

        // Changes are written as they are made; update only confirms the project still exists.
        public EwErrorCode update()
        {
            Ref.Get(out var errorCode);
            return errorCode;
        }

        public EwErrorCode remove()
        {
            if (Ref.Get(out var errorCode) == null)
            {
                return errorCode;
            }

            Directory.Delete(Store.ProjectDir(Id), true);
            Store.EditEnv(env => env.CurrentProject = env.CurrentProject == Id ? 0 : env.CurrentProject);
            return EwErrorCode.EW_NO_ERROR;
        }

        public EwProjectExportPDFX newEwProjectExportPDF(out EwErrorCode errorCode) => Found(new EwProjectExportPDFX(this), out errorCode);

        public EwProjectExportPDMX newEwProjectExportPDM(out EwErrorCode errorCode) => Found(new EwProjectExportPDMX(this), out errorCode);

        public EwProjectFileManagerX getEwProjectFileManager(out EwErrorCode errorCode) => Found(new EwProjectFileManagerX(Store, Id), out errorCode);

        public EwProjectLocationManagerX getEwProjectLocationManager(out EwErrorCode errorCode) => Found(new EwProjectLocationManagerX(Store, Id), out errorCode);

        public EwProjectManufacturerPartManagerX getEwProjectManufacturerPartManager(out EwErrorCode errorCode) =>
            Found(new EwProjectManufacturerPartManagerX(Store, Id), out errorCode);

        public EwProjectCableManagerX getEwProjectCableManager(out EwErrorCode errorCode) => Found(new EwProjectCableManagerX(Store, Id), out errorCode);

        public EwProjectHarnessManagerX getEwProjectHarnessManager(out EwErrorCode errorCode) => Found(new EwProjectHarnessManagerX(Store, Id), out errorCode);

        public EwProjectBookManagerX getEwProjectBookManager(out EwErrorCode errorCode) => Found(new EwProjectBookManagerX(Store, Id), out errorCode);

        public string getFolderPath(EwProjectFolderPathValue value, out EwErrorCode errorCode) => Found(Store.ProjectDir(Id), out errorCode);

        public string getContractNumber(out EwErrorCode errorCode) => Ref.Text("ContractNumber", out errorCode);
        public string getCustomerAddress1(out EwErrorCode errorCode) => Ref.Text("CustomerAddress1", out errorCode);
        public string getCustomerAddress2(out EwErrorCode errorCode) => Ref.Text("CustomerAddress2", out errorCode);
        public string getCustomerAddress3(out EwErrorCode errorCode) => Ref.Text("CustomerAddress3", out errorCode);
        public string getCustomerName(out EwErrorCode errorCode) => Ref.Text("CustomerName", out errorCode);
        public string getDrawingOfficeAddress1(out EwErrorCode errorCode) => Ref.Text("DrawingOfficeAddress1", out errorCode);
        public string getDrawingOfficeAddress2(out EwErrorCode errorCode) => Ref.Text("DrawingOfficeAddress2", out errorCode);
        public string getDrawingOfficeAddress3(out EwErrorCode errorCode) => Ref.Text("DrawingOfficeAddress3", out errorCode);
        public string getDrawingOfficeName(out EwErrorCode errorCode) => Ref.Text("DrawingOfficeName", out errorCode);
        public EwErrorCode setContractNumber(string value) => Ref.Set("ContractNumber", value);
        public EwErrorCode setCustomerAddress1(string value) => Ref.Set("CustomerAddress1", value);
        public EwErrorCode setCustomerAddress2(string value) => Ref.Set("CustomerAddress2", value);
        public EwErrorCode setCustomerAddress3(string value) => Ref.Set("CustomerAddress3", value);
        public EwErrorCode setCustomerName(string value) => Ref.Set("CustomerName", value);
        public EwErrorCode setDrawingOfficeAddress1(string value) => Ref.Set("DrawingOfficeAddress1", value);
        public EwErrorCode setDrawingOfficeAddress2(string value) => Ref.Set("DrawingOfficeAddress2", value);
        public EwErrorCode setDrawingOfficeAddress3(string value) => Ref.Set("DrawingOfficeAddress3", value);
        public EwErrorCode setDrawingOfficeName(string value) => Ref.Set("DrawingOfficeName", value);

        public string getTranslatedData(int index, string language, out EwErrorCode errorCode) => Ref.Translated(index, language, out errorCode);

        public EwErrorCode setTranslatedData(int index, string language, string value) => Ref.SetTranslated(index, language, value);

        public string getUserData(int index, out EwErrorCode errorCode) => Ref.User(index, out errorCode);

        public EwErrorCode setUserData(int index, string value) => Ref.SetUser(index, value);

        private T Found<T>(T result, out EwErrorCode errorCode) => Ref.Get(out errorCode) == null ? default(T) : result;
    }

    /// <summary>
    /// The stand-in's own base of the project's managers: the project they read.
    /// </summary>
    public abstract class ProjectItemManager
    {
        internal readonly Store store;
        internal readonly int projectId;

        internal ProjectItemManager(Store store, int projectId)
        {
            this.store = store;
            this.projectId = projectId;
        }

        // Every record of one kind in the project, wrapped; none when the project is gone.
        internal dynamic All<T>(Func<ProjectData, List<T>> kind, Func<int, object> wrap, out EwErrorCode errorCode) where T : Item =>
            Ok(store.Project(projectId) is ProjectData project ? kind(project).Select(x => wrap(x.Id)).ToArray() : new object[0], out errorCode);
    }

    public class EwProjectFileManagerX : ProjectItemManager
    {
        internal EwProjectFileManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        public EwProjectFileX findEwProjectFileByID(int id, out EwErrorCode errorCode)
        {
            var file = new EwProjectFileX(store, projectId, id);
            return file.Ref.Get(out errorCode) == null ? null : file;
        }

        public dynamic getEwProjectFileArray(out EwErrorCode errorCode) =>
            All(p => p.Files, id => new EwProjectFileX(store, projectId, id), out errorCode);
    }

    public interface IEwProjectFileX
    {
        EwErrorCode @lock();
        EwErrorCode unLock();
        string getFilePath(out EwErrorCode errorCode);
    }

    public class EwProjectFileX : IEwProjectFileX
    {
        internal readonly Ref<FileData> Ref;
        private FileStream locked;

        internal EwProjectFileX(Store store, int projectId, int id)
        {
            Ref = new Ref<FileData>(store, projectId, id, p => p.Files);
        }

        public int getID() => Ref.Id;

        public string getFilePath(out EwErrorCode errorCode) => Ref.FullPath(Ref.Get(out errorCode)?.Path);

        public EwFileType getFileType() => Ref.Get(out _)?.Type ?? EwFileType.kFileOther;

        public EwProjectLocationX getEwProjectLocation(out EwErrorCode errorCode) =>
            EwProjectLocationManagerX.Find(Ref.Store, Ref.ProjectId, Ref.Get(out errorCode)?.LocationId ?? 0);

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);

        public EwErrorCode setProperty(string name, object value) => Ref.Set(name, value);

        public object getTranslatedData(int index, string language, out EwErrorCode errorCode) => Ref.Translated(index, language, out errorCode);

        public EwErrorCode setTranslatedData(int index, string language, string value) => Ref.SetTranslated(index, language, value);

        public object getUserData(int index, out EwErrorCode errorCode) => Ref.User(index, out errorCode);

        public EwErrorCode setUserData(int index, string value) => Ref.SetUser(index, value);

        public EwErrorCode update()
        {
            Ref.Get(out var errorCode);
            return errorCode;
        }

        // Locking opens the file exclusively; it fails while another program holds it open.
        public EwErrorCode @lock()
        {
            try
            {
                locked = locked ?? File.Open(getFilePath(out _), FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return EwErrorCode.EW_NO_ERROR;
            }
            catch (IOException)
            {
                return EwErrorCode.EW_FILE_LOCKED;
            }
        }

        public EwErrorCode unLock()
        {
            locked?.Dispose();
            locked = null;
            return EwErrorCode.EW_NO_ERROR;
        }
    }

    public class EwProjectLocationManagerX : ProjectItemManager
    {
        internal EwProjectLocationManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        internal static EwProjectLocationX Find(Store store, int projectId, int id)
        {
            var location = new EwProjectLocationX(store, projectId, id);
            return location.Ref.Get(out _) == null ? null : location;
        }

        public EwProjectLocationX findEwProjectLocationByID(int id, out EwErrorCode errorCode)
        {
            var location = Find(store, projectId, id);
            errorCode = location == null ? EwErrorCode.EW_OBJECT_NOT_FOUND : EwErrorCode.EW_NO_ERROR;
            return location;
        }

        public dynamic getEwProjectLocationArray(out EwErrorCode errorCode) =>
            All(p => p.Locations, id => new EwProjectLocationX(store, projectId, id), out errorCode);
    }

    public class EwProjectLocationX
    {
        internal readonly Ref<LocationData> Ref;

        internal EwProjectLocationX(Store store, int projectId, int id)
        {
            Ref = new Ref<LocationData>(store, projectId, id, p => p.Locations);
        }

        public int getID() => Ref.Id;

        public object getTag(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Tag;

        public string getTagPath(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.TagPath;

        public object getTranslatedData(int index, string language, out EwErrorCode errorCode) => Ref.Translated(index, language, out errorCode);

        public object getUserData(int index, out EwErrorCode errorCode) => Ref.User(index, out errorCode);

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);

        public string getAssociated3dAssemblyFile(out EwErrorCode errorCode) => Ref.FullPath(Ref.Get(out errorCode)?.Assembly3D);
    }

    public class EwProjectBookManagerX : ProjectItemManager
    {
        internal EwProjectBookManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        public dynamic getEwProjectBookArray(out EwErrorCode errorCode) =>
            All(p => p.Books, id => new EwProjectBookX(store, projectId, id), out errorCode);
    }

    public class EwProjectBookX
    {
        private readonly Ref<Item> Ref;

        internal EwProjectBookX(Store store, int projectId, int id)
        {
            Ref = new Ref<Item>(store, projectId, id, p => p.Books);
        }

        public int getID() => Ref.Id;

        public string getTag(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Tag;

        public object getTranslatedData(int index, string language, out EwErrorCode errorCode) => Ref.Translated(index, language, out errorCode);

        public object getUserData(int index, out EwErrorCode errorCode) => Ref.User(index, out errorCode);

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);
    }

    public class EwProjectManufacturerPartManagerX : ProjectItemManager
    {
        internal EwProjectManufacturerPartManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        public dynamic getEwProjectManufacturerPartArray(out EwErrorCode errorCode) =>
            All(p => p.Parts, id => new EwProjectManufacturerPartX(store, projectId, id), out errorCode);
    }

    public class EwProjectManufacturerPartX
    {
        private readonly Ref<PartData> Ref;

        internal EwProjectManufacturerPartX(Store store, int projectId, int id)
        {
            Ref = new Ref<PartData>(store, projectId, id, p => p.Parts);
        }

        public EwProjectComponentX getEwProjectComponent(out EwErrorCode errorCode)
        {
            var component = new EwProjectComponentX(Ref.Store, Ref.ProjectId, Ref.Get(out errorCode)?.ComponentId ?? 0);
            return component.Ref.Get(out _) == null ? null : component;
        }

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);

        public string getReference(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Reference;

        public string getManufacturer(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Manufacturer;

        public EwProjectLocationX getEwProjectLocation(out EwErrorCode errorCode) =>
            EwProjectLocationManagerX.Find(Ref.Store, Ref.ProjectId, Ref.Get(out errorCode)?.LocationId ?? 0);

        public bool getExcludeFromBillOfMaterials(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.ExcludeFromBom ?? false;
    }

    public class EwProjectComponentX
    {
        internal readonly Ref<ComponentData> Ref;

        internal EwProjectComponentX(Store store, int projectId, int id)
        {
            Ref = new Ref<ComponentData>(store, projectId, id, p => p.Components);
        }

        public string getTagPath(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.TagPath;

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);
    }

    public class EwProjectCableManagerX : ProjectItemManager
    {
        internal EwProjectCableManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        public dynamic getEwProjectCableArray(out EwErrorCode errorCode) =>
            All(p => p.Cables, id => new ewProjectCableX(store, projectId, id), out errorCode);
    }

    public class ewProjectCableX
    {
        private readonly Ref<CableData> Ref;

        internal ewProjectCableX(Store store, int projectId, int id)
        {
            Ref = new Ref<CableData>(store, projectId, id, p => p.Cables);
        }

        public dynamic getProperty(string name, out EwErrorCode errorCode) => Ref.Field(name, out errorCode);

        public string getReference(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Reference;

        public string getManufacturer(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Manufacturer;

        public string getTag(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Tag;
    }

    public class EwProjectHarnessManagerX : ProjectItemManager
    {
        internal EwProjectHarnessManagerX(Store store, int projectId) : base(store, projectId)
        {
        }

        public EwProjectHarnessX findEwProjectHarnessByID(int id, out EwErrorCode errorCode)
        {
            var harness = new EwProjectHarnessX(store, projectId, id);
            return harness.Ref.Get(out errorCode) == null ? null : harness;
        }
    }

    public class EwProjectHarnessX
    {
        internal readonly Ref<Item> Ref;

        internal EwProjectHarnessX(Store store, int projectId, int id)
        {
            Ref = new Ref<Item>(store, projectId, id, p => p.Harnesses);
        }

        public string getTag(out EwErrorCode errorCode) => Ref.Get(out errorCode)?.Tag;
    }
}
