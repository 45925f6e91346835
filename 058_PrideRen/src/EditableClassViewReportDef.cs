/*
 * Holds the definition of an editable class view report and reads and writes it as XML: the
 * queried class, which class properties, role types and indicators appear, their order, per-field
 * editor flags and optional enumeration providers. ReadXml fills OrderedFields and SortBy, turns
 * the older section-based XML layout into per-field flags, and takes a snapshot of the known
 * fields in referenceFieldDefs, which later limits which new fields are added. CreatePropsDataSet
 * combines the definition with the class model into a properties dataset, and at design time
 * SaveLayout reads the edited dataset back into OrderedFields. Design-time getters, which need
 * InitDesignTimeProperties to have run, return the lists and datasets used for providers, master
 * fields and parameter mappings. Fields are identified everywhere by name plus field type through
 * FieldIdComparer.
 */
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;
using System;
using System.Linq;
using System.Xml;
using System.IO;

namespace PrideRen
{
	/// <summary>
	/// Field identity is the pair (Name, FieldType) compared case-sensitively, so one name may
	/// appear once as a class property and again as a role type or indicator.
	/// </summary>
	public class EditableClassViewReportDef : IAlfaXmlSerializable
	{
		#region nested types

		/// <summary>
		/// Design adds ViewOnly and ShowInEditor columns and treats Selected as "exclude"; Runtime
		/// leaves those columns out, marks every added row selected and skips fields the definition
		/// excludes.
		/// </summary>
		public enum PropDataSetFillMode { Design, Runtime }
		/// <summary>
		/// Mapped from query property type strings by EditableFieldTypeFromPropetyTypeName: the
		/// role type and indicator strings map to their members, any other string to ClassProperty.
		/// </summary>
		public enum EditableFieldType { ClassProperty, RoleType, Indicator }
		/// <summary>
		/// Simple and LookAhead providers need only a provider name; Dependent also needs a master
		/// field (see EditableClassViewEnumProvider.IsDefined).
		/// </summary>
		public enum EditableClassViewEnumProviderType { Simple, LookAhead, Dependent }

		/// <summary>
		/// Pairs one input control name with one query parameter of a provider's report. An entry
		/// with an empty ProviderParameterName marks that input as not passed on (see
		/// IsInputFieldMappingDisabled).
		/// </summary>
		public class EditableClassViewEnumProviderParameterMap
		{
			#region public properties

			public const string XMLTAG = "EditableClassViewEnumProviderParameterMap";

			public string InputControlName { get; set; }
			public string ProviderParameterName { get; set; }

			#endregion

			#region public methods

			/// <summary>
			/// Each attribute is written only when it has content; the owning provider filters out
			/// pairs with an empty side before calling this.
			/// </summary>
			public void WriteXml(QuanoLix.AlfaXmlWriter writer)
			{
				writer.WriteStartElement(XMLTAG);
				if (InputControlName.HasContent())
					writer.WriteAttributeString("InputControlName", InputControlName);
				if (ProviderParameterName.HasContent())
					writer.WriteAttributeString("ProviderParameterName", ProviderParameterName);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Reads the two attributes in any order and ignores unknown ones; a missing attribute
			/// leaves the property unchanged.
			/// </summary>
			public void ReadXml(XmlReader reader)
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "InputControlName":
							InputControlName = reader.Value;
							break;
						case "ProviderParameterName":
							ProviderParameterName = reader.Value;
							break;
					}
				}
				// Back to the element node so IsEmptyElement describes the element, not the last
				// attribute visited.
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				// Skips content up to the first end tag, leaving the reader on this element's
				// closing tag; ReadParametersMapping depends on this so its loop next sees a
				// sibling or its own end tag.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			}

			#endregion

			#region design time

			public EditableClassViewFieldIdDef ParentFieldDesignTime { get; internal set; }

			#endregion
		}

		/// <summary>
		/// Describes where a field's allowed values come from: a report named by ProviderName, the
		/// provider type, a master field for Dependent providers, and how editor input controls
		/// feed the report's parameters. Owned by one EditableClassViewFieldDef through
		/// CustomEnumProvider.
		/// </summary>
		public class EditableClassViewEnumProvider
		{
			#region public properties

			public const string XMLTAG = "EditableClassViewEnumProvider";

			public EditableClassViewEnumProviderType ProviderType { get; set; }
			public string ProviderName { get; set; } = string.Empty;
			public EditableClassViewFieldIdDef MasterFieldIdDef { get; set; } = new EditableClassViewFieldIdDef();
			public ICollection<EditableClassViewEnumProviderParameterMap> ParametersMapping { get; set; } = new List<EditableClassViewEnumProviderParameterMap>();

			#endregion

			#region public methods

			/// <summary>
			/// Example: Simple with name "Colors" is defined; Dependent with name "Cities" but an
			/// empty master name is not; any provider with an empty name is not.
			/// </summary>
			public bool IsDefined()
			{
				return ProviderName.HasContent() && (ProviderType != EditableClassViewEnumProviderType.Dependent ||
					MasterFieldIdDef.IsDefined());
			}

			public IEnumerable<string> GetParameterNamesForInputField(string anInputFieldName)
			{
				if (IsInputFieldMappingDisabled(anInputFieldName))
					yield break;
				var uniformInputName = MakeUniformParamName(anInputFieldName);
				yield return uniformInputName;
				foreach (var pName in ParametersMapping
						.Where(pm => ParameterNameComparer.Equals(uniformInputName, pm.InputControlName) && !ParameterNameComparer.Equals(uniformInputName, pm.ProviderParameterName))
						.Select(pm => pm.ProviderParameterName).Distinct(ParameterNameComparer))
					yield return pName;
			}

			/// <summary>
			/// True when a mapping names this input, after stripping its prefix, with no provider
			/// parameter; the mapping's own InputControlName is compared as stored.
			/// </summary>
			public bool IsInputFieldMappingDisabled(string anInputFieldName)
			{
				var uniformInputName = MakeUniformParamName(anInputFieldName);
				return ParametersMapping.Any(pm => ParameterNameComparer.Equals(uniformInputName, pm.InputControlName) && pm.ProviderParameterName.IsEmptyOrNull());
			}

			/// <summary>
			/// First mapping whose provider parameter equals the name under ParameterNameComparer,
			/// or null.
			/// </summary>
			public EditableClassViewEnumProviderParameterMap GetMappingForParameter(string aParamName)
			{
				return ParametersMapping.FirstOrDefault(pm => ParameterNameComparer.Equals(pm.ProviderParameterName, aParamName));
			}

			#endregion

			#region design time

			/// <summary>
			/// Design-time back link set by EnumProviderParametersMapDesign; not written to XML.
			/// </summary>
			public EditableClassViewFieldDef ParentFieldDefDesignTime { get; internal set; }

			/// <summary>
			/// Shows only the mapping count, e.g. "(Collection : 2)" with the label translated; a
			/// null list counts as 0.
			/// </summary>
			public override string ToString()
			{
				var pcount = ParametersMapping?.Count ?? 0;
				return $"({Tr.Translate("Collection")} : {pcount})";
			}
			#endregion

			#region private methods

			public void WriteXml(QuanoLix.AlfaXmlWriter writer)
			{
				// A provider still at its defaults (Simple, no name, no mappings, no master name)
				// writes nothing, so a field without options leaves no provider element behind.
				if (ProviderType == EditableClassViewEnumProviderType.Simple && ProviderName.IsEmptyOrNull() && ParametersMapping.Any() == false && MasterFieldIdDef.Name.IsEmptyOrNull())
					return;

				writer.WriteStartElement(XMLTAG);
				if (ProviderName.HasContent())
					writer.WriteAttributeString("ProviderName", ProviderName);
				// ProviderType is always written as the enum member name, which ReadXml parses
				// back with Enum.TryParse.
				writer.WriteAttributeString("ProviderType", ProviderType.ToString());
				// Only pairs with both names set are written; pairs with either name empty are
				// dropped.
				var map = ParametersMapping.Where(m => m.ProviderParameterName.HasContent() && m.InputControlName.HasContent()).ToArray();
				if (map.Any())
				{
					writer.WriteStartElement("ParametersMapping");
					foreach (var item in map)
						item.WriteXml(writer);
					writer.WriteEndElement();
				}
				// The master field goes out as attributes on a MasterFieldIdDef element rather
				// than under its own tag, and ReadXml hands that element to
				// EditableClassViewFieldIdDef.ReadXml, which reads attributes only.
				if (MasterFieldIdDef.Name.HasContent())
				{
					writer.WriteStartElement("MasterFieldIdDef");
					MasterFieldIdDef.WriteXmlContent(writer);
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			/// <summary>
			/// Unknown attributes are ignored; an unparsable ProviderType keeps the current value
			/// (Simple for a new instance).
			/// </summary>
			public void ReadXml(XmlReader reader)
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "ProviderName":
							ProviderName = reader.Value;
							break;
						case "ProviderType":
							if (Enum.TryParse(reader.Value, out EditableClassViewEnumProviderType pt))
								ProviderType = pt;
							break;
					}
				}
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				// Each child reader consumes its own end tag, so the first EndElement seen here is
				// the provider's own and ends reading.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == "ParametersMapping")
							{
								ReadParametersMapping(reader);
							}
							else if (reader.Name == "MasterFieldIdDef")
							{
								// A fresh instance replaces the master, so nothing from an earlier
								// master survives.
								var masterDef = new EditableClassViewFieldIdDef();
								masterDef.ReadXml(reader);
								MasterFieldIdDef = masterDef;
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}

			/// <summary>
			/// Replaces rather than appends: the list is cleared, then map elements are read until
			/// the ParametersMapping end tag.
			/// </summary>
			private void ReadParametersMapping(XmlReader reader)
			{
				ParametersMapping.Clear();
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == EditableClassViewEnumProviderParameterMap.XMLTAG)
							{
								var m = new EditableClassViewEnumProviderParameterMap();
								m.ReadXml(reader);
								ParametersMapping.Add(m);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Identifies a field by name and type only; used alone for sort entries, master fields and
		/// the older XML sets, and as the base of full field definitions.
		/// </summary>
		public class EditableClassViewFieldIdDef
		{
			#region public properties

			public const string XMLTAG = "EditableClassViewFieldIdDef";

			public EditableFieldType FieldType { get; set; }
			public string Name { get; set; } = string.Empty;

			#endregion

			#region public methods

			public EditableClassViewFieldIdDef()
			{
			}

			/// <summary>
			/// Takes the name as is and derives the type from the query property's type string, so
			/// any type other than the role type or indicator string becomes ClassProperty.
			/// </summary>
			public EditableClassViewFieldIdDef(AlfaQueryProperty aQueryProperty)
			{
				Name = aQueryProperty.Name;
				FieldType = EditableFieldTypeFromPropetyTypeName(aQueryProperty.Type);
			}

			public static EditableClassViewFieldIdDef FromAlfaQueryProperty(AlfaQueryProperty aQueryProperty)
			{
				return new EditableClassViewFieldIdDef(aQueryProperty);
			}

			public bool IsDefined()
			{
				return Name.HasContent();
			}

			/// <summary>
			/// Reverse of the constructor: ClassProperty maps to "Property" and the other two to
			/// their type strings, so RoleType and Indicator ids keep their type on a round trip.
			/// </summary>
			public AlfaQueryProperty ToAlfaQueryProperty()
			{
				return new AlfaQueryProperty
				{
					Name = Name,
					Type = EditableFieldTypeToQueryPropertyType(FieldType)
				};
			}

			private static string EditableFieldTypeToQueryPropertyType(EditableFieldType aFieldType)
			{
				return ((aFieldType == EditableFieldType.RoleType)
					? RoleTypeFieldType
					: ((aFieldType == EditableFieldType.Indicator)
					? IndicatorFieldType
					: "Property"));
			}

			/// <summary>
			/// An id with an empty Name writes no element, so WriteEditableFields drops it from
			/// SortBy.
			/// </summary>
			public virtual void WriteXml(QuanoLix.AlfaXmlWriter writer)
			{
				if (IsDefined() == false)
					return;

				writer.WriteStartElement(XMLTAG);
				WriteXmlContent(writer);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Writes attributes only, onto whatever element is open; used by WriteXml and for the
			/// provider's MasterFieldIdDef element.
			/// </summary>
			public void WriteXmlContent(QuanoLix.AlfaXmlWriter writer)
			{
				writer.WriteAttributeString("FieldType", FieldType.ToString());
				if (Name.HasContent())
					writer.WriteAttributeString(PropNameCol, Name);
			}

			/// <summary>
			/// Attributes first, then skip to this element's end tag so the caller's loop stays
			/// aligned.
			/// </summary>
			public virtual void ReadXml(XmlReader reader)
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "FieldType":
							if (Enum.TryParse(reader.Value, out EditableFieldType aFieldType))
								FieldType = aFieldType;
							break;
						case PropNameCol:
							Name = reader.Value;
							break;
					}
				}
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			}

