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
            var originals = SummedById(original);
            var modifieds = SummedById(modified);
            foreach (var id in originals.Keys.Union(modifieds.Keys, StringComparer.OrdinalIgnoreCase))
            {
                originals.TryGetValue(id, out var o);
                modifieds.TryGetValue(id, out var m);
                DiffList.Add(new FileReferenceDiff { OriginalReference = o, ModifiedReference = m });
            }
        }

        public List<FileReferenceDiff> DiffList { get; } = new List<FileReferenceDiff>();

        public bool Changed => DiffList.Any(d => d.Changed);

        private static Dictionary<string, FileReference> SummedById(FileReferenceList list)
        {
            return (list?.SummedById() ?? Enumerable.Empty<FileReference>()).ToDictionary(r => r.FileRefID ?? "", StringComparer.OrdinalIgnoreCase);
        }
    }
}
