/*
 * Reads a vault file's BOM into a BomBase. It opens one view, either a derived BOM found by name
 * or else a computed BOM. It walks that view's rows, keeps only the purchased parts, and gives
 * each a FileModel looked up by the row's path, together with the row's quantity.
 */
using System;
using EPDM.Interop.epdm;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs.Sections;

namespace epdmconnector
{
    public partial class EpdmConnectionManager
    {
        /// <summary>
        /// BomType names the BOM: the file's derived BOM of that name when it has one, otherwise its
        /// computed BOM of the layout of that name. As for references, only purchased parts become
        /// lines, named without their extension.
        /// </summary>
        private BomBase ReadBomComputedOrDerived(IEdmFile5 edmFile, EpdmBomConfiguration bomConfig)
        {
            _logger.Debug($"{nameof(ReadBomComputedOrDerived)}: fileId {edmFile.ID}, BOM {bomConfig.BomType}");

            IEdmBomView view;
            // A result of 0 means no derived BOM of that name, and the computed BOM is used
            // instead.
            int bomId = search_derived_bom((IEdmFile7)edmFile, bomConfig.BomType);
            if (bomId != 0)
            {
                view = ((IEdmBom)Vault.GetObject(EdmObjectType.EdmObject_BOM, bomId)).GetView(0);
            }
            else
            {
                view = ((IEdmFile7)edmFile).GetComputedBOM(bomConfig.BomType, 0, "", (int)EdmBomFlag.EdmBf_ShowSelected);
            }

            BomBase bom = new BomBase(null);
            view.GetRows(out object[] rows);
            foreach (IEdmBomCell row in rows)
            {
                string path = row.GetPathName();
                // The check ignores case, so a part is kept whatever the case of its extension;
                // every other row is skipped before any lookup.
                if (!StringUtil.GetFileExtensions(path).EndsWith(EdaPurchasedPartModel.PURCHASED_PART_EXTENSION, true, null))
                {
                    continue;
                }
                row.GetVar(0, EdmBomColumnType.EdmBomCol_Quantity, out object quantity, out object computedValue, out string configuration, out bool readOnly);

                // Each kept row gets its own model and line, even when two rows name the same
                // file.
                FileModel childFileModel = new FileModel(this, null, null, bomConfig.ChildModelConfig);
                childFileModel.FileId = GetFileFromPath(path).ID;
                childFileModel.SearchInPlm();

                BomLine line = (BomLine)bom.NewReference();
                // The name is taken from the model after SearchInPlm has run, not from the row's
                // path.
                line.FileRefID = StringUtil.GetFileNameWithoutExtensions(childFileModel.FileName);
                line.fileModel = childFileModel;
                // A null quantity gives 0; text is parsed with the current culture, and text that
                // is not a number throws and ends the read.
                line.Quantity = Convert.ToDouble(quantity);
                bom.AddBomLine(line);
            }

            _logger.Debug($"{nameof(ReadBomComputedOrDerived)}: done, lines: {bom.Lines.Count}");
            return bom;
        }
    }
}
