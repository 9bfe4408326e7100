/*
 * Wraps one cable reference from the electrical library as a purchased part and maps field names
 * onto the getters and setters of the API cable object. StringUtil.GetPropertyCodeAndVariable
 * parses each field name into an enum member plus a code and a variable part. Some branches use
 * these as a database column, a language or a class-name argument. The constructor builds PartId
 * from the trimmed manufacturer and reference, and SweId falls back to it when the uid property is
 * null. SetFieldValue writes one field at a time and only logs API error codes; DoUpdate then
 * calls the object's update.
 */
using System;
using System.Collections.Generic;
using SW.Common;
using SW.Common.Interfaces;

namespace epdmconnector
{
    public class SweCableReference : EdaPurchasedPartModel
    {
        #region Fields

        /// <summary>
        /// Every field read and write goes through this object; only SweId guards against it being
        /// null.
        /// </summary>
        protected internal EwAPI.EwCableReferenceX swePart;
        /// <summary>
        /// Shared error slot, overwritten by every API call, including the one inside the SweId
        /// getter.
        /// </summary>
        private EwAPI.EwErrorCode errcode;
        /// <summary>
        /// Supplies the starting language and resolves class names for the ClassName field.
        /// </summary>
        private SweLibraryModel library;

        /// <summary>
        /// Parsed field names map to these members. CouldNotParse has no case in either switch, so
        /// it reaches the throwing default branch like any other unmatched member.
        /// </summary>
        private enum SweCableReferenceProperties
        {
            CouldNotParse,
            ArticleNumber,
            BendRadius,
            CableType,
            ClassNodeID,
            ColorCode,
            CreationDate,
            Creator,
            Description,
            DescriptionLang,
            Diameter,
            CoreDiameter,
            Family,
            Gauge,
            LibraryCode,
            Manufacturer,
            ModificationDate,
            Reference,
            Section,
            Serie,
            Standard,
            StockNumber,
            SupplierName,
            VoltageDrop,
            WireSizeStandard,
            DBField,
            ClassName,
            PartId
        }

        #endregion
        #region Constructor

        public SweCableReference(SweLibraryModel library, EwAPI.EwCableReferenceX part) : base(null)
        {
            this.library = library;
            // The library must not be null, because its language is read here.
            CurrentLanguage = library.CurrentLanguage;
            swePart = part;
            // Both halves use the same field lookup as callers do. Example: manufacturer " M " and
            // reference "R12 " are trimmed by GetFieldValue and give "M_R12".
            PartId = GetFieldValue(SweCableReferenceProperties.Manufacturer.ToString())?.ToString() + "_" +
                               GetFieldValue(SweCableReferenceProperties.Reference.ToString())?.ToString();
        }

        #endregion
        #region Properties

        public override string SweId
        {
            get
            {
                // The "car_uid" property is used when it is present. A null part or a null
                // property gives "purchased_" plus PartId, e.g. "purchased_M_R12".
                return swePart?.getProperty("car_uid",out errcode) ?? "purchased_" + PartId;
            }
        }

        public override string PlmConfig
        {
            get
            {
                return "PurchasedCable";
            }
        }

        #endregion
        #region Methods Public

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            // Only the CABLE key is added; the base method is not called.
            context["CABLE"] = this;
        }