			#endregion

			#region design time properties

			/// <summary>
			/// Design-time display data filled by InitDesignTimeProperties; not written to XML.
			/// </summary>
			public string CaptionDesignTime { get; internal set; }
			public bool CanBeColorDesignTime { get; internal set; }

			#endregion

			#region design time methods

			/// <summary>
			/// The design-time caption when set, else the raw name.
			/// </summary>
			public override string ToString()
			{
				return (CaptionDesignTime.HasContent()) ? CaptionDesignTime : Name;
			}

			#endregion
		}

		/// <summary>
		/// A field id plus the per-field settings kept in OrderedFields: inclusion in the dataset,
		/// visibility in the editor, view-only, color and an optional enumeration provider.
		/// </summary>
		public class EditableClassViewFieldDef : EditableClassViewFieldIdDef
		{
			#region public properties

			/// <summary>
			/// Hides the base XMLTAG so this class writes its own element name; ReadEditableFields
			/// accepts either tag.
			/// </summary>
			public new const string XMLTAG = "EditableClassViewFieldDef";


			/// <summary>
			/// Default true, so a field created by a scan or from an id is included and shown until
			/// a setting says otherwise.
			/// </summary>
			public bool IsIncludedInDataSet { get; set; } = true;
			public bool IsShownInEditor { get; set; } = true;

			#endregion

			#region public methods

			public EditableClassViewFieldDef()
			{
			}

			/// <summary>
			/// Copies only the id; flags keep their defaults and CustomEnumProvider stays null.
			/// </summary>
			public EditableClassViewFieldDef(EditableClassViewFieldIdDef anIdDef)
			{
				Name = anIdDef.Name;
				FieldType = anIdDef.FieldType;
			}

			/// <summary>
			/// Same type derivation as the base constructor: anything but the role type or
			/// indicator string becomes ClassProperty.
			/// </summary>
			public EditableClassViewFieldDef(AlfaQueryProperty anAlfaQueryProperty)
			{
				Name = anAlfaQueryProperty.Name;
				FieldType = EditableFieldTypeFromPropetyTypeName(anAlfaQueryProperty.Type);
			}

			#endregion

			#region public properties

			/// <summary>
			/// Null means no options; the design-time setters create an empty provider on demand.
			/// </summary>
			public EditableClassViewEnumProvider CustomEnumProvider { get; set; }
			public bool IsViewOnly { get; set; }
			public bool IsColor { get; set; }

			#endregion

			#region public methods

