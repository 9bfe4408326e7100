/*
 * Compares the vault BOM with the design BOM through the reference-diff base.
 */
using SW.Common.FileReferences;

namespace SW.Common.Bom
{
    public class BomDiffBase : FileReferenceDiffList
    {
        public BomDiffBase(BomBase pdmBom, BomBase edaBom) : base(pdmBom, edaBom)
        {
        }
    }
}
