/*
 * Wraps a project location COM object so that callers can read location values by field name
 * through IFieldValueGetter, and can look up the location's associated 3D assembly file. Every
 * read goes through the private Location property. After ResetSweFileComPointer drops the COM
 * reference, Location fetches the object again from the design model using the saved id.
 * GetFieldValue dispatches on the parsed property and logs a warning when the shared errCode
 * reports a failure. The tag path is cached on first successful read.
 */
using EwAPI;
using SW.Common.Interfaces;
using SW.Common.Logger;
using SW.Common;
using System;

namespace epdmconnector
{
    public class SweLocation : IFieldValueGetter
    {
        /// <summary>
        /// _sweLocation may be null between uses. _sweLocationId holds the id captured at reset,
        /// and 0 means none was captured.
        /// </summary>
        private EwProjectLocationX _sweLocation;
        private int _sweLocationId;
        /// <summary>
        /// errCode is shared and set by each API read, including Get3DAssemblyPath. Every
        /// GetFieldValue case that reaches the check assigns it first, so the check sees the
        /// current read.
        /// </summary>
        internal EwErrorCode errCode;
        private SweDesignModel projectDesign;
        protected ILog logger = LogManager.GetLogger("SweLocation");
        private string _tagPath = "";

        public SweLocation(SweDesignModel projectDesign, EwProjectLocationX sweLocation)
        {
            this.projectDesign = projectDesign;
            this._sweLocation = sweLocation;
        }

        public String ID
        {
            get
            {
                return GetFieldValue(SweLocationProperties.ID.ToString()).ToString();
            }
        }

        public virtual String TagPath
        {
            get
            {
                // Only a non-empty result is kept, so an empty tag path is read again on every
                // access. A cached value survives ResetSweFileComPointer.
                if (_tagPath.Length == 0)
                {
                    _tagPath = GetFieldValue(SweLocationProperties.TagPath.ToString()).ToString();
                }
                return _tagPath;
            }
        }

        #region Extra

        /// <summary>
        /// Get Sw 3D assembly associated with location. 
        /// This may not exist and therefore may be an empty string
        /// </summary>
        /// <returns></returns>
        public string Get3DAssemblyPath()
        {
            string returnValue = "";

            logger.Debug("Reading 3D Assembly path for a location " + this.TagPath);

            // Location reacquires the object after ResetSweFileComPointer has cleared it.
            if (Location != null)
            {
                string asmFileName = Location.getAssociated3dAssemblyFile(out errCode);

                // With no associated assembly the name is blank and the method returns an empty
                // string. Otherwise the design model's implementation builds the full path from
                // the name and the location id.
                if (!string.IsNullOrWhiteSpace(asmFileName))
                {
                    returnValue = projectDesign.SweImplementation.GetLocationSw3DFilePath(asmFileName, Location.getID());
                }
            }

            logger.Debug("3D Assembly path is " + returnValue);

            return returnValue;
        }
        #endregion

        #region IFieldValueGetter Members

        public Object GetFieldValue(String field)
        {
            String code;
            String lang;
            SweLocationProperties prop = StringUtil.GetPropertyCodeAndVariable<SweLocationProperties>(field, out code, out lang);

            int dataIndex;

            // Example: code "2" selects index 2, while a missing or non-numeric code selects index
            // 0.
            dataIndex = int.TryParse(code, out dataIndex) ? dataIndex : 0;

            logger.Debug("Reading SWE Location property " + field);

            object ret;

            switch (prop)
            {
                case SweLocationProperties.ID:
                    {
                        // ID and SweId return before the error check, because getID reports no
                        // error code.
                        return Location.getID();
                    }
                case SweLocationProperties.Tag:
                    {
                        ret = Location.getTag(out errCode);
                        break;
                    }
                case SweLocationProperties.TagPath:
                    {
                        ret = Location.getTagPath(out errCode);
                        break;
                    }
                case SweLocationProperties.SweId:
                    {
                        return SweId;
                    }
                case SweLocationProperties.Description:
                    {
                        ret = Location.getTranslatedData(0, CurrentLanguage, out errCode);
                        break;
                    }
                case SweLocationProperties.DescriptionLang:
                    {
                        ret = Location.getTranslatedData(0, lang, out errCode);
                        break;
                    }
                case SweLocationProperties.TranslatedData:
                    {
                        ret = Location.getTranslatedData(dataIndex, CurrentLanguage, out errCode);
                        break;
                    }
                case SweLocationProperties.TranslatedDataLang:
                    {
                        ret = Location.getTranslatedData(dataIndex, lang, out errCode);
                        break;
                    }
                case SweLocationProperties.UserData:
                    {
                        ret = Location.getUserData(dataIndex, out errCode);
                        break;
                    }
                case SweLocationProperties.DBField:
                    {
                        // DBField returns straight away, so a failed read leaves errCode set but
                        // not logged.
                        ret = Location.getProperty(code, out errCode);
                        return ret;
                    }
                default:
                    {
                        throw new ArgumentException("SWELocation: Unkown property for evaluation: " + field);
                    }
            }
            if (errCode != EwErrorCode.EW_NO_ERROR)
            {
                logger.Warn(string.Format("{0}: Failed to read property {1} for SWE Location {2}: {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().Name, code, SweId, errCode));
            }
            return ret;
        }

        public string CurrentLanguage
        {
            get
            {
                return projectDesign.CurrentLanguage;
            }
        }

        public Object SweId
        {
            get
            {
                return Location.getID();
            }
        }

        #endregion

        #region Private methods

        private EwProjectLocationX Location
        {
            get
            {
                // If the _sweLocation is not set and you have an _sweLocationId, attempt an acquisition
                if (_sweLocation == null && _sweLocationId != 0)
                {
                    // Uses the id saved by ResetSweFileComPointer. If the object was built with
                    // null and never reset, the id is 0 and this stays null.
                    _sweLocation = projectDesign.SweImplementation.LocationById(_sweLocationId);
                }
                return _sweLocation;
            }
        }

        public virtual int BundleId
        {
            get
            {
                // Reads database field loc_bun_id through the DBField case and converts its text
                // to int. Convert.ToInt32 throws if the text is not a number.
                return Convert.ToInt32(GetFieldValue("DBField:loc_bun_id").ToString());
            }
        }

        public void ResetSweFileComPointer()
        {
            //This implementation of SweLocation can't persist a COM pointer between SWE API usage
            //Therefore to avoid RCW violation errors, COM pointer needs to be reset when no longer required.
            //next usage will reacquire it
            if (_sweLocation != null)
            {
                // The id is read before the reference is dropped, so the next access to Location
                // can fetch the object again. A second reset while already cleared does nothing.
                _sweLocationId = Location.getID();
                _sweLocation = null;
            }
        }
        #endregion

    }

}
