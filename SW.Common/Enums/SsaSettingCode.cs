/*
 * Names SWE settings by code; the unassigned members are numbered from zero in order, and each
 * later member reuses one of their numbers, so only fourteen distinct values exist.
 */
namespace SW.Common.Enums
{
    /// <summary>
    /// Settings read through ISweApplicationProxy.GetSettingValue. The names after the blank line are
    /// other names callers use for the same settings.
    /// </summary>
    public enum SsaSettingCode
    {
        /// <summary>
        /// VaultRoot is 0; inserting or reordering members here renumbers everything after it.
        /// </summary>
        VaultRoot,
        ProjectLocalCopyDirectoryFullPath,
        ProjectTemplateReportsPath,
        ProjectArchiveLocalCopyDirectoryFullPath,
        Dxf_DwgLocalCopyDirectoryFullPath,
        Pdf_DocumentsLocalCopyFullPath,
        SsaBomLocalCopyDirectoryFullPath,
        BomReportLocalCopyDirectoryFullPath,
        DatabaseServerHost,
        DatabaseUserName,
        DatabasePassword,
        CatalogDatabaseServerName,
        CatalogCableDatabaseServerName,
        ClassificationDatabaseServerName,

        /// <summary>
        /// An alias equals its target, so Enum.ToString may give either name for that value.
        /// </summary>
        ProgramCatalogConnect = CatalogDatabaseServerName,
        CableCatalogConnect = CatalogCableDatabaseServerName,
        ClassificationConnect = ClassificationDatabaseServerName,
        CR_LOCALDSINST = DatabaseServerHost,
        kSettingFilePDF = Dxf_DwgLocalCopyDirectoryFullPath,
        kSettingProjectArchiveDirectory = ProjectArchiveLocalCopyDirectoryFullPath,
        kSettingProjectPDFFileDirectory = Pdf_DocumentsLocalCopyFullPath,
        kSettingProjectBOMFileDirectory = SsaBomLocalCopyDirectoryFullPath,
        kSettingUserTemplatesDirectory = ProjectTemplateReportsPath
    }
}
