/*
 * Models a purchased part known only by its part id, which serves as its file name stem, PLM name
 * and SWE id. The file path is the id plus the fixed extension, and the model reports itself as
 * virtual.
 */
using System;
using System.Runtime.CompilerServices;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector
{
    public partial class EdaPurchasedPartModel : EdaBaseFileModel, IFieldValueGetter
    {
        public static String PURCHASED_PART_EXTENSION = "swe.cvd";
        public string PartId { set; get; }

        ILog logger = LogManager.GetLogger("EdaPurchasedPartModel");

        public EdaPurchasedPartModel(string partId)
        {
            // An empty id is stored as null, so FilePath becomes ".swe.cvd" and PlmName and SweId
            // are null; id "R100" gives "R100.swe.cvd".
            PartId = String.IsNullOrEmpty(partId) ? null : partId;
        }

        public override string FilePath => PartId + "." + Extension;

        public override string Extension => PURCHASED_PART_EXTENSION;

        public override string PlmName => PartId;

        public override string SweId => PartId;

        public override bool IsVirtual
        {
            get { return true; }
        }
    }
}
