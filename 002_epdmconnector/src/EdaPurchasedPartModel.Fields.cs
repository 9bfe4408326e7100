using System;

namespace epdmconnector
{
    public partial class EdaPurchasedPartModel
    {
        /// <summary>
        /// Library parts override the field access; the base part has no library fields.
        /// </summary>
        public virtual object GetFieldValue(string field)
        {
            throw new NotSupportedException("Field evaluation is not supported by this part model: " + field);
        }

        public virtual void SetFieldValue(string field, object value)
        {
            throw new NotSupportedException("Field update is not supported by this part model: " + field);
        }

        /// <summary>
        /// Commits the changes made through SetFieldValue; the base part holds none.
        /// </summary>
        public virtual void DoUpdate()
        {
            logger.Debug($"DoUpdate: nothing to commit for {PartId}");
        }
    }
}
