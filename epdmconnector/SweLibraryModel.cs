/*
 * Gives access to a parts library of manufacturer parts and cable references, through the
 * application proxy's managers and through direct SQL on three databases: catalog, cable catalog
 * and classification. Single lookups ask the managers by manufacturer and reference; filtered bulk
 * searches first select manufacturer and reference pairs by SQL, then look each pair up through
 * the managers. Field updates go through the part objects or through one-column parameterized
 * UPDATE statements. The three connections open lazily on first use and are shared across calls
 * until Dispose. Class paths come from walking parent links in cached classification lists,
 * joining names with backslashes.
 */
using EwAPI;
using SW.Common;
using SW.Common.Configs.Sections;
using SW.Common.Enums;
using SW.Common.Exceptions;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace epdmconnector
{
    public class SweLibraryModel : IDisposable, IEdaLibrary
    {
        /// <summary>
        /// Read only through SweImplementation, which fills it on first use when it is null.
        /// </summary>
        private ISweApplicationProxy sweApplicationProxy;
        /// <summary>
        /// Every manager call in this class writes its error code here, so it holds only the code
        /// of the most recent call.
        /// </summary>
        internal EwErrorCode errcode;
        private ILog logger = LogManager.GetLogger("SweLibraryModel");

        public SweLibraryModel(SweConfigurationSection config, ISweApplicationProxy proxy)
        {
            Config = config;
            sweApplicationProxy = proxy;
        }

        public SweConfigurationSection Config { get; }

        public ISweApplicationProxy SweImplementation
        {
            set { sweApplicationProxy = value; }
            get
            {
                // A null proxy, whether from the constructor or the setter, is replaced on the
                // next read by one built from Config, and that one is kept.
                if (sweApplicationProxy == null) sweApplicationProxy = new SweApplicationProxy(Config, null);
                return sweApplicationProxy;
            }
        }

        /// <summary>
        /// Disposes whichever of the three lazily opened connections exist; a connection never used
        /// is still null and is skipped.
        /// </summary>
        public void Dispose()
        {
            _catalogDbConnection?.Dispose();
            _cableCatalogDbConnection?.Dispose();
            _classificationDbConnection?.Dispose();
        }

        /// <summary>
        /// Manufacturer parts are tried first, so a pair that matches both a part and a cable
        /// yields the part; null when neither matches.
        /// </summary>
        public EdaPurchasedPartModel SearchPartByManufacturerAndReference(string manufacturer, string reference)
        {
            EdaPurchasedPartModel part = SearchManufacturerPart(manufacturer, reference);
            if (part != null) return part;

            EdaPurchasedPartModel cable = SearchCableReference(manufacturer, reference);
            if (cable != null) return cable;
             
            return null;
        }

        private EdaPurchasedPartModel SearchCableReference(string manufacturer, string reference)
        {
            // Both the manager fetch and the lookup write errcode, so the lookup's code overwrites
            // the fetch's.
            EwCableReferenceX cableReference = SweImplementation.SweEnvironment.getEwCableReferenceManager(out errcode).findByManufacturerAndReference(manufacturer, reference, out errcode);
            if (cableReference != null) return new SweCableReference(this, cableReference);
            return null;
        }

        private EdaPurchasedPartModel SearchManufacturerPart(string manufacturer, string reference)
        {
            EwManufacturerPartX manufacturerPart = SweImplementation.SweEnvironment.getEwManufacturerPartManager(out errcode).findByManufacturerAndReference(manufacturer, reference, out errcode);
            if (manufacturerPart != null) return new SweManufacturerPart(this, manufacturerPart);
            return null;
        }

        /// <summary>
        /// Parts and cables are chosen independently, each by the first non-blank of its own
        /// filter, then Libraries, then everything from the manager. Parts are added before cables
        /// in the returned list.
        /// </summary>
        public IEnumerable<EdaPurchasedPartModel> SearchParts()
        {
            List<EdaPurchasedPartModel> foundParts = new List<EdaPurchasedPartModel>();
            if (!string.IsNullOrWhiteSpace(Config?.Library?.PartFilter))
            {
                // PartFilter is raw WHERE-clause text and takes precedence over Libraries.
                foundParts.AddRange(SearchManufacturerParts(Config.Library.PartFilter));
            }
            else if (!string.IsNullOrWhiteSpace(Config?.Library?.Libraries))
            {
                // For library names A and O'B the list holds 'A' and 'O''B', which restricts the
                // select on cre_lib_name.
                string libList = GetLibListInSQLFormat(Config.Library.Libraries);

                string sqlFilter = $"cre_lib_name in ({libList})";
                foundParts.AddRange(SearchManufacturerParts(sqlFilter));
            }
            else
            {
                // With no filter and no libraries, every manufacturer part the manager returns is
                // wrapped directly, without any SQL.
                EwManufacturerPartManagerX mgr = SweImplementation.SweEnvironment.getEwManufacturerPartManager(out errcode);
                foreach (EwManufacturerPartX part in mgr.getEwManufacturerPartArray(out errcode))
                {
                    foundParts.Add(new SweManufacturerPart(this, part));
                }
            }

            // CableFilter is checked on its own, so a set PartFilter with an empty CableFilter
            // still lets cables fall back to Libraries or to all cables.
            if (!string.IsNullOrWhiteSpace(Config?.Library?.CableFilter))
            {
                foundParts.AddRange(SearchCableReferences(Config.Library.CableFilter));
            }
            else if (!string.IsNullOrWhiteSpace(Config?.Library?.Libraries))
            {
                string libList = GetLibListInSQLFormat(Config.Library.Libraries);

                string sqlFilter = $"car_lib_name in ({libList})";
                foundParts.AddRange(SearchCableReferences(sqlFilter));
            }
            else
            {
                EwCableReferenceManagerX mgr = SweImplementation.SweEnvironment.getEwCableReferenceManager(out errcode);
                foreach (EwCableReferenceX part in mgr.getEwCableReferenceArray(out errcode))
                {
                    foundParts.Add(new SweCableReference(this, part));
                }
            }

            return foundParts;
        }

        /// <summary>
        /// Each name from StringToList is trimmed, its single quotes doubled and then wrapped in
        /// single quotes, so it becomes a valid SQL string literal before the items are joined by
        /// ListToString.
        /// </summary>
        private string GetLibListInSQLFormat(string libsString)
        {
            return StringUtil.ListToString(StringUtil.StringToList(libsString).Select(lib => $"'{lib.Trim().Replace("'", "''")}'").ToList());
        }

        /// <summary>
        /// Every value is set on the part first and DoUpdate runs once afterwards, so an empty
        /// dictionary still triggers one DoUpdate.
        /// </summary>
        public void UpdatePart(EdaPurchasedPartModel part, Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> varVal in values)
            {
                part.SetFieldValue(varVal.Key, varVal.Value);
            }
            part.DoUpdate();
        }
       
        private SqlConnection _catalogDbConnection;
        internal SqlConnection CatalogDbConnection
        {
            get
            {
                // Opened once on first use and kept open for the life of this instance; an open
                // failure surfaces as a ConfigException carrying the connection string, and the
                // next use tries again.
                if (_catalogDbConnection == null)
                {
                    // The connection string is built by the proxy from the ProgramCatalogConnect
                    // setting.
                    string connectionString = SweImplementation.BuildConnectionString(SweImplementation.GetSettingValue(SsaSettingCode.ProgramCatalogConnect));
                    _catalogDbConnection = new SqlConnection(connectionString);
                    try
                    {
                        _catalogDbConnection.Open();
                    }
                    catch (SqlException e)
                    {
                        _catalogDbConnection = null;
                        throw new ConfigException("LibraryDBConnectionError", e, connectionString);
                    }
                }

                return _catalogDbConnection;
            }
        }

        public void SQLUpdatePart(SweManufacturerPart part, string variable, object value)
        {
            List<string> fields = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            int param_counter = 0;

            // The one-entry dictionary makes the loop below run once, so the only value parameter
            // is @sp0.
            var setVarColVal = new Dictionary<string, object>();
            setVarColVal.Add(variable, value);

            foreach (KeyValuePair<string, object> varVal in setVarColVal)
            {
                string param_name = "@sp" + param_counter;
                string columnName = varVal.Key;
                fields.Add(columnName + "=" + param_name);
                parameters.Add(new SqlParameter(param_name, varVal.Value));
                param_counter++;
            }

            string where = "[cre_uid] = @uid";
            // A null SweId binds DBNull, and "= NULL" matches no row in SQL, so nothing is
            // updated.
            parameters.Add(new SqlParameter("@uid", (object)part.SweId ?? DBNull.Value));
            // Reading CatalogDbConnection opens the catalog connection if this is its first use.
            SqlCommand update = new SqlCommand(string.Format("update [tew_catreference] set {0} where {1}", string.Join(", ", fields.ToArray()), where), CatalogDbConnection);
            update.Parameters.AddRange(parameters.ToArray());
            update.ExecuteNonQuery();
        }

        private SqlConnection _cableCatalogDbConnection;
        internal SqlConnection CableCatalogDbConnection
        {
            get
            {
                // Lazily opened like the catalog connection, from the CableCatalogConnect setting,
                // with the same clear-and-throw on a failed open.
                if (_cableCatalogDbConnection == null)
                {
                    string connectionString = SweImplementation.BuildConnectionString(SweImplementation.GetSettingValue(SsaSettingCode.CableCatalogConnect));
                    _cableCatalogDbConnection = new SqlConnection(connectionString);
                    try
                    {
                        _cableCatalogDbConnection.Open();
                    }
                    catch (SqlException e)
                    {
                        _cableCatalogDbConnection = null;
                        throw new ConfigException("LibraryDBConnectionError", e, connectionString);
                    }
                }

                return _cableCatalogDbConnection;
            }
        }
        /// <summary>
        /// Same single-column update as SQLUpdatePart, but against tew_cablereference keyed by
        /// car_uid on the cable catalog connection.
        /// </summary>
        public void SQLUpdateCable(SweCableReference part, string variable, object value)
        {
            List<string> fields = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            int param_counter = 0;

            var setVarColVal = new Dictionary<string, object>();
            setVarColVal.Add(variable, value);

            foreach (KeyValuePair<string, object> varVal in setVarColVal)
            {
                string param_name = "@sp" + param_counter;
                string columnName = varVal.Key;
                fields.Add(columnName + "=" + param_name);
                parameters.Add(new SqlParameter(param_name, varVal.Value));
                param_counter++;
            }

            string where = "[car_uid] = @uid";
            parameters.Add(new SqlParameter("@uid", (object)part.SweId ?? DBNull.Value));
            SqlCommand update = new SqlCommand(string.Format("update [tew_cablereference] set {0} where {1}", string.Join(", ", fields.ToArray()), where), CableCatalogDbConnection);
            update.Parameters.AddRange(parameters.ToArray());
            // ExecuteNonQuery returns the affected row count, which is stored here and not
            // returned.
            param_counter = update.ExecuteNonQuery();
        }

        private SqlConnection _classificationDbConnection;
        internal SqlConnection ClassificationDbConnection
        {
            get
            {
                // Lazily opened from the ClassificationConnect setting, cleared and reported as
                // ConfigException when opening fails.
                if (_classificationDbConnection == null)
                {
                    string connectionString = SweImplementation.BuildConnectionString(SweImplementation.GetSettingValue(SsaSettingCode.ClassificationConnect));
                    _classificationDbConnection = new SqlConnection(connectionString);
                    try
                    {
                        _classificationDbConnection.Open();
                    }
                    catch (SqlException e)
                    {
                        _classificationDbConnection = null;
                        throw new ConfigException("LibraryDBConnectionError", e, connectionString);
                    }
                }

                return _classificationDbConnection;
            }
        }

        /// <summary>
        /// Runs the text as given on the supplied connection. The reader outlives the disposed
        /// command, and the caller owns it and must close it.
        /// </summary>
        public SqlDataReader ExecuteSQL(SqlConnection connection, string select)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = select;
                return command.ExecuteReader();
            }
        }

        //performs given action on every fetched row from data reader 
        public void IterateSqlSelect(SqlConnection connection, string sqlText, Action<Dictionary<string, Object>> action)
        {
            try
            {
                // Each row is copied into a fresh dictionary keyed by column name; SQL NULLs
                // arrive as DBNull.Value, and a repeated column name keeps the later value. The
                // reader is closed before any exception leaves the using block.
                using (SqlDataReader reader = ExecuteSQL(connection, sqlText))
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.GetValue(i);
                        action(row);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is logged, together with the SQL text; the bare throw rethrows
                // it with its original stack trace.
                logger.ErrorFormat("Failed to execute SQL {0}. Message: {1}",sqlText,e.ToString());
                throw;
            }
        }
        /// <summary>
        /// Classification nodes with names in one language, shared by all SQLPartClassName calls
        /// until the language changes.
        /// </summary>
        private List<SqlClassificationInfo> _sqlClassificationInfos;
        private string _sqlClassificationLanguage;
        /// <summary>
        /// Finds the node matching both nod_clauid and nod_cla_id and takes its name, then
        /// repeatedly prepends the name of the node whose nod_id equals the current parent id,
        /// separated by a backslash. Example: "Resistors" under "Passive", whose parent id matches
        /// no node, gives "Passive\Resistors". With no starting match, the result is null.
        /// </summary>
        public object SQLPartClassName(int nod_cla_id, int nod_clauid, string variable)
        {
            string retName = null;
            // The node list is cached for the language of the last load and loaded again for
            // another language.
            string lang = string.IsNullOrWhiteSpace(variable) ? CurrentLanguage : variable;
            if (_sqlClassificationInfos == null || lang != _sqlClassificationLanguage)
            {
                // The inner join keeps only nodes that have a translation in this language; quotes
                // in the language are doubled, and a null language compares with ''.
                string sqlText =
                    $@"SELECT [nod_id],nod_cla_id,t.tra_0,[nod_nod_id],nod_clauid FROM [tew_classification].[tew].[tew_node] c INNER JOIN tew_translatedtext t on c.nod_id = t.tra_objectid and t.tra_lan_strid = '{lang?.Replace("'", "''")}'";
                //Lets get all informations needed once and then iterate manually
                var infos = new List<SqlClassificationInfo>();
                // A NULL parent (a root node) reads as 0 and a NULL name as null. The list is
                // cached only once it is loaded whole.
                IterateSqlSelect(ClassificationDbConnection, sqlText, row => infos.Add(new SqlClassificationInfo
                {
                    nod_id = (int)row["nod_id"],
                    nod_cla_id = (int)row["nod_cla_id"],
                    tra_0 = row["tra_0"] as string,
                    nod_nod_id = row["nod_nod_id"] as int? ?? 0,
                    nod_clauid = (int)row["nod_clauid"],           
                }));
                _sqlClassificationInfos = infos;
                _sqlClassificationLanguage = lang;
            }
            // When several nodes match, Find returns the first one in load order.
            SqlClassificationInfo info = _sqlClassificationInfos
                 .Find(c => c.nod_clauid == nod_clauid && c.nod_cla_id == nod_cla_id);
            retName = info?.tra_0;

            // The predicate reads info when Find runs, so each step looks up the parent of the
            // node found last; the walk ends when no node carries that parent id.
            while ((info = _sqlClassificationInfos
                   .Find(c => c.nod_id == info?.nod_nod_id)) != null)
            {
                retName = info.tra_0 + "\\" + retName;
            }
            return retName;
        }

        #region fields
        /// <summary>
        /// Filled once by the proxy on first use and kept for all languages, since each entry
        /// carries its names keyed by language code.
        /// </summary>
        private List<ClassificationInfo> _classificationInfos;

        /// <summary>
        /// Matches a class by classId and part type, then walks internalParentId to internalClassId
        /// links upward, prepending each ancestor's name with a backslash. A blank variable means
        /// the application's current language. Returns null when no class matches.
        /// </summary>
        public object PartClassName(SweLibraryType partType, int classId, string variable)
        {
            string lang = string.IsNullOrWhiteSpace(variable) ? CurrentLanguage : variable;

            if (_classificationInfos == null)
            {
                _classificationInfos = new List<ClassificationInfo>();
                SweImplementation.ReadClassifications(_classificationInfos);
            }

            ClassificationInfo info = _classificationInfos
                .Find(classInfo => classInfo.classId == classId && classInfo.classType == partType);

            // A missing translation falls back to "en", for the class and for each ancestor.
            if (info != null && !info.className.ContainsKey(lang))
            {
                logger.Error($"Cannot find translation for a class name to a language {lang}, so taking english name instead");
                lang = "en";
            }
            // If neither the requested language nor "en" is present, the dictionary indexer throws
            // KeyNotFoundException.
            string retName = info?.className[lang];
           
            // Once the starting class has switched to "en", every ancestor's name is taken in
            // English as well.
            while ((info = _classificationInfos
                   .Find(classInfo => classInfo.internalClassId == info?.internalParentId)) != null)
            {
                retName = (info.className.ContainsKey(lang) ? info.className[lang] : info.className["en"]) + "\\" + retName;
            }

            return retName;
        }

        /// <summary>
        /// Read from the proxy on each access, so a change of application language is seen by later
        /// calls.
        /// </summary>
        public string CurrentLanguage => SweImplementation.SweApplicationLanguage;

        #endregion
        /// <summary>
        /// The filter is appended as raw WHERE text. Each selected pair is looked up again through
        /// the manager; pairs the manager does not find are dropped, and duplicate rows give
        /// duplicate parts.
        /// </summary>
        public IEnumerable<EdaPurchasedPartModel> SearchManufacturerParts(string filter)
        {
            string query = "select cre_reference, cre_manufacturer from tew_catreference where " + filter;
            logger.Debug("Searching parts in DB using query " + query);
            List<EdaPurchasedPartModel> parts = new List<EdaPurchasedPartModel>();
            IterateSqlSelect(CatalogDbConnection, query, row =>
            {
                // A NULL column reads as DBNull, whose ToString is an empty string, so the lookup
                // runs with an empty value.
                EdaPurchasedPartModel part = SearchManufacturerPart(row["cre_manufacturer"].ToString(), row["cre_reference"].ToString());
                if (part != null)
                {
                    parts.Add(part);
                }
            });

            return parts;
        }

        /// <summary>
        /// Cable counterpart of SearchManufacturerParts: it selects pairs from tew_cablereference
        /// on the cable catalog connection and resolves each pair through the cable manager.
        /// </summary>
        public IEnumerable<EdaPurchasedPartModel> SearchCableReferences(string filter)
        {
            string query = "select car_reference, car_manufacturer from tew_cablereference where " + filter;
            logger.Debug("Searching cables in DB using query " + query);
            List<EdaPurchasedPartModel> parts = new List<EdaPurchasedPartModel>();
            IterateSqlSelect(CableCatalogDbConnection, query, row =>
            {
                EdaPurchasedPartModel part = SearchCableReference(row["car_manufacturer"].ToString(), row["car_reference"].ToString());
                if (part != null)
                {
                    parts.Add(part);
                }
            });

            return parts;
        }
    }

    /// <summary>
    /// One classification node row: tra_0 holds the name in the loaded language, and nod_nod_id is
    /// the parent's nod_id, 0 when the column is NULL.
    /// </summary>
    internal class SqlClassificationInfo
    {
        public int nod_id;
        public int nod_cla_id;
        public string tra_0;
        public int nod_nod_id;
        public int nod_clauid;
    }

    /// <summary>
    /// One class as read by the proxy; PartClassName matches on classId and classType and follows
    /// internalParentId to another entry's internalClassId, with className keyed by language code
    /// and "en" used as the fallback.
    /// </summary>
    public class ClassificationInfo
    {
        public int classId;
        public int internalClassId;
        public int classificationId;
        public int internalParentId;
        public Dictionary<string, string> className = new Dictionary<string, string>();
        public SweLibraryType classType;
    }
}
