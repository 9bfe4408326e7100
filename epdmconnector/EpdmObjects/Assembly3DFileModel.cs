/*
 * Models a 3D assembly file, passing its connection, parent folder and configuration name (default
 * "Default") to BaseFileModel.
 */
using epdmconnector;

namespace epdmconnector.EpdmObjects
{
    public class Assembly3DFileModel : BaseFileModel
    {
        public Assembly3DFileModel(IEpdmConnectionManager connection, FolderModel parent, string config = "Default")
            : base(connection, parent, config)
        {
        }
    }
}
