using SW.Common.Interfaces;

namespace SW.Common.FileReferences
{
    /// <summary>
    /// One reference of a file to a child, identified by FileRefID.
    /// </summary>
    public class FileReference
    {
        public IBaseFileModel fileModel;

        public string FileRefID { get; set; }

        public double Quantity { get; set; }

        public int VersionLatest { get; set; }

        public int VersionReferenced { get; set; }

        public virtual string InformationString =>
            $"{FileRefID}, quantity {Quantity}, referenced version {VersionReferenced}, latest version {VersionLatest}";

        internal FileReference Copy()
        {
            return (FileReference)MemberwiseClone();
        }
    }
}