			/// <summary>
			/// Unlike the base class this always writes, even with an empty name, and always writes
			/// all four flags as XML booleans.
			/// </summary>
			public override void WriteXml(QuanoLix.AlfaXmlWriter writer)
			{
				writer.WriteStartElement(XMLTAG);
				writer.WriteAttributeString("FieldType", FieldType.ToString());
				writer.WriteAttributeString(PropNameCol, Name);
				writer.WriteAttributeString("IsIncludedInDataSet", XmlConvert.ToString(IsIncludedInDataSet));
				writer.WriteAttributeString("IsShownInEditor", XmlConvert.ToString(IsShownInEditor));
				writer.WriteAttributeString("IsViewOnly", XmlConvert.ToString(IsViewOnly));
				writer.WriteAttributeString("IsColor", XmlConvert.ToString(IsColor));

				CustomEnumProvider?.WriteXml(writer);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Reads the current attributes plus two older ones: CustomEnumProviderName creates a
			/// Simple provider with that name and IsLookAhead makes it LookAhead. A child
			/// EditableClassViewEnumProvider element replaces whatever the attributes built.
			/// </summary>
			public override void ReadXml(XmlReader reader)
			{
				// Kept until all attributes are read because IsLookAhead may come before
				// CustomEnumProviderName.
				bool isLookAhead = false;
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "FieldType":
							if (Enum.TryParse(reader.Value, out EditableFieldType aFieldType))
								FieldType = aFieldType;
							break;
						case PropNameCol:
							Name = reader.Value;
							break;
						case "IsIncludedInDataSet":
							// A malformed boolean is ignored and the flag keeps its current value:
							// true for the first two, false for IsViewOnly and IsColor on a new
							// instance.
							try { IsIncludedInDataSet = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
							break;
						case "IsShownInEditor":
							try { IsShownInEditor = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
							break;
						case "IsViewOnly":
							try { IsViewOnly = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
							break;
						case "IsColor":
							try	{ IsColor = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
							break;
						case "CustomEnumProviderName":
							var providerName = reader.Value;
							if (providerName.HasContent())
								CustomEnumProvider = new EditableClassViewEnumProvider() { ProviderName = providerName };
							break;
						// deprecated properties: keep for backward compatibility
						case "IsLookAhead":
							try { isLookAhead = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
							break;
					}
				}
				// IsLookAhead without a provider name has no effect, as there is no provider to
				// mark.
				if (isLookAhead && CustomEnumProvider != null)
					CustomEnumProvider.ProviderType = EditableClassViewEnumProviderType.LookAhead;

				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == EditableClassViewEnumProvider.XMLTAG)
							{
								var provider = new EditableClassViewEnumProvider();
								provider.ReadXml(reader);
								CustomEnumProvider = provider;
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}

			#endregion

			#region design time

			/// <summary>
			/// Design-time facades over CustomEnumProvider: getters return defaults without
			/// creating anything, setters create an empty provider first if needed.
			/// </summary>
			public EditableClassViewEnumProviderType EnumerationProviderTypeDesign
			{
				get { return CustomEnumProvider?.ProviderType ?? EditableClassViewEnumProviderType.Simple; }
				set { CustomEnumProvider = CustomEnumProvider ?? new EditableClassViewEnumProvider(); CustomEnumProvider.ProviderType = value; }
			}
			public string EnumerationProviderNameDesign
			{
				get { return CustomEnumProvider?.ProviderName ?? string.Empty; }
				set { CustomEnumProvider = CustomEnumProvider ?? new EditableClassViewEnumProvider(); CustomEnumProvider.ProviderName = value; }
			}

			/// <summary>
			/// Reads and writes the same ProviderName as EnumerationProviderNameDesign.
			/// </summary>
			public string SelectorNameDesign
			{
				get { return CustomEnumProvider?.ProviderName ?? string.Empty; }
				set { CustomEnumProvider = CustomEnumProvider ?? new EditableClassViewEnumProvider(); CustomEnumProvider.ProviderName = value; }
			}

			/// <summary>
			/// With no provider the getter returns a new empty id on each call, so changes to it
			/// are lost; assign through the setter to keep a master.
			/// </summary>
			public EditableClassViewFieldIdDef MasterFieldDefDesign
			{
				get { return CustomEnumProvider?.MasterFieldIdDef ?? new EditableClassViewFieldIdDef(); }
				set { CustomEnumProvider = CustomEnumProvider ?? new EditableClassViewEnumProvider(); CustomEnumProvider.MasterFieldIdDef = value; }
			}

			/// <summary>
			/// Unlike the other facades the getter itself creates and stores the provider and sets
			/// its back link to this field.
			/// </summary>
			public EditableClassViewEnumProvider EnumProviderParametersMapDesign
			{
				get
				{
					if (CustomEnumProvider == null)
						CustomEnumProvider = new EditableClassViewEnumProvider();
					CustomEnumProvider.ParentFieldDefDesignTime = this;
					return CustomEnumProvider;
				}
				set
				{
					CustomEnumProvider = value;
				}
			}

			/// <summary>
			/// Design-time back link set by InitDesignTimeProperties; not written to XML.
			/// </summary>
			public EditableClassViewReportDef ParentReportDefDesignTime { get; internal set; }

			#endregion
		}

		/// <summary>
		/// helper class to be able to sort PropDataSet rows
		/// according to the order defined in OrderedFields.
		/// </summary>
		internal class PropertiesDataSetHelper
		{
			/// <summary>
			/// Position of each (name, field type) in the order pivot; a later duplicate overwrites
			/// an earlier position.
			/// </summary>
			Dictionary<Tuple<string, EditableFieldType>, int> fieldsOrderHash = new Dictionary<Tuple<string, EditableFieldType>, int>();
			/// <summary>
			/// Row index in the source dataset keyed by the row's Reference, used as the fallback
			/// rank.
			/// </summary>
			Dictionary<AlfaReference, int> rowsHash = new Dictionary<AlfaReference, int>();
			/// <summary>
			/// Filled only by the three-argument constructor; otherwise empty and IsRowIncluded is
			/// false for every row.
			/// </summary>
			HashSet<Tuple<string, EditableFieldType>> includedHash = new HashSet<Tuple<string, EditableFieldType>>();

			internal PropertiesDataSetHelper(IList<EditableClassViewFieldIdDef> anOrderPivot, AlfaDataSet aPropDs)
			{
				for (int i = 0; i < anOrderPivot.Count; i++)
				{
					var fieldDef = anOrderPivot[i];
					fieldsOrderHash[Tuple.Create(fieldDef.Name, fieldDef.FieldType)] = i;
				}
				for (int i = 0; i < aPropDs.Count; i++)
				{
					var row = aPropDs[i];
					rowsHash[row.Reference] = i;
				}
			}

			internal PropertiesDataSetHelper(IList<EditableClassViewFieldIdDef> anOrderPivot, AlfaDataSet aPropDs, IList<EditableClassViewFieldIdDef> anIncludedFields)
				: this(anOrderPivot, aPropDs)
			{
				var e = anIncludedFields.Select(f => Tuple.Create(f.Name, f.FieldType));
				foreach (var item in e)
				{
					includedHash.Add(item);
				}
			}

			/// <summary>
			/// Rank for OrderBy: the pivot position if the field is in the pivot, else the natural
			/// row index. Example: pivot [B, A] with rows A(0), B(1), C(2) gives A→1, B→0, C→2, so
			/// the order is B, A, C. Unlisted rows can tie with pivot positions; OrderBy is stable,
			/// so tied rows keep their original order.
			/// </summary>
			internal int GetOrderedRowIndex(AlfaDataSetRow aRow)
			{
				int result;
				if (fieldsOrderHash.TryGetValue(MakeKey(aRow), out result))
					return result;
				return GetNaturalRowIndex(aRow);
			}

			/// <summary>
			/// Throws KeyNotFoundException for a row whose Reference was not in the dataset given
			/// to the constructor.
			/// </summary>
			internal int GetNaturalRowIndex(AlfaDataSetRow aRow)
			{
				return rowsHash[aRow.Reference];
			}

			internal bool IsRowIncluded(AlfaDataSetRow aRow)
			{
				return includedHash.Contains(MakeKey(aRow));
			}

			private Tuple<string, EditableFieldType> MakeKey(AlfaDataSetRow aRow)
			{
				// Every row Tag must be a TorlafenQueryProperty, or the cast throws.
				var qp = (AlfaQueryProperty)aRow.Tag;
				return Tuple.Create(qp.Name, EditableFieldTypeFromPropetyTypeName(qp.Type));
			}
		}

		/// <summary>
		/// Equal when FieldType matches and Name matches exactly (case-sensitive); the hash uses
		/// the same two values so it agrees with Equals.
		/// </summary>
		private class EditableFieldNameTypeComparer : IEqualityComparer<EditableClassViewFieldIdDef>
		{
			public bool Equals(EditableClassViewFieldIdDef x, EditableClassViewFieldIdDef y)
			{
				return x.FieldType == y.FieldType && x.Name == y.Name;
			}

			public int GetHashCode(EditableClassViewFieldIdDef obj)
			{
				return obj.Name.GetHashCode() ^ obj.FieldType.GetHashCode();
			}
		}
		#endregion

		#region constants

		/// <summary>
		/// Root element name; ReadXml(string) applies only elements with this name.
		/// </summary>
		public const string XMLTAG = "EditableClassViewReportDef";
		/// <summary>
		/// Names of the two class properties that start view-only (see defaultViewOnlyProperties).
		/// </summary>
		public const string StatusPropName = "Status";
		public const string ObjectStatePropName = "ObjectState";

		/// <summary>
		/// Column names of the properties dataset built by CreatePropsDataSet; PropNameCol is also
		/// the XML attribute holding a field's name.
		/// </summary>
		private const string PropNameCol = "Name";
		private const string PropTypeCol = "Type";
		private const string PropSelectedCol = "Selected";
		private const string PropViewOnlyCol = "ViewOnly";
		private const string PropShowInEditorCol = "ShowInEditor";
		private const string PropComputedCol = "IsComputed";
		/// <summary>
		/// Query property type strings for role types and indicators; class properties use
		/// "Property".
		/// </summary>
		private const string RoleTypeFieldType = "RoleType";
		private const string IndicatorFieldType = "Indicator";
		/// <summary>
		/// Columns of the parameter mapping grid passed between CreateMappingDataSetDesignTime and
		/// SaveMappingsDesignTime.
		/// </summary>
		private const string ParamMapDsParameterNameColumnName = "ParameterName";
		private const string ParamMapDsControlNameColumnName = "ControlName";

		static readonly char[] _parameterIndicators = new char[] { '@', ':' }; // NOTE: '?' is excluded
		/// <summary>
		/// Starting value of MaximumNumberRecordsInEditor; XML values that are not positive leave
		/// it unchanged.
		/// </summary>
		const int DefaultMaximumNumberRecordsInEditor = 10;

		/// <summary>
		/// Shared comparer behind every set, dictionary and id lookup in this class.
		/// </summary>
		public static readonly IEqualityComparer<EditableClassViewFieldIdDef> FieldIdComparer = new EditableFieldNameTypeComparer();

		/// <summary>
		/// Status and ObjectState class properties; RescanClassDefinition marks newly found ones
		/// view-only and CreateDefaultReportDef starts a new definition with them.
		/// </summary>
		private static readonly EditableClassViewFieldIdDef[] defaultViewOnlyProperties = new EditableClassViewFieldIdDef[]
		{
			new EditableClassViewFieldDef
			{
				Name = StatusPropName,
				FieldType = EditableFieldType.ClassProperty,
			},
			new EditableClassViewFieldDef
			{
				Name = ObjectStatePropName,
				FieldType = EditableFieldType.ClassProperty,
			}
		};

		#endregion

		#region private fields

		/// <summary>
		/// Snapshot of field ids known at the last read or rescan (GenerateReferenceInfo). When new
		/// properties, role types or indicators may not be added, only fields in this set reach the
		/// properties dataset.
		/// </summary>
		private ISet<EditableClassViewFieldDef> referenceFieldDefs;
		/// <summary>
		/// Working sets for the older XML layout; created at the start of ReadXml(XmlReader) and
		/// set back to null when it ends.
		/// </summary>
		private ISet<EditableClassViewFieldIdDef> excludedFieldDefs;
		private ISet<EditableClassViewFieldIdDef> viewOnlyFieldDefs;
		private ISet<EditableClassViewFieldIdDef> hiddenFieldDefs;
		/// <summary>
		/// Older dependency entries: dependent field id → (provider name, master field id); the
		/// first entry per dependent wins.
		/// </summary>
		private IDictionary<EditableClassViewFieldIdDef, Tuple<string, EditableClassViewFieldIdDef>> depDefs;
		/// <summary>
		/// Set when any older section is met; only then are the working sets copied onto
		/// OrderedFields.
		/// </summary>
		private bool legacyXmlDefDetected;

		/// <summary>
		/// Design-time context stored by InitDesignTimeProperties and read by the design-time
		/// getters.
		/// </summary>
		private AlfaViewDef _viewDefDesignTime;
		public AlfaModelSource _msDesignTime;
		private AlfaDataSet _propDsDesignTime;
		private IList<EditableClassViewFieldDef> _fieldsWithOptionsDesignTime;
		private IList<string> _inputControlNamesDesignTime;
		private EditableClassViewFieldIdDef[] _masterFieldNamesDesignTime;
		private string[] _enumProviderNamesDesignTime;
		private string[] _selectorNamesDesignTime;
		private AlfaClass _classDesignTime;

		/// <summary>
		/// Cache filled by GetSelectorsDataSet on first use.
		/// </summary>
		private AlfaDataSet selectorsDs;

		#endregion

		#region public properties

		/// <summary>
		/// Reset to empty at the start of each ReadXml(XmlReader) and written only when not empty.
		/// </summary>
		public string Query { get; set; } = string.Empty;
		public string ClassName { get; set; } = string.Empty;
		
		/// <summary>
		/// CleanSortByList keeps only entries whose field is also included in OrderedFields.
		/// </summary>
		public IList<EditableClassViewFieldIdDef> SortBy { get; set; } = new List<EditableClassViewFieldIdDef>();

		/// <summary>
		/// Field definitions in display order; CreatePropsDataSet orders rows by it and
		/// GetLookAheadSelectorName(int) indexes into it.
		/// </summary>
		public List<EditableClassViewFieldDef> OrderedFields { get; set; } = new List<EditableClassViewFieldDef>();

		/// <summary>
		/// These bool settings keep their current value when ReadXml finds the attribute missing or
		/// unparsable.
		/// </summary>
		public bool ShouldValidateEditPermissions { get; set; } = true;
		public bool AreNewRoleTypesEditable { get; set; } = true;
		public bool AreNewIndicatorsEditable { get; set; } = true;

		public bool EnableSetAllProperties { get; set; } = true;
		public bool EnableSetAllRoleTypes { get; set; } = true;
		public bool EnableSetAllIndicators { get; set; } = true;

		/// <summary>
		/// Written only when above zero; an unparsable XML value leaves it unchanged.
		/// </summary>
		public int NumberOfFrozenColumns { get; set; }

		/// <summary>
		/// ReadXml sets this backing field directly and only for positive values; the setter takes
		/// anything and CheckConsistency rejects zero or less.
		/// </summary>
		int maximumNumberRecordsInEditor = DefaultMaximumNumberRecordsInEditor;
		public int MaximumNumberRecordsInEditor
		{
			get
			{
				return maximumNumberRecordsInEditor;
			}
			set
			{
				maximumNumberRecordsInEditor = value;
			}
		}
		public bool AreNewPropertiesEditable { get; set; }
		public bool EnforceClassEditingRules { get; set; }
		public bool RestrictPropertiesEditabilityByEditorDefinition { get; set; }

		/// <summary>
		/// Design-time flag; not written to XML.
		/// </summary>
		public bool IsQueryChangedDesignTime { get; set; }

		#endregion

		#region public methods

		public string XmlElementTag => XMLTAG;

		public static string MakeUniformParamName(string aName)
		{
			if (aName.IsEmptyOrNull())
				return aName;
			if (!_parameterIndicators.Contains(aName[0]))
				return aName;
			return aName.Substring(1);
		}

		/// <summary>
		/// Every parameter-name comparison here goes through this comparer and follows whatever
		/// equality it defines.
		/// </summary>
		private static IEqualityComparer<string> ParameterNameComparer
		{
			get
			{
				return CustomReportExecutor.ParameterNamesComparer;
			}
		}

		/// <summary>
		/// True in the Selected column means excluded at design time and shown at runtime.
		/// </summary>
		public bool IsSelectedRow(AlfaDataSet aPropsDataSet, int aRowIndex)
		{
			bool result = aPropsDataSet.GetBool(aRowIndex, PropSelectedCol);
			return result;
		}

		/// <summary>
		/// Matches name and derived field type exactly against OrderedFields; a property without a
		/// definition is not view-only.
		/// </summary>
		public bool IsViewOnlyProperty(AlfaQueryProperty aQueryProperty)
		{
			var propName = aQueryProperty.Name;
			var fieldType = EditableFieldTypeFromPropetyTypeName(aQueryProperty.Type);
			return OrderedFields.Any(f => f.FieldType == fieldType && f.Name == propName && f.IsViewOnly == true);
		}

		/// <summary>
		/// True only for a definition with IsShownInEditor false; properties without a definition
		/// count as shown.
		/// </summary>
		public bool IsHiddenInEditorProperty(AlfaQueryProperty aQueryProperty)
		{
			var propName = aQueryProperty.Name;
			var fieldType = EditableFieldTypeFromPropetyTypeName(aQueryProperty.Type);
			return OrderedFields.Any(f => f.FieldType == fieldType && f.Name == propName && f.IsShownInEditor == false);
		}

		/// <summary>
		/// True when any field has a defined provider whose master is this field; the provider type
		/// is not checked, and IsDefined requires a master only for Dependent providers.
		/// </summary>
		public bool IsMasterProperty(EditableClassViewFieldIdDef aFieldDef)
		{
			return OrderedFields
				.Select(f => f.CustomEnumProvider)
				.Any(p => p != null && p.IsDefined() && FieldIdComparer.Equals(p.MasterFieldIdDef, aFieldDef));
		}

		/// <summary>
		/// These overloads build a temporary id from a name and type or from a query property and
		/// defer to the id-based checks.
		/// </summary>
		public bool IsMasterProperty(string aName, EditableFieldType aFieldType)
		{
			return IsMasterProperty(new EditableClassViewFieldIdDef { Name = aName, FieldType = aFieldType });
		}

		public bool IsMasterProperty(AlfaQueryProperty aQueryProperty)
		{
			return IsMasterProperty(EditableClassViewFieldIdDef.FromAlfaQueryProperty(aQueryProperty));
		}

		public bool IsDependentField(AlfaQueryProperty aQueryProperty)
		{
			return IsDependentField(EditableClassViewFieldIdDef.FromAlfaQueryProperty(aQueryProperty));
		}

		/// <summary>
		/// Only class properties can be colors; the query property's type is not consulted, only
		/// its name.
		/// </summary>
		public bool IsColorProperty(AlfaQueryProperty aQueryProperty)
		{
			var propName = aQueryProperty.Name;
			return OrderedFields.Any(f => f.FieldType == EditableFieldType.ClassProperty && f.Name == propName && f.IsColor == true);
		}

		public bool IsDependentField(string aName, EditableFieldType aFieldType)
		{
			return IsDependentField(new EditableClassViewFieldIdDef { Name = aName, FieldType = aFieldType });
		}

		/// <summary>
		/// First definition of this field whose provider is Dependent and defined, or null.
		/// </summary>
		public EditableClassViewFieldDef GetDependencyDefinition(string aName, EditableFieldType aFieldType)
		{
			var fieldIdDef = new EditableClassViewFieldIdDef { Name = aName, FieldType = aFieldType };
			return OrderedFields.FirstOrDefault(fd => FieldIdComparer.Equals(fd, fieldIdDef)
				&& fd.CustomEnumProvider != null
				&& fd.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.Dependent
				&& fd.CustomEnumProvider.IsDefined());
		}

		public bool IsDependentField(EditableClassViewFieldIdDef aFieldDef)
		{
			return OrderedFields.Any(df => FieldIdComparer.Equals(df, aFieldDef) && IsDepencencyDefined(df));
		}

		/// <summary>
		/// Fields whose Dependent provider has a name and names this field as master. The query is
		/// deferred, so it reflects OrderedFields when enumerated.
		/// </summary>
		public IEnumerable<EditableClassViewFieldDef> GetDependentFields(EditableClassViewFieldIdDef aFieldDef)
		{
			var dependentFields = OrderedFields
				.Select(df => new { df, enumProvider = df.CustomEnumProvider })
				.Where(a => a.enumProvider != null
					&& a.enumProvider.ProviderType == EditableClassViewEnumProviderType.Dependent
					&& a.enumProvider.ProviderName.HasContent()
					&& FieldIdComparer.Equals(a.enumProvider.MasterFieldIdDef, aFieldDef)
				)
				.Select(a => a.df);
			return dependentFields;
		}

		public IEnumerable<EditableClassViewFieldDef> GetDependentFields(AlfaQueryProperty aQueryProperty)
		{
			return GetDependentFields(EditableClassViewFieldIdDef.FromAlfaQueryProperty(aQueryProperty));
		}

		/// <summary>
		/// Dependent only with a Dependent provider that has both a provider name and a master
		/// name.
		/// </summary>
		private bool IsDepencencyDefined(EditableClassViewFieldDef aFieldDef)
		{
			return aFieldDef.CustomEnumProvider != null
				&& aFieldDef.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.Dependent
				&& aFieldDef.CustomEnumProvider.IsDefined();
		}

		/// <summary>
		/// Clears both lists; Query, ClassName and the flags stay.
		/// </summary>
		public void ResetReportDefinition()
		{
			SortBy.Clear();
			OrderedFields.Clear();
		}

		/// <summary>
		/// Replaces SortBy with ids built from the items in their order; each item must be an
		/// AlfaQueryProperty or the cast throws.
		/// </summary>
		public void SaveSortByList(IEnumerable anItems)
		{
			var sortDefs = anItems.Cast<AlfaQueryProperty>()
				.Select(item => new EditableClassViewFieldIdDef()
				{
					FieldType = EditableFieldTypeFromPropetyTypeName(item.Type),
					Name = item.Name
				});
			SortBy = sortDefs.ToList();
		}

		/// <summary>
		/// Rebuilds OrderedFields from the edited design-time properties dataset, one definition
		/// per row in row order, carrying over each field's enumeration provider.
		/// </summary>
		public void SaveLayout(AlfaDataSet aPropDataSet)
		{
			// save the data needed to preserve
			var existingFieldDefs = OrderedFields.Distinct(FieldIdComparer).Cast<EditableClassViewFieldDef>()
				.ToDictionary(f => (EditableClassViewFieldIdDef)f, f => f, FieldIdComparer);

			// Providers were captured before clearing; Distinct keeps ToDictionary from meeting a
			// duplicate key when a field appears twice, keeping its first definition.
			OrderedFields.Clear();

			// A null or empty dataset leaves OrderedFields empty.
			if (!AlfaDataSet.IsNullOrEmpty(aPropDataSet))
			{
				var columns = aPropDataSet.Columns;
				var includeColIndex = columns.IndexOf(PropSelectedCol);
				var viewOnlyColIndex = columns.IndexOf(PropViewOnlyCol);
				var hiddenInEditorColIndex = columns.IndexOf(PropShowInEditorCol);

				foreach (AlfaDataSetRow dsr in aPropDataSet.Rows)
				{
					// At design time Selected means exclude, hence the negation. Example: a row
					// with Selected true becomes IsIncludedInDataSet false.
					var editableFieldDef = new EditableClassViewFieldDef((AlfaQueryProperty)dsr.Tag)
					{
						IsIncludedInDataSet = !dsr.GetBool(includeColIndex),
						IsViewOnly = dsr.GetBool(viewOnlyColIndex),
						IsShownInEditor = dsr.GetBool(hiddenInEditorColIndex)
					};
					EditableClassViewFieldDef existingFieldDef;
					// Only the provider carries over; every flag comes from the dataset row.
					if (existingFieldDefs.TryGetValue(editableFieldDef, out existingFieldDef))
					{
						editableFieldDef.CustomEnumProvider = existingFieldDef.CustomEnumProvider;
					}
					OrderedFields.Add(editableFieldDef);
				}
			}

			// Sort entries for fields now excluded or gone are dropped.
			CleanSortByList();
		}

		/// <summary>
		/// Throws AlfaSolutionException when a Dependent field's master is itself Dependent, or
		/// when MaximumNumberRecordsInEditor is not positive.
		/// </summary>
		public void CheckConsistency()
		{
			var fieldIsDependent = OrderedFields
				.Where(f => f.CustomEnumProvider != null && f.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.Dependent)
				.ToDictionary(f => (EditableClassViewFieldIdDef)f, FieldIdComparer);

			// Lists each Dependent field whose master is also Dependent, by caption or name with
			// "(Role type)" added for role types. Example: A depends on B and B on C, so A is
			// listed.
			var fieldsAsMaster = OrderedFields
				.Where(f => f.CustomEnumProvider != null && f.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.Dependent
					&& f.CustomEnumProvider.MasterFieldIdDef != null && fieldIsDependent.ContainsKey(f.CustomEnumProvider.MasterFieldIdDef))
				.Select(f => (f.CaptionDesignTime.HasContent() ? f.CaptionDesignTime : f.Name) + ((f.FieldType == EditableFieldType.RoleType) ? "(Role type)" : string.Empty))
				.ToArray();
			if (fieldsAsMaster.Any())
				throw new AlfaSolutionException(Tr.Translate("The following field(s) cannot be master fields because they are dependent:")
					+ Environment.NewLine + string.Join(Environment.NewLine, fieldsAsMaster));

			if (MaximumNumberRecordsInEditor <= 0)
				throw new AlfaSolutionException(Tr.Translate("The maximum number of records must be a positive number."));
		}

		/// <summary>
		/// Keeps sort entries, in order, whose field has a definition with IsIncludedInDataSet
		/// true; entries for unknown fields go too.
		/// </summary>
		public void CleanSortByList()
		{
			var sortList = SortBy
				.Where(el => OrderedFields.Any(fd => FieldIdComparer.Equals(fd, el) && fd.IsIncludedInDataSet))
				.ToList();
			SortBy = sortList;
		}

		/// <summary>
		/// Sets Selected on every row; SetAllPropertiesSelectedValue does the same but returns
		/// early when the column is missing.
		/// </summary>
		public static void SetAllPropsSelected(AlfaDataSet aPropsDs, bool bSelected)
		{
			var colIndex = aPropsDs.GetColIndex(PropSelectedCol);
			foreach (AlfaDataSetRow row in aPropsDs.Rows)
			{
				row[colIndex].Set(new AlfaBoolValue(bSelected));
			}
		}

		public static void SetPropSelected(AlfaDataSet aPropsDs, int aPropIndex, bool bSelected)
		{
			int colIndex = aPropsDs.GetColIndex(PropSelectedCol);
			var row = aPropsDs.Rows[aPropIndex];
			row.Values[colIndex].Set(new AlfaBoolValue(bSelected));
		}

		/// <summary>
		/// Bulk-applies one group setting. Nothing happens unless IsIncludeAll has a value and
		/// neither AttrType nor Role is None; each row whose type is in AttrType gets the chosen
		/// columns set to IsIncludeAll.
		/// </summary>
		public static void ApplyGroupSettings(AlfaDataSet aPropsDs, List<AlfaQueryProperty> aSortList, EditableClassView_GroupSettingsData aGroupSettings)
		{
			if (aGroupSettings.IsIncludeAll.HasValue == false)
				return;
			var attrType = aGroupSettings.AttrType;
			var role = aGroupSettings.Role;
			var isIncludeAll = aGroupSettings.IsIncludeAll.Value;
			if (attrType == EditableClassView_GroupSettingsData.AttributeType.None || role == EditableClassView_GroupSettingsData.RoleInEditableView.None)
				return;
			var columns = aPropsDs.Columns;
			int propSelIndex = columns.IndexOf(PropSelectedCol);
			int viewOnlyIndex = columns.IndexOf(PropViewOnlyCol);
			int showInEditorIndex = columns.IndexOf(PropShowInEditorCol);
			foreach (AlfaDataSetRow row in aPropsDs.Rows)
			{
				// Rows must carry an AlfaQueryProperty tag; "Property" maps to ClassProperty, the
				// role type string to RoleType and anything else to Indicator.
				AlfaQueryProperty qp = row.Tag as AlfaQueryProperty;
				EditableClassView_GroupSettingsData.AttributeType displayedQpt = 
					qp.Type == "Property" ? EditableClassView_GroupSettingsData.AttributeType.ClassProperty :
					qp.Type == RoleTypeFieldType ? EditableClassView_GroupSettingsData.AttributeType.RoleType :
					EditableClassView_GroupSettingsData.AttributeType.Indicator;
				if (attrType.HasFlag(displayedQpt))
				{
					// True here means excluded, so excluding a field also removes it from the
					// caller's sort list, matched by type and name.
					if (role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.Exclude))
					{
						row[propSelIndex].Set(new AlfaBoolValue(isIncludeAll));
						if (isIncludeAll)
							aSortList.RemoveAll(p => p.Type == qp.Type && p.Name == qp.Name);
					}
					if (role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ViewOnly))
						row[viewOnlyIndex].Set(new AlfaBoolValue(isIncludeAll));
					if (role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ShowInEditor))
						row[showInEditorIndex].Set(new AlfaBoolValue(isIncludeAll));

				}
			}
		}

