/*
 * Builds the BOM header models that a design is exported into, in three layouts: one per component
 * type, one global, or one per location. Each subclass fills a context dictionary with the target
 * location, its bundle and a BomComponent. It then calls CreateEdaBomHeader, which pairs the
 * header with a BomFiltrationStrategy that later uses that context to pick the header's lines.
 * Output files go under the design's export project directory and carry the BOM header extension.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace epdmconnector.Swe
{
    public abstract class BomHeaderStrategy
    {
        /// <summary>
        /// These keys are shared with the BomFiltrationStrategy subclasses, which look up LOCATION,
        /// COMPONENT and GLOBAL_BOM.
        /// </summary>
        public static string LOCATION = "LOCATION";
        public static string BOOK = "BOOK";
        public static string COMPONENT = "COMPONENT";
        public static string GLOBAL_BOM = "GLOBAL_BOM";
        protected SweDesignModel _design;

        protected BomHeaderStrategy(SweDesignModel design)
        {
            _design = design;
        }

        public abstract List<EdaBomHeaderModel> GetBomHeaders();

        /// <summary>
        /// Creates a header bound to the design's global BOM and the given filter; pdmFileFullPath
        /// becomes FilePath, pdmFileName becomes PlmName and edaFileName becomes SweId.
        /// </summary>
        protected EdaBomHeaderModel CreateEdaBomHeader(
            string pdmFileFullPath,
            string pdmFileName,
            string edaFileName,
            BomFiltrationStrategy filtrationStrategy,
            Dictionary<string, object> bomHeaderContext = null)
        {
            EdaBomHeaderModel edaBomHeader = new EdaBomHeaderModel(_design, _design.GetGlobalBom, filtrationStrategy);

            //preload of custom filter context - should be before any attribute sets (even the essentials like FilePath.. otherwise they wouldn't guarantee uniqueness in the lists)

            if (bomHeaderContext != null)
            {
                foreach (var context in bomHeaderContext)
                {
                    edaBomHeader.AddToBOMRuleContext(context.Key, context.Value);
                }
            }

            edaBomHeader.FilePath = pdmFileFullPath;
            edaBomHeader.PlmName = pdmFileName;
            edaBomHeader.SweId = edaFileName;

            return edaBomHeader;
        }
    }

    public class BomHeaderByEntityTypeStrategy : BomHeaderStrategy
    {
        public BomHeaderByEntityTypeStrategy(SweDesignModel design) : base(design)
        {
        }

        public override List<EdaBomHeaderModel> GetBomHeaders()
        {
            List<EdaBomHeaderModel> bomHeaders = new List<EdaBomHeaderModel>();

            // Uses only the first location, so an empty Locations list makes this index fail.
            SweLocation targetLocation = _design.Locations[0];

            Dictionary<string, Object> customeFilterContext = new Dictionary<string, object>();
            customeFilterContext.Add(LOCATION, targetLocation);
            customeFilterContext.Add(BOOK, _design.Bundle(targetLocation.BundleId));

            string pdmName = _design.GetFieldValue(SweProperties.Name.ToString()).ToString();
            string sweID = _design.GetFieldValue(SweProperties.ID.ToString()).ToString();

            // Makes one header per BOM_COMPONENTS_TYPE value, reusing the same dictionary and
            // replacing only COMPONENT on each pass; e.g. a design named Plant with type Harness
            // gives the file Plant_Harness.<extension> and the SweId Harness_bom.
            foreach (var type in Enum.GetValues(typeof(BOM_COMPONENTS_TYPE)))
            {
                customeFilterContext[COMPONENT] = new BomComponent(type.ToString());
                string pdmFullPath = Path.Combine(_design.ExportProjectDir, pdmName + "_" + type.ToString() + "." + EdaBomHeaderModel.BOM_HEADER_EXTENSION);
                // Each header gets its own BomByPartTypeStrategy, which matches lines by
                // COMPONENT_TYPE against the type set just above.
                bomHeaders.Add(CreateEdaBomHeader(pdmFullPath, pdmName, type.ToString() + "_bom", new BomByPartTypeStrategy(), customeFilterContext));
            }

            return bomHeaders;
        }
    }

    public class BomHeaderGlobalStrategy : BomHeaderStrategy
    {
        public BomHeaderGlobalStrategy(SweDesignModel design) : base(design)
        {

        }

        public override List<EdaBomHeaderModel> GetBomHeaders()
        {
            List<EdaBomHeaderModel> bomHeaders = new List<EdaBomHeaderModel>();

            // Follows the same first-location rule as the per-type strategy.
            SweLocation targetLocation = _design.Locations[0];

            Dictionary<string, Object> customeFilterContext = new Dictionary<string, object>();
            customeFilterContext.Add(LOCATION, targetLocation);
            customeFilterContext.Add(BOOK, _design.Bundle(targetLocation.BundleId));
            customeFilterContext[COMPONENT] = new BomComponent("Global");

            string pdmName = _design.GetFieldValue(SweProperties.Name.ToString()).ToString();
            string sweID = _design.GetFieldValue(SweProperties.ID.ToString()).ToString();

            // Makes a single header, file <name>_bom.<extension> with SweId global_bom, filtered
            // by BomGlobalStrategy; e.g. design Plant gives Plant_bom.<extension>.
            string pdmFullPath = Path.Combine(_design.ExportProjectDir, pdmName + "_bom." + EdaBomHeaderModel.BOM_HEADER_EXTENSION);
            bomHeaders.Add(CreateEdaBomHeader(pdmFullPath, pdmName, "global_bom", new BomGlobalStrategy(), customeFilterContext));

            return bomHeaders;
        }
    }

    public class BomHeaderByLocationStrategy : BomHeaderStrategy
    {
        public BomHeaderByLocationStrategy(SweDesignModel design) : base(design)
        {
        }

        public override List<EdaBomHeaderModel> GetBomHeaders()
        {
            // The capacity is preset to the location count because exactly one header is made per
            // location.
            List<EdaBomHeaderModel> bomHeaders = new List<EdaBomHeaderModel>(_design.Locations.Count);

            foreach (SweLocation location in _design.Locations)
            {
                Dictionary<string, Object> customeFilterContext = new Dictionary<string, object>();
                customeFilterContext.Add(LOCATION, location);
                customeFilterContext.Add(BOOK, _design.Bundle(location.BundleId));
                // COMPONENT holds the TagPath, while BomByLocationStrategy matches on the TagPath
                // of the LOCATION entry.
                customeFilterContext[COMPONENT] = new BomComponent(location.TagPath);

                // The file name comes from the location's ToString, PlmName is its TagPath, and
                // SweId is bom_ plus its ID; e.g. ID 7 gives bom_7.
                string pdmFullPath = Path.Combine(_design.ExportProjectDir, location?.ToString() + "." + EdaBomHeaderModel.BOM_HEADER_EXTENSION);
                EdaBomHeaderModel bom = CreateEdaBomHeader(pdmFullPath, location.TagPath, "bom_" + location.ID, new BomByLocationStrategy(), customeFilterContext);
                // Within this file, only per-location headers carry a 3D assembly path, which is
                // taken from the location.
                bom.Assembly3DPath = location.Get3DAssemblyPath();
                bomHeaders.Add(bom);
            }

            return bomHeaders;
        }
    }
}
