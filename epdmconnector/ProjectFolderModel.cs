/*
 * Folder model whose rule-evaluation context also exposes the design model under "PROJECT", so
 * configured rules can read project data next to the folder and connection entries.
 */
using SW.Common.Configs.Sections;

namespace epdmconnector
{
    public class ProjectFolderModel : FolderModel
    {
        private readonly SweDesignModel _edaDesignModel;
        
        public ProjectFolderModel(IEpdmConnectionManager connection,  SweDesignModel edaDesignModel, string config="Default") :
            base(connection, config)
        {
            this._edaDesignModel = edaDesignModel;
        }

        public override System.Collections.Generic.Dictionary<string, object> RuleContext()
        {
            var rules = base.RuleContext();
            // Set after the base context is built, so it overrides any "PROJECT" entry copied from
            // CustomContext.
            rules["PROJECT"] = this._edaDesignModel;
            return rules;
        }


    }
}
