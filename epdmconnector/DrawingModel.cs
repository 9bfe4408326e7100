/*
 * Models one drawing file of a design for export. It builds the export path, PLM name and
 * identifier from the drawing's book tag, its "fil_orderno" property and its file ID. It picks the
 * dwg or dxf format from the project configuration and puts itself and its location into the rule
 * context.
 */
using System;
using System.Collections.Generic;
using SW.Common;
using System.IO;
using epdmconnector.Swe;

namespace epdmconnector
{
    public class DrawingModel : SWERealFileModel
    {
        #region Fields

        /// <summary>
        /// Receives the error code of every API read in this class; each read overwrites it.
        /// </summary>
        private EwAPI.EwErrorCode errCode;

        #endregion
        #region Constructor

        public DrawingModel(SweDesignModel design, EwAPI.EwProjectFileX sweFile) : base(design, sweFile)
        {
        }

        #endregion
        #region Properties

        public override string FilePath
        {
            get
            {
                // Example: export dir D, book tag "3", file ID 42, DWG enabled gives D/3/42.dwg.
                return Path.Combine(design.ExportProjectDrawingDir, BookNumber.ToString(),SweFile.getID().ToString()+ "." + Extension);
            }
        }

        long FileOrderNo { get { return SweFile.getProperty("fil_orderno", out errCode); } }

        public string BookNumber
        {
            get
            {
                return Book.Tag;
            }
        }

        private SweLocation Location
        {
            get
            {
                // A new SweLocation is built on every read; nothing is cached.
                return new SweLocation(design,SweFile.getEwProjectLocation(out errCode));
            }
        }

        private bool IsDWGDrawing()
        {
            // Without a project configuration the format is DWG; with one, only an explicit true
            // DWGFormat gives DWG.
            if (design?.Config?.Project == null)
                return true;
            return design?.Config?.Project.DWGFormat == true;
        }

        public override string Extension
        {
            get
            {
                if (!IsDWGDrawing())
                    return "dxf";
                return "dwg";
            }
        }

        public override string PlmName
        {
            get
            {
                // Example: design "Plant", book "3", order number 7 gives "Plant_3_7".
                return design.Name + "_" + BookNumber + "_" + FileOrderNo;
            }
        }

        public override string SweId
        {
            get
            {
                // The prefix follows the current format setting, so the same file ID gives
                // "dwg_42" or "dxf_42".
                return (IsDWGDrawing()? "dwg_": "dxf_") +SweFile.getID();
            }
        }

        public override string PlmConfig
        {
            get
            {
                return "Drawing";
            }
        }

        public bool IsSheet
        {
            get
            {
                // A null SweFile gives false; otherwise the check is a case-sensitive match on the
                // ".ewg" ending.
                return this.SweFile?.getFilePath(out errCode).EndsWith(".ewg") ?? false;
            }
        }


        #endregion
        #region Methods Public

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            // Base entries go in first, so the DRAWING and LOCATION keys replace any same-named
            // ones.
            base.AddToRuleContext(context);
            context["DRAWING"] = this;
            context["LOCATION"] = Location;
        }

        #endregion

    }
}