        public override object GetFieldValue(string field)
        {
            object result = null;
            // code feeds DBField (the property name) and ClassName; variable feeds DescriptionLang
            // (the language).
            var property = StringUtil.GetPropertyCodeAndVariable<SweCableReferenceProperties>(field, out string code, out string variable);
            switch (property)
            {
                case SweCableReferenceProperties.ArticleNumber:
                    result = swePart.getArticleNumber(out errcode);
                    break;

                case SweCableReferenceProperties.BendRadius:
                    result = swePart.getBendRadius(out errcode);
                    break;

                case SweCableReferenceProperties.CableType:
                    result = swePart.getCableType(out errcode);
                    break;

                case SweCableReferenceProperties.ClassNodeID:
                    result = swePart.getClassNodeID(out errcode);
                    break;

                case SweCableReferenceProperties.ColorCode:
                    result = swePart.getColorCode(out errcode);
                    break;

                case SweCableReferenceProperties.CreationDate:
                    result = swePart.getCreationDate(out errcode);
                    break;

                case SweCableReferenceProperties.Creator:
                    result = swePart.getCreator(out errcode);
                    break;

                case SweCableReferenceProperties.Description:
                    // The language is the instance's CurrentLanguage, copied from the library at
                    // construction unless changed later.
                    result = swePart.getDescription(CurrentLanguage,out errcode);
                    break;

                case SweCableReferenceProperties.DescriptionLang:
                    // Here the language comes from the field name's variable part instead.
                    result = swePart.getDescription(variable, out errcode);
                    break;

                case SweCableReferenceProperties.Diameter:
                    result = swePart.getDiameter(out errcode);
                    break;

                case SweCableReferenceProperties.CoreDiameter:
                    result = swePart.getCoreDiameter(out errcode);
                    break;

                case SweCableReferenceProperties.Family:
                    result = swePart.getFamily(out errcode);
                    break;

                case SweCableReferenceProperties.Gauge:
                    result = swePart.getGauge(out errcode);
                    break;

                case SweCableReferenceProperties.LibraryCode:
                    result = swePart.getLibraryCode(out errcode);
                    break;

                case SweCableReferenceProperties.Manufacturer:
                    // Manufacturer and Reference are trimmed on read and on write, so PartId
                    // carries no outer whitespace.
                    result = swePart.getManufacturer(out errcode).Trim();
                    break;

                case SweCableReferenceProperties.ModificationDate:
                    result = swePart.getModificationDate(out errcode);
                    break;

                case SweCableReferenceProperties.Reference:
                    result = swePart.getReference(out errcode).Trim();
                    break;


                case SweCableReferenceProperties.Section:
                    result = swePart.getSection(out errcode);
                    break;

                case SweCableReferenceProperties.Serie:
                    result = swePart.getSerie(out errcode);
                    break;

                case SweCableReferenceProperties.Standard:
                    result = swePart.getStandard(out errcode);
                    break;

                case SweCableReferenceProperties.StockNumber:
                    result = swePart.getStockNumber(out errcode);
                    break;

                case SweCableReferenceProperties.SupplierName:
                    result = swePart.getSupplierName(out errcode);
                    break;

                case SweCableReferenceProperties.VoltageDrop:
                    result = swePart.getVoltageDrop(out errcode);
                    break;

                case SweCableReferenceProperties.WireSizeStandard:
                    result = swePart.getWireSizeStandard(out errcode);
                    break;

                case SweCableReferenceProperties.DBField:
                    // Reads a raw database property named by the code part.
                    result = swePart.getProperty(code, out errcode);
                    break;

                case SweCableReferenceProperties.ClassName:
                    // The class node ID is looked up in the cable library, with the code part
                    // passed along.
                    result = library.PartClassName(SweLibraryType.Cable, swePart.getClassNodeID(out errcode), code);
                    break;

                case SweCableReferenceProperties.PartId:
                    // Returns the cached value from the constructor or the last SetFieldValue, not
                    // a fresh read.
                    result = PartId;
                    break;

                default:
                    // Any field name that maps to no case ends here with an ArgumentException.
                    throw new ArgumentException("SweCableReference: Unkown property for evaluation: " + field);
            }

            return result;

        }

