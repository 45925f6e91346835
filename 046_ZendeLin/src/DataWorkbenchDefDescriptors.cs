/*
 * Property-grid descriptors for two data workbench definition objects, a report group and a
 * sub-entry. Each descriptor catches member edits in ChangeMember and answers collection-editor
 * requests. Each also supplies drop-down value lists through HasMemberCollection,
 * IsMemberCollectionExclusive and GetMemberCollection, all keyed by member name. The report group
 * descriptor rejects a duplicate or invalid name before the base stores it, and sets two Changed
 * flags afterwards. The sub-entry descriptor builds its class and property lists from the model's
 * class graph, so the offered choices depend on the connection type, the parent class given at
 * construction and the class already picked; editing an earlier choice clears the later ones.
 */
using System;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;

using QuanoLix;   // Superglobal stuff
using PrideRen; // Types
using AlfaCore;     // Globals
using AlfaCore.DataWorkbench;

namespace ZendeLin
{
	/// <summary>
	///  Report Group Definition
	/// </summary>
	public class DataWorkbenchReportGroupDefDescriptor : AlfaObjDescriptor
	{
		public DataWorkbenchReportGroupDefDescriptor(IAlfaPropertyGrid aGrid, DataWorkbenchReportGroupDef anObj)
			: base(aGrid, anObj, "Data Workbench Configured Report Group Definition", "ZendeLin.DataWorkbenchReportGroupDefTemplate,ZendeLin") { }


		/// <summary>
		/// The name is checked before the base stores it, so a duplicate or invalid name throws and
		/// leaves the object unchanged; both Changed flags are set only after the base accepts the
		/// value.
		/// </summary>
		public override bool ChangeMember(PrideRen.AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name == "Name")
				CheckName(md, (string)aVal);

			if (!base.ChangeMember(md, aVal))
				return false;

			ms.ExpandManager.Changed = true;
			((DataWorkbenchReportGroupDef)baseObject).Changed = true;
			return true;
		}

