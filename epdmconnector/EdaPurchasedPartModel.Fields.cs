namespace epdmconnector
{
    /// <summary>
    /// Library parts (SweManufacturerPart, SweCableReference) give the field access.
    /// </summary>
    public abstract partial class EdaPurchasedPartModel
    {
        public abstract object GetFieldValue(string field);

        public abstract void SetFieldValue(string field, object value);

        /// <summary>
        /// Commits the changes made through SetFieldValue.
        /// </summary>
        public abstract void DoUpdate();
    }
}
