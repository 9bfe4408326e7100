/*
 * Wraps a project book COM object and the design model so that callers can read book values by
 * field name through IFieldValueGetter. GetFieldValue splits the field into a property, a code and
 * a language, then sends the request to the matching book getter. It logs a warning when the API
 * reports an error. Description and TranslatedData use the design model's current language unless
 * the field names one.
 */
using EwAPI;
using SW.Common.Interfaces;
using SW.Common.Logger;
using SW.Common;
using System;

namespace epdmconnector
{
    public class SweBundle : IFieldValueGetter
    {
        /// <summary>
        /// projectDesign supplies the current language. _sweBook is the COM book that every read
        /// goes through, and ResetSweFileComPointer clears it.
        /// </summary>
        private SweDesignModel projectDesign;
        private EwProjectBookX _sweBook;
        protected ILog logger = LogManager.GetLogger("SweBundle");

        public SweBundle(SweDesignModel design, EwProjectBookX book)
        {
            projectDesign = design;
            _sweBook = book;
        }

        /// <summary>
        /// ID calls the book directly with no error code. GetFieldValue returns this same value for
        /// both the ID and SweId properties.
        /// </summary>
        public int ID
        {
            get
            {
                return _sweBook.getID();
            }
        }

        public string Tag
        {
            get
            {
                // A failed read is logged, as in GetFieldValue, and returns whatever the API gives.
                EwErrorCode err = EwErrorCode.EW_NO_ERROR;
                string tag = _sweBook.getTag(out err);
                if (err != EwErrorCode.EW_NO_ERROR)
                {
                    logger.Warn($"Tag: Failed to read the tag of SWE Book {_sweBook.getID()}: {err}");
                }
                return tag;
            }
        }

        #region Extra

        public EwProjectBookX SweBook
        {
            get
            {
                return _sweBook;
            }
        }

        #endregion

        #region IFieldValueGetter Members

        public Object GetFieldValue(String field)
        {

            // Split the variable.

            String code;
            String lang;

            // Splits field into the property enum, a code and a language. Depending on the case,
            // the code is used as an index, as a database field name, or ignored.
            SweBundleProperties prop = StringUtil.GetPropertyCodeAndVariable<SweBundleProperties>(field, out code, out lang);

            int dataIndex;

            // A code that is missing or not a number gives index 0. For example, code "3" yields 3
            // and code "abc" yields 0, so UserData and TranslatedData then read the same index
            // that Description uses.
            dataIndex = int.TryParse(code, out dataIndex) ? dataIndex : 0;

            object ret;
            // err starts as no-error, so the ID and SweId cases, which read no error code, pass
            // the check below.
            EwErrorCode err = EwErrorCode.EW_NO_ERROR;

            switch (prop)
            {
                case SweBundleProperties.ID:
                    {
                        ret = _sweBook.getID();
                        break;
                    }
                case SweBundleProperties.Tag:
                    {

                        ret = _sweBook.getTag(out err);
                        break;
                    }
                case SweBundleProperties.SweId:
                    {

                        ret = _sweBook.getID();
                        break;
                    }
                case SweBundleProperties.Description:
                    {
                        ret = _sweBook.getTranslatedData(0, projectDesign.CurrentLanguage, out err);
                        break;
                    }
                case SweBundleProperties.DescriptionLang:
                    {
                        ret = _sweBook.getTranslatedData(0, lang, out err);
                        break;
                    }
                case SweBundleProperties.TranslatedData:
                    {
                        ret = _sweBook.getTranslatedData(dataIndex, projectDesign.CurrentLanguage, out err);
                        break;
                    }
                case SweBundleProperties.TranslatedDataLang:
                    {
                        ret = _sweBook.getTranslatedData(dataIndex, lang, out err);
                        break;
                    }
                case SweBundleProperties.UserData:
                    {
                        ret = _sweBook.getUserData(dataIndex, out err);
                        break;
                    }
                case SweBundleProperties.DBField:
                    {
                        // DBField returns at once and skips the warning check below, so a failed
                        // database field read is not logged here.
                        ret = _sweBook.getProperty(code, out err);
                        return ret;
                    }
                default:
                    {
                        // An unknown property throws instead of returning null.
                        throw new System.ArgumentException("SweBundle: Unkown property for evaluation: " + field);
                    }

            }
            // An error is only logged; ret is still returned, holding whatever the API gave.
            if (err != EwErrorCode.EW_NO_ERROR)
            {
                logger.Warn(string.Format("{0}: Failed to read property {1} for SWE Book {2}: {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().Name, code, _sweBook.getID(), err));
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

        /// <summary>
        /// Returns the numeric ID boxed as object.
        /// </summary>
        public Object SweId
        {
            get
            {
                return this.ID;
            }
        }

        #endregion

        /// <summary>
        /// Clears the book reference only. Unlike SweLocation, it keeps no id, so nothing here can
        /// fetch the book again afterward.
        /// </summary>
        public void ResetSweFileComPointer()
        {
            //This implementation of SweBundle can't persist a COM pointer between SWE API useage
            //Therefore to avoid RCW violation errors, COM pointer needs to be reset when no longer required.
            _sweBook = null;
        }
    }
}
