/*
 * Models a purchased-part file with its own default configuration name, and exposes the
 * purchased-part extension defined on EdaPurchasedPartModel.
 */
using SW.Common.Configs.Sections;

namespace epdmconnector.EpdmObjects
{
    public class PurchasedPartFileModel : FileModel
    {
        public PurchasedPartFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBaseFileModel edaFile, string config = "PurchasedPart") : base(connection, parent, edaFile, config)
        {
        }

        /// <summary>
        /// Read from EdaPurchasedPartModel.PURCHASED_PART_EXTENSION when this type is initialized.
        /// </summary>
        public static string PURCHASED_PART_EXTENSION = EdaPurchasedPartModel.PURCHASED_PART_EXTENSION;
    }
}
