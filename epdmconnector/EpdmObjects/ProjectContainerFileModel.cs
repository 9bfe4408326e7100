/*
 * Models a project container (tewzip) file in the vault and finds stale references in it.
 * ValidateProjectFilesReferences reads this file's PDM references with their versions through the
 * connection. It then returns a new list holding only the references whose referenced version
 * differs from the latest one.
 */
using SW.Common;
using SW.Common.FileReferences;
using SW.Common.Interfaces;

namespace epdmconnector.EpdmObjects
{
    public class ProjectContainerFileModel : FileModel
    {
        public ProjectContainerFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBaseFileModel edaFile, string config = "Tewzip") : base(connection, parent, edaFile, config)
        {
        }

        public FileReferenceList ValidateProjectFilesReferences()
        {
            FileReferenceList references = new FileReferenceList();
            Connection.ReadPDMFileReferencesWithVersions(
                references, 
                this.GetEdmFile, 
                "");

            FileReferenceList filesRefsWithVersionsDiff = new FileReferenceList();
            references.References.ForEach(reference =>
            {
                // A version of zero or below on either side means the reference is skipped, so an
                // unknown version never counts as out of date; e.g. latest 5 with referenced 3 is
                // returned, but latest 5 with referenced 0 is not.
                if (reference.VersionLatest > 0 &&
                    reference.VersionReferenced > 0 && 
                    reference.VersionLatest != reference.VersionReferenced)
                {
                    filesRefsWithVersionsDiff.AddReference(reference);
                }
            });
            
            return filesRefsWithVersionsDiff;
        }
    }
}
