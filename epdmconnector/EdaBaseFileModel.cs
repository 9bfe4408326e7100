/*
 * Holds the base state for a file passed between the design side and PLM: EPDM id and version,
 * name, path, language and a local-removal flag. Subclasses override the virtual members to supply
 * the extension, SweId, PLM config and rule-context entries. PlmNameWithExtension and ToString are
 * derived from PlmName and Extension.
 */
using SW.Common.Interfaces;
using SW.Common;
using SW.Common.Logger;
using System;
using System.Collections.Generic;

namespace epdmconnector
{
    public class EdaBaseFileModel
    {
        #region Fields

        private string _currentLanguage = "en";
     
        protected ILog log = LogManager.GetLogger(nameof(EdaBaseFileModel));

        #endregion
        #region Constructor

        public EdaBaseFileModel()
        {
        }


        #endregion
        #region Properties

        public virtual int EpdmFileId
        {
            get;set;
        }

        public virtual int EpdmFileVersion
        {
            get; set;
        }

        public virtual string Extension { get; }

        public virtual string FilePath { get; set; }

        public virtual string PlmName { get; set; }

        public virtual string PlmNameWithExtension
        {
            get
            {
                // Example: PlmName "A_1_7" and Extension "dwg" give "A_1_7.dwg"; a null or empty
                // PlmName gives null rather than ".dwg".
                if (!String.IsNullOrEmpty(PlmName))
                    return PlmName + "." + Extension;
                else
                    return null;
            }
        }

        public virtual string SweId
        {
            get
            {
                // Types that do not override SweId throw on both read and write.
                throw new NotImplementedException("SweID: not implemented for "+GetType().Name);
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public virtual string PlmConfig
        {
            get
            {
                // The getter throws unless overridden, while the setter quietly drops the value.
                throw new NotImplementedException("PlmConfig: not implemented for " + GetType().Name);
            }
            set
            {             
            }
        }

        public virtual bool IsVirtual { get { return false; } }
        public bool RemoveLocal { get; set; }

        /// <summary>
        /// Defaults to "en"; the Swe part classes copy their library's language in here when they
        /// are constructed.
        /// </summary>
        public virtual string CurrentLanguage { get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
            }
        }

      
        #endregion
        #region Methods Public

        public override string ToString()
        {
            // The text is the type name, ": " and the name with extension, which is empty when
            // PlmName is unset.
            return base.ToString()+": "+PlmNameWithExtension;
        }

        /// <summary>
        /// Adds nothing here; overrides add their own keys.
        /// </summary>
        public virtual void AddToRuleContext(Dictionary<string, object> context)
        {
     
        }

        #endregion

    }
}
