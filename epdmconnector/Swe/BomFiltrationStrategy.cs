/*
 * Filters that decide whether a BOM line belongs to a given BOM header. Each strategy receives the
 * line and the context dictionary that a BomHeaderStrategy built, keyed by the COMPONENT,
 * GLOBAL_BOM or LOCATION constants. It returns true to keep the line. The part-type and location
 * filters log each decision at debug level.
 */
using System.Collections.Generic;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector.Swe
{
    public abstract class BomFiltrationStrategy
    {
        /// <summary>
        /// A single logger name serves every strategy, so a log line does not show which subclass
        /// wrote it.
        /// </summary>
        protected ILog logger = LogManager.GetLogger("BomFiltrationStrategy");

        /// <summary>
        /// Returns true to keep bomLine in the header that bomContext describes.
        /// </summary>
        public abstract bool AcceptBomLine(BomLine bomLine, Dictionary<string, object> bomContext);
    }

    public class BomByPartTypeStrategy : BomFiltrationStrategy
    {
        public override bool AcceptBomLine(BomLine bomLine, Dictionary<string, object> bomContext)
        {
            // The indexer throws KeyNotFoundException if COMPONENT is missing; a value of another
            // type becomes null through as and is rejected below.
            BomComponent component = bomContext[BomHeaderStrategy.COMPONENT] as BomComponent;

            if (component == null)
            {
                logger.Debug("Bom Component " + bomLine.InformationString + " do not have Bom Component set. Not accepted.");
                return false;
            }

            // Makes an exact, case-sensitive match of the line's COMPONENT_TYPE text against the
            // header's component type; e.g. a line typed Harness is accepted only by the Harness
            // header.
            bool accepted = bomLine.Attributes["COMPONENT_TYPE"].ToString().Equals(component.ComponentType);

            string result = accepted ? "accepted" : "not accepted";
            logger.Debug("Verifying BOM line " + bomLine.InformationString + ". Result is " + result);

            return accepted;
        }
    }

    public class BomGlobalStrategy : BomFiltrationStrategy
    {
        public override bool AcceptBomLine(BomLine bomLine, Dictionary<string, object> bomContext)
        {
            BomBase globalBom = null;

            // Unlike COMPONENT above, GLOBAL_BOM is optional in the context.
            if (bomContext.ContainsKey(BomHeaderStrategy.GLOBAL_BOM))
            {
                globalBom = bomContext[BomHeaderStrategy.GLOBAL_BOM] as BomBase;
            }

            // this should never happen since this is a Global BOM import, but lets be safe
            if (globalBom == null)
            {
                return true;
            }

            // Lines without a COMPONENT_TYPE attribute are accepted.
            if (bomLine.Attributes.ContainsKey("COMPONENT_TYPE"))
            {
                // accepts only harness components that only have a line on the exclusive Harness bom
                if (bomLine.Attributes["COMPONENT_TYPE"].ToString().Equals(BOM_COMPONENTS_TYPE.Harness.ToString()))
                {
                    // Lines that share a FileRefID are the same component appearing several times
                    // in the global BOM.
                    string currentLineId = bomLine.FileRefID;
                    // verifies if all lines of this component are Harness components
                    List<SW.Common.FileReferences.FileReference> relatedFileRefList = globalBom.References.FindAll(line => currentLineId.Equals(line.FileRefID));
                    if (relatedFileRefList.Count == 1)
                    {
                        // only one line on this component, which is on the harness bom 
                        return true;
                    }
                    else
                    {
                        // Any related line that is not Harness rejects this one; if every related
                        // line is Harness, the loop ends and the line falls through to acceptance.
                        // E.g. with a Harness line and a Cable line for one FileRefID, the Harness
                        // line is rejected.
                        foreach (var relatedLine in relatedFileRefList)
                        {
                            BomLine relatedBomLine = relatedLine as BomLine;
                            if (!relatedBomLine.Attributes["COMPONENT_TYPE"].ToString().Equals(BOM_COMPONENTS_TYPE.Harness.ToString()))
                            {
                                // there are two or more lines for this component, and this one isn't different from the others
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }

    public class BomByLocationStrategy : BomFiltrationStrategy
    {
        public override bool AcceptBomLine(BomLine bomLine, Dictionary<string, object> bomContext)
        {
            // str1.Equals(str2) instead of str1 == str2 for using StringComparison
            SweLocation targetLocation = bomContext[BomHeaderStrategy.LOCATION] as SweLocation;
            string componentLocation = bomLine.Location;
            string targetPath = targetLocation?.TagPath;
            // Compares the line's location with the target's TagPath, ignoring case; when the
            // target is null, targetPath is null, Equals returns false and the line is rejected.
            bool accepted = componentLocation.Equals(targetPath, System.StringComparison.OrdinalIgnoreCase);

            // This is only logged, because the comparison above has already rejected the line.
            if (targetLocation == null)
                logger.Debug("BOM location for Bom Line " + bomLine.InformationString + " is null");

            string result = accepted ? "accepted" : "not accepted";
            logger.Debug("Verifying BOM line " + bomLine.InformationString + ". Location target: " + targetPath + ". Component location: " + componentLocation + ". Result is " + result);

            return accepted;
        }
    }
}
