/*
 * Models a PDF file in the vault whose outgoing values are reported as pending changes at every
 * check.
 */
using System.Collections.Generic;
using SW.Common.Configs.Sections;

namespace epdmconnector.EpdmObjects
{
    public class PdfFileModel : FileModel
    {
        public PdfFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBaseFileModel edaFile, string config = "File") : base(connection, parent, edaFile, config)
        {
        }

        public override Dictionary<string, object> ChangedValuesToPlm
        {
            // Returns the OUTPUT-direction values from ValuesToSwPdm, with no test of which fields
            // were edited.
            get { return ValuesToSwPdm(EpdmFieldDirection.OUTPUT); }
        }

        /// <summary>
        /// Unconditionally true, which pairs with the getter above.
        /// </summary>
        public override bool HasChangesToPlm => true;
    }
}
