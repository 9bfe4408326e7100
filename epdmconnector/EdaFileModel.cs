/*
 * Base file model tied to a design. It takes its language from the design unless one has been set.
 * It routes the EPDM file id and version through the design, keyed by this model instance. Derived
 * models override GetFieldValue and UpdateFileProperties, whose defaults throw and do nothing.
 */
using SW.Common;
using SW.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace epdmconnector
{
    public class EdaFileModel : EdaBaseFileModel, IFieldValueGetter
    {
        internal SweDesignModel design;        
        public EdaFileModel(SweDesignModel design)
        {
            this.design = design;
        }
        private string _currentLanguage = "";
        public override string CurrentLanguage
        {
            get
            {
                // A blank or whitespace value counts as unset, so the design's language is fetched
                // and cached on first read. Setting an empty string makes the next read fall back
                // to the design again.
                if (string.IsNullOrWhiteSpace(_currentLanguage))
                {
                    _currentLanguage = design.CurrentLanguage;
                }
                return _currentLanguage;
            }

            set { _currentLanguage = value; }
        }

        public override int EpdmFileId
        {
            get
            {
                // With no design, the id reads as 0 and writes are dropped; the version property
                // below behaves the same way.
                return design?.GetEpdmFileId(this) ?? 0;
            }
            set
            {
                design?.SetEpdmFileId(this, value);
            }
        }

        public override int EpdmFileVersion
        {
            get
            {
                return design?.GetEpdmFileVersion(this) ?? 0;
            }
            set
            {
                design?.SetEpdmFileVersion(this, value);
            }
        }


        public virtual void UpdateFileProperties(Dictionary<string, object> values)
        {
        }

        public virtual object GetFieldValue(string field)
        {
            throw new NotSupportedException("Field evaluation is not supported by this file model: " + field);
        }
    }
}
