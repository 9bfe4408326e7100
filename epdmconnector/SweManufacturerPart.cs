/*
 * Wraps one manufacturer part from the electrical library as a purchased part and maps field names
 * onto the getters and setters of the API part object. StringUtil.GetPropertyCodeAndVariable
 * splits each field name into an enum member, a code part and a variable part. The code also
 * serves as an integer channel for Value, TranslatedData and UserData. The constructor builds
 * PartId from the trimmed manufacturer and reference, and SweId falls back to it when the uid
 * property is null. SetFieldValue writes single fields and logs nonzero API codes; DoUpdate then
 * calls the object's update.
 */
using System;
using System.Collections.Generic;
using SW.Common;
using SW.Common.Interfaces;

namespace epdmconnector
{
    public class SweManufacturerPart : EdaPurchasedPartModel
    {
        #region Fields

        /// <summary>
        /// Every field read and write goes through this object; only SweId checks it for null.
        /// </summary>
        protected internal EwAPI.EwManufacturerPartX swePart;
        /// <summary>
        /// Shared error slot, overwritten by most API calls here and by the SweId getter.
        /// </summary>
        private EwAPI.EwErrorCode errcode;
        /// <summary>
        /// Supplies the starting language and resolves class names for the ClassName field.
        /// </summary>
        private SweLibraryModel library;

        
        /// <summary>
        /// C# identifiers cannot start with a digit, so names such as "a2DFootprintSymbolName"
        /// carry an "a" prefix, and field names must use that spelling. CouldNotParse and any
        /// unmatched member reach the throwing default branch.
        /// </summary>
        private enum SwePurchasedPartProperties
        {
            CouldNotParse,
            a2DConnectionLabelSymbolName,
            a2DFootprintSymbolName,
            a3DPartPath,
            ArticleNumber,
            ClassNodeID,
            CommercialReference,
            CommercialReferenceLang,
            ControlFrequency,
            ControlVoltage,
            CreationDate,
            Creator,
            Depth,
            Description,
            DescriptionLang,
            Height,
            LibraryCode,
            LineDiagramSymbolName,
            Manufacturer,
            ModificationDate,
            Reference,
            RootMark,
            SchemeSymbolName,
            Serie,
            StockNumber,
            SupplierName,
            Type,
            UseFrequency,
            UseVoltage,
            Value,
            Width,
            DBField,
            ClassName,
            PartId,
            TranslatedData,
            TranslatedDataLang,
            UserData
        }



        #endregion
        #region Constructor

        public SweManufacturerPart(SweLibraryModel library, EwAPI.EwManufacturerPartX part) : base(null)
        {
            this.library = library;
            // The library must not be null, since its language is read here.
            CurrentLanguage = library.CurrentLanguage;       
            swePart = part;
            // Uses the same lookup as callers do. Example: manufacturer "M " and reference " R12"
            // are trimmed and give "M_R12".
            PartId = GetFieldValue(SwePurchasedPartProperties.Manufacturer.ToString())?.ToString() + "_" +
                               GetFieldValue(SwePurchasedPartProperties.Reference.ToString())?.ToString();
        }

        #endregion
        #region Properties

        public override string SweId
        {
            get
            {
                // The "cre_uid" property is used when present; otherwise the id is "purchased_"
                // plus PartId, e.g. "purchased_M_R12".
                return swePart?.getProperty("cre_uid",out errcode) ?? "purchased_" + PartId;
            }
        }

        public override string PlmConfig
        {
            get
            {
                return "PurchasedPart";
            }
        }

        #endregion
        #region Methods Public

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            // Only the PART key is added; the base method is not called.
            context["PART"] = this;
        }

