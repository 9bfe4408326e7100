// Stand-in for SWE's API (EwAPI): the catalog (manufacturer parts and cable references, whose fields are
// the columns of tew_catreference / tew_cablereference) and the part and cable classifications.
using System;
using System.Globalization;
using System.Linq;
using EwAPI.State;
using static EwAPI.Result;

namespace EwAPI
{
    /// <summary>
    /// Looks catalog parts and cable references up in the Store's environment lists rather than in
    /// SWE's SQL Server database. A lookup takes the first item whose manufacturer and reference
    /// columns both match after trimming and ignoring case, so "  ABB " finds "abb". Each wrapper
    /// keeps only the item id and a column prefix, and every getter or setter goes through to the
    /// store by the column prefix_field, so "depth" on a part reads "cre_depth". Numeric fields
    /// parse with the invariant culture and read as 0 when absent or unparsable, so "1,5" gives 0.
    /// Classification arrays hold the classes of the asked type.
    /// </summary>
    public class EwManufacturerPartManagerX
    {
        private readonly Store store;

        internal EwManufacturerPartManagerX(Store store)
        {
            this.store = store;
        }

        public EwManufacturerPartX findByManufacturerAndReference(string manufacturer, string reference, out EwErrorCode errorCode)
        {
            var part = EwCatalogReferenceX.Find(store.Env().Parts, "cre", manufacturer, reference, out errorCode);
            return part == null ? null : new EwManufacturerPartX(store, part.Id);
        }

        public dynamic getEwManufacturerPartArray(out EwErrorCode errorCode) =>
            Ok(store.Env().Parts.Select(p => (object)new EwManufacturerPartX(store, p.Id)).ToArray(), out errorCode);
    }

    public class EwCableReferenceManagerX
    {
        private readonly Store store;

        internal EwCableReferenceManagerX(Store store)
        {
            this.store = store;
        }

        public EwCableReferenceX findByManufacturerAndReference(string manufacturer, string reference, out EwErrorCode errorCode)
        {
            var cable = EwCatalogReferenceX.Find(store.Env().Cables, "car", manufacturer, reference, out errorCode);
            return cable == null ? null : new EwCableReferenceX(store, cable.Id);
        }

        public dynamic getEwCableReferenceArray(out EwErrorCode errorCode) =>
            Ok(store.Env().Cables.Select(c => (object)new EwCableReferenceX(store, c.Id)).ToArray(), out errorCode);
    }

    /// <summary>
    /// What catalog parts and cables share; a field "x" is the column "cre_x" or "car_x".
    /// </summary>
    public abstract class EwCatalogReferenceX
    {
        private readonly Ref<Item> reference;
        private readonly string prefix;

        internal EwCatalogReferenceX(Ref<Item> reference, string prefix)
        {
            this.reference = reference;
            this.prefix = prefix;
        }