		/// <summary>
		/// Only an edit in the ViewOnly column matters: making a row view-only clears its
		/// ShowInEditor value, while clearing ViewOnly leaves ShowInEditor as it is.
		/// </summary>
		public static void ApplyViewOnlyChangesIfAny(int aPropIndex, int aChangedColumnIndex, AlfaDataSet aPropDs)
		{
			if (aChangedColumnIndex != aPropDs.GetColIndex(PropViewOnlyCol))
				return;
			bool isViewOnly = aPropDs.GetBool(aPropIndex, PropViewOnlyCol);
			if (isViewOnly)
			{
				int showInEditorCol = aPropDs.GetColIndex(PropShowInEditorCol);
				var row = aPropDs.Rows[aPropIndex];
				row.Values[showInEditorCol].Set(new AlfaBoolValue(false));
			}
		}

		/// <summary>
		/// Exact, case-sensitive match on the two type strings; null or any other string gives
		/// ClassProperty.
		/// </summary>
		public static EditableFieldType EditableFieldTypeFromPropetyTypeName(string propType)
		{
			if (propType == RoleTypeFieldType)
				return EditableFieldType.RoleType;
			if (propType == IndicatorFieldType)
				return EditableFieldType.Indicator;
			return EditableFieldType.ClassProperty;
		}

		public static bool IsPropertySelected(int aPropIndex, AlfaDataSet aPropDs)
		{
			bool isSelected = aPropDs.GetBool(aPropIndex, PropSelectedCol);
			return isSelected;
		}

		/// <summary>
		/// Returns the displayed caption stored in the Name column, which may differ from the
		/// property's internal name.
		/// </summary>
		public static string GetPropertyShowName(AlfaDataSet aDataSet, int aRowIdex)
		{
			return aDataSet.GetString(aRowIdex, PropNameCol);
		}

		/// <summary>
		/// Flags and MaximumNumberRecordsInEditor are always written, Query, ClassName and
		/// NumberOfFrozenColumns only when set, and the two list sections only when non-empty. The
		/// older sections are never written, so saving stores an older definition in the current
		/// layout.
		/// </summary>
		public void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			writer.WriteAttributeString("ShouldValidateEditPermissions", XmlConvert.ToString(ShouldValidateEditPermissions));
			writer.WriteAttributeString("AreNewPropertiesEditable", XmlConvert.ToString(AreNewPropertiesEditable));
			writer.WriteAttributeString("AreNewRoleTypesEditable", XmlConvert.ToString(AreNewRoleTypesEditable));
			writer.WriteAttributeString("AreNewIndicatorsEditable", XmlConvert.ToString(AreNewIndicatorsEditable));
			writer.WriteAttributeString("EnableSetAllProperties", XmlConvert.ToString(EnableSetAllProperties));
			writer.WriteAttributeString("EnableSetAllRoleTypes", XmlConvert.ToString(EnableSetAllRoleTypes));
			writer.WriteAttributeString("EnableSetAllIndicators", XmlConvert.ToString(EnableSetAllIndicators));
			writer.WriteAttributeString("EnforceClassEditingRules", XmlConvert.ToString(EnforceClassEditingRules));
			writer.WriteAttributeString("MaximumNumberRecordsInEditor", XmlConvert.ToString(MaximumNumberRecordsInEditor));
			writer.WriteAttributeString("RestrictPropertiesEditabilityByEditorDefinition", XmlConvert.ToString(RestrictPropertiesEditabilityByEditorDefinition));
			if (Query.HasContent())
				writer.WriteAttributeString("Query", Query);
			if (ClassName.HasContent())
				writer.WriteAttributeString("ClassName", ClassName);
			if (NumberOfFrozenColumns > 0)
				writer.WriteAttributeString("NumberOfFrozenColumns", XmlConvert.ToString(NumberOfFrozenColumns));

