namespace epdmconnector
{
    /// <summary>
    /// Stores information about file in EPDM. Do not use  for detached BOM header files. True object support only.
    /// </summary>
    public class FileModel : BaseFileModel
    {

        private readonly EdaBaseFileModel _edaFile;

        /// <summary>
        ///   Creates new instance of a model
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="parent"></param>
        /// <param name="edaFile">Use null for preudo physical files (for detached BOM)</param>
        /// <param name="config"></param>
        public FileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBaseFileModel edaFile, string config = "File") 
            : base(connection, parent, config)
        {
            _edaFile = edaFile;        
            // With no EDA file the id stays at the base default; the id stored in the EDA metadata
            // is used as the first lookup key.
            if (EdaFile != null)
            {
                FileId = EdaFile.EpdmFileId;
            }
        }

        public EdaBaseFileModel EdaFile
        {
            get
            {
                return this._edaFile;
            }
        }

        /// <summary>
        /// Get file name according to EDA definition, links to the PDM file. May differ from SWEFilename and PDM overwritten name
        /// </summary>
        public override string DefaultFileNameFromEda
        {
            get
            {
                // Null when no EDA file is attached, which is the case for files built from a
                // vault lookup in FolderModel.GetFile.
                return this._edaFile?.PlmNameWithExtension;
            }
        }



        /// <summary>
        /// Get expessions parser context
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.Dictionary<string, object> RuleContext()
        {
            var rules=base.RuleContext();
            // Only files that have an EDA counterpart add its values to the context; pseudo files
            // keep the base context.
            EdaFile?.AddToRuleContext(rules);
            return rules;
        }

        protected override string ToStringShort()
        {
            // Only reports whether an EDA file is present, so the short form stays one line per
            // file.
            return string.Format("FileModel: Epdm: {0}, EdaFile Assigned: {1}", base.ToStringShort(), _edaFile!=null);
        }

        protected override string ToStringFull()
        {
            return "FileModel: Epdm: " + base.ToStringFull()+", EdaFile: "+_edaFile?.ToString();
        }
    }
}