        internal static Item Find(System.Collections.Generic.List<Item> items, string prefix, string manufacturer, string reference, out EwErrorCode errorCode)
        {
            var item = items.Find(i => Same(i.Get(prefix + "_manufacturer"), manufacturer) && Same(i.Get(prefix + "_reference"), reference));
            errorCode = item == null ? EwErrorCode.EW_OBJECT_NOT_FOUND : EwErrorCode.EW_NO_ERROR;
            return item;
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        internal string Text(string field, out EwErrorCode errorCode) => reference.Text(prefix + "_" + field, out errorCode);

        internal double Number(string field, out EwErrorCode errorCode) =>
            double.TryParse(Text(field, out errorCode), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        internal EwErrorCode Set(string field, object value) => reference.Set(prefix + "_" + field, value);

        public string getArticleNumber(out EwErrorCode errorCode) => Text("articlenumber", out errorCode);
        public int getClassNodeID(out EwErrorCode errorCode) => (int)Number("classnode", out errorCode);
        public string getCreationDate(out EwErrorCode errorCode) => Text("creationdate", out errorCode);
        public string getDescription(string language, out EwErrorCode errorCode) => Text("description_" + language, out errorCode) ?? "";
        public string getLibraryCode(out EwErrorCode errorCode) => Text("lib_name", out errorCode);
        public string getManufacturer(out EwErrorCode errorCode) => Text("manufacturer", out errorCode) ?? "";
        public string getModificationDate(out EwErrorCode errorCode) => Text("modificationdate", out errorCode);
        public string getReference(out EwErrorCode errorCode) => Text("reference", out errorCode) ?? "";
        public string getSerie(out EwErrorCode errorCode) => Text("serie", out errorCode);
        public string getStockNumber(out EwErrorCode errorCode) => Text("stocknumber", out errorCode);
        public string getSupplierName(out EwErrorCode errorCode) => Text("suppliername", out errorCode);
        public dynamic getProperty(string column, out EwErrorCode errorCode) => reference.Text(column, out errorCode);

        public EwErrorCode setArticleNumber(string value) => Set("articlenumber", value);
        public EwErrorCode setClassNodeID(int value) => Set("classnode", value);
        public EwErrorCode setDescription(string language, string value) => Set("description_" + language, value);
        public EwErrorCode setLibraryCode(string value) => Set("lib_name", value);
        public EwErrorCode setManufacturer(string value) => Set("manufacturer", value);
        public EwErrorCode setReference(string value) => Set("reference", value);
        public EwErrorCode setStockNumber(string value) => Set("stocknumber", value);
        public EwErrorCode setSupplierName(string value) => Set("suppliername", value);
        public EwErrorCode setProperty(string column, object value) => reference.Set(column, value);

        // Field changes are written as they are made; update stamps the modification date.
        public EwErrorCode update() => Set("modificationdate", DateTime.Now.ToString("s"));
    }

    public class EwManufacturerPartX : EwCatalogReferenceX
    {
        internal EwManufacturerPartX(Store store, int id) : base(new Ref<Item>(store, id, env => env.Parts), "cre")
        {
        }

        public string get2DConnectionLabelSymbolName(out EwErrorCode errorCode) => Text("connectionlabelsymbol", out errorCode);
        public string get2DFootprintSymbolName(out EwErrorCode errorCode) => Text("footprintsymbol", out errorCode);
        public string get3DPartPath(out EwErrorCode errorCode) => Text("3dpartpath", out errorCode);
        public string getCommercialReference(string language, out EwErrorCode errorCode) => Text("commercialreference_" + language, out errorCode);
        public string getControlFrequency(out EwErrorCode errorCode) => Text("controlfrequency", out errorCode);
        public string getControlVoltage(out EwErrorCode errorCode) => Text("controlvoltage", out errorCode);
        public string getEwCreatorType(out EwErrorCode errorCode) => Text("creatortype", out errorCode);
        public double getDepth(out EwErrorCode errorCode) => Number("depth", out errorCode);
        public double getHeight(out EwErrorCode errorCode) => Number("height", out errorCode);
        public string getLineDiagramSymbolName(out EwErrorCode errorCode) => Text("linediagramsymbol", out errorCode);
        public string getRootMark(out EwErrorCode errorCode) => Text("rootmark", out errorCode);
        public string getSchemeSymbolName(out EwErrorCode errorCode) => Text("schemesymbol", out errorCode);
        public string getEwManufacturerPartType(out EwErrorCode errorCode) => Text("type", out errorCode);
        public string getUseFrequency(out EwErrorCode errorCode) => Text("usefrequency", out errorCode);
        public string getUseVoltage(out EwErrorCode errorCode) => Text("usevoltage", out errorCode);
        public string getValue(int channel, out EwErrorCode errorCode) => Text("value_" + channel, out errorCode);
        public double getWidth(out EwErrorCode errorCode) => Number("width", out errorCode);
        public string getTranslatedData(int channel, string language, out EwErrorCode errorCode) => Text($"tra_{channel}_{language}", out errorCode);
        public string getUserData(int channel, out EwErrorCode errorCode) => Text("usr_" + channel, out errorCode);

        public EwErrorCode set2DConnectionLabelSymbolName(string value) => Set("connectionlabelsymbol", value);
        public EwErrorCode set2DFootprintSymbolName(string value) => Set("footprintsymbol", value);
        public EwErrorCode set3DPartPath(string value) => Set("3dpartpath", value);
        public EwErrorCode setCommercialReference(string language, string value) => Set("commercialreference_" + language, value);
        public EwErrorCode setControlFrequency(string value) => Set("controlfrequency", value);
        public EwErrorCode setControlVoltage(string value) => Set("controlvoltage", value);
        public EwErrorCode setDepth(double value) => Set("depth", value);
        public EwErrorCode setHeight(double value) => Set("height", value);
        public EwErrorCode setLineDiagramSymbolName(string value) => Set("linediagramsymbol", value);
        public EwErrorCode setRootMark(string value) => Set("rootmark", value);
        public EwErrorCode setSchemeSymbolName(string value) => Set("schemesymbol", value);
        public EwErrorCode setSerie(string value) => Set("serie", value);
        public EwErrorCode setUseFrequency(string value) => Set("usefrequency", value);
        public EwErrorCode setUseVoltage(string value) => Set("usevoltage", value);
        public EwErrorCode setValue(int channel, string value) => Set("value_" + channel, value);
        public EwErrorCode setWidth(double value) => Set("width", value);
        public EwErrorCode setTranslatedData(int channel, string language, string value) => Set($"tra_{channel}_{language}", value);
        public EwErrorCode setUserData(int channel, string value) => Set("usr_" + channel, value);
    }

    public class EwCableReferenceX : EwCatalogReferenceX
    {
        internal EwCableReferenceX(Store store, int id) : base(new Ref<Item>(store, id, env => env.Cables), "car")
        {
        }

        public double getBendRadius(out EwErrorCode errorCode) => Number("bendradius", out errorCode);
        public string getCableType(out EwErrorCode errorCode) => Text("type", out errorCode);
        public string getColorCode(out EwErrorCode errorCode) => Text("colorcode", out errorCode);
        public string getCreator(out EwErrorCode errorCode) => Text("creator", out errorCode);
        public double getDiameter(out EwErrorCode errorCode) => Number("diameter", out errorCode);
        public double getCoreDiameter(out EwErrorCode errorCode) => Number("corediameter", out errorCode);
        public string getFamily(out EwErrorCode errorCode) => Text("family", out errorCode);
        public string getGauge(out EwErrorCode errorCode) => Text("gauge", out errorCode);
        public double getSection(out EwErrorCode errorCode) => Number("section", out errorCode);
        public string getStandard(out EwErrorCode errorCode) => Text("standard", out errorCode);
        public double getVoltageDrop(out EwErrorCode errorCode) => Number("voltagedrop", out errorCode);
        public EwWireSizeStandard getWireSizeStandard(out EwErrorCode errorCode) => (EwWireSizeStandard)(int)Number("wiresizestandard", out errorCode);

        public EwErrorCode setBendRadius(double value) => Set("bendradius", value);
        public EwErrorCode setColorCode(string value) => Set("colorcode", value);
        public EwErrorCode setDiameter(double value) => Set("diameter", value);
        public EwErrorCode setCoreDiameter(double value) => Set("corediameter", value);
        public EwErrorCode setFamily(string value) => Set("family", value);
        public EwErrorCode setGauge(string value) => Set("gauge", value);
        public EwErrorCode setSection(double value) => Set("section", value);
        public EwErrorCode setStandard(string value) => Set("standard", value);
        public EwErrorCode setVoltageDrop(double value) => Set("voltagedrop", value);
        public EwErrorCode setWireSizeStandard(EwWireSizeStandard value) => Set("wiresizestandard", (int)value);
    }

    public interface IEwClassificationManagerX
    {
        EwClassificationX getEwClassification(EwClassificationType type, out EwErrorCode errorCode);
    }

    public class EwClassificationManagerX : IEwClassificationManagerX
    {
        private readonly Store store;

        internal EwClassificationManagerX(Store store)
        {
            this.store = store;
        }

        public EwClassificationX getEwClassification(EwClassificationType type, out EwErrorCode errorCode) =>
            Ok(new EwClassificationX(store, type), out errorCode);
    }

    public class EwClassificationX
    {
        private readonly Store store;
        private readonly EwClassificationType type;

        internal EwClassificationX(Store store, EwClassificationType type)
        {
            this.store = store;
            this.type = type;
        }

        public dynamic getEwClassArray(out EwErrorCode errorCode) =>
            Ok(store.Env().Classes.Where(c => c.Type == type).Select(c => (object)new EwClassX(c)).ToArray(), out errorCode);
    }

    public interface IEwClassX
    {
        int getClassID(out EwErrorCode errorCode);
        int getID();
        int getClassificationID(out EwErrorCode errorCode);
        int getParentID(out EwErrorCode errorCode);
        string getTranslatedData(int index, string language, out EwErrorCode errorCode);
    }

    internal sealed class EwClassX : IEwClassX
    {
        private readonly ClassData data;

        internal EwClassX(ClassData data)
        {
            this.data = data;
        }

        public int getClassID(out EwErrorCode errorCode) => Ok(data.ClassId, out errorCode);

        public int getID() => data.Id;

        public int getClassificationID(out EwErrorCode errorCode) => Ok(data.ClassificationId, out errorCode);

        public int getParentID(out EwErrorCode errorCode) => Ok(data.ParentId, out errorCode);

        public string getTranslatedData(int index, string language, out EwErrorCode errorCode) => Ok(data.Get($"tra_{index}_{language}") ?? "", out errorCode);
    }
}