			if (SortBy.Any())
				WriteEditableFields(writer, "SortBy", SortBy);
			if (OrderedFields.Any())
				WriteEditableFields(writer, "OrderedFields", OrderedFields);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Each item writes itself through the virtual WriteXml: field definitions write their full
		/// element, plain ids with empty names are skipped.
		/// </summary>
		public static void WriteEditableFields(QuanoLix.AlfaXmlWriter writer, string aCollectionXmlTag, IEnumerable<EditableClassViewFieldIdDef> aCollection)
		{
			writer.WriteStartElement(aCollectionXmlTag);
			foreach (EditableClassViewFieldIdDef fieldDef in aCollection)
				fieldDef.WriteXml(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Parses a whole XML string and applies each element named XMLTAG it meets; an empty
		/// string changes nothing. The readers are closed in finally even when parsing throws.
		/// </summary>
		public void ReadXml(string aDef)
		{
			if (aDef == "")
				return;

			XmlTextReader xmlTextReader = null;
			StringReader stringReader = null;
			try
			{
				stringReader = new StringReader(aDef);
				xmlTextReader = new XmlTextReader(stringReader);
				// With no resolver, external DTDs and entities named in the text are not fetched.
				xmlTextReader.XmlResolver = null;
				// The first end tag this loop itself meets ends the scan; a definition's own end
				// tag is consumed by ReadXml(XmlReader) and not seen here.
				while (xmlTextReader.Read())
				{
					switch (xmlTextReader.NodeType)
					{
						case XmlNodeType.Element:
							if (xmlTextReader.Name == XMLTAG)
								ReadXml(xmlTextReader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				stringReader?.Close();
				xmlTextReader?.Close();
			}
		}

		/// <summary>
		/// Reads attributes, then child sections; the finally block rebuilds referenceFieldDefs
		/// and, for older XML, moves the per-section settings onto OrderedFields. Leaves the reader
		/// on this element's end tag.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// Reset so a reused instance does not keep an old query or class when the attributes
			// are absent; other settings and the lists keep their values unless the XML sets them.
			Query = string.Empty;
			ClassName = string.Empty;

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Query":
						Query = reader.Value;
						break;
					case "ClassName":
						ClassName = reader.Value;
						break;
					case "NumberOfFrozenColumns":
						try
						{
							var intVal = XmlConvert.ToInt32(reader.Value);
							NumberOfFrozenColumns = intVal;
						}
						catch (Exception)
						{
						}
						break;
					case "ShouldValidateEditPermissions":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							ShouldValidateEditPermissions = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "AreNewPropertiesEditable":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							AreNewPropertiesEditable = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "AreNewRoleTypesEditable":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							AreNewRoleTypesEditable = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "AreNewIndicatorsEditable":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							AreNewIndicatorsEditable = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "EnableSetAllProperties":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							EnableSetAllProperties = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "EnableSetAllRoleTypes":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							EnableSetAllRoleTypes = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "EnableSetAllIndicators":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							EnableSetAllIndicators = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "EnforceClassEditingRules":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							EnforceClassEditingRules = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					case "RestrictPropertiesEditabilityByEditorDefinition":
						try
						{
							var bVal = XmlConvert.ToBoolean(reader.Value);
							RestrictPropertiesEditabilityByEditorDefinition = bVal;
						}
						catch (System.Exception)
						{
						}
						break;
					// Uses TryParse and accepts only values above zero; "0", "-5" or text leave
					// the current value.
					case "MaximumNumberRecordsInEditor":
						int aIntValue;
						var success = Int32.TryParse(reader.Value, out aIntValue);
						if (success && aIntValue > 0)
							maximumNumberRecordsInEditor = aIntValue;
						break;
				}
			}
			reader.MoveToElement();
			// New working sets keyed by FieldIdComparer so entries match OrderedFields by name and
			// type.
			excludedFieldDefs = new HashSet<EditableClassViewFieldIdDef>(FieldIdComparer);
			viewOnlyFieldDefs = new HashSet<EditableClassViewFieldIdDef>(FieldIdComparer);
			hiddenFieldDefs = new HashSet<EditableClassViewFieldIdDef>(FieldIdComparer);
			legacyXmlDefDetected = false;
			depDefs = new Dictionary<EditableClassViewFieldIdDef, Tuple<string, EditableClassViewFieldIdDef>>(FieldIdComparer);
			try
			{
				if (reader.IsEmptyElement)
					return;
				// Child elements are dispatched by name; each section reader consumes its own end
				// tag, so the first EndElement here is this element's and ends the loop.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							ReadXmlElement(reader);
							continue;
						case XmlNodeType.EndElement:
							break;
						default:
							continue;
					}
					break;
				}
			}
			finally
			{
				// Runs even for an empty element or when a section throws, so referenceFieldDefs
				// always matches what OrderedFields holds afterwards.
				GenerateReferenceInfo();
				// For older XML each definition's flags are recomputed: in ExcludedFields means
				// not included, in FieldsHiddenInEditor means not shown, in ViewOnlyFields means
				// view-only, and a DependentFields entry replaces the provider with a Dependent
				// one. A field in no set ends up included, shown and not view-only.
				if (legacyXmlDefDetected)
				{
					foreach (var fieldDef in OrderedFields)
					{
						fieldDef.IsIncludedInDataSet = !excludedFieldDefs.Contains(fieldDef);
						fieldDef.IsShownInEditor = !hiddenFieldDefs.Contains(fieldDef);
						fieldDef.IsViewOnly = viewOnlyFieldDefs.Contains(fieldDef);
						Tuple<string, EditableClassViewFieldIdDef> enumInfo;
						if (depDefs.TryGetValue(fieldDef, out enumInfo))
						{
							fieldDef.CustomEnumProvider = new EditableClassViewEnumProvider()
							{
								ProviderType = EditableClassViewEnumProviderType.Dependent,
								ProviderName = enumInfo.Item1,
								MasterFieldIdDef = enumInfo.Item2
							};
						}
					}
				}
				// The working sets are only needed while reading.
				excludedFieldDefs = null;
				hiddenFieldDefs = null;
				viewOnlyFieldDefs = null;
				depDefs = null;
			}
		}

		/// <summary>
		/// Copies only name and type into new objects, so later edits to OrderedFields leave the
		/// snapshot unchanged; duplicate ids collapse into one entry.
		/// </summary>
		private void GenerateReferenceInfo()
		{
			referenceFieldDefs = new HashSet<EditableClassViewFieldDef>(
				OrderedFields.Select(f => new EditableClassViewFieldDef { Name = f.Name, FieldType = f.FieldType }),
				FieldIdComparer
				);
		}

		/// <summary>
		/// Routes one child element of the definition to its reader; element names not listed are
		/// passed over by the calling loop.
		/// </summary>
		private void ReadXmlElement(XmlReader reader)
		{
			switch (reader.Name)
			{
				case "ExcludedFields":
					ReadEditableFields<EditableClassViewFieldIdDef>(reader, excludedFieldDefs);
					legacyXmlDefDetected = true;
					break;
				case "ViewOnlyFields":
					ReadEditableFields<EditableClassViewFieldIdDef>(reader, viewOnlyFieldDefs);
					legacyXmlDefDetected = true;
					break;
				case "SortBy":
					ReadEditableFields<EditableClassViewFieldIdDef>(reader, this.SortBy);
					break;
				case "OrderedFields":
					ReadEditableFields<EditableClassViewFieldDef>(reader, this.OrderedFields);
					break;
				case "FieldsHiddenInEditor":
					ReadEditableFields<EditableClassViewFieldIdDef>(reader, hiddenFieldDefs);
					legacyXmlDefDetected = true;
					break;
				case "DependentFields":
					ReadLegacyDependencies(reader);
					legacyXmlDefDetected = true;
					break;
				// A field definition directly under the root is read in full but only counts as
				// excluded, and it changes OrderedFields only when an older section also sets
				// legacyXmlDefDetected.
				case "EditableClassViewFieldDef":
					{
						var def = new EditableClassViewFieldDef();
						def.ReadXml(reader);
						excludedFieldDefs.Add(def);
					}
					break;
			}
		}

		/// <summary>
		/// Reads EditableClassViewDependencyDef children until the DependentFields end tag; a
		/// repeated dependent field keeps its first entry.
		/// </summary>
		private void ReadLegacyDependencies(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "EditableClassViewDependencyDef")
						{
							var tuple = ReadLegacyDependentElement(reader);
							var key = tuple.Item1;
							var providerName = tuple.Item2;
							var master = tuple.Item3;
							if (!depDefs.ContainsKey(key))
								depDefs.Add(key, Tuple.Create(providerName, master));
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Returns (dependent id, provider name, master id); missing attributes leave empty names
		/// and ClassProperty types, and unparsable types stay ClassProperty.
		/// </summary>
		private static Tuple<EditableClassViewFieldIdDef, string, EditableClassViewFieldIdDef> ReadLegacyDependentElement(XmlReader reader)
		{
			var key = new EditableClassViewFieldIdDef();
			var master = new EditableClassViewFieldIdDef();
			var providerName = string.Empty;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "DependentFieldName":
						key.Name = reader.Value;
						break;
					case "DependentFieldType":
						EditableFieldType fieldType;
						if (Enum.TryParse(reader.Value, out fieldType))
							key.FieldType = fieldType;
						break;
					case "MasterFieldName":
						master.Name = reader.Value;
						break;
					case "MasterFieldType":
						EditableFieldType masterType;
						if (Enum.TryParse(reader.Value, out masterType))
							master.FieldType = masterType;
						break;
					case "DataSetProviderName":
						providerName = reader.Value;
						break;
				}
			}
			reader.MoveToElement();
			// Skips any content so the reader ends on this element's end tag and the caller stays
			// aligned.
			if (reader.IsEmptyElement == false)
			{
				do
				{
				} while (reader.Read() && reader.NodeType != XmlNodeType.EndElement);
			}
			return Tuple.Create(key, providerName, master);
		}

		/// <summary>
		/// Clears the collection, then reads field elements until the section's end tag. T decides
		/// what is created, and the virtual ReadXml makes a field definition read its flags and
		/// provider while a plain id reads only name and type.
		/// </summary>
		internal static void ReadEditableFields<T>(XmlReader reader, ICollection<T> aCollection)
			where T: EditableClassViewFieldIdDef, new()
		{
			aCollection.Clear();
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Three element names are accepted: the field definition tag, the id tag
						// and the older "EditableFieldType"; other elements are passed over.
						if (reader.Name == EditableClassViewFieldDef.XMLTAG || reader.Name == "EditableFieldType" || reader.Name == EditableClassViewFieldIdDef.XMLTAG)
						{
							var fieldDef = new T();
							fieldDef.ReadXml(reader);
							aCollection.Add(fieldDef);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Returns null when the class name is not found, whereas the next overload returns an
		/// empty dataset for a null class.
		/// </summary>
		public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, string aClassName, PropDataSetFillMode aFillMode)
		{
			var classInfo = ms.FindClassByName(aClassName);
			if (classInfo == null)
				return null;
			return CreatePropsDataSet(ms, classInfo, aFillMode);
		}

		/// <summary>
		/// Class properties sorted by name come first, then role types, then indicators, and rows
		/// are finally reordered by OrderedFields. referenceFieldDefs must already be built by
		/// ReadXml or RescanClassDefinition when new properties, role types or indicators may not
		/// be added.
		/// </summary>
		public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, AlfaClass aClass, PropDataSetFillMode aFillMode)
		{
			bool isDesignMode = aFillMode == PropDataSetFillMode.Design;
			var propDs = new AlfaDataSet(string.Empty, string.Empty);
			propDs.AddColumn(PropNameCol, AlfaValueType.String);
			propDs.AddColumn(PropTypeCol, AlfaValueType.String);
			propDs.AddColumn(PropSelectedCol, AlfaValueType.Boolean);
			propDs.AddColumn(PropComputedCol, AlfaValueType.Boolean);
			// Runtime datasets have only Name, Type, Selected and IsComputed.
			if (aFillMode == PropDataSetFillMode.Design)
			{
				propDs.AddColumn(PropViewOnlyCol, AlfaValueType.Boolean);
				propDs.AddColumn(PropShowInEditorCol, AlfaValueType.Boolean);
			}

			// exit at this point if no class provided
			if (aClass == null)
				return propDs;
			// This row order is the fallback rank for fields not listed in OrderedFields.
			AddClassPropertiesToPropsDataSet(ms, propDs, aClass, aFillMode);

			AddRoleTypesAndIndicatorsToPropDataSet(ms, propDs, aClass, aFillMode);

			AlfaDataSetInfo info = propDs.Info = new AlfaDataSetInfo();
			// The Selected caption follows its meaning: Exclude at design time, Show at runtime.
			string selectedColCaption = Tr.TranslateMM(isDesignMode ? "Exclude" : "Show");
			info.CreateColInfo(selectedColCaption, propDs.Columns.IndexOf(PropSelectedCol), 7, false);
			if (aFillMode == PropDataSetFillMode.Design)
			{
				info.CreateColInfo(Tr.TranslateMM("View Only"), propDs.Columns.IndexOf(PropViewOnlyCol), 9, false);
				info.CreateColInfo(Tr.TranslateMM("Show in Editor"), propDs.Columns.IndexOf(PropShowInEditorCol), 9, false);
			}
			info.CreateColInfo(Tr.TranslateMM("Computed"), propDs.GetColIndex(PropComputedCol), 5, true);
			info.CreateColInfo(Tr.TranslateMM("Property"), propDs.Columns.IndexOf(PropNameCol), 40);
			info.CreateColInfo(Tr.TranslateMM(PropTypeCol), propDs.Columns.IndexOf(PropTypeCol), 10);
			propDs.SetDefaultSortColumns();
			info.ShowRowNumbers = false;

			if (OrderedFields.Any())
			{
				var propDs2 = propDs.CreateEmptyCopy(true);
				// copy data to new ds in the desired order
				var aph = new PropertiesDataSetHelper(OrderedFields.Cast<EditableClassViewFieldIdDef>().ToList(), propDs);
				// Copies rows into an empty copy in rank order from PropertiesDataSetHelper:
				// listed fields take their list position, others their current row index.
				foreach (var item in propDs.Rows.Enumerate().OrderBy(r => aph.GetOrderedRowIndex(r)))
					propDs2.AddRow(item, false);
				return propDs2;
			}
			return propDs;
		}

