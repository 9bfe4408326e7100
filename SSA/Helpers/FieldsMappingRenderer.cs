/*
 * Wraps a fields configuration so a list view can show its rules. The collection adds and removes
 * rules in the underlying configuration by name. Enumerating it builds a snapshot of per-field
 * view objects. Each per-field object works out its PDM-side and SWE-side names, its arrow image
 * and whether its direction can be flipped, all from the field's mapping direction. The rule side
 * is formatted with a target context read from the SSA configuration.
 */
using System.Collections;
using System.Collections.Generic;
using SW.Common.Configs.Sections;

namespace SSA.Helpers
{
	public class FieldsMappingRenderer : IEnumerable
	{
		public FieldsConfiguration Mapping { get; set; }

		public FieldsMappingRenderer(FieldsConfiguration mapping)
		{
			Mapping = mapping;
		}

		/// <summary>
		/// The element is keyed by the rule's Name, which is the same key Remove uses.
		/// </summary>
		public void Add(FieldConfiguration ruleToAdd)
		{
			Mapping.AddElement(ruleToAdd.Name, ruleToAdd);
		}

		public void Remove(FieldConfiguration ruleToRemove)
		{
			Mapping.RemoveElement(ruleToRemove.Name);
		}

		public IEnumerator GetEnumerator()
		{
			// Each call builds a new enumerator over the fields present at that moment, so an Add
			// or Remove is not seen by an enumerator that already exists.
			return new FieldsMappingEnum(Mapping);
		}
	}

	public class FieldsMappingEnum : IEnumerator<FieldMappingRenderer>
	{
		/// <summary>
		/// Filled once in the constructor, so later changes to the configuration do not reach this
		/// list.
		/// </summary>
		private List<FieldMappingRenderer> fieldsMapping = new List<FieldMappingRenderer>();
		/// <summary>
		/// -1 means the position is before the first item, so Current is only valid after MoveNext
		/// has returned true.
		/// </summary>
		int currentPos = -1;

		public FieldsMappingEnum(FieldsConfiguration mapping)
		{
			foreach (FieldConfiguration f in mapping)
			{
				fieldsMapping.Add(new FieldMappingRenderer(f));
			}
		}

		public bool MoveNext()
		{
			currentPos++;
			// With three fields, the first three calls move to positions 0, 1 and 2 and return
			// true; the fourth moves to 3 and returns false.
			return currentPos < fieldsMapping.Count;
		}

		public void Reset()
		{
			currentPos = -1;
		}

		public FieldMappingRenderer Current
		{
			get { return fieldsMapping[currentPos]; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public void Dispose() { }
	}

	public class FieldMappingRenderer
	{
		private SsaConfigurationSection _ssa;
		public FieldConfiguration FieldMapping { get; set; }

		public FieldMappingRenderer(FieldConfiguration fieldMapping)
		{
			FieldMapping = fieldMapping;
			// Each field renderer loads the SSA configuration itself when it is constructed,
			// passing false.
			_ssa = SW.Common.Configs.SWPDMConfigManager.SsaConfig(false);
		}

		private string FormatWithContext(string value)
		{
			// The context comes from the parent object's model id and object type and from this
			// field's direction.
			string context = ConfigurationHelper.GetTargetContext(FieldMapping.ParentObjectConfig.ModelId, FieldMapping.ParentObjectConfig.ObjectType, FieldMapping.MappingDirection, _ssa);
			return SW.Common.RuleEvaluator.FormatRule(value, context);
		}

		public bool CanChangeDirection
		{
			get
			{
				List<MappingRestriction> restrictions;
				// Asks about the opposite direction: FromSweToPdm checks FromPdmToSwe, and any
				// other direction checks FromSweToPdm; the restrictions that come back are
				// discarded.
				return FieldMapping.ParentObjectConfig.CanChangeRuleMappingDirection(FieldMapping, FieldMapping.MappingDirection == FieldMappingDirection.FromSweToPdm ? FieldMappingDirection.FromPdmToSwe : FieldMappingDirection.FromSweToPdm, _ssa, out restrictions);
			}
		}

		public string PDMName
		{
			get
			{
				// PDMName and SWEName mirror each other. For FromSweToPdm, the PDM side is the raw
				// Value and the SWE side is the formatted Name; for the other direction the two
				// swap.
				return FieldMapping.MappingDirection == FieldMappingDirection.FromSweToPdm ? FieldMapping.Value : FormatWithContext(FieldMapping.Name);
			}
		}

		public string MappingDirectionImage
		{
			get
			{
				// Pack URIs to image resources in the SSA assembly, with a right arrow for
				// FromSweToPdm and a left arrow otherwise.
				return FieldMapping.MappingDirection == FieldMappingDirection.FromSweToPdm ? "/SSA;component/Resources/right_arrow.png" : "/SSA;component/Resources/left_arrow.png";
			}
		}

		/// <summary>
		/// Serves as the collection view filter: items that are not field renderers, and fields
		/// marked Hidden, are left out of the list.
		/// </summary>
		public static bool FieldMappingFilter(object mapping)
		{
			FieldMappingRenderer fmitem = mapping as FieldMappingRenderer;
			if (fmitem == null)
				return false;
			return !fmitem.FieldMapping.Hidden;
		}

		public string Name
		{
			get { return FieldMapping.Name; }
		}

		public string SWEName
		{
			get
			{
				return FieldMapping.MappingDirection == FieldMappingDirection.FromSweToPdm ? FormatWithContext(FieldMapping.Name) : FieldMapping.Value;
			}
		}

		public string Value
		{
			get { return FieldMapping.Value; }
		}

		public FieldMappingDirection MappingDirection
		{
			get { return FieldMapping.MappingDirection; }
		}

	}

}
