/*
 * Models a BOM header file for a design by building its own BOM from a global one. ReadEdaBom asks
 * the injected accessor for the global BOM and stores it in a shared context under the global BOM
 * key. It then keeps the lines the filtration strategy accepts and can collapse them into a
 * quantity BOM. The result is cached in _bom. The same context dictionary is copied into rule
 * contexts by AddToRuleContext, and callers can add or read entries through the BOM rule context
 * methods. ReadEdaBom uses the accessor and strategy given to the second constructor.
 */
using SW.Common.Bom;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using epdmconnector.Swe;

namespace epdmconnector
{
    public class EdaBomHeaderModel : EdaFileModel, IFieldValueGetter
    {
        public static string BOM_HEADER_EXTENSION = "swebom.cvd";
        private readonly Func<bool, BomBase> _globalBomAccessor;
        private readonly Swe.BomFiltrationStrategy _bomFiltrationStrategy;
        protected internal BomBase _bom;
        private SweLocation location;
        private string _assembly3DPath;
        private ILog logger = LogManager.GetLogger(typeof(EdaBomHeaderModel).Name);
        /// <summary>
        /// This context is shared with the filtration strategy and with rule contexts. When the
        /// caller passes a dictionary, that dictionary replaces this one.
        /// </summary>
        private Dictionary<string, object> _bomContext = new Dictionary<string, object>();

        public EdaBomHeaderModel(SweDesignModel design, SweLocation location) : base(design)
        {
            this.location = location;
        }

        public EdaBomHeaderModel(SweDesignModel design,
            Func<bool, BomBase> globalBomAccessor,
            BomFiltrationStrategy bomFiltrationStrategy,
            Dictionary<string, object> bomContext = null) : base(design)
        {
            _globalBomAccessor = globalBomAccessor;
            _bomFiltrationStrategy = bomFiltrationStrategy;
            if (bomContext != null)
            {
                // The caller's dictionary is kept by reference, so entries added here, such as the
                // global BOM, are visible to the caller too.
                _bomContext = bomContext;
            }
        }

        public override string Extension => EdaBomHeaderModel.BOM_HEADER_EXTENSION;

        public override string PlmConfig => "BomHeader";

        public string Assembly3DPath { get => _assembly3DPath; set => _assembly3DPath = value; }

        public BomBase ReadEdaBom(bool quantityBom = true, bool forceRead = false)
        {
            // The cached BOM is reused unless none exists yet or forceRead is true. quantityBom
            // only matters on a rebuild, so a cached result keeps the shape from the read that
            // built it.
            if (_bom is null || forceRead)
            {
                var cfg = design.Config.Boms[SweDesignModel.PARTS_BOM_CONFIG];
                _bom = new EdaBom(cfg);
                // forceRead is passed on so the accessor can also rebuild the global BOM.
                var globalBom = _globalBomAccessor(forceRead);
                // The global BOM is stored before filtering so that AcceptBomLine can see the
                // whole global BOM through the context.
                _bomContext[BomHeaderStrategy.GLOBAL_BOM] = globalBom;
                logger.Debug($"{nameof(ReadEdaBom)}: Filtering Eda global BOM using strategy '{this._bomFiltrationStrategy.GetType().Name}' from design BOM with total lines ={globalBom.Lines.Count}");
                foreach (var line in globalBom.Lines)
                {
                    if (_bomFiltrationStrategy.AcceptBomLine(line, _bomContext))
                    {
                        _bom.AddBomLine(line);
                    }
                }
                logger.Debug($"{nameof(ReadEdaBom)}: Filtered BOM lines count ({_bom.Lines.Count})");

                if (quantityBom)
                {
                    // Accepted lines are collapsed into quantity form, which can reduce the line
                    // count logged below.
                    _bom = _bom.ToQuantityBom();
                    logger.Debug($"{nameof(ReadEdaBom)}: Quantity BOM lines count ({_bom.Lines.Count})");
                }
            }
            return _bom;
        }

        public override void AddToRuleContext(Dictionary<string, object> context)
        {
            foreach (var entry in _bomContext)
            {
                // Dictionary.Add throws if the target already holds any of these keys, so the
                // given context must not already contain them.
                context.Add(entry.Key, entry.Value);
            }
        }

        public void AddToBOMRuleContext(string contextObjectName, object contextObject)
        {
            // The indexer overwrites an existing entry with the same name instead of throwing.
            _bomContext[contextObjectName] = contextObject;
        }
        public object GetBOMRuleContextValue(string contextObjectName)
        {
            object ruleContextValue = null;
            // Returns null when the name is absent.
            _bomContext?.TryGetValue(contextObjectName, out ruleContextValue);
            return ruleContextValue;

        }
        public override string FilePath { get; set; }
        public override string PlmName { get; set; }
        public override string SweId { get; set; }
    }
}