		/// <summary>
		/// The list built by the last InitDesignTimeProperties call, or null before it runs.
		/// </summary>
		public IList<EditableClassViewFieldDef> GetFieldsWithOptionsDesignTime()
		{
			return _fieldsWithOptionsDesignTime;
		}

		/// <summary>
		/// The predicate reads _classDesignTime at call time, so it follows the latest
		/// InitDesignTimeProperties.
		/// </summary>
		public Func<EditableClassViewFieldDef, bool> FieldsWithOptionsFilter
		{
			get
			{
				return fd => CanFieldHaveOptions(_classDesignTime, fd);
			}
		}
		/// <summary>
		/// Requires the field to be shown in the editor and not view-only. Role types and
		/// indicators then always qualify; a class property qualifies only if the class has it and
		/// its type is String or Reference, so with a null class it never does.
		/// </summary>
		private static bool CanFieldHaveOptions(AlfaClass aClass, EditableClassViewFieldDef aFieldDef)
		{
			if (aFieldDef.IsShownInEditor == false || aFieldDef.IsViewOnly)
				return false;
			if (aFieldDef.FieldType == EditableFieldType.Indicator || aFieldDef.FieldType == EditableFieldType.RoleType)
				return true;
			var prop = aClass?.GetProperty(aFieldDef.Name);
			if (prop == null)
				return false;
			return prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Reference;
		}

		/// <summary>
		/// One grid row per parameter of the provider report's query; the control name comes from
		/// an existing mapping, else from an input control equal to the parameter under
		/// ParameterNameComparer, else stays empty. Returns null when there is no provider name, no
		/// such report or an empty query.
		/// </summary>
		public AlfaDataSet CreateMappingDataSetDesignTime(EditableClassViewEnumProvider aProvider)
		{
			if (aProvider == null || aProvider.ProviderName.IsEmptyOrNull())
				return null;
			var report = _msDesignTime.ReportManager.GetReport(aProvider.ProviderName);
			if (report == null || report.Query.IsEmptyOrNull())
				return null;
			try
			{
				// create a list of all defined input fields with all directly mapped parameter names
				IEnumerable<string> parameters = EditableClassViewEnumProviderParametersMappingManager.GetParameterNames(report.Query, _msDesignTime);
				// The same list also becomes the range of allowed values for the editable Control
				// Name column.
				IList<string> inputControlNames = GetInputControlNamesDesignTime();

				var ds = new AlfaDataSet(string.Empty, string.Empty);
				ds.AddColumn(ParamMapDsParameterNameColumnName, AlfaValueType.String);
				ds.AddColumn(ParamMapDsControlNameColumnName, AlfaValueType.String);

				int queryParamNameColumnIndex = ds.Columns.IndexOf(ParamMapDsParameterNameColumnName);
				int controlNameColumnIndex = ds.Columns.IndexOf(ParamMapDsControlNameColumnName);

				var dsInfo = ds.Info = new AlfaDataSetInfo();
				dsInfo.CreateColInfo(Tr.Translate("Query Parameter Name"), queryParamNameColumnIndex);
				var controlNameColInfo = dsInfo.CreateColInfo(Tr.Translate("Control Name"), controlNameColumnIndex);
				controlNameColInfo.ReadOnly = false;
				var rangeDs = _msDesignTime.Context.CreateStringDataSet(new AlfaStrArray(inputControlNames.ToArray()), bSort: false, bEmptyLine: false);
				controlNameColInfo.Range = rangeDs;

				foreach (var paramName in parameters)
				{
					var aRow = ds.AddEmptyRow();
					aRow[queryParamNameColumnIndex].Set(paramName);
					// An explicit mapping wins over a name match, even when its control name is
					// empty.
					var param = aProvider.GetMappingForParameter(paramName);
					if (param != null)
					{
						aRow[controlNameColumnIndex].Set(param.InputControlName);
						continue;
					}
					// Example: parameter "Country" with no mapping and an input control "Country"
					// gets that control; with no match the cell stays empty.
					var ctlName = inputControlNames.FirstOrDefault(s => ParameterNameComparer.Equals(paramName, s));
					if (ctlName.HasContent())
						aRow[controlNameColumnIndex].Set(ctlName);
				}

				return ds;
			}
			catch (AlfaSqlParserException ex)
			{
				// Parse failures are rethrown with the report name before the original message;
				// other exceptions pass through.
				throw new AlfaSqlParserException(Tr.Translate("Error while parsing the query in the report '" + aProvider.ProviderName + "': ") + ex.Message);
			}
		}

		/// <summary>
		/// Replaces the mappings with one entry per grid row in row order, including rows with an
		/// empty control name, which the provider's WriteXml later leaves out. A null or empty grid
		/// leaves the collection empty.
		/// </summary>
		public void SaveMappingsDesignTime(ICollection<EditableClassViewEnumProviderParameterMap> maps, AlfaDataSet aDataSet)
		{
			maps.Clear();
			if (AlfaDataSet.IsNullOrEmpty(aDataSet))
				return;
			int queryParamNameColumnIndex = aDataSet.Columns.IndexOf(ParamMapDsParameterNameColumnName);
			int controlNameColumnIndex = aDataSet.Columns.IndexOf(ParamMapDsControlNameColumnName);
			foreach (var aRow in aDataSet.Rows.Enumerate())
			{
				var paramMap = new EditableClassViewEnumProviderParameterMap
				{
					ProviderParameterName = aRow.GetString(queryParamNameColumnIndex, false),
					InputControlName = aRow.GetString(controlNameColumnIndex, false),
				};
				maps.Add(paramMap);
			}
		}

		/// <summary>
		/// Built from the stored view definition on the first call and returned unchanged on later
		/// calls, even after another InitDesignTimeProperties.
		/// </summary>
		public IList<string> GetInputControlNamesDesignTime()
		{
			if (_inputControlNamesDesignTime == null)
			{
				_inputControlNamesDesignTime = EditableClassViewEnumProviderParametersMappingManager.GetInputSourceNamesFromDefs(_viewDefDesignTime).ToList();
			}
			return _inputControlNamesDesignTime;
		}

		/// <summary>
		/// An empty id first, then each row of the stored properties dataset whose name is a
		/// Reference-type property of ClassName, with its caption. Built once and cached.
		/// </summary>
		public EditableClassViewFieldIdDef[] GetMasterFieldNamesDesignTime()
		{
			if (_masterFieldNamesDesignTime == null)
			{
				var refProps = GetPropsOfReferenceType(_msDesignTime, ClassName);
				int captionColIndex = _propDsDesignTime.Columns.IndexOf(EditableClassViewReportDef.PropNameCol);
				var masters = _propDsDesignTime.Rows
					.Enumerate()
					.Select(row => new { row, qp = (AlfaQueryProperty)row.Tag })
					.Where(a => refProps.Contains(a.qp.Name))
					.Select(a => new EditableClassViewFieldIdDef(a.qp) { CaptionDesignTime = a.row.GetString(captionColIndex, true) });
				_masterFieldNamesDesignTime = new EditableClassViewFieldIdDef().ToEnumerable().Concat(masters).ToArray();
			}
			return _masterFieldNamesDesignTime;
		}

		/// <summary>
		/// An empty entry first, then names of NativeSql and Query reports sorted by name; cached
		/// after the first call.
		/// </summary>
		public string[] GetEnumProviderNamesDesignTime()
		{
			if (_enumProviderNamesDesignTime == null)
			{
				_enumProviderNamesDesignTime = string.Empty.ToEnumerable().Concat(_msDesignTime.ReportManager.Reports
					.Cast<AlfaReport>()
					.Where(r => r.Type == AlfaReport.Types.NativeSql || r.Type == AlfaReport.Types.Query)
					.Select(r => r.Name)
					.OrderBy(n => n)
					.Select(n => n)
					.ToArray()
				)
				.ToArray();
			}
			return _enumProviderNamesDesignTime;
		}

		/// <summary>
		/// An empty entry first, then selector names sorted; cached after the first call.
		/// </summary>
		public string[] GetSelectorsDesignTime()
		{
			if (_selectorNamesDesignTime == null)
			{
				_selectorNamesDesignTime = string.Empty.ToEnumerable().Concat(_msDesignTime.ViewManager.Selectors
					.Cast<AlfaSelectorDef>()
					.Select(s => s.Name)
					.OrderBy(n => n)
					.Select(n => n)
					.ToArray()
				)
				.ToArray();
			}
			return _selectorNamesDesignTime;
		}

		/// <summary>
		/// Stores model, view definition, properties dataset and class for the design-time getters,
		/// which depend on this call. Each definition with a matching class property or role type
		/// row gets its back link, caption, an empty provider if it had none, and whether it may be
		/// a color; indicator rows are skipped.
		/// </summary>
		public void InitDesignTimeProperties(AlfaDataSet aPropsDs, AlfaViewDef aViewDef, AlfaModelSource aMs)
		{
			_msDesignTime = aMs;
			_viewDefDesignTime = aViewDef;
			_propDsDesignTime = aPropsDs;
			// Null when ClassName is empty or not found; CanFieldHaveOptions then rejects class
			// properties.
			_classDesignTime = ClassName.HasContent() ? aMs.FindClassByName(ClassName) : null;

			// Save the field defs for design time dependencies
			var fieldDefsWithOptions = new List<EditableClassViewFieldDef>();

			// collect the original captions of fields for design time display
			var captions = new Dictionary<string, string>();
			int captionColumnIndex = GetPropertyCaptionColumnIndex(aPropsDs);
			int typeColIndex = GetPropertyTypeColumnIndex(aPropsDs);
			foreach (var row in aPropsDs.Rows.Enumerate())
			{
				var qp = (AlfaQueryProperty)row.Tag;
				if (qp.Type != "Property" && qp.Type != RoleTypeFieldType)
					continue;
				var caption = row.GetString(captionColumnIndex, true);
				// Only class property captions are kept, the first per name, to label master
				// fields below.
				if (qp.Type == "Property")
				{
					if (!captions.ContainsKey(qp.Name))
						captions.Add(qp.Name, caption);
				}
				// Rows without a definition in OrderedFields are not prepared.
				var fieldDef = GetFieldDef(qp);
				if (fieldDef != null)
				{
					fieldDef.ParentReportDefDesignTime = this;
					fieldDef.CaptionDesignTime = caption;
					// initialize missing enum provider if needed
					if (fieldDef.CustomEnumProvider == null)
						fieldDef.CustomEnumProvider = new EditableClassViewEnumProvider();

					AlfaValueType aType;
					// Only class properties whose Type column text parses to AlfaValueType.String
					// can be colors; role types never can.
					fieldDef.CanBeColorDesignTime = qp.Type == "Property" && Enum.TryParse(row.GetString(typeColIndex, false), out aType) && aType == AlfaValueType.String;

					fieldDefsWithOptions.Add(fieldDef);
				}
			}
			// set the captions of the master fields
			foreach (var fd in fieldDefsWithOptions
				.Select(fd => fd.CustomEnumProvider?.MasterFieldIdDef)
				.Where(fd => fd != null && fd.Name.HasContent()))
			{
				// Master ids that name a class property take its caption; others keep the caption
				// they had.
				string caption;
				if (captions.TryGetValue(fd.Name, out caption))
					fd.CaptionDesignTime = caption;
			}
			_fieldsWithOptionsDesignTime = fieldDefsWithOptions;
		}

