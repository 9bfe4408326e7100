/*
 * Runs as an ordered list of steps through ProjectModule. It connects, reads the design and checks
 * the link, then collects the linked files and asks the vault for their workflow transitions. It
 * lets the user pick one and performs it, reloads the files and relinks the project, then saves
 * the values into the design. files, batchChangeState and transitions are fields because one step
 * fills them and a later step reads them, so the step order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPDM.Interop.epdm;
using epdmconnector;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace changestate
{
    /// <summary>
    /// Moves the vault files of the project open in SWE along a workflow transition the user chooses,
    /// then carries the new values back into SWE.
    /// </summary>
    public class ChangeStateModule : ProjectModule
    {
        private List<BaseFileModel> files;

        private IEdmBatchChangeState4 batchChangeState;

        private EdmChangeStateTransitionInfo[] transitions;

        public override string LoggerComponent => "ChangeState";

        public override string ModuleName => "ChangeState";

        public override void Run(string[] args)
        {
            // GettingWorkflowTransitions must come before ChangingState, which uses the fields it
            // fills.
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                GettingWorkflowTransitions,
                ChangingState,
                UpdatingPropertiesToSWE,
                Done
            };
            base.Run(args);
        }

        [Step("GettingWorkflowTransitions", true)]
        public void GettingWorkflowTransitions()
        {
            files = projectModel.RootFolder.FileModels.Where(f => f.IsLinked).ToList();
            batchChangeState = epdm.GetAvailableWorkflowTransitions(files, ref transitions);
            // With no transition to offer, the run stops after the warning.
            if (transitions == null || transitions.Length == 0)
            {
                ShowWarn(ResourceHelper.GetResourceString("NoWorkflowTransitions"));
                throw new UserAbortedException();
            }
        }

        [Step("ChangingState", true)]
        public void ChangingState()
        {
            int choice = userInteractionProvider.ChooseFromList(ResourceHelper.GetResourceString("SelectWorkflowTransition"), transitions.Select(t => t.mbsTransitionName).ToList());
            // A cancelled choice (-1) or a transition that reports failure stops the run; without
            // a user the first transition is taken.
            if (choice < 0 || !epdm.PerformWorkflowTransition(batchChangeState, transitions[choice].mbsTransitionName))
            {
                throw new UserAbortedException();
            }
            // The vault objects hold the state and values they had when loaded.
            files.ForEach(f => f.Refresh());
            // Relinking comes after the refresh, so it sees the files as they are after the
            // transition.
            projectModel.LinkWithPlm();
        }

        [Step("UpdatingPropertiesToSWE", true)]
        public void UpdatingPropertiesToSWE()
        {
            projectModel.SaveToDesign();
        }
    }
}