		public override bool OwnsValue(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "Name")
				return true;
			return base.OwnsValue(md);
		}

		/// <summary>
		/// Report groups have no collection member to edit, so the editor receives an empty list
		/// and any edited result is discarded as null.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			return new AlfaStrArray();
		}

		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			return null;
		}

		/// <summary>
		/// Throws ArgumentException when another group in DataWorkbenchManager.ReportGroups already
		/// has aName; the current instance is skipped, so re-entering its own name passes. Matching
		/// uses string ==, which is case-sensitive, so "Sales" and "sales" do not clash.
		/// </summary>
		public void CheckName(PrideRen.AlfaMemberDescriptor md, string aName)
		{
			DataWorkbenchReportGroupDef dwrd = (DataWorkbenchReportGroupDef)baseObject;
			DataWorkbenchReportGroupDef other = ms.DataWorkbenchManager.ReportGroups.Find(delegate(DataWorkbenchReportGroupDef f) { return f.Name == aName; });
			if (other != null && other != dwrd)
				throw new ArgumentException(Tr.Translate("A group with the same name already exists."), Tr.Translate("Name"));

			MMDesignUtils.CheckName(aName, false, 128);
			return; 
		}

		// Returns true if the Descriptor should manage a collection for a value as part of SetValue
		//
		public override bool HasMemberCollection(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "ApplyToClass")
				return true;
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "ApplyToClass")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}

		/// Return the collection belonging to pd
		/// 
		public override TypeConverter.StandardValuesCollection GetMemberCollection(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "ApplyToClass")
			{
				// Sorting comes before the insert so the empty string stays at index 0, giving a
				// blank first entry with which the optional class can be cleared.
				AlfaStrArray names = grid.ModelSource.GetAllClassNames(true, IsDesignLight, true, false);
				names.Sort();
				names.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(names);
			}

			return base.GetMemberCollection(md);
		}
	}

	/// <summary>
	///  Data Workbench Tab Definition
	/// </summary>
	public class DataWorkbenchSubEntryDefDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Either a class name or a "Class:Stereotype" string; only the part before the first colon
		/// is used, e.g. "Order:Archived" gives "Order", and a string without a colon is used
		/// whole.
		/// </summary>
		string parentClassStereotypeName = "";

		/// Constructor
		/// 
		public DataWorkbenchSubEntryDefDescriptor(IAlfaPropertyGrid aGrid, DataWorkbenchSubEntryDef anObj, string parentClassStName)
			: base(aGrid, anObj, "Data Workbench Sub-Entry Definition", "ZendeLin.DataWorkbenchSubEntryDefTemplate,ZendeLin")
		{
			parentClassStereotypeName = parentClassStName;
		}


		/// <summary>
		/// The base call runs first so the new value is in place before dependent members are
		/// reset; its result is not checked. Property lists depend on the chosen class, and the
		/// class list depends on the connection type, so a new class clears Property and a new
		/// connection type clears both. The class is cleared by direct assignment, which does not
		/// come back through this method, so Property has to be cleared there explicitly.
		/// </summary>
		public override bool ChangeMember(PrideRen.AlfaMemberDescriptor md, object aVal)
		{
			base.ChangeMember(md, aVal);
		
			if (md.Name == "ClassStereotypeName")
			{
				DataWorkbenchSubEntryDef dwtd = (DataWorkbenchSubEntryDef)baseObject;
				dwtd.Property = "";
			}

			if (md.Name == "RelationalConnectionType")
			{
				DataWorkbenchSubEntryDef dwtd = (DataWorkbenchSubEntryDef)baseObject;
				dwtd.Property = "";
				dwtd.ClassStereotypeName = "";
			}

			return true;
		}

		/// <summary>
		/// For "SubEntries" the editor gets a new array holding the same entry objects, so adding
		/// or removing items in the editor leaves dwtd.SubEntries itself untouched.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			DataWorkbenchSubEntryDef dwtd = (DataWorkbenchSubEntryDef)baseObject;
			if (pd.Name == "SubEntries")
			{
				DataWorkbenchSubEntryDefArray dwtdArr = new DataWorkbenchSubEntryDefArray();
				dwtdArr.AddRange(dwtd.SubEntries);
				return dwtdArr;
			}

			return new AlfaStrArray();
		}

		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			// Every returned item is cast to DataWorkbenchSubEntryDef, so an item of another type
			// throws InvalidCastException; members other than SubEntries yield null.
			if (pd.Name == "SubEntries")
			{
				DataWorkbenchSubEntryDefArray dwtdArr = new DataWorkbenchSubEntryDefArray();

				for (int i = 0; i < resArray.Count; i++)
				{
					DataWorkbenchSubEntryDef dwtd = (DataWorkbenchSubEntryDef)resArray[i];
					dwtdArr.Add(dwtd);
				}

				return dwtdArr;
			}

			return null;
		}

		// Returns true if the Descriptor should manage a collection for a value as part of SetValue
		/// md - Member Descriptor
		/// 
		public override bool HasMemberCollection(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassStereotypeName"
				|| md.Name == "Property")
				return true;
			return base.HasMemberCollection(md);
		}

		// False means the custom collection should be displayed in combination with the standard ones
		/// 
		public override bool IsMemberCollectionExclusive(PrideRen.AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassStereotypeName"
				|| md.Name == "Property")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}

		/// Return the collection belonging to attr
		/// 
		public override TypeConverter.StandardValuesCollection GetMemberCollection(PrideRen.AlfaMemberDescriptor md)
		{
			DataWorkbenchSubEntryDef dwtd = (DataWorkbenchSubEntryDef)baseObject;
			if (md.Name == "ClassStereotypeName")
			{
				AlfaStrArray names = new AlfaStrArray();

				// FromUpToDown lists the classes the parent points to: each class named in the
				// type info of a non-shadow parent property that is visible, or of any such
				// property in design mode.
				if (dwtd.RelationalConnectionType == DataWorkbenchSubEntryDef.RelationalConnectionTypes.FromUpToDown)
				{
					string className = this.parentClassStereotypeName.Split(':')[0];
					AlfaClass parentClass = grid.ModelSource.FindClassByName(className);

					if (parentClass != null)
					{
						foreach (AlfaProperty prop in parentClass.GlobalProperties)
						{
							if (prop.IsShadow == false
								&& (prop.IsVisible || IsDesign))
							{
								foreach (string typeName in prop.TypeInfo)
								{
									AlfaClass clazz = grid.ModelSource.FindClassByName(typeName);
									// A class is offered only if it has a table and is not hidden
									// unless IsDeveloper is set; the Contains check stops a class
									// reached through several properties from being added, with
									// its stereotypes, more than once.
									if (clazz != null && (clazz.Visibility != Visibility.Hidden || ms.ExpandManager.IsDeveloper))
									{
										if (clazz.HasTable && !names.Contains(clazz.Name))
										{
											names.Add(clazz.Name);

											// Each stereotype adds a "Class:Stereotype" entry next
											// to the plain class name, the same form that is later
											// split at ':'.
											foreach (AlfaStereotype stereotype in clazz.Stereotypes)
												names.Add(clazz.Name + ":" + stereotype.Name);
										}
									}
								}
							}
						}
						// If the parent class is not found, the list comes back empty, without the
						// blank entry.
						names.Sort();
						names.Insert(0, "");
					}
				}
				else
				{
					// The other direction lists classes that point to the parent: each visible
					// table class with a non-shadow, visible or design-mode property whose type
					// info names the parent. filterClass only confirms the parent exists; matching
					// is done on the className string.
					string className = this.parentClassStereotypeName.Split(':')[0];
					AlfaClass filterClass = grid.ModelSource.FindClassByName(className);

					if (filterClass != null)
					{
						foreach (AlfaClass clazz in grid.ModelSource.Classes)
						{
							if ((clazz.Visibility != Visibility.Hidden || ms.ExpandManager.IsDeveloper) && clazz.HasTable)
							{
								List<AlfaProperty> props = clazz.GlobalProperties.FindAll(delegate(AlfaProperty p) { return p.TypeInfo.Contains(className); });
								if (props != null)
								{
									foreach (AlfaProperty prop in props)
									{
										if (prop.IsShadow == false
											&& (prop.IsVisible || IsDesign))
										{
											if (!names.Contains(clazz.Name))
											{
												names.Add(clazz.Name);

												foreach (AlfaStereotype stereotype in clazz.Stereotypes)
													names.Add(clazz.Name + ":" + stereotype.Name);
											}
										}
									}
								}
							}
						}
						names.Sort();
						names.Insert(0, "");
					}
				}

				return new TypeConverter.StandardValuesCollection(names);
			}
			else if (md.Name == "Property")
			{
				AlfaStrArray names = new AlfaStrArray();

				// Property always names the link between the two classes: for FromUpToDown it is a
				// property on the parent whose type info holds the chosen class, otherwise a
				// property on the chosen class whose type info holds the parent.
				if (dwtd.RelationalConnectionType == DataWorkbenchSubEntryDef.RelationalConnectionTypes.FromUpToDown)
				{
					string parentClassName = this.parentClassStereotypeName.Split(':')[0];
					string className = dwtd.ClassStereotypeName.Split(':')[0];

					AlfaClass parentClass = grid.ModelSource.FindClassByName(parentClassName);
					if (parentClass != null)
					{
						foreach (AlfaProperty prop in parentClass.GlobalProperties)
						{
							if (prop.IsShadow == false
								&& prop.TypeInfo.Contains(className)
								&& (prop.IsVisible || IsDesign))
								names.Add(prop.Name);
						}
						names.Sort();
						names.Insert(0, "");
					}
				}
				else
				{
					string className = this.parentClassStereotypeName.Split(':')[0];
					string dataClassName = dwtd.ClassStereotypeName.Split(':')[0];

					// If no class of that name is found, the list is returned empty, without a
					// blank entry.
					AlfaClass dataObjectClass = grid.ModelSource.FindClassByName(dataClassName);
					if (dataObjectClass != null)
					{
						foreach (AlfaProperty prop in dataObjectClass.GlobalProperties)
						{
							if (prop.IsShadow == false
								&& prop.TypeInfo.Contains(className)
								&& (prop.IsVisible || IsDesign))
								names.Add(prop.Name);
						}
						names.Sort();
						names.Insert(0, "");
					}
				}
				return new TypeConverter.StandardValuesCollection(names);
			}

			return base.GetMemberCollection(md);
		}
	}
}