        public override object GetFieldValue(string field)
        {
            string code, variable;
            var property = StringUtil.GetPropertyCodeAndVariable<SwePurchasedPartProperties>(field, out code, out variable);
            // Example: code "3" gives channel 3. A code that is not a number leaves channel at 0,
            // which the channel-based branches then use.
            Int32.TryParse(code, out int channel);
            object result = null;
            // The translated and user data reads write here, so they leave the shared errcode at
            // its previous value.
            EwAPI.EwErrorCode ignoredErrcode;
            switch (property)
            {
                case SwePurchasedPartProperties.a2DConnectionLabelSymbolName:
                    result = swePart.get2DConnectionLabelSymbolName(out errcode);
                    break;

                case SwePurchasedPartProperties.a2DFootprintSymbolName:
                    result = swePart.get2DFootprintSymbolName(out errcode);
                    break;

                case SwePurchasedPartProperties.a3DPartPath:
                    result = swePart.get3DPartPath(out errcode);
                    break;

                case SwePurchasedPartProperties.ArticleNumber:
                    result = swePart.getArticleNumber(out errcode);
                    break;

                case SwePurchasedPartProperties.ClassNodeID:
                    result = swePart.getClassNodeID(out errcode);
                    break;

                case SwePurchasedPartProperties.CommercialReference:
                    // Reads the commercial reference in CurrentLanguage.
                    result = swePart.getCommercialReference(CurrentLanguage,out errcode);
                    break;

                case SwePurchasedPartProperties.CommercialReferenceLang:
                    // Unlike DescriptionLang, which uses the variable part, this takes the
                    // language from the code part.
                    result = swePart.getCommercialReference(code,out errcode);
                    break;

                case SwePurchasedPartProperties.ControlFrequency:
                    result = swePart.getControlFrequency(out errcode);
                    break;

                case SwePurchasedPartProperties.ControlVoltage:
                    result = swePart.getControlVoltage(out errcode);
                    break;

                case SwePurchasedPartProperties.CreationDate:
                    result = swePart.getCreationDate(out errcode);
                    break;

                case SwePurchasedPartProperties.Creator:
                    // Returns the creator type rather than a creator name.
                    result = swePart.getEwCreatorType(out errcode);
                    break;

                case SwePurchasedPartProperties.Depth:
                    result = swePart.getDepth(out errcode);
                    break;

                case SwePurchasedPartProperties.Description:
                    result = swePart.getDescription(CurrentLanguage,out errcode);
                    break;

                case SwePurchasedPartProperties.DescriptionLang:
                    result = swePart.getDescription(variable, out errcode);
                    break;

                case SwePurchasedPartProperties.Height:
                    result = swePart.getHeight(out errcode);
                    break;

                case SwePurchasedPartProperties.LibraryCode:
                    result = swePart.getLibraryCode(out errcode);
                    break;

                case SwePurchasedPartProperties.LineDiagramSymbolName:
                    result = swePart.getLineDiagramSymbolName(out errcode);
                    break;

                case SwePurchasedPartProperties.Manufacturer:
                    // Manufacturer and Reference are trimmed, matching the trimming applied on
                    // write.
                    result = swePart.getManufacturer(out errcode).Trim();
                    break;

                case SwePurchasedPartProperties.ModificationDate:
                    result = swePart.getModificationDate(out errcode);
                    break;

                case SwePurchasedPartProperties.Reference:
                    result = swePart.getReference(out errcode).Trim();
                    break;


                case SwePurchasedPartProperties.RootMark:
                    result = swePart.getRootMark(out errcode);
                    break;


                case SwePurchasedPartProperties.SchemeSymbolName:
                    result = swePart.getSchemeSymbolName(out errcode);
                    break;

                case SwePurchasedPartProperties.Serie:
                    result = swePart.getSerie(out errcode);
                    break;

                case SwePurchasedPartProperties.StockNumber:
                    result = swePart.getStockNumber(out errcode);
                    break;

                case SwePurchasedPartProperties.SupplierName:
                    result = swePart.getSupplierName(out errcode);
                    break;

                case SwePurchasedPartProperties.Type:
                    // Returns the part type from the API; it is read-only in SetFieldValue.
                    result = swePart.getEwManufacturerPartType(out errcode);
                    break;

                case SwePurchasedPartProperties.UseFrequency:
                    result = swePart.getUseFrequency(out errcode);
                    break;

                case SwePurchasedPartProperties.UseVoltage:
                    result = swePart.getUseVoltage(out errcode);
                    break;

                case SwePurchasedPartProperties.Value:
                    // Value is indexed by the channel parsed from the code part.
                    result = swePart.getValue(channel, out errcode);
                    break;

                case SwePurchasedPartProperties.Width:
                    result = swePart.getWidth(out errcode);
                    break;

                case SwePurchasedPartProperties.DBField:
                    // Reads a raw database property named by the code part.
                    result = swePart.getProperty(code, out errcode);
                    break;

                case SwePurchasedPartProperties.ClassName:
                    // Resolves the class node ID through the part library, with the code part
                    // passed along.
                    result = library.PartClassName(SweLibraryType.Part, swePart.getClassNodeID(out errcode), code);
                    break;

                case SwePurchasedPartProperties.PartId:
                    // Returns the cached value, not a fresh read from the part.
                    result = PartId;
                    break;

                case SwePurchasedPartProperties.TranslatedData:
                    // Translated data takes the channel plus CurrentLanguage; TranslatedDataLang
                    // below takes the language from the variable part.
                    result = swePart.getTranslatedData(channel, CurrentLanguage, out ignoredErrcode);
                    break;

                case SwePurchasedPartProperties.TranslatedDataLang:
                    result = swePart.getTranslatedData(channel, variable, out ignoredErrcode);
                    break;

                case SwePurchasedPartProperties.UserData:
                    // User data is indexed by the channel only.
                    result = swePart.getUserData(channel, out ignoredErrcode);
                    break;

                default:
                    // Field names with no case end here with an ArgumentException.
                    throw new ArgumentException("SWEPurchasedPart: Unkown property for evaluation: " + field);
            }

            return result;

        }

