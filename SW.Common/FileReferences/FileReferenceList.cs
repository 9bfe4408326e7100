using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SW.Common.FileReferences
{
    public class FileReferenceList : IEnumerable<FileReference>
    {
        public List<FileReference> References { get; } = new List<FileReference>();

        /// <summary>
        /// Creates a reference of the list's kind; the caller fills and adds it.
        /// </summary>
        public virtual FileReference NewReference()
        {
            return new FileReference();
        }

        public void AddReference(FileReference reference)
        {
            References.Add(reference);
        }

        public FileReference FindReference(string fileRefId)
        {
            return References.Find(r => string.Equals(r.FileRefID, fileRefId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds the references of the other list whose id this list does not hold yet.
        /// </summary>
        public void MergeWith(FileReferenceList other)
        {
            foreach (var reference in other.References)
            {
                if (FindReference(reference.FileRefID) == null)
                {
                    AddReference(reference);
                }
            }
        }

        public void CopyFrom(FileReferenceList other)
        {
            other.References.ForEach(AddReference);
        }

        public void Clear()
        {
            References.Clear();
        }

        /// <summary>
        /// One reference per id (ignoring case) with the quantities of all references of that id; a summed one is a copy.
        /// </summary>
        internal IEnumerable<FileReference> SummedById()
        {
            foreach (var group in References.GroupBy(r => r.FileRefID ?? "", StringComparer.OrdinalIgnoreCase))
            {
                var reference = group.First();
                if (group.Count() > 1)
                {
                    reference = reference.Copy();
                    reference.Quantity = group.Sum(r => r.Quantity);
                }
                yield return reference;
            }
        }

        public string GetReferencesInfoString()
        {
            return string.Join(Environment.NewLine, References.Select(r => r.InformationString));
        }

        public IEnumerator<FileReference> GetEnumerator() => References.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
