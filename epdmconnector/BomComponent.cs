/*
 * Resolves fields for one BOM component type: GetFieldValue maps the field name to a BOM component
 * property and answers only the Type property, throwing for any other.
 */
using System;
using SW.Common.Interfaces;
using SW.Common;
using SW.Common.Bom;
namespace epdmconnector
{
    public class BomComponent : IFieldValueGetter
    {
        public string ComponentType { get; set; }
        public BomComponent()
        {
        }

        public BomComponent(string componentType)
        {
            ComponentType = componentType;
        }

        #region IFieldValueGetter Members
        public object GetFieldValue(string field)
        {
            string variable,code;            
            // The helper splits the field into a property enum value plus code and variable parts;
            // only the returned property drives the switch below.
            var property = StringUtil.GetPropertyCodeAndVariable<EdaBomComponentProperties>(field, out code, out variable);
            int index = 0;
            // A missing or non-numeric code leaves index at 0; for example, code "2" gives 2 and
            // "abc" gives 0.
            index = int.TryParse(code, out index) ? index : 0;
            switch (property)
            {
                
                case EdaBomComponentProperties.Type:
                    {
                        return ComponentType;
                    }
                default:
                    {
                        // Any property other than Type surfaces as ArgumentException rather than a
                        // null value.
                        throw new ArgumentException("BomComponentType: Unkown property for evaluation: " + field);
                    }
            }
        }
        #endregion
    }
}