		public static EditableClassViewFieldIdDef CreateEditableClassViewFieldIdDef(AlfaQueryProperty aQueryProperty)
		{
			return new EditableClassViewFieldIdDef(aQueryProperty);
		}

		/// <summary>
		/// Starts from the solution's excluded property names for the class; with
		/// bExcludeDefinedFields it adds class properties the definition marks as not included. An
		/// empty class name gives an empty list.
		/// </summary>
		public List<string> GetExcludedProperties(AlfaModelSource ms, string aClassName, bool bExcludeDefinedFields)
		{
			if (aClassName.IsEmptyOrNull())
				return new List<string>();
			var resultList = ms.Solution.GetClassExcludedProperties(aClassName).Cast<string>().ToList();
			if (bExcludeDefinedFields)
			{
				var propsInDef = OrderedFields.Where(f => f.FieldType == EditableFieldType.ClassProperty && f.IsIncludedInDataSet == false)
					.Select(f => f.Name);
				resultList.AddRange(propsInDef);
			}
			return resultList;
		}

		/// <summary>
		/// Only non-static, persistent properties that are simple or references qualify; others
		/// never reach the dataset or a rescan.
		/// </summary>
		public static bool IsEligibleForEditing(AlfaProperty aProp)
		{
			return aProp.IsStatic == false && aProp.IsPersistent 
				&& (aProp.IsSimple() || aProp.Type == AlfaValueType.Reference);
		}

		/// <summary>
		/// Sets IsIncludedInDataSet on every definition; SelectAllProps and UnselectAllProps pair
		/// this with the dataset's Selected column.
		/// </summary>
		public void SetAllFieldsSelected(bool bSelected)
		{
			foreach (EditableClassViewFieldDef fieldDef in this.OrderedFields)
			{
				fieldDef.IsIncludedInDataSet = bSelected;
			}
		}

		public void SelectAllProps(AlfaDataSet aPropsDataSet)
		{
			SetAllPropsSelected(aPropsDataSet, true);
			SetAllFieldsSelected(true);
		}

		public void UnselectAllProps(AlfaDataSet aPropsDataSet)
		{
			SetAllPropsSelected(aPropsDataSet, false);
			SetAllFieldsSelected(false);
		}

		public int GetPropertyCaptionColumnIndex(AlfaDataSet aPropsDataSet)
		{
			return aPropsDataSet.Columns.IndexOf(PropNameCol);
		}

		public int GetPropertyTypeColumnIndex(AlfaDataSet aPropsDataSet)
		{
			return aPropsDataSet.Columns.IndexOf(PropTypeCol);
		}

		public int GetSelectedColumnIndex(AlfaDataSet aPropsDataSet)
		{
			return aPropsDataSet.Columns.IndexOf(PropSelectedCol);
		}

		private static void SetAllPropertiesSelectedValue(AlfaDataSet aPropsDataSet, bool bValue)
		{
			var columns = aPropsDataSet.Columns;
			int selectedColIndex = columns.IndexOf(PropSelectedCol);
			if (selectedColIndex < 0)
				return;
			foreach (var row in aPropsDataSet.Rows.Enumerate())
			{
				row[selectedColIndex].Set(new AlfaBoolValue(bValue));
			}
		}

		/// <summary>
		/// Aligns OrderedFields with the class model: adds definitions for newly found class
		/// properties, then role types and indicators, keeps existing ones with their settings and
		/// removes those the scan no longer finds. Does nothing when ClassName is empty.
		/// </summary>
		public void RescanClassDefinition(AlfaModelSource ms)
		{
			if (ClassName.IsEmptyOrNull())
				return;

			// Existing definitions by id; only fields missing here are added, so existing settings
			// survive.
			var excludedDefScannedProps = new HashSet<EditableClassViewFieldDef>(OrderedFields, FieldIdComparer);
			var excludedProps = new HashSet<string>(GetExcludedProperties(ms, ClassName, false));
			var cr = ms.FindClassByName(ClassName);

			var rescannedFields = new HashSet<EditableClassViewFieldDef>(FieldIdComparer);
			var fieldsToAdd = new List<EditableClassViewFieldDef>();
			// Properties the solution excludes are not scanned, so their existing definitions are
			// removed below.
			foreach (AlfaProperty prop in cr.GlobalProperties.Cast<AlfaProperty>().Where(p => IsEligibleForEditing(p) && !excludedProps.Contains(p.Name)))
			{
				var newFieldDef = new EditableClassViewFieldDef { FieldType = EditableFieldType.ClassProperty, Name = prop.Name };
				rescannedFields.Add(newFieldDef);
				// New Status or ObjectState entries start view-only; other new fields start with
				// defaults.
				if (!excludedDefScannedProps.Contains(newFieldDef))
				{
					// Initialize metadata
					if (defaultViewOnlyProperties.Contains(newFieldDef, FieldIdComparer))
						newFieldDef.IsViewOnly = true;

					fieldsToAdd.Add(newFieldDef);
				}
			}
			// Role types come before indicators; any type other than the role type string becomes
			// an Indicator.
			foreach (var qp in ((AlfaPropPickerFilter)new AlfaQueryShowPropsFilterEx()).GetAdditionalEntries(ms, cr, string.Empty).Cast<AlfaQueryProperty>().OrderBy(p => p.Type == RoleTypeFieldType ? 1 : 2))
			{
				var fieldType = qp.Type == RoleTypeFieldType ? EditableFieldType.RoleType : EditableFieldType.Indicator;
				var newFieldDef = new EditableClassViewFieldDef { FieldType = fieldType, Name = qp.Name };
				rescannedFields.Add(newFieldDef);
				if (!excludedDefScannedProps.Contains(newFieldDef))
				{
					// Initialize metadata
					if (defaultViewOnlyProperties.Contains(newFieldDef, FieldIdComparer))
						newFieldDef.IsViewOnly = true;

					fieldsToAdd.Add(newFieldDef);
				}
			}

			// Remove no longer desired deffinitions
			for (int i = OrderedFields.Count - 1; i >= 0; i--)
			{
				// Walks backwards so RemoveAt does not shift entries still to be visited.
				EditableClassViewFieldDef def = OrderedFields[i];
				// Remove definitions that rescann didn't found
				if (!rescannedFields.Contains(def))
					OrderedFields.RemoveAt(i);
			}
			// New fields go after the kept definitions, which stay in their old order.
			OrderedFields.AddRange(fieldsToAdd);
			CleanSortByList();
			// Sort entries are checked against the new list and the snapshot is rebuilt, so the
			// rescanned fields count as known.
			GenerateReferenceInfo();
		}

		/// <summary>
		/// One row per eligible class property, sorted by name and tagged with a new
		/// AlfaQueryProperty of type "Property".
		/// </summary>
		private void AddClassPropertiesToPropsDataSet(AlfaModelSource ms,
			AlfaDataSet aDs, AlfaClass aClass, PropDataSetFillMode aFillMode)
		{
			// The third argument adds definition-excluded properties at runtime only; at design
			// time those properties are still listed.
			var excludedProps = GetExcludedProperties(ms, aClass.Name, aFillMode == PropDataSetFillMode.Runtime);
			var columns = aDs.Columns;
			int captionColIndex = columns.IndexOf(PropNameCol);
			// Runtime datasets have no ViewOnly column, so the index is only looked up at design
			// time.
			int viewOnlyColumnIndex = (aFillMode == PropDataSetFillMode.Runtime) ? -1 : columns.IndexOf(PropViewOnlyCol);

			// Sort properties by name
			var properties = aClass.GlobalProperties.Cast<AlfaProperty>()
				.Where(p => IsEligibleForEditing(p) && !excludedProps.Contains(p.Name))
				.OrderBy(p => p.Name);

			foreach (AlfaProperty alfaProp in properties)
			{
				// When new properties may not be added, only properties already in
				// referenceFieldDefs get a row.
				if (!AreNewPropertiesEditable && !referenceFieldDefs.Any(f => f.FieldType == EditableFieldType.ClassProperty && f.Name == alfaProp.Name))
					continue;

				aDs.AddEmptyRow();
				var rowIndex = aDs.Count - 1;
				var row = aDs[rowIndex];
				var qp = new AlfaQueryProperty()
				{
					ClassName = aClass.Name,
					ClassAlias = String.Empty,
					Type = "Property",
					Name = alfaProp.Name,
					Reference = alfaProp.Reference
				};
				row.Tag = qp;
				aDs.PutValue(rowIndex, PropNameCol, ms.Context.GetPropertyCaption(aClass.Name, alfaProp, true));

				aDs.CreateCellInfo(rowIndex, captionColIndex, 
					AlfaDataSetColSubType.Picture
					).Data = "SqlPropProp.gif";

				string propType = Enum.GetName(typeof(AlfaValueType), alfaProp.Type);
				aDs.PutValue(rowIndex, PropTypeCol, propType);

				EditableClassViewFieldDef defaultFieldDef = new EditableClassViewFieldDef
				{
					FieldType = EditableFieldType.ClassProperty,
					Name = alfaProp.Name,
				};
				// Properties without a definition use a default one (included, shown, not
				// view-only) that is not stored.
				var fieldDef = OrderedFields.FirstOrDefault(f => FieldIdComparer.Equals(f, defaultFieldDef)) ?? defaultFieldDef;
				// Runtime marks every row selected; at design time Selected is the inverse of
				// IsIncludedInDataSet.
				bool isSelected = (aFillMode == PropDataSetFillMode.Runtime) || !fieldDef.IsIncludedInDataSet;
				aDs.PutValue(rowIndex, PropSelectedCol, new AlfaBoolValue(isSelected));
				// Mass-update-disabled properties are forced view-only, and when the definition
				// came from OrderedFields the stored definition changes too.
				if (alfaProp.IsMassUpdateDisabled)
					fieldDef.IsViewOnly = true;

				if (aFillMode == PropDataSetFillMode.Design)
				{
					if (alfaProp.IsMassUpdateDisabled)
						aDs.CreateCellInfo(rowIndex, viewOnlyColumnIndex, true);
					aDs.PutValue(rowIndex, PropViewOnlyCol, new AlfaBoolValue(fieldDef.IsViewOnly));
					aDs.PutValue(rowIndex, PropShowInEditorCol, new AlfaBoolValue(fieldDef.IsShownInEditor));
					aDs.PutValue(rowIndex, PropComputedCol, new AlfaBoolValue(false));	// class properties are never computed
				}
			}
		}

		/// <summary>
		/// Only Simple providers are returned; a LookAhead or Dependent provider for the field
		/// gives null.
		/// </summary>
		public EditableClassViewEnumProvider GetCustomEnumProvider(string aPropName, EditableFieldType aFieldType)
		{
			return OrderedFields.Where(efd => efd.CustomEnumProvider != null
				&& efd.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.Simple
				&& efd.FieldType == aFieldType && efd.Name == aPropName)
				.Select(efd => efd.CustomEnumProvider)
				.FirstOrDefault();
		}

		/// <summary>
		/// Indexes outside OrderedFields give null, as do fields without a LookAhead provider.
		/// </summary>
		public string GetLookAheadSelectorName(int fieldIndex)
		{
			if (fieldIndex < 0 || fieldIndex >= OrderedFields.Count)	// for none edit columns
				return null;
			var fieldDef = OrderedFields[fieldIndex];
			if (fieldDef.CustomEnumProvider?.ProviderType != EditableClassViewEnumProviderType.LookAhead)
				return null;
			return fieldDef.CustomEnumProvider.ProviderName;
		}

		public string GetLookAheadSelectorName(AlfaQueryProperty aProperty)
		{
			return GetLookAheadSelectorName(aProperty.Name, EditableFieldTypeFromPropetyTypeName(aProperty.Type));
		}

		/// <summary>
		/// First LookAhead provider name for this name and type, or null.
		/// </summary>
		public string GetLookAheadSelectorName(string aFieldName, EditableFieldType aFieldType)
		{
			return OrderedFields.Where(f => f.Name == aFieldName && f.FieldType == aFieldType
				&& f.CustomEnumProvider?.ProviderType == EditableClassViewEnumProviderType.LookAhead)
				.Select(f => f.CustomEnumProvider?.ProviderName)
				.FirstOrDefault();
		}

		public bool IsLookAheadField(AlfaQueryProperty aProperty)
		{
			return IsLookAheadField(aProperty.Name, EditableFieldTypeFromPropetyTypeName(aProperty.Type));
		}

