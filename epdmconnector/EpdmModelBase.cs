using System;
using System.Collections.Generic;
using System.Linq;
using SW.Common;
using SW.Common.Exceptions;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector
{
    /// <summary>
    ///  Base class for everny EPDM Model object
    /// </summary>
    public abstract class EpdmModelBase 
    {
        readonly ILog logger = LogManager.GetLogger("epdm");
        #region Members
        public Dictionary<string, object> CustomContext = new Dictionary<string, object>();

        /// <summary>
        /// Was unlinked? Previous file id
        /// </summary>
        protected int WasUnlinked = 0; //FileId while unlinking

        /// <summary>
        /// Unique Id of model to make it unique when no responce from DB or Vault
        /// </summary>
        private static int _internalUidCounter=0;

        /// <summary>
        /// for debug purposes only
        /// </summary>
        public int _internalUid;
        #endregion

        #region Constructors
        /// <summary>
        /// Base class for all EPDM objects
        /// </summary>
        /// <param name="connection">Connection to EPDM</param>
        public EpdmModelBase(IEpdmConnectionManager connection)
        {
            Connection = connection;
            // The counter is static and not synchronized, so ids are unique only per process run
            // and only while models are built on one thread; two models created at once may share
            // an id.
            _internalUid = _internalUidCounter++;
        }

        #endregion

        #region AbstractMethods
        /// <summary>
        /// Get in-line string. Format according to "S" standard format. Do not override.
        /// </summary>
        /// <returns></returns>
        public sealed override string ToString()
        {
            return ToString("S");
        }

        /// <summary>
        /// Get human-readeable string, according to requested format
        /// </summary>
        /// <param name="fmt">"F" - full, "S" - short</param>
        /// <returns></returns>
        public virtual string ToString(string fmt)
        {
            // A null or empty format falls back to the short form, and matching is
            // case-insensitive, so "f" and "F" both give the full form.
            if (string.IsNullOrEmpty(fmt)) fmt = "S";
            switch (fmt.ToUpperInvariant())
            {
                case "S":
                    return ToStringShort();
                case "F":
                    return ToStringFull();
                default:
                    // Any format other than S or F throws instead of falling back, so callers must
                    // pass one of those two.
                    throw new ArgumentException(string.Format("'{0}' is an invalid format string", fmt));
            }
        }

        /// <summary>
        /// Get human-readable string. All object state drependent.
        /// </summary>
        /// <returns></returns>
        protected abstract string ToStringFull();

        /// <summary>
        /// Get short human-readable string. All object state drependent.
        /// </summary>
        /// <returns></returns>
        protected abstract string ToStringShort();
        #endregion

        #region Properties
        public EpdmModelState State
        {
            get
            {
                // Until a search has run, the state cannot be Linked or Removed; an unsearched
                // model with link values is reported as NotChecked.
                if (SearchedInPlm)
                {
                    if (IsLinked)
                        return EpdmModelState.Linked;

                    //Not linked
                    else if (WasUnlinked != 0)
                        return EpdmModelState.Removed;
                    else
                        return EpdmModelState.New;
                }
                else
                {
                    if (HasLinkValues)
                        return EpdmModelState.NotChecked;
                    else
                        return EpdmModelState.New;
                }
            }
        }

        public IEpdmConnectionManager Connection { get; private set; }

        public bool SearchedInPlm { get; set; }

        /// <summary>
        /// Unique id of object sold instance inside one execution of integration
        /// </summary>
        public virtual int InternalUid
        {
            get
            {
                return _internalUid;
            }
        }


        /// <summary>
        /// Object has values, that link it to the PDM (ID or name substitution)
        /// </summary>
        public abstract bool HasLinkValues { get; }

        /// <summary>
        /// Object is linked to the PDM (HasLinkValues and resolved in PDM)
        /// </summary>
        public abstract bool IsLinked { get; }
        #endregion

        /// <summary>
        /// Write values in fields
        /// </summary>
        /// <param name="varEnum">vault interface for values</param>
        /// <param name="values">Key/value pairs to be written. Will return silent if null</param>
        protected bool WriteVariables(EPDM.Interop.epdm.IEdmEnumeratorVariable5 varEnum, Dictionary<string, object> values)
        {
            
            bool isErrorInChange = false;
            // A null dictionary writes nothing, but the enumerator is still flushed and closed
            // below.
            if (values != null)
            {
                logger.Debug($"{nameof(WriteVariables)}: Object: {this}: Variables: {StringUtil.DictionaryToString(values)}");
                foreach (var pair in values)
                {
                    try
                    {
                        object value = pair.Value;
                        // Each key is written on its own so one failing field does not stop the
                        // rest; the loop goes on unless the user chooses to abort.
                        varEnum.SetVar(pair.Key, "", ref value, false);
                    }
                    catch (Exception ex)
                    {
                        isErrorInChange = true;
                        logger.Error($"Failed to update field {pair.Key} with value {pair.Value}. Exception: {ex}");
                        if (!this.Connection.UserInteractionProvider.AskUserAboutError("UpdatePropertyError", $"{pair.Key} with value {pair.Value}. Issue: {ex.ToString()}"))
                        {
                            // Throwing here skips Flush and CloseFile, so values already set in
                            // this call are not flushed by this method.
                            throw new UserAbortedException();
                        }
                    }
                }
            }
            // Flush must come after all SetVar calls; the values are only committed to the vault
            // as a batch.
            varEnum.Flush();


            var varCache = varEnum as EPDM.Interop.epdm.IEdmEnumeratorVariable8;
            if (varCache != null)
            {
                // Only the newer enumerator interface supports CloseFile, so older ones are left
                // open without error.
                varCache.CloseFile(true);
            }

            // True only when every field was written; a field the user chose to skip still makes
            // the result false.
            return !isErrorInChange;
        }


        /// <summary>
        /// Clear search flag
        /// </summary>
        protected void CleanSearchedInPlm()
        {
            SearchedInPlm = false;
        }

        #region Parameters evaluation
        /// <summary>
        /// Create expression parser context
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, object> RuleContext()
        {
            var result = new Dictionary<string, object>();

            foreach (var kvp in CustomContext)
            {
                // Add throws on a duplicate key, but CustomContext is itself a dictionary, so its
                // keys are already unique.
                result.Add(kvp.Key, kvp.Value);
            }

            // These keys are set after the custom entries, so they overwrite any custom entry
            // named OBJECT or SWPDM.
            result["OBJECT"] = this;
            result["SWPDM"] = Connection;
            return result;
        }
        /// <summary>
        /// Evaluate mapping rule for each meber. Used to map fields between systems
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        protected Dictionary<string, object> EvaluateFields(IEnumerable<SW.Common.Configs.Sections.FieldConfiguration> fields)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            RuleEvaluator re = new RuleEvaluator(RuleContext());
            foreach (var field in fields)
            {
                try
                {
                    // Fields with the same name overwrite each other, so the last one in the
                    // configuration wins.
                    result[field.Name] = re.EvaluateRule(field.Value, true);
                }
                catch (Exception)
                {
                    logger.Error("Failed to evaluate field " + field.Name + " with " + field.Value + " for " + ToString("S"));
                    // The error is logged with the field and object, then rethrown unchanged, so
                    // one bad rule fails the whole evaluation.
                    throw;
                }
            }
            return result;
        }
        #endregion
    }
}
