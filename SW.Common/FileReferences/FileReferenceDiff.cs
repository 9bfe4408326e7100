namespace SW.Common.FileReferences
{
    /// <summary>
    /// The difference for one reference id between the vault side (original) and the CAD side (modified).
    /// </summary>
    public class FileReferenceDiff
    {
        public FileReference OriginalReference { get; set; }

        public FileReference ModifiedReference { get; set; }

        public bool Added => OriginalReference == null && ModifiedReference != null;

        public bool Removed => OriginalReference != null && ModifiedReference == null;

        public bool Changed => Added || Removed || OriginalReference.Quantity != ModifiedReference.Quantity;

        /// <summary>
        /// A CAD reference that has no vault file model, or one linked to no vault file.
        /// </summary>
        public bool Missing => ModifiedReference != null && (ModifiedReference.fileModel == null || ModifiedReference.fileModel.FileId == 0);
    }
}
