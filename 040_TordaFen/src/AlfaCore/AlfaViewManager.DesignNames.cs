/*
 * Produces names for new definitions and the group lists the designer trees show. Each unique-name
 * member passes one stored collection and a proposed name to the shared GetUniqueName, so the name
 * is checked only against that collection. The per-type visualization overload narrows the
 * collection first. The group members hand a collection and a group selector to GetGroups, which
 * returns a sorted list of distinct names. The file keeps no state of its own and reads the
 * manager's collections as they currently stand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The names the designers give new definitions (unique within their container, as the other
	/// Get...UniqueName members) and the groups the designer trees show the definitions in.
	/// </summary>
	public partial class AlfaViewManager
	{
		#region Unique names

		public string GetApplicationUniqueName(string aName) { return GetUniqueName(this.applications, aName); }
		public string GetPresentationUniqueName(string aName) { return GetUniqueName(this.presentations, aName); }
		public string GetXmlObjectUniqueName(string aName) { return GetUniqueName(this.xmlObjects, aName); }
		public string GetObjectViewUniqueName(string aName) { return GetUniqueName(this.objectViews, aName); }
		public string GetTextTemplateUniqueName(string aName) { return GetUniqueName(this.textTemplates, aName); }
		public string GetWizardUniqueName(string aName) { return GetUniqueName(this.wizards, aName); }
		public string GetViewSchemeUniqueName(string aName) { return GetUniqueName(this.viewSchemes, aName); }
		public string GetSelectorUniqueName(string aName) { return GetUniqueName(this.selectors, aName); }
		public string GetWidgetUniqueName(string aName) { return GetUniqueName(this.widgets, aName); }
		public string GetBusinessFunctionUniqueName(string aName) { return GetUniqueName(this.businessFunctions, aName); }
		public string GetVisualizationItemUniqueName(string aName) { return GetUniqueName(this.visualizationItems, aName); }

		/// <summary>
		/// A name unique among the visualization items of one type.
		/// </summary>
		public string GetVisualizationItemUniqueName(string aName, VisualizationItem.Types aType)
		{
			// Only items of the requested type reach GetUniqueName, so names used by items of
			// other types are not checked.
			List<VisualizationItem> sameType = this.visualizationItems.FindAll(item => item.Type == aType);
			return GetUniqueName(sameType, aName);
		}

		#endregion

		#region Designer groups

		/// <summary>
		/// The distinct non-empty group names of the definitions, sorted.
		/// </summary>
		private static AlfaStrArray GetGroups<T>(IEnumerable<T> aDefs, Func<T, string> aGroupOf)
		{
			AlfaStrArray groups = new AlfaStrArray();
			foreach (T def in aDefs)
			{
				// A null definition is skipped without calling the selector, and a null or empty
				// group is never added.
				string group = def == null ? null : aGroupOf(def);
				// Contains keeps only the first occurrence, so groups B, A, B and an empty one
				// give B, A before sorting.
				if (!string.IsNullOrEmpty(group) && !groups.Contains(group))
				{
					groups.Add(group);
				}
			}
			// Sorting after collection makes the result independent of the definitions' order, so
			// the example above becomes A, B.
			groups.Sort();
			return groups;
		}

		public AlfaStrArray GetVisualizationItemGroups() { return GetGroups(this.visualizationItems, d => d.Group); }
		public AlfaStrArray GetObjectViewGroups() { return GetGroups(this.objectViews.Cast<AlfaObjectViewDef>(), d => d.Group); }
		public AlfaStrArray GetPresentationGroups() { return GetGroups(this.presentations.Cast<AlfaPresentationDef>(), d => d.Group); }
		public AlfaStrArray GetTextTemplatesGroups() { return GetGroups(this.textTemplates.Cast<AlfaTextTemplate>(), d => d.Group); }
		public AlfaStrArray GetWizardGroups() { return GetGroups(this.wizards, d => d.Group); }
		public AlfaStrArray GetXmlObjectsGroups() { return GetGroups(this.xmlObjects, d => d.Group); }
		public AlfaStrArray GetGuidedDataViewGroups() { return GetGroups(this.guidedDataViews, d => d.Group); }
		public AlfaStrArray GetMonitorGroups() { return GetGroups(this.monitors.Cast<AlfaStateMonitorDef>(), d => d.Group); }

		#endregion
	}
}