        public override void SetFieldValue(string field, object value)
        {
            string code, variable;
            var property = StringUtil.GetPropertyCodeAndVariable<SwePurchasedPartProperties>(field, out code, out variable);
            // The channel is parsed exactly as in GetFieldValue, so a field name addresses the
            // same slot on read and on write.
            Int32.TryParse(code, out int channel);
            // A branch that writes nothing leaves no code from an earlier call.
            errcode = EwAPI.EwErrorCode.EW_NO_ERROR;
            switch (property)
            {
                case SwePurchasedPartProperties.a2DConnectionLabelSymbolName:
                    errcode = swePart.set2DConnectionLabelSymbolName(value.ToString());
                    break;

                case SwePurchasedPartProperties.a2DFootprintSymbolName:
                    errcode = swePart.set2DFootprintSymbolName(value.ToString());
                    break;

                case SwePurchasedPartProperties.a3DPartPath:
                    errcode = swePart.set3DPartPath(value.ToString());
                    break;

                case SwePurchasedPartProperties.ArticleNumber:
                    errcode = swePart.setArticleNumber(value.ToString());
                    break;

                case SwePurchasedPartProperties.ClassNodeID:
                    // The text must parse as an Int32; other text throws FormatException before
                    // the API call.
                    errcode = swePart.setClassNodeID(Convert.ToInt32(value.ToString()));
                    break;

                case SwePurchasedPartProperties.CommercialReference:
                    errcode = swePart.setCommercialReference(CurrentLanguage, value.ToString());
                    break;

                case SwePurchasedPartProperties.CommercialReferenceLang:
                    // The language comes from the code part here as well, matching the read
                    // branch.
                    errcode = swePart.setCommercialReference(code, value.ToString());
                    break;

                case SwePurchasedPartProperties.ControlFrequency:
                    // Frequencies and voltages are passed on as text, while the dimension fields
                    // below are parsed as doubles with the current culture.
                    errcode = swePart.setControlFrequency(value.ToString());
                    break;

                case SwePurchasedPartProperties.ControlVoltage:
                    errcode = swePart.setControlVoltage(value.ToString());
                    break;

                case SwePurchasedPartProperties.CreationDate:
                    // Read-only fields throw before any API call, so nothing is written.
                    throw new ArgumentException($"Swe Part property {property} is Readonly");

                case SwePurchasedPartProperties.Creator:
                    throw new ArgumentException($"Swe Part property {property} is Readonly");

                case SwePurchasedPartProperties.Depth:
                    errcode = swePart.setDepth(Convert.ToDouble(value.ToString()));
                    break;

                case SwePurchasedPartProperties.Description:
                    errcode = swePart.setDescription(CurrentLanguage, value.ToString());
                    break;

                case SwePurchasedPartProperties.DescriptionLang:
                    errcode = swePart.setDescription(variable, value.ToString());
                    break;

                case SwePurchasedPartProperties.Height:
                    errcode = swePart.setHeight(Convert.ToDouble(value.ToString()));
                    break;

                case SwePurchasedPartProperties.LibraryCode:
                    errcode = swePart.setLibraryCode(value.ToString());
                    break;

                case SwePurchasedPartProperties.LineDiagramSymbolName:
                    errcode = swePart.setLineDiagramSymbolName(value.ToString());
                    break;

                case SwePurchasedPartProperties.Manufacturer:
                    // Trimmed on write, as on read.
                    errcode = swePart.setManufacturer(value.ToString().Trim());
                    break;

                case SwePurchasedPartProperties.ModificationDate:
                    throw new ArgumentException($"Swe Part property {property} is Readonly");

                case SwePurchasedPartProperties.Reference:
                    errcode = swePart.setReference(value.ToString().Trim());
                    break;

                case SwePurchasedPartProperties.RootMark:
                    errcode = swePart.setRootMark(value.ToString());
                    break;

                case SwePurchasedPartProperties.SchemeSymbolName:
                    errcode = swePart.setSchemeSymbolName(value.ToString());
                    break;

                case SwePurchasedPartProperties.Serie:
                    // Serie is writable for parts, while the cable class rejects it as read-only.
                    errcode = swePart.setSerie(value.ToString());
                    break;

                case SwePurchasedPartProperties.StockNumber:
                    errcode = swePart.setStockNumber(value.ToString());
                    break;

                case SwePurchasedPartProperties.SupplierName:
                    errcode = swePart.setSupplierName(value.ToString());
                    break;

                case SwePurchasedPartProperties.Type:
                    // Type can be read but not written.
                    throw new ArgumentException($"Swe Part property {property} is Readonly");

                case SwePurchasedPartProperties.UseFrequency:
                    errcode = swePart.setUseFrequency(value.ToString());
                    break;

                case SwePurchasedPartProperties.UseVoltage:
                    errcode = swePart.setUseVoltage(value.ToString());
                    break;

                case SwePurchasedPartProperties.Value:
                    // Writes the text into the channel taken from the code part; the channel is 0
                    // when that part is not a number.
                    errcode = swePart.setValue(channel, value.ToString());
                    break;

                case SwePurchasedPartProperties.Width:
                    errcode = swePart.setWidth(Convert.ToDouble(value.ToString()));
                    break;

                case SwePurchasedPartProperties.DBField:
                    // The value object is passed through without conversion.
                    errcode = swePart.setProperty(code, value);
                    break;

                case SwePurchasedPartProperties.PartId:
                    // Only the local cache changes, so errcode stays EW_NO_ERROR and the SweId
                    // fallback follows the new value.
                    PartId = value.ToString();
                    break;

                case SwePurchasedPartProperties.TranslatedData:
                    // Unlike the matching read, this write stores its code in errcode, so a
                    // failure is logged below.
                    errcode = swePart.setTranslatedData(channel, CurrentLanguage, value.ToString());
                    break;

                case SwePurchasedPartProperties.TranslatedDataLang:
                    errcode = swePart.setTranslatedData(channel, variable, value.ToString());
                    break;

                case SwePurchasedPartProperties.UserData:
                    // Writes user data into the parsed channel, with its error code kept for the
                    // check below.
                    errcode = swePart.setUserData(channel, value.ToString());
                    break;

                default:
                    throw new ArgumentException("SWEPurchasedPart: SetFieldValue: Unkown property for evaluation: " + field);

            }

            // Nonzero error codes are logged and the write goes on; no exception is raised. The
            // code is kept before SweId, whose read sets errcode.
            var failedCode = errcode;
            // Only codes greater than zero count as failures.
            if (failedCode > 0)
                log.Warn($"SweUpdatePartProperty {SweId}:{field} finished with errcode {failedCode}, continuing");
        }


        public override void DoUpdate()
        {
            // Calls update on the API object; field writes alone do not call it.
            swePart.update();
        }

        #endregion
    }
}
