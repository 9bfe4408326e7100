/*
 * Describes the design's archived project file for export, with a fixed extension, SweId and
 * configuration, and a path derived from the design name.
 */
using System.IO;
using SW.Common;

namespace epdmconnector
{
    public class TewzipModel : EdaFileModel, IProjectContainer
    {
        public TewzipModel(SweDesignModel design) : base(design)
        {
        }

        private string _assembly3DPath;

        public string Assembly3DPath
        {
            get { return _assembly3DPath; }
            set { _assembly3DPath = value; }
        }

        public override string FilePath
        {
            get
            {
                // E.g. a design named Plant gives Plant.proj.tewzip in the archive directory,
                // after MakeValidFileName cleans the combined name.
                return Path.Combine(design.ExportProjectArchiveDir, StringUtil.MakeValidFileName(design.Name + ".proj." + Extension));
            }
        }

        public override string Extension
        {
            get
            {
                return "tewzip";
            }
        }

        public override string PlmName
        {
            get { return design.Name; }
        }

        public override string SweId
        {
            get { return "tewzip"; }
        }

        public override string PlmConfig
        {
            get { return "Tewzip"; }
        }
    }
}
