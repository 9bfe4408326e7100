using System.Collections.Generic;
using System.Linq;
using SW.Common.Configs.Sections;
using SW.Common.FileReferences;

namespace SW.Common.Bom
{
    /// <summary>
    /// A bill of materials; its lines are the BomLine references of the list.
    /// </summary>
    public class BomBase : FileReferenceList
    {
        public BomBase(SweBomConfiguration config = null)
        {
            Config = config;
        }

        protected SweBomConfiguration Config { get; }

        public List<BomLine> Lines => References.OfType<BomLine>().ToList();

        public override FileReference NewReference()
        {
            return new BomLine();
        }

        public void AddBomLine(BomLine line)
        {
            AddReference(line);
        }

        public void AddFromBom(BomBase other)
        {
            other.Lines.ForEach(AddBomLine);
        }

        /// <summary>
        /// One line per id, with the quantities of all lines of that id.
        /// </summary>
        public BomBase ToQuantityBom()
        {
            var result = new BomBase(Config);
            result.References.AddRange(SummedById());
            return result;
        }
    }
}
