/*
 * Describes a design's PDF export. File names come from the design name, optionally prefixed by
 * the bundle tag, then made valid and placed in the design's export PDF directory. FilePath
 * honours UseBook for the prefix, while FilePathForExport never adds it. The bundle also shapes
 * SweId and is exposed to rules under the BOOK key.
 */
using SW.Common;
using System.Collections.Generic;
using System.IO;


namespace epdmconnector
{
    public class PdfModel : EdaFileModel
    {
        SweBundle _book;
        public PdfModel(SweDesignModel design, SweBundle book) : base(design)
        {
            this._book = book;
        }
        public bool UseBook { get; set; }

        public string GetPdfFileName(bool useBookPrefix = true)
        {
            string pdfName = "";
            if (useBookPrefix)
            {
                // With book tag "A1" and design "Main", the name becomes "A1-Main" before
                // cleaning. _book must be set when the prefix is requested.
                pdfName = _book.Tag + "-";
            }

            pdfName = StringUtil.MakeValidFileName(pdfName + design.Name);

            return pdfName;
        }

        public string FilePathForExport
        {
            get
            {
                string fileName = GetPdfFileName(false);
                return Path.Combine(design.ExportProjectPdfDir, fileName + "." + Extension);
            }
        }

        public override string FilePath
        {
            get
            {
                // UseBook starts false, so until it is set this path matches FilePathForExport.
                string fileName = GetPdfFileName(UseBook);
                return Path.Combine(design.ExportProjectPdfDir, fileName + "." + Extension);
            }
        }

        public override string Extension
        {
            get { return "pdf"; }
        }


        public override string PlmName { get => design.Name; }
        public override string SweId
        {
            get
            {
                string sweId = "designpdf";
                if (_book != null)
                {
                    // For example, bundle ID 5 gives "designpdf_5"; without a bundle the id stays
                    // "designpdf".
                    sweId += "_" + _book.ID.ToString();
                }
                return sweId;
            }
        }

        public override string PlmConfig
        {
            get
            {
                return "Pdf";
            }
        }

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            if (_book != null)
            {
                // The indexer replaces any existing BOOK entry instead of throwing; with no bundle
                // the context is left unchanged.
                context["BOOK"] = _book;
            }
        }
    }
}
