/*
 * Pairs a vault file holding a configurable BOM header with its EDA BOM header model, and compares
 * the BOM stored in the vault with the BOM read from the EDA side. SearchInPlm loads the vault BOM
 * through ReadPdmBom once the file is linked. BomDiff then builds the comparison from PdmBom and
 * the EDA BOM on first access and caches it, so PdmBom should be read before BomDiff or
 * HasChangesToPlm is first used. Otherwise the cached diff is built against a null vault BOM.
 */
using System;
using System.Collections.Generic;
using SW.Common;
using SW.Common.Bom;
using SW.Common.FileReferences;

namespace epdmconnector
{
    /// <summary>
    /// PDM file model for configurable BOM headers
    /// </summary>
    public class BomHeaderFileModel : BaseFileModel
    {
        public BomBase PdmBom { get; set; }

        /// <summary>
        /// FileId is copied from the EDA header only when a header is given. With a null header it
        /// keeps whatever the base constructor set, and the config name defaults to "BomHeader".
        /// </summary>
        public BomHeaderFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBomHeaderModel edaBomHeader, string config = "BomHeader") : base(connection, parent, config)
        {
            this._edaBomHeader = edaBomHeader;
            if (edaBomHeader != null)
            {
                this.FileId = edaBomHeader.EpdmFileId;
            }
        }

        private EdaBomHeaderModel _edaBomHeader;
        public EdaBomHeaderModel EdaBomHeader => _edaBomHeader;

        private BomDiffBase _bomDiff;
        public BomDiffBase BomDiff
        {
            get
            {
                // The diff is built once and cached. Assigning null through the setter makes the
                // next read rebuild it from the current PdmBom and references.
                if (this._bomDiff == null)
                {
                    var edaBom = this.EdaBomHeader?.ReadEdaBom(true, false);
                    if (edaBom != null)
                    {
                        // With an EDA BOM, its lines are merged into CadReferences. Without one,
                        // an empty BomBase is filled from CadReferences so the diff still has an
                        // EDA side to compare.
                        this.CadReferences.MergeWith(edaBom);
                    }
                    else
                    {
                        edaBom = new BomBase(null);
                        edaBom.MergeWith(this.CadReferences);
                    }
                    this._bomDiff = new BomDiffBase(this.PdmBom, edaBom);
                }
                return this._bomDiff;
            }
            set => this._bomDiff = value;
        }

        protected override string ToStringShort()
        {
            return $"BomHeaderFileModel: SWPDM: {base.ToStringShort()}, Eda Bom Header Assigned: {this._edaBomHeader != null}";
        }

        protected override string ToStringFull()
        {
            return $"BomHeaderFileModel: SWPDM: {base.ToStringFull()}, Eda Bom Header: {this._edaBomHeader}";
        }

        public void ReadPdmBom()
        {
            // Repeated calls return early and do not reread the vault BOM.
            if (this.PdmBom != null)
                return;

            if (!this.IsLinked)
                throw new InvalidOperationException($"{nameof(ReadPdmBom)}: Cannot read BOM - not linked to SW PDM ({this})");

            // A fresh list is passed to ReadBom, and whatever it holds afterwards is merged into
            // PdmReferences after the BOM lines.
            FileReferenceList arbitraryReferences = new FileReferenceList();

            this.PdmBom = this.Connection.ReadBom(this.EdmFile, this.Config.Bom, arbitraryReferences);
            this.PdmReferences.MergeWith(this.PdmBom);
            this.PdmReferences.MergeWith(arbitraryReferences);
        }


        /// <summary>
        /// Find in PLM
        /// </summary>
        public override void SearchInPlm()
        {
            base.SearchInPlm();
            if (this.IsLinked)
            {
                ReadPdmBom();
            }
        }

        /// <summary>
        /// Reading this property builds and caches BomDiff if that has not happened yet.
        /// </summary>
        public override bool HasChangesToPlm => this.BomDiff.Changed || base.HasChangesToPlm;

        public override Dictionary<string, object> RuleContext()
        {
            var res = base.RuleContext();
            // Adds header values to the base context only when an EDA header is assigned.
            this.EdaBomHeader?.AddToRuleContext(res);
            return res;
        }
    }
}
