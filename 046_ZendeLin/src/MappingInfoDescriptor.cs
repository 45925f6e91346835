/*
 * Wraps a mapping-info object for a property grid in publication design and controls which of its
 * members are shown, which can be edited, and which values their drop-downs offer. The constructor
 * records the parent entry and that entry's top publication. It then sets visibility for the
 * source, string-formatting and slide members, and finally enables or locks every member.
 * ChangeMember reacts to edits before handing the value to the base class: changing a source type
 * clears the source value and recomputes visibility, and changing the class clears the configured
 * report. GetMemberCollection builds option lists from the report manager, view manager, class
 * names and the SlideManager. Members are found either by internal name or by translated display
 * name.
 */
#region Using directives

using System;
using System.ComponentModel;

using AlfaCore;
using QuanoLix;

using PrideRen;
using MibeNor;
using PrideRen.PowerPoint;
#endregion

namespace ZendeLin
{
	/// <summary>
	/// This class is the descriptor for mapping info in Publication Design.
	/// </summary>
	public class MappingInfoDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Top parent of the entry. Its DocType decides slide visibility and the offered source
		/// types, and its State decides whether members are locked.
		/// </summary>
		protected AlfaPublicationDef parentPublication = null;

		protected AlfaPublicationEntry parentEntry = null;


		/// <summary>
		/// The constructor does not assign this field. While it is null, the SlideName and
		/// SlideShape drop-downs stay empty.
		/// </summary>
		public AsposeSlideManager SlideManager;


