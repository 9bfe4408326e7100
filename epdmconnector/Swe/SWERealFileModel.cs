/*
 * Wraps one SOLIDWORKS Electrical project file, held as an EwAPI COM object, as an EDA file model.
 * Properties are read and written through a field string that StringUtil splits into a
 * SweFileProperties kind, a code and a language; that kind selects the matching getter or setter
 * on the COM file. API error codes are kept in errCode and logged as warnings.
 * UpdateFileProperties writes each value and then commits with update, which throws through
 * SweHelper on error. ResetSweFileComPointer can release the COM pointer, and the pointer is
 * fetched again by ID on next use.
 */
using System.Collections.Generic;
using System.IO;
using epdmconnector.EpdmObjects;
using SW.Common;

// ReSharper disable once IdentifierTypo
namespace epdmconnector.Swe
{
    public class SWERealFileModel : EdaFileModel
    {
        /// <summary>
        /// Null after ResetSweFileComPointer, or when constructed with null; SweFileId then lets
        /// SweFile look the file up again.
        /// </summary>
        protected EwAPI.EwProjectFileX _sweFile;
        protected int SweFileId;
        /// <summary>
        /// Shared by every read and write on this instance, so it reflects only the most recent API
        /// call.
        /// </summary>
        private EwAPI.EwErrorCode errCode;

        public SWERealFileModel(SweDesignModel design, EwAPI.EwProjectFileX file) : base(design)
        {
            _sweFile = file;
        }

        internal EwAPI.EwProjectFileX SweFile
        {
            get
            {
                // The pointer is re-fetched from the design by its saved ID; an ID of 0 means
                // nothing was saved, so null is returned.
                if (_sweFile == null && SweFileId != 0)
                {
                    _sweFile = design.SweImplementation.FileById(SweFileId);
                }

                return _sweFile;
            }
        }

        /// <summary>
        /// Keeps only the numeric ID and drops the COM reference, which SweFile restores lazily.
        /// </summary>
        public void ResetSweFileComPointer()
        {
            if (_sweFile != null)
            {
                // The ID is read before the pointer is cleared; without it, the file could not be
                // found again.
                SweFileId = _sweFile.getID();
                _sweFile = null;
            }
        }

        public override string FilePath { get; set; }
        public override string PlmConfig { get; set; }

        public override string PlmName
        {
            get
            {
                // The getter always reads fil_title from the file through the Mark case.
                return GetFieldValue(SweFileProperties.Mark.ToString()).ToString();
            }

            set
            {
                base.PlmName = value;
            }
        }

        public override string SweId
        {
            get
            {
                // E.g. file ID 42 gives file_42.
                return "file_" + GetFieldValue("ID")?.ToString();
            }

            set
            {
                base.SweId = value;
            }
        }

        public override string Extension => StringUtil.GetFileExtensions(this.FilePath);

        /// <summary>
        /// The bundle ID comes from the fil_bun_id database property, and this read also overwrites
        /// errCode.
        /// </summary>
        protected SweBundle Book => design.Bundle(this.SweFile.getProperty("fil_bun_id", out errCode));

        public override object GetFieldValue(string field)
        {
            string propertyCode;
            string language;

            // Splits the field into a property kind plus a code and a language; a numeric code
            // selects the variable for the TranslatedData and UserData kinds.
            SweFileProperties property = StringUtil.GetPropertyCodeAndVariable<SweFileProperties>(
                field,
                out propertyCode,
                out language);

            // A non-numeric code becomes 0, which is also the variable that Description uses.
            var variableID = int.TryParse(propertyCode, out int pCode) ? pCode : 0;
            // Reset so that an earlier error is not reported for cases that make no API call, such
            // as SweExtension.
            errCode = EwAPI.EwErrorCode.EW_NO_ERROR;

            object value;

            switch (property)
            {
                case SweFileProperties.ID:
                    value = this.SweFile.getID();
                    break;

                case SweFileProperties.SweId:
                    value = this.SweId;
                    break;

                case SweFileProperties.Description:
                    // Description is translated-data variable 0 in the current language;
                    // DescriptionLang uses the language parsed from the field.
                    value = this.SweFile.getTranslatedData(0, this.CurrentLanguage, out errCode);
                    break;

                case SweFileProperties.DescriptionLang:
                    value = this.SweFile.getTranslatedData(0, language, out errCode);
                    break;

                case SweFileProperties.TranslatedData:
                    value = this.SweFile.getTranslatedData(variableID, this.CurrentLanguage, out errCode);
                    break;

                case SweFileProperties.TranslatedDataLang:
                    value = this.SweFile.getTranslatedData(variableID, language, out errCode);
                    break;

                case SweFileProperties.UserData:
                    value = this.SweFile.getUserData(variableID, out errCode);
                    break;

                case SweFileProperties.DBField:
                    // DBField passes the raw code string as the property name, not the parsed
                    // integer.
                    value = this.SweFile.getProperty(propertyCode, out errCode);
                    break;

                case SweFileProperties.SweExtension:
                    value = Extension;
                    break;

                case SweFileProperties.SweNameWithoutExtension:
                    value = Path.GetFileNameWithoutExtension(this.FilePath);
                    break;

                case SweFileProperties.Mark:
                    value = this.SweFile.getProperty("fil_title", out errCode);
                    break;

                default:
                    // An unrecognized kind throws instead of returning null.
                    throw new System.ArgumentException("SWEFile: Unkown property for evaluation: " + field);
            }

            // A failed read is only logged; the returned value is still whatever the API gave
            // back. The code is kept before SweId, whose read resets errCode.
            if (errCode != EwAPI.EwErrorCode.EW_NO_ERROR)
            {
                var failedCode = errCode;
                log.Warn(
                    $"{nameof(GetFieldValue)}: Failed to read property {propertyCode} for SWE File {this.SweId}: {failedCode}");
            }

            return value;
        }

