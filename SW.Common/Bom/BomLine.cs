/*
 * A bill-of-materials line: a file reference that also carries manufacturer, reference, location,
 * tag and free attributes.
 */
using System.Collections.Generic;
using SW.Common.FileReferences;

namespace SW.Common.Bom
{
    public class BomLine : FileReference
    {
        public string Manufacturer { get; set; }

        public string Reference { get; set; }

        public string Location { get; set; }

        public string Tag { get; set; }

        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        /// <summary>
        /// "Manufacturer_Reference", the name (without extensions) of the purchased part file.
        /// </summary>
        public string GetUniqueID()
        {
            // Both parts are trimmed, and a null part becomes empty: " M1 " and "R-10" give
            // "M1_R-10", and a null Manufacturer gives "_R-10".
            return Manufacturer?.Trim() + "_" + Reference?.Trim();
        }

        public override string InformationString =>
            $"{FileRefID} ({Manufacturer} {Reference}), location {Location}, tag {Tag}, quantity {Quantity}";
    }
}