		public MappingInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaMappingInfo anObject, AlfaPublicationEntry aParentEntry) : base (aGrid, anObject, "Publication description", "ZendeLin.MappingInfoTemplate,ZendeLin")
		{

			parentEntry = aParentEntry;
			// The publication is taken from the entry, so the entry passed in must not be null.
			parentPublication = parentEntry.TopParent;

			// Visibility is settled before EnableMembers runs. EnableMembers changes only enabled
			// and editable flags and then refreshes the grid once.
			SetSourcePropertiesVisibility(this.BaseMappingInfo.SourceType);
			SetStringFormattingPropertiesVisibility(this.BaseMappingInfo);
			SetSlidePropertiesVisibility();

			EnableMembers();
		}


		private AlfaMappingInfo BaseMappingInfo
		{
			get
			{
				return (AlfaMappingInfo)this.baseObject;
			}
		}


		/// <summary>
		/// These six members get drop-down lists from GetMemberCollection. Every other member is
		/// decided by the base class.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ApplyToClass")
			{
				return true;
			}

			if (md.Name == "SourceValue")
			{
				return true;
			}

			if (md.Name == "SourceType")
			{
				return true;
			}

			if (md.Name == "SourceTypeDesign")
			{
				return true;
			}

			if (md.Name == "SlideName")
			{
				return true;
			}

			if (md.Name == "SlideShape")
			{
				return true;
			}

			return base.HasMemberCollection(md);
		}


		/// <summary>
		/// Every listed member is restricted to its drop-down values. SourceValue is not listed, so
		/// whether it is exclusive falls to the base class.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ApplyToClass")
			{
				return true;
			}


			if (md.Name == "SourceType")
			{
				return true;
			}

			if (md.Name == "SourceTypeDesign")
			{
				return true;
			}

			if (md.Name == "SlideName")
			{
				return true;
			}

			if (md.Name == "SlideShape")
			{
				return true;
			}

			return base.IsMemberCollectionExclusive(md);
		}


		/// <summary>
		/// change the value of the member
		/// </summary>
		/// <param name="md"></param>
		/// <param name="aVal"></param>
		/// <returns></returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
			AlfaMappingInfo mapping = (AlfaMappingInfo)this.baseObject;

			switch (md.Name)
			{
				// The old source value is cleared because GetMemberCollection offers a different
				// kind of value for each source type: report names for report types, view names
				// for Property and Column_sql.
				case "SourceType":
					mapping.SourceValue = string.Empty;
					AlfaMappingInfo.MappingSourceType srcType = (AlfaMappingInfo.MappingSourceType)aVal;
					
					SetVisibilityBySourceType(srcType);
					if (this.grid != null)
						this.grid.Refresh();
					break;

				// The value arrives as the string picked from the list built in
				// GetMemberCollection. If it does not parse as a source type, SourceValue is still
				// cleared but visibility is left unchanged.
				case "SourceTypeDesign":
					mapping.SourceValue = string.Empty;
					AlfaMappingInfo.MappingSourceType srcTypeDesignVal;
					if (Enum.TryParse<AlfaMappingInfo.MappingSourceType>((string) aVal, out srcTypeDesignVal))
					{
						SetVisibilityBySourceType(srcTypeDesignVal);
						if (this.grid != null)
							this.grid.Refresh();
					}

					break;
				case "SourceValue":
				{
					// For report source types, a report whose PublicationDefs is not empty is
					// rejected. The exception is thrown before base.ChangeMember, so the value is
					// not stored. Example: picking report "A" that has one publication def throws.
					// A name that matches no report is accepted. The loop stops at the first
					// report whose name matches.
					if (mapping.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport || mapping.SourceType == AlfaMappingInfo.MappingSourceType.Report_sql)
					{
						string s = aVal.ToString();
						for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
						{
							AlfaReport r = ms.ReportManager.Reports[i];
							if (s == r.Name)
							{
								if (r.PublicationDefs.Count > 0)
								{
									throw new AlfaSolutionException(string.Format(Tr.Translate("The configured report {0} references publications and thus cannot be specified as a value for the Source attribute."), s));
								}
								break;
							}
						}
					}
			
					break;
				}
				case "StringFormattingType":
					SetStringFormattingPropertiesVisibility((AlfaMappingInfo.MappingStringFormatting)aVal);
					if (this.grid != null)
						this.grid.Refresh();
					break;
				// Clearing goes through this same method, so the configured-report member's own
				// handling and base storage both apply.
				case "ApplyToClass":
				{
					// Changing the class resets the configured report.
					AlfaMemberDescriptor confReportMd = this.FindMemberByDisplayName("Configured Report");
					ChangeMember(confReportMd, "");

					if (this.grid != null)
						this.grid.Refresh();
					break;
				}
			}

			// Visibility above is computed from aVal and from the mapping's other fields, before
			// the base class stores the new value.
			return base.ChangeMember(md, aVal);
		}


		/// <summary>
		/// Multiple-row query types defer to the mapping's current StringFormattingType. Every
		/// other type hides Delimiter and the new-line option, and shows Format String only for
		/// NativeQuery.
		/// </summary>
		private void SetVisibilityBySourceType(AlfaMappingInfo.MappingSourceType sType)
		{
			AlfaMappingInfo mapping = (AlfaMappingInfo)this.baseObject;
			this.SetSourcePropertiesVisibility(sType);
			if (sType == AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql || sType == AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql)
			{
				this.SetStringFormattingPropertiesVisibility(mapping.StringFormattingType);
			}
			else
			{
				AlfaMemberDescriptor delimiterProp = this.FindMemberByDisplayName("Delimiter");
				AlfaMemberDescriptor formatStringProp = this.FindMemberByDisplayName("Format String");
			

				AlfaMemberDescriptor useNewLineProp = this.FindMember("UseNewLineForEachRow");
				((AlfaObjPropDescriptor)formatStringProp).Visible = (sType == AlfaMappingInfo.MappingSourceType.NativeQuery);
				((AlfaObjPropDescriptor)useNewLineProp).Visible = false;
				((AlfaObjPropDescriptor)delimiterProp).Visible = false;
			}
		}


		private void SetSlidePropertiesVisibility()
		{
			// The slide-related members appear only for PowerPoint publications. The null checks
			// let a member that is absent from the template be skipped.
			bool isVisible = this.parentPublication.DocType == AlfaPublicationDef.DocumentType.PowerPoint;

			AlfaMemberDescriptor md = null;

			md = this.FindMember("SlideName");
			if (md != null)
				md.Visible = isVisible;

			md = this.FindMember("SlideShape");
			if (md != null)
				md.Visible = isVisible;

			md = this.FindMember("FitToPlaceholder");
			if (md != null)
				md.Visible = isVisible;

			md = this.FindMember("FontHeight");
			if (md != null)
				md.Visible = isVisible;

			md = this.FindMember("TextMargin");
			if (md != null)
				md.Visible = isVisible;
		}


		/// <summary>
		/// DataSet hides all three members, while the two string kinds show the new-line option
		/// plus either the delimiter or the format. A formatting value not listed here leaves
		/// visibility unchanged.
		/// </summary>
		private void SetStringFormattingPropertiesVisibility(AlfaMappingInfo.MappingStringFormatting aFormattingType)
		{
			AlfaMemberDescriptor stringDelimiter = this.FindMember("StringDelimiter");
			AlfaMemberDescriptor stringFormat = this.FindMember("StringFormat");
			AlfaMemberDescriptor useNewLine = this.FindMember("UseNewLineForEachRow");

			switch (aFormattingType)
			{
				case AlfaMappingInfo.MappingStringFormatting.DataSet:
					stringDelimiter.Visible = false;
					stringFormat.Visible = false;
					useNewLine.Visible = false;
					break;
				case AlfaMappingInfo.MappingStringFormatting.DelimitedString:
					stringDelimiter.Visible = true;
					stringFormat.Visible = false;		
					useNewLine.Visible = true;
					break;
				case AlfaMappingInfo.MappingStringFormatting.FormattedString:
					stringDelimiter.Visible = false;
					stringFormat.Visible = true;
					useNewLine.Visible = true;
					break;
			}
		}


		private void SetStringFormattingPropertiesVisibility(AlfaMappingInfo aMappingInfo)
		{
			AlfaMemberDescriptor stringDelimiter = this.FindMember("StringDelimiter");
			AlfaMemberDescriptor stringFormat = this.FindMember("StringFormat");
			AlfaMemberDescriptor useNewLine = this.FindMember("UseNewLineForEachRow");

			// Only the two multiple-row query types use string formatting. For example,
			// SourceQueryMultiple_sql with FormattedString shows StringFormat and
			// UseNewLineForEachRow and hides StringDelimiter.
			if (aMappingInfo.SourceType != AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql && aMappingInfo.SourceType != AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql)
			{
				stringDelimiter.Visible = false;
				stringFormat.Visible = (aMappingInfo.SourceType == AlfaMappingInfo.MappingSourceType.NativeQuery);
				useNewLine.Visible = false;
			}
			else
			{
				SetStringFormattingPropertiesVisibility(((AlfaMappingInfo)aMappingInfo).StringFormattingType);
			}
		}


		/// <summary>
		/// Members are found by translated display name. Each listed source type sets all ten
		/// flags, and NativeQuery hides all ten. Types not listed, such as ConfluenceTable or the
		/// Excel types, leave the previous visibility unchanged.
		/// </summary>
		private void SetSourcePropertiesVisibility(AlfaMappingInfo.MappingSourceType aSourceType)
		{
			AlfaMemberDescriptor applyToClassProp = this.FindMemberByDisplayName("Apply to Class");
			AlfaMemberDescriptor reportProp = this.FindMemberByDisplayName("Configured Report");
			AlfaMemberDescriptor columnProp = this.FindMemberByDisplayName("Query Column");
			AlfaMemberDescriptor viewProp = this.FindMemberByDisplayName("View");
			AlfaMemberDescriptor nativeSqlProp = this.FindMemberByDisplayName("Native SQL Query");
			AlfaMemberDescriptor querySqlProp = this.FindMemberByDisplayName("Briritor Query");
			AlfaMemberDescriptor querySqlAsTextProp = this.FindMemberByDisplayName("Briritor Query as Text");
			AlfaMemberDescriptor propertyPathProp = this.FindMemberByDisplayName("Property Path");
			AlfaMemberDescriptor formattingType = this.FindMemberByDisplayName("String Formatting Type");
			AlfaMemberDescriptor delimiter = this.FindMemberByDisplayName("Delimiter");
			switch (aSourceType)
			{
				case AlfaMappingInfo.MappingSourceType.CustomReport:
				case AlfaMappingInfo.MappingSourceType.Report_sql:
					applyToClassProp.Visible = true;
					reportProp.Visible = true;
					columnProp.Visible = false;
					viewProp.Visible = false;
					nativeSqlProp.Visible = false;
					querySqlProp.Visible = false;
					querySqlAsTextProp.Visible = false;
					formattingType.Visible = false;
					delimiter.Visible = false;
					propertyPathProp.Visible = false;
					break;
				case AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql:
					applyToClassProp.Visible = false;
					reportProp.Visible = false;
					columnProp.Visible = false;
					viewProp.Visible = false;
					nativeSqlProp.Visible = true;
					querySqlProp.Visible = false;
					querySqlAsTextProp.Visible = false;
					formattingType.Visible = true;
					delimiter.Visible = true;
					propertyPathProp.Visible = false;
					break;
				case AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql:
					applyToClassProp.Visible = false;
					reportProp.Visible = false;
					columnProp.Visible = false;
					viewProp.Visible = false;
					nativeSqlProp.Visible = false;
					querySqlProp.Visible = true;
					querySqlAsTextProp.Visible = true;
					formattingType.Visible = true;
					delimiter.Visible = true;
					propertyPathProp.Visible = false;
					break;
				case AlfaMappingInfo.MappingSourceType.Property:
				case AlfaMappingInfo.MappingSourceType.Column_sql:
					applyToClassProp.Visible = false;
					reportProp.Visible = false;
					columnProp.Visible = false;
					viewProp.Visible = true;
					nativeSqlProp.Visible = false;
					querySqlProp.Visible = false;
					querySqlAsTextProp.Visible = false;
					formattingType.Visible = false;
					delimiter.Visible = false;
					propertyPathProp.Visible = false;
					break;
				case AlfaMappingInfo.MappingSourceType.Parameter:
					applyToClassProp.Visible = false;
					reportProp.Visible = false;
					columnProp.Visible = false;
					viewProp.Visible = false;
					nativeSqlProp.Visible = false;
					querySqlProp.Visible = false;
					querySqlAsTextProp.Visible = false;
					formattingType.Visible = false;
					delimiter.Visible = false;
					propertyPathProp.Visible = true;
					break;

				case AlfaMappingInfo.MappingSourceType.NativeQuery:
					applyToClassProp.Visible = false;
					reportProp.Visible = false;
					columnProp.Visible = false;
					viewProp.Visible = false;
					nativeSqlProp.Visible = false;
					querySqlProp.Visible = false;
					querySqlAsTextProp.Visible = false;
					formattingType.Visible = false;
					delimiter.Visible = false;
					propertyPathProp.Visible = false;
					break;
			}
		}	


		/// <summary>
		/// The English name passed in is translated before comparing, so the lookup works under any
		/// interface language. It returns the first member that matches, or null.
		/// </summary>
		private AlfaMemberDescriptor FindMemberByDisplayName(string aDisplayName)
		{
			for (int i = 0; i < this.p_members.Count; i++)
			{
				AlfaMemberDescriptor md = (AlfaMemberDescriptor)this.p_members[i];
				if (md.DisplayName == Tr.Translate(aDisplayName))
					return md;
			}
			return null;
		}


		/// <summary>
		/// returns a collection of values for the given member
		/// </summary>
		/// <param name="md">member descriptor</param>
		/// <returns></returns>
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// The options depend on the document type and, for PowerPoint, on whether this mapping
			// has a parent whose source type is CustomReport or Property. The list is sorted at
			// the end, so the order of the Add calls does not matter.
			if (md.Name == "SourceTypeDesign")
			{
				AlfaMappingInfo mapping = (AlfaMappingInfo)this.baseObject;

				AlfaStrArray collection = new AlfaStrArray();

				if (parentPublication.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
				{
					// A child of a report or property mapping in PowerPoint is offered
					// ConfluenceTable and ExcelWithoutReferences, but not Property or
					// CustomReport.
					if (mapping.Parent != null && (mapping.Parent.SourceType  == AlfaMappingInfo.MappingSourceType.CustomReport ||
						mapping.Parent.SourceType == AlfaMappingInfo.MappingSourceType.Property))
					{
						collection.Add(AlfaMappingInfo.MappingSourceType.NativeQuery.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.Parameter.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.ConfluenceTable.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.ExcelWithoutReferences.ToString());
					}
					else
					{
						collection.Add(AlfaMappingInfo.MappingSourceType.NativeQuery.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.Parameter.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.Property.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.CustomReport.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql.ToString());
						collection.Add(AlfaMappingInfo.MappingSourceType.ExcelWithReferences.ToString());
					}
				}
				else
				{
					collection.Add(AlfaMappingInfo.MappingSourceType.NativeQuery.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.Parameter.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.Property.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.Column_sql.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.CustomReport.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.Report_sql.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_sql.ToString());
					collection.Add(AlfaMappingInfo.MappingSourceType.SourceQueryMultiple_nsql.ToString());
				}

				collection.Sort();
				return new TypeConverter.StandardValuesCollection(collection);
			}
			else if (md.Name == "ApplyToClass")
			{
				AlfaStrArray classArr = ms.GetAllClassNames(true, this.IsDesignLight, true, false);
				// An empty entry is added so the class can be cleared. The sort that follows
				// decides where it ends up.
				classArr.AddAt("", 0);
				classArr.Sort();
				return new TypeConverter.StandardValuesCollection(classArr);
			}
			else if (md.Name == "SourceValue")
			{
				AlfaStrArray collection = new AlfaStrArray();

				AlfaMappingInfo mapping = (AlfaMappingInfo)this.baseObject;

				// Report source types list the reports of the accepted kinds whose ApplyToClass
				// equals the mapping's. Property and Column_sql list graphic views. Any other type
				// gives an empty list.
				if (mapping.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport || mapping.SourceType == AlfaMappingInfo.MappingSourceType.Report_sql)
				{
					for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
					{
						AlfaReport report = ms.ReportManager.Reports[i];

						if (report.Type == AlfaReport.Types.ObjectView ||
							report.Type == AlfaReport.Types.Custom ||
							report.Type == AlfaReport.Types.Query ||
							report.Type == AlfaReport.Types.Custom)
						{
							if (report.ApplyToClass == mapping.ApplyToClass)
								collection.Add(report.Name);
						}
					}
				}
				else if (mapping.SourceType == AlfaMappingInfo.MappingSourceType.Property || mapping.SourceType == AlfaMappingInfo.MappingSourceType.Column_sql)
				{
					for (int i = 0; i < ms.ViewManager.Views.Count; i++)
					{
						AlfaViewDef view = ms.ViewManager.Views[i];

						if (view.Type == AlfaViewDef.Types.GraphicView)
							collection.Add(view.Name);
					}
				}

				collection.Sort();
				return new TypeConverter.StandardValuesCollection(collection);
			}
			else if (md.Name == "SlideName")
			{
				AlfaStrArray collection = new AlfaStrArray();

				// Slide names need both a SlideManager and a template name on the entry. Otherwise
				// the list stays empty.
				if (this.SlideManager != null && this.parentEntry.TemplateName != "")
				{
					LayoutDictionary slideLayouts = this.SlideManager.GetLayoutInfo(this.parentEntry);
					if (slideLayouts != null)
						collection = this.SlideManager.GetSlideNames(slideLayouts);
				}
				return new TypeConverter.StandardValuesCollection(collection);
			}
			else if (md.Name == "SlideShape")
			{
				AlfaStrArray collection = new AlfaStrArray();

				if (this.SlideManager != null && this.parentEntry.TemplateName != "")
				{
					// Shapes are read for the SlideName already stored, so the shape list follows
					// whichever slide was chosen.
					ShapeDictionary shapes = this.SlideManager.GetShapeInfo(this.parentEntry, this.BaseMappingInfo.SlideName);
					if (shapes != null)
						collection = this.SlideManager.GetShapeNames(shapes);
				}

				return new TypeConverter.StandardValuesCollection(collection);
			}

			return base.GetMemberCollection(md);
		}


		protected void EnableMembers()
		{
			// An Active publication locks every member. When it is not Active, members are
			// editable, with the two exceptions below that skip the general assignment through
			// continue.
			bool isAccepted = (this.parentPublication.State == AlfaReport.States.Active);

			for (int i = 0; i < this.Members.Count; i++)
			{
				AlfaMemberDescriptor member = (AlfaMemberDescriptor)this.Members[i];
				switch (member.Name)
				{
					case "Name":
						// Example: in a publication that is not Active and is not PowerPoint, Name
						// is locked while the other members stay editable.
						if (!isAccepted && parentPublication.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
						{
							member.IsEnabled = false;
							member.IsEditable = false;
							continue;
						}
						break;
					case "SlideName":
						if (!isAccepted && this.BaseMappingInfo.Parent != null) // applies for base mappings only
						{
							member.IsEnabled = false;
							member.IsEditable = false;
							continue;
						}
						break;
				}

				// Every member not handled above is enabled and editable exactly when the
				// publication is not Active.
				member.IsEnabled = !isAccepted;
				member.IsEditable = !isAccepted;
			}

			if (this.grid != null)
			{
				this.grid.Refresh();
			}
		}
	}
}