        public override void SetFieldValue(string field, object value)
        {
            // The same parsing as GetFieldValue, so a field name that reads also writes, unless
            // its branch throws as read-only.
            var property = StringUtil.GetPropertyCodeAndVariable<SweCableReferenceProperties>(field, out string code, out string variable);
            // A branch that writes nothing leaves no code from an earlier call.
            errcode = EwAPI.EwErrorCode.EW_NO_ERROR;
            switch (property)
            {
                case SweCableReferenceProperties.ArticleNumber:
                    errcode = swePart.setArticleNumber(value.ToString());
                    break;

                case SweCableReferenceProperties.BendRadius:
                    errcode = swePart.setBendRadius(Convert.ToDouble(value.ToString()));
                    break;

                case SweCableReferenceProperties.CableType:
                    // Read-only fields throw before any API call is made.
                    throw new ArgumentException($"Swe Cable property {property} is Readonly");

                case SweCableReferenceProperties.ClassNodeID:
                    // The text must parse as an Int32, e.g. "17" becomes 17.
                    errcode = swePart.setClassNodeID(Convert.ToInt32(value.ToString()));
                    break;

                case SweCableReferenceProperties.ColorCode:
                    errcode = swePart.setColorCode(value.ToString());
                    break;

                case SweCableReferenceProperties.CreationDate:
                    throw new ArgumentException($"Swe Cable property {property} is Readonly");

                case SweCableReferenceProperties.Creator:
                    throw new ArgumentException($"Swe Cable property {property} is Readonly");

                case SweCableReferenceProperties.Description:
                    // Writes the description in CurrentLanguage; DescriptionLang below writes the
                    // language named by the variable part.
                    errcode = swePart.setDescription(CurrentLanguage, value.ToString());
                    break;

                case SweCableReferenceProperties.DescriptionLang:
                    errcode = swePart.setDescription(variable, value.ToString());
                    break;

                case SweCableReferenceProperties.Diameter:
                    errcode = swePart.setDiameter(Convert.ToDouble(value.ToString()));
                    break;

                case SweCableReferenceProperties.CoreDiameter:
                    errcode = swePart.setCoreDiameter(Convert.ToDouble(value.ToString()));
                    break;

                case SweCableReferenceProperties.Family:
                    errcode = swePart.setFamily(value.ToString());
                    break;

                case SweCableReferenceProperties.Gauge:
                    errcode = swePart.setGauge(value.ToString());
                    break;

                case SweCableReferenceProperties.LibraryCode:
                    errcode = swePart.setLibraryCode(value.ToString());
                    break;

                case SweCableReferenceProperties.Manufacturer:
                    // Trimmed on write as on read, so a later read matches what PartId expects.
                    errcode = swePart.setManufacturer(value.ToString().Trim());
                    break;

                case SweCableReferenceProperties.ModificationDate:
                    throw new ArgumentException($"Swe Cable property {property} is Readonly");

                case SweCableReferenceProperties.Reference:
                    errcode = swePart.setReference(value.ToString().Trim());
                    break;

                case SweCableReferenceProperties.Section:
                    errcode = swePart.setSection(Convert.ToDouble(value.ToString()));
                    break;

                case SweCableReferenceProperties.Serie:
                    throw new ArgumentException($"Swe Cable property {property} is Readonly");

                case SweCableReferenceProperties.Standard:
                    errcode = swePart.setStandard(value.ToString());
                    break;

                case SweCableReferenceProperties.StockNumber:
                    errcode = swePart.setStockNumber(value.ToString());
                    break;

                case SweCableReferenceProperties.SupplierName:
                    errcode = swePart.setSupplierName(value.ToString());
                    break;

                case SweCableReferenceProperties.VoltageDrop:
                    errcode = swePart.setVoltageDrop(Convert.ToDouble(value.ToString()));
                    break;

                case SweCableReferenceProperties.WireSizeStandard:
                    // The text is parsed as an int and cast to the enum, so the caller passes the
                    // numeric enum value, not its name.
                    errcode = swePart.setWireSizeStandard((EwAPI.EwWireSizeStandard)Convert.ToInt32(value.ToString()));
                    break;

                case SweCableReferenceProperties.DBField:
                    // Unlike the other branches, the value object is passed through without
                    // conversion.
                    errcode = swePart.setProperty(code, value);
                    break;
                case SweCableReferenceProperties.PartId:
                    // Only the local cache changes and nothing is written to the part, so errcode
                    // stays EW_NO_ERROR. The SweId fallback follows the new PartId.
                    PartId = value.ToString();
                    break;

                default:
                    throw new ArgumentException("SWECableReference: SetFieldValue: Unkown property for evaluation: " + field);

            }

            // Errors are logged and ignored. The code is kept before SweId, whose read sets
            // errcode.
            var failedCode = errcode;
            // Only codes greater than zero are logged.
            if (failedCode > 0)
                log.Warn($"SweUpdateCableProperty {SweId}:{field} finished with errcode {failedCode}, continuing");
        }

        public override void DoUpdate()
        {
            // Calls update on the API object; SetFieldValue never does this itself, so the caller
            // invokes it after the writes.
            swePart.update();
        }

        #endregion
    }
}
