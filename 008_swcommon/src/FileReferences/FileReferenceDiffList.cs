using System;
using System.Collections.Generic;
using System.Linq;

namespace SW.Common.FileReferences
{
    public class FileReferenceDiffList
    {
        /// <summary>
        /// References with the same id are counted as one with their quantities summed; a null list counts as empty.
        /// </summary>
        public FileReferenceDiffList(FileReferenceList original, FileReferenceList modified)
        {
            var originals = Summed(original);
            var modifieds = Summed(modified);
            foreach (var id in originals.Keys.Union(modifieds.Keys, StringComparer.OrdinalIgnoreCase))
            {
                originals.TryGetValue(id, out var o);
                modifieds.TryGetValue(id, out var m);
                DiffList.Add(new FileReferenceDiff { OriginalReference = o, ModifiedReference = m });
            }
        }

        public List<FileReferenceDiff> DiffList { get; } = new List<FileReferenceDiff>();

        public bool Changed => DiffList.Any(d => d.Changed);

        private static Dictionary<string, FileReference> Summed(FileReferenceList list)
        {
            var result = new Dictionary<string, FileReference>(StringComparer.OrdinalIgnoreCase);
            foreach (var group in (list?.References ?? new List<FileReference>()).GroupBy(r => r.FileRefID ?? "", StringComparer.OrdinalIgnoreCase))
            {
                var reference = group.First();
                if (group.Count() > 1)
                {
                    reference = reference.Copy();
                    reference.Quantity = group.Sum(r => r.Quantity);
                }
                result[group.Key] = reference;
            }
            return result;
        }
    }
}