        protected void SetFieldValue(string field, object value)
        {
            string propertyCode;
            string language;

            SweFileProperties property = StringUtil.GetPropertyCodeAndVariable<SweFileProperties>(
                field,
                out propertyCode,
                out language);

            var variableID = int.TryParse(propertyCode, out int pCode) ? pCode : 0;
            // Text is trimmed and converted to a string, while null stays null; DBField below
            // instead passes the original object untouched.
            string val = value != null ? value.ToString().Trim() : null;

            switch (property)
            {
                case SweFileProperties.ID:
                    // Read-only kinds throw ArgumentException, which stops UpdateFileProperties
                    // before DoUpdate runs.
                    throw new System.ArgumentException("SWE File ID property is readonly");

                case SweFileProperties.Description:
                    this.errCode = this.SweFile.setTranslatedData(0, this.CurrentLanguage, val);
                    break;

                case SweFileProperties.DescriptionLang:
                    this.errCode = this.SweFile.setTranslatedData(0, language, val);
                    break;

                case SweFileProperties.TranslatedData:
                    this.errCode = this.SweFile.setTranslatedData(variableID, this.CurrentLanguage, val);
                    break;

                case SweFileProperties.TranslatedDataLang:
                    this.errCode = this.SweFile.setTranslatedData(variableID, language, val);
                    break;

                case SweFileProperties.UserData:
                    this.errCode = this.SweFile.setUserData(variableID, val);
                    break;

                case SweFileProperties.DBField:
                    this.errCode = this.SweFile.setProperty(propertyCode, value);
                    break;

                case SweFileProperties.SweExtension:
                    throw new System.ArgumentException("SWE Extension property is readonly");
                case SweFileProperties.SweNameWithoutExtension:
                    throw new System.ArgumentException("SWE Name property is readonly");
                case SweFileProperties.Mark:
                    throw new System.ArgumentException("SWE Full Name property is readonly");
                default:
                    throw new System.ArgumentException("SWEFile: Unkown property for evaluation: " + field);
            }

            // A failed write is logged as a failed read is.
            if (errCode != EwAPI.EwErrorCode.EW_NO_ERROR)
            {
                var failedCode = errCode;
                log.Warn(
                    $"{nameof(SetFieldValue)}: Failed to write property {propertyCode} for SWE File {this.SweId}: {failedCode}");
            }
        }

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            // Base entries go in first, and then BOOK and SWEFILE overwrite any keys with the same
            // names.
            base.AddToRuleContext(context);
            context["BOOK"] = this.Book;
            context["SWEFILE"] = this;
        }

        /// <summary>
        /// Writes are applied in dictionary order; a failed write is only logged, but a failed
        /// final update throws IntegrationException.
        /// </summary>
        public override void UpdateFileProperties(Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> property in values)
            {
                SetFieldValue(property.Key, property.Value);
            }

            DoUpdate();
        }

        protected void DoUpdate()
        {
            // When no file can be reached, the commit is skipped without any error.
            if (this.SweFile == null)
            {
                return;
            }

            this.errCode = this.SweFile.update();
            // Unlike property reads and writes, a failed commit throws.
            SweHelper.CheckSWEError(this.errCode, $"Update of SWE file properties for file with id {this.SweFile.getID()}");
        }
    }
}