		/// <summary>
		/// Only the first definition with this id that has a provider decides; with none,
		/// DefaultIfEmpty yields false.
		/// </summary>
		public bool IsLookAheadField(string aFieldName, EditableFieldType aFieldType)
		{
			return OrderedFields.Where(f => f.Name == aFieldName && f.FieldType == aFieldType
				&& f.CustomEnumProvider != null)
				.Select(f => f.CustomEnumProvider.ProviderType == EditableClassViewEnumProviderType.LookAhead)
				.DefaultIfEmpty()
				.First();
		}

		/// <summary>
		/// First definition with the same name and field type, or null.
		/// </summary>
		public EditableClassViewFieldDef GetFieldDef(AlfaQueryProperty aQueryProperty)
		{
			var fieldId = EditableClassViewFieldIdDef.FromAlfaQueryProperty(aQueryProperty);
			return OrderedFields.FirstOrDefault(f => FieldIdComparer.Equals(fieldId,f));
		}

		public EditableClassViewFieldDef GetFieldDef(string aFieldName, EditableFieldType aFieldType)
		{
			var fieldId = new EditableClassViewFieldIdDef
			{
				Name = aFieldName,
				FieldType = aFieldType
			};
			return OrderedFields.FirstOrDefault(f => FieldIdComparer.Equals(fieldId, f));
		}

		/// <summary>
		/// Ids of the class's mass-update-disabled properties, in a set using FieldIdComparer.
		/// </summary>
		public ISet<EditableClassViewFieldIdDef> GetMassUpdateDisabledFields(AlfaModelSource aMs)
		{
			return new HashSet<EditableClassViewFieldIdDef>(aMs.GetClassProperties(ClassName)
				.Cast<AlfaProperty>()
				.Where(p => p.IsMassUpdateDisabled)
				.Select(p => new EditableClassViewFieldIdDef { Name = p.Name, FieldType = EditableFieldType.ClassProperty}),
			FieldIdComparer
				);
		}

		#endregion

		#region private methods


		/// <summary>
		/// Names of the class's Reference-type properties, the only class properties offered as
		/// masters.
		/// </summary>
		private static ICollection<string> GetPropsOfReferenceType(AlfaModelSource aMs, string aClassName)
		{
			return aMs.GetClassProperties(aClassName).Cast<AlfaProperty>().Where(p => p.Type == AlfaValueType.Reference).Select(p => p.Name).ToArray();
		}

		/// <summary>
		/// One empty row, then the names of AQL and native-query reports, then sorted.
		/// </summary>
		private static AlfaDataSet CreateCustomEnumProvidersDataSet(AlfaModelSource aMs)
		{
			AlfaDataSet result = new AlfaDataSet(string.Empty, string.Empty);
			result.AddColumn("ProviderName", AlfaValueType.String, true);
			result.AddEmptyRow();
			foreach (string name in aMs.ReportManager.Reports.Cast<AlfaReport>().Where(r => r.IsAQLQuery() || r.IsNativeQuery()).Select(r => r.Name))
			{
				result.AddRow(name);
			}
			result.Sort();
			return result;
		}

		/// <summary>
		/// An empty first row, then one row per Reference-type class property found in the
		/// properties dataset, sorted by caption and tagged with its field definition.
		/// </summary>
		private AlfaDataSet CreateMasterFieldsDataSet(AlfaModelSource aMs, AlfaDataSet aPropsDataSet)
		{
			var result = new AlfaDataSet(string.Empty, string.Empty);
			result.AddColumn("MasterField", AlfaValueType.EnumSet, true);
			result.AddEmptyRow();

			var refProps = GetPropsOfReferenceType(aMs, ClassName);
			int propDsPropNameColIndex = aPropsDataSet.Columns.IndexOf(PropNameCol);
			var fields = aPropsDataSet.Rows
				.Enumerate()
				.Select(row => new { row, qp = (AlfaQueryProperty)row.Tag })
				.Where(a => (a.qp.Type == "Property" && refProps.Contains(a.qp.Name)))
				.Select(a => new { a.row, a.qp.Name, ft = EditableFieldTypeFromPropetyTypeName(a.qp.Type)})
				.Select(a => new { a.row, a.Name, a.ft, caption = a.row.GetString(propDsPropNameColIndex) })
				.OrderBy(a => a.caption)
				.Select(a => new { a.caption, fieldDef = new EditableClassViewFieldDef { FieldType = a.ft, Name = a.Name } });
			int imageId = 1;
			int recordIndex = 0;
			foreach (var b in fields)
			{
				var row = result.AddEmptyRow();
				row.Tag = b.fieldDef;
				// References combine imageId with a counter, so they run 1, 2, 3… in caption order
				// and are unique in this dataset.
				var aRef = new AlfaReference(imageId, ++recordIndex);
				row.Values[0].Set(new AlfaRefImage(aRef, b.caption));
				row.Reference = aRef;
			}
			return result;
		}

		/// <summary>
		/// Built once and cached; later calls ignore the model argument.
		/// </summary>
		private AlfaDataSet GetSelectorsDataSet(AlfaModelSource aMs)
		{
			if (selectorsDs != null)
				return selectorsDs;
			var result = new AlfaDataSet(string.Empty, string.Empty);
			result.AddColumn("SelectorName", AlfaValueType.String, true);
			result.AddEmptyRow();
			foreach (var name in aMs.ViewManager.Selectors
				.Cast<AlfaSelectorDef>()
				.Select(s => s.Name)
				)
			{
				result.AddEmptyRow().Values[0].Set(name);
			}
			selectorsDs = result;
			return selectorsDs;
		}

		/// <summary>
		/// Adds role type and indicator rows after the class properties, role types first and each
		/// group by name.
		/// </summary>
		private void AddRoleTypesAndIndicatorsToPropDataSet(AlfaModelSource ms, AlfaDataSet aDs, AlfaClass aClass, PropDataSetFillMode aFillMode)
		{

			var existingQpropsList = new AlfaQueryShowPropsFilterEx().GetAdditionalEntries(ms, aClass, string.Empty);
			var columns = aDs.Columns;
			int captionColIndex = columns.IndexOf(PropNameCol);
			int viewOnlyColIndex = columns.IndexOf(PropViewOnlyCol);
			int showInEditorColIndex = columns.IndexOf(PropShowInEditorCol);
			// at runtime the role types and indicators that are not included in the data set are skipped

			var includedFields = aFillMode == PropDataSetFillMode.Runtime ? OrderedFields.Where(f => f.FieldType != EditableFieldType.ClassProperty && f.IsIncludedInDataSet == false).Cast<EditableClassViewFieldIdDef>().ToList() : new List<EditableClassViewFieldIdDef>();
			Dictionary<AlfaReference, IndicatorType> indicatorTypesCache = new Dictionary<AlfaReference, IndicatorType>();
			var evalMan = new EvaluationManager(ms.Context);
			// Only the first entry per Reference is kept, so each underlying role type or
			// indicator gives one row.
			foreach (AlfaQueryProperty aqp 	/* role types and indicators*/ in existingQpropsList.Cast<AlfaQueryProperty>()
				.GroupBy(p=>p.Reference).Select(g=>g.First()) // grouped by reference to resolve alias clash
				.OrderBy(p => p.Type == RoleTypeFieldType ?  1 : 2)
				.ThenBy(p => p.Name)
				)
			{
				var fieldType = aqp.Type == RoleTypeFieldType ? EditableFieldType.RoleType : EditableFieldType.Indicator;
				// At runtime, fields the definition marks as not included are skipped; at design
				// time the list is empty and nothing is skipped.
				if (includedFields.Any(f => f.FieldType == fieldType && f.Name == aqp.Name))
					continue;
				// When new role types or indicators may not be added, only those in
				// referenceFieldDefs get a row.
				if (fieldType == EditableFieldType.RoleType && !AreNewRoleTypesEditable && !referenceFieldDefs.Any(f => f.FieldType == EditableFieldType.RoleType && f.Name == aqp.Name))
					continue;
				if (fieldType == EditableFieldType.Indicator && !AreNewIndicatorsEditable && !referenceFieldDefs.Any(f => f.FieldType == EditableFieldType.Indicator && f.Name == aqp.Name))
					continue;
				aDs.AddEmptyRow();
				var rowIndex = aDs.Count - 1;
				aDs.PutValue(rowIndex, PropNameCol, aqp.ShowName.HasContent()? aqp.ShowName : aqp.Name);
				aDs.PutValue(rowIndex, PropTypeCol, aqp.Type);
				bool isComputed = false;
				bool isEditable = false;
				// Indicator kinds are looked up once per Reference and cached for the rest of the
				// loop; role types stay not computed and not editable.
				if (fieldType == EditableFieldType.Indicator)
				{
					var aReference = aqp.Reference;
					IndicatorType aType;
					if (!indicatorTypesCache.TryGetValue(aReference, out aType))
					{
						aType = evalMan.GetIndicatorType(aReference);
						indicatorTypesCache.Add(aReference, aType);
					}
					isComputed = aType.IsComputable;
					isEditable = aType.IsEditable;
				}
				// An indicator with no definition defaults to excluded when computed and included
				// otherwise; this default is not stored.
				var defaultFieldDef = new EditableClassViewFieldDef
				{
					Name = aqp.Name,
					FieldType = fieldType,
					IsIncludedInDataSet = !isComputed,
				};
				var fieldDef = OrderedFields.FirstOrDefault(f => FieldIdComparer.Equals(f, defaultFieldDef)) ?? defaultFieldDef;

				bool isSelected = aFillMode == PropDataSetFillMode.Runtime || !fieldDef.IsIncludedInDataSet;
				aDs.PutValue(rowIndex, PropSelectedCol, new AlfaBoolValue(isSelected));

				if (aFillMode == PropDataSetFillMode.Design)
				{
					// Non-editable indicators show as view-only and hidden whatever the definition
					// says. Example: IsEditable false with IsShownInEditor true gives ViewOnly
					// true and ShowInEditor false.
					aDs.PutValue(rowIndex, PropViewOnlyCol, new AlfaBoolValue(fieldDef.IsViewOnly || !isEditable));
					aDs.PutValue(rowIndex, PropShowInEditorCol, new AlfaBoolValue(isEditable && fieldDef.IsShownInEditor));
					// isEditable is only set for indicators, so role types overwrite both values
					// with their own flags; otherwise every role type would show view-only and
					// hidden.
					if (fieldType == EditableFieldType.RoleType)
					{
						aDs.PutValue(rowIndex, PropViewOnlyCol, new AlfaBoolValue(fieldDef.IsViewOnly));
						aDs.PutValue(rowIndex, PropShowInEditorCol, new AlfaBoolValue(fieldDef.IsShownInEditor));
					}
					if (fieldType == EditableFieldType.Indicator && isEditable == false)
					{
						aDs.CreateCellInfo(rowIndex, viewOnlyColIndex, true);
						aDs.CreateCellInfo(rowIndex, showInEditorColIndex, true);
					}
				}
				aDs[rowIndex].Tag = aqp;
				aDs.CreateCellInfo(rowIndex, captionColIndex, 
					AlfaDataSetColSubType.Picture
					).Data = fieldType == EditableFieldType.RoleType ? "SqlPropRole.gif" : "SqlPropIndicator.gif";
				aDs.PutValue(rowIndex, PropComputedCol, new AlfaBoolValue(isComputed));
			}
		}

		#endregion static methods

		/// <summary>
		/// OrderedFields starts with Status and ObjectState as view-only class properties; the copy
		/// constructor copies only the id, so IsViewOnly is set here.
		/// </summary>
		public static EditableClassViewReportDef CreateDefaultReportDef()
		{
			return new EditableClassViewReportDef
			{
				OrderedFields = defaultViewOnlyProperties.Select(f => new EditableClassViewFieldDef(f) { IsViewOnly = true }).ToList()
			};
		}

		/// <summary>
		/// Tags of rows whose Selected column is true, in row order; after a Runtime fill every row
		/// starts selected, so all rows are returned unless a caller changed them.
		/// </summary>
		public List<AlfaQueryProperty> GetIncludedProperties(AlfaDataSet aPropertiesDataSet)
		{
			return aPropertiesDataSet.Rows
				.Enumerate()
				.Where((r, rowIndex) => IsSelectedRow(aPropertiesDataSet, rowIndex))
				.Select(r => (object)r.Tag)
				.Cast<AlfaQueryProperty>()
				.ToList();
		}
	}
}
