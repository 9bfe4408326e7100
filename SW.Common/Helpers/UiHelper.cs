using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SW.Common.Exceptions;
using SW.Common.FileReferences;

namespace SW.Common.Helpers
{
    public static class UiHelper
    {
        /// <summary>
        /// Lists the parts missing from the vault library. True continues the check-in, false cancels it;
        /// choosing to synchronise throws SyncPartsRequiredException.
        /// </summary>
        public static bool ShowMissingPartsDialog(List<FileReferenceDiff> missingLines)
        {
            var list = new ListBox { Width = 500, Height = 200 };
            missingLines.ForEach(l => list.Items.Add(l.ModifiedReference.InformationString));
            var result = UserInteractionProvider.ShowDialog("Missing parts", "These parts are missing from the vault library:",
                SystemIcons.Warning, list, ("Synchronise", DialogResult.Retry, null), ("Continue", DialogResult.OK, null),
                ("Cancel", DialogResult.Cancel, null));
            if (result == DialogResult.Retry)
            {
                throw new SyncPartsRequiredException();
            }
            return result == DialogResult.OK;
        }
    }
}
