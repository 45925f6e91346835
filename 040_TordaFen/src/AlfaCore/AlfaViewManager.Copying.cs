/*
 * Copies view, presentation and condition definitions by writing them to XML in memory and reading
 * them back, and lists which applications, explorers, workspaces or object views refer to a given
 * name. It also stores any definition as an instance of the ALFA_GUIDEF class. SaveIntoDatabase
 * opens an in-memory transaction only when none is active, then calls SaveInstance on a second
 * manager bound to the target model source; SaveInstance creates the instance or fetches it for
 * update, then writes the definition into it. Rescan removes dangling entries and clears every
 * stored reference before saving, so that each definition is written as a new instance.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;
using QuanoLix.Widgets;

namespace AlfaCore
{
	/// <summary>
	/// Manager to retrieve or save data from <see cref="QuanoLix.AlfaViewDef"/>, <see cref="QuanoLix.AlfaPresentationDef"/> and 
	/// other metadata stored into the database as instances of the <i>ALFA_GUIDEF</i> class.
	/// Certain data which is child to different objects can also obtained from the cache.
	/// Updating the cache can be forced using a event handler that listen to instance deleted/updated events.
	/// </summary>
	public partial class AlfaViewManager : AlfaViewManagerDefs, IViewDefinitionsProviderService
	{
		/// <summary>
		/// Writes the definition to UTF-8 XML and reads each AlfaPresentationObject element back
		/// into a new definition. Method MethodInfo values are then taken from the source by index.
		/// Any exception is logged and the method returns null. The copy is not renamed and is not
		/// added to any list.
		/// </summary>
		public QuanoLix.AlfaPresentationDef CopyPresentationDef(QuanoLix.AlfaPresentationDef aDef)
		{
			MemoryStream ms = new MemoryStream(1024);
			try
			{
				ms = new MemoryStream(1024);
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
				aDef.WriteXml(xmlWriter);
				xmlWriter.Flush();
				// Rewinds the stream so the reader starts at the first byte the writer produced.
				ms.Position = 0;
				XmlTextReader xmlReader = new XmlTextReader(ms);
				AlfaPresentationDef result = new AlfaPresentationDef();
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaPresentationObject")
						result.ReadXml(xmlReader);
				}

				if (aDef.Methods != null && aDef.Methods.Count > 0)
				{
					for (int i = 0; i < aDef.Methods.Count; i++)
					{
						// Pairs methods by position: result.Methods[i] gets source method i's
						// MethodInfo. This assumes the read-back copy has at least as many methods
						// as the source.
						result.Methods[i].MethodInfo = aDef.Methods[i].MethodInfo;
					}
				}

				return result;

			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
			}
			finally
			{
				ms.Close();
			}

			return null;
		}

		/// <summary>
		/// Serialization here runs outside the try block, so exceptions from WriteXml reach the
		/// caller. Only failures while reading back are logged and turn into a null result.
		/// </summary>
		public AlfaViewDef CopyEditView (AlfaViewDef srcView)
		{
			MemoryStream ms = new MemoryStream (1024);
			AlfaXmlWriter xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
			srcView.WriteXml(xmlWriter);
			xmlWriter.Flush();

			ms.Position = 0;

			XmlTextReader xmlReader = new XmlTextReader(ms);

			AlfaViewDef viewDef = new AlfaViewDef();
			try
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaView")
						viewDef.ReadXml(xmlReader);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				xmlWriter.Close();
				return null;
			}
			xmlWriter.Close();
			// The copy gets a unique name derived from the source name and a fresh Guid, so it
			// never collides with the source in editViews. Its type is forced to InstanceEditor
			// whatever the source type was.
			viewDef.Name = GetViewUniqueName(srcView.Name);
			viewDef.Guid = AlfaGuid.New();
			viewDef.Type = AlfaViewDef.Types.InstanceEditor;
			editViews.Add(viewDef);
			// The list is re-sorted after each add, so newly copied views take their sorted place.
			editViews.Sort();
			return viewDef;

		}

		/// <summary>
		/// Copies through XmlSerializableUtils using the "AlfaView" element with no try block, so
		/// failures reach the caller. The copy is renamed, gets a new Guid, is typed as a custom
		/// editor and is made NotAccessible before it joins the sorted customEditors list.
		/// </summary>
		public AlfaViewDef CopyCustomEditor(AlfaViewDef srcView)
		{
			AlfaViewDef result = new AlfaViewDef ();
			XmlSerializableUtils.Copy(srcView, "AlfaView", result);
			result.Name = GetCustomEditorUniqueName(srcView.Name);
			result.Guid = AlfaGuid.New();
			result.Type = AlfaViewDef.Types.CustomEditor;
			result.Accessibility = AlfaAccessibility.NotAccessible;
			customEditors.Add(result);
			customEditors.Sort();
			return result;
		}

		/// <summary>
		/// Unlike the view copies, a condition gets a unique name from the conditions collection
		/// itself and keeps the Guid read from the source. It is made NotAccessible.
		/// </summary>
		public AlfaConditionDef CopyCondition(AlfaConditionDef srcDef)
		{
			AlfaConditionDef result = new AlfaConditionDef();
			XmlSerializableUtils.Copy(srcDef, "Condition", result);
			result.Name = conditions.GetUniqueName(srcDef.Name);
			result.Accessibility = AlfaAccessibility.NotAccessible;
			conditions.Add(result);
			conditions.Sort();
			return result;
		}

		/// <summary>
		/// Returns the name of every application whose Explorers list contains the given explorer
		/// name, or an empty array when none does.
		/// </summary>
		public QuanoLix.AlfaStrArray GetExplorerReferences(string anExplName)
		{
			AlfaStrArray result = new AlfaStrArray();
			for (int i = 0; i < applications.Count; i++)
			{
				QuanoLix.AlfaAppDef appDef = applications[i];
				if (appDef.Explorers.IndexOf(anExplName) >= 0)
					result.Add(appDef.Name);
			}
			return result;
		}

		public QuanoLix.AlfaStrArray GetWorkSpaceReferences(string aWorkSpaceName)
		{
			AlfaStrArray result = new AlfaStrArray();

			for (int i = 0; i < explorers.Count; i++)
			{
				AlfaExplorerDef explDef = explorers[i];
				for (int j = 0; j < explDef.Nodes.Count; j++)
				{
					// Each explorer node holding a matching workspace entry adds one label:
					// explorer "Main" with node class "Order" gives "Explorer:Main:Order" when the
					// prefix translates unchanged.
					if (explDef.Nodes[j].Entries.IndexOf(AlfaViewEntry.Types.Workspace, aWorkSpaceName) != -1)
						result.Add(Tr.Translate("Explorer:") + explDef.Name + ":" + explDef.Nodes[j].ClassName);
				}
			}

			for (int i = 0; i < objectViews.Count; i++)
			{
				AlfaObjectViewDef viewDef = objectViews[i];
				for (int j = 0; j < viewDef.Entries.Count; j++)
				{
					AlfaViewEntry entry = viewDef.Entries[j];
					// An object view with several matching entries adds its label once per entry,
					// so the result can hold duplicates.
					if (entry.IsWorkspace && entry.Name == aWorkSpaceName)
						result.Add(Tr.Translate("Object View:") + viewDef.Name);
				}
			}

			return result;
		}

		public QuanoLix.AlfaStrArray GetViewReferences(string aViewName)
		{
			AlfaStrArray result = new AlfaStrArray();

			for (int i = 0; i < workSpaces.Count; i++)
			{
				AlfaWorkSpaceDef wsDef = workSpaces[i];
				for (int j = 0; j < wsDef.Entries.Count; j++)
				{
					// Only entries flagged as graphic views count, so a workspace entry that
					// merely shares the name but has another kind is ignored.
					if (wsDef.Entries[j].IsGraphicView && wsDef.Entries[j].Name == aViewName)
						result.Add(Tr.Translate("Workspace:") + wsDef.Name);
				}
			}

			for (int i = 0; i < objectViews.Count; i++)
			{
				AlfaObjectViewDef viewDef = objectViews[i];
				for (int j = 0; j < viewDef.Entries.Count; j++)
				{
					AlfaViewEntry entry = viewDef.Entries[j];
					if (entry.IsGraphicView && entry.Name == aViewName)
						result.Add(Tr.Translate("Object View:") + viewDef.Name);
				}
			}

			return result;
		}

		public QuanoLix.AlfaStrArray GetPresentationReferences(string aViewName)
		{
			AlfaStrArray result = new AlfaStrArray();

			return result;
		}

		public QuanoLix.AlfaStrArray GetShowViewReferences(string aViewName)
		{
			AlfaStrArray result = new AlfaStrArray();

			return result;
		}

		public void SaveInstance(AlfaClass aClass, AlfaObjectDef anObj, string aName, string aType)
		{
			// Skips definitions that already have a stored instance and have not changed. New
			// definitions, those with an empty reference, are always written.
			if (!anObj.Reference.IsEmpty && !anObj.Changed)
				return;

			AlfaInstance inst = null;
			if (anObj.Reference.IsEmpty)
			{
				// Here ms is the manager's model source, not a stream. The new reference is
				// recorded in createdObjects.
				inst = ms.CreateInstance(aClass);
				createdObjects.Add(inst.Reference);
			}
			else
			{
				AlfaInstRef instRef = new AlfaInstRef(anObj.Reference);
				ms.GetInstanceForUpdate(instRef);
				inst = instRef.Instance;
			}

			if (inst == null)
				throw new AlfaCoreException(Tr.Translate("Cannot create or find the instance in order to save the view definitions."));

			// Storing the reference back makes later saves of the same definition update this
			// instance instead of creating another one.
			anObj.Reference = inst.Reference;
			SaveInstance(inst, anObj, aName, aType);
			WebViewManager.CleanViews(aName);
		}


		public void SaveInstance(AlfaInstance anInst, AlfaObjectDef anObj, string aName, string aType)
		{
			anInst.PutValue("NAME", aName);
			anInst.PutValue("TYPE", aType);
			anInst.PutValue("TECHCOMMENT", anObj.TechComment);
			ObjectViewBaseDef ovd = anObj as ObjectViewBaseDef;
			// The version is bumped before serialization, so the stored XML carries the new value.
			if (ovd != null)
				ovd.UpdateLastUpdateVersion();
			MemoryStream ms = new MemoryStream(1024);
			AlfaXmlWriter xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
			// The definition is wrapped in a BriritorViewModel root element and stored as a UTF-8
			// string in the CONTENT attribute; NAME, TYPE and TECHCOMMENT are stored as separate
			// attributes.
			xmlWriter.WriteStartElement("BriritorViewModel");
			anObj.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();

			ms.Position = 0;
			// Reads back the whole serialized document as one string, starting from the rewound
			// position.
			var sr = new StreamReader(ms, Encoding.UTF8);
			var xml = sr.ReadToEnd();

			anInst.PutValue("CONTENT", xml);
			xmlWriter.Close();
		}

		public void SaveIntoDatabase (AlfaObjectDef aDef)
		{
			SaveIntoDatabase(aDef, ms);
		}

		public void SaveIntoDatabase(AlfaObjectDef aDef, AlfaModelSource dbMs)
		{
			AlfaClass viewDefClass = dbMs.FindClassByName(VIEW_CLASS);
			if (viewDefClass == null)
				throw new AlfaCoreException(Tr.Translate("The class <ALFA_GUIDEF> has not been found"));
			string defType = DefTypes.GetDefType(aDef);
			// Only a transaction started here is ended here. A caller's active transaction is left
			// for the caller to finish.
			bool newTransStarted = (dbMs.GetActiveTransaction() == null);
			if (newTransStarted)
				dbMs.StartInMemoryTransaction(true);
			bool isSuccess = false;
			try
			{
				// A manager bound to dbMs makes SaveInstance create or fetch instances in that
				// model source instead of this manager's own.
				AlfaViewManager mgr = new AlfaViewManager(dbMs);
				mgr.SaveInstance(viewDefClass, aDef, aDef.Name, defType);
				isSuccess = true;
			}
			finally
			{
				if (newTransStarted)
					dbMs.EndInMemoryTransaction(isSuccess, false);
				if (isSuccess)
					RaiseOnSavedIntoDatabaseEvent();
			}
		}

		public void Rescan()
		{
			// Clearing references makes every definition look new to SaveInstance, so the later
			// SaveIntoDatabase writes each one as a new instance.
			appEnv.Reference = AlfaReference.Empty;
			for (int i = 0; i < applications.Count; i++)
			{
				applications[i].Reference = AlfaReference.Empty;
				AlfaAppDef appDef = applications[i];

				// Backward loops let RemoveAt delete items without skipping the element that
				// shifts into the removed slot. The same pattern is used for node and workspace
				// entries below.
				for (int j = appDef.Explorers.Count - 1; j >= 0; j--)
				{
					// Explorer names with no matching definition are dropped from the application.
					if (explorers.FindByName(appDef.Explorers[j]) == null)
						appDef.Explorers.RemoveAt(j);
				}
			}

			for (int i = 0; i < explorers.Count; i++)
			{
				explorers[i].Reference = AlfaReference.Empty;
				AlfaExplorerDef explDef = explorers[i];
				for (int j = explDef.Nodes.Count - 1; j >= 0; j--)
				{
					AlfaExplNodeDef nodeDef = explDef.Nodes[j];
					for (int k = nodeDef.Entries.Count - 1; k >= 0; k--)
					{
						AlfaViewEntry entry = nodeDef.Entries[k];
						// Workspace entries whose workspace no longer exists are removed. Other
						// kinds of entries are kept.
						if (entry.IsWorkspace && workSpaces.FindByName(entry.Name) == null)
							nodeDef.Entries.RemoveAt(k);
					}
				}
			}

			for (int i = 0; i < workSpaces.Count; i++)
			{
				workSpaces[i].Reference = AlfaReference.Empty;
				AlfaWorkSpaceDef wsDef = workSpaces[i];
				for (int j = wsDef.Entries.Count - 1; j >= 0; j--)
				{
					// Graphic-view entries naming a missing view are removed from the workspace.
					if (wsDef.Entries[j].IsGraphicView && views.FindByName(wsDef.Entries[j].Name) == null)
						wsDef.Entries.RemoveAt(j);
				}
			}
			for (int i = 0; i < styles.Count; i++)
				styles[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < xmlObjects.Count; i++)
				xmlObjects[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < businessFunctions.Count; i++)
				businessFunctions[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < objectViews.Count; i++)
				objectViews[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < views.Count; i++)
				views[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < editViews.Count; i++)
				editViews[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < classSetArray.Count; i++)
				classSetArray[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < presentations.Count; i++)
				presentations[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < monitors.Count; i++)
				monitors[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < solManagers.Count; i++)
				solManagers[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < customEditors.Count; i++)
				customEditors[i].Reference = AlfaReference.Empty;
			foreach (AlfaViewDef viewDef in widgets.Cast<AlfaViewDef>())
				viewDef.Reference = AlfaReference.Empty;
			for (int i = 0; i < textTemplates.Count; i++)
				textTemplates[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < iconGroups.Count; i++)
				iconGroups[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < wizards.Count; i++)
				wizards[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < viewSchemes.Count; i++)
				viewSchemes[i].Reference = AlfaReference.Empty;	
			for (int i = 0; i < selectors.Count; i++) 
				selectors[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < decisionTrees.Count; i++)
				decisionTrees[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < visualizationItems.Count; i++)
				visualizationItems[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < guiSchemes.Count; i++)
				guiSchemes[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < conditions.Count; i++)
				conditions[i].Reference = AlfaReference.Empty;
			for (int i = 0; i < widgets.Count; i++)
				widgets[i].Reference = AlfaReference.Empty;
            for (int i = 0; i < guidedDataViews.Count; i++)
                guidedDataViews[i].Reference = AlfaReference.Empty;
            for (int i = 0; i < categorizedVisualItems.Count; i++)
            {
                categorizedVisualItems[i].Reference = AlfaReference.Empty;
            }

            // The current GUI scheme is reset as well, so it is also written as a new instance.
            AlfaGuiScheme.CurrentScheme.Reference = AlfaReference.Empty;
			// The flag is set just before saving. Rescan has already cleared every reference, so
			// that save writes each definition as new.
			EmptyBySave = true;
			SaveIntoDatabase();
		}

		/// <summary>
		/// Re-scans all the license strings and updates them if the license manager does this.
		/// </summary>
		/// <remarks>
		/// Use as little as possible, only after an important modification, for example after the ModelSource identification string has been modified
		/// </remarks>
		public void RescanLicense()
		{
            bool needsSave = false;

            // Scan all xml objects
            foreach (AlfaXmlObject obj in ms.ViewManager.XmlObjects)
            {
                // A true result means the license manager changed the object, which is then marked
                // as changed so it will be saved.
                if (ms.LicenseManager.RescanLicense(obj))
                {
                    ms.ViewManager.ChangeObject(obj);
                    needsSave = true;
                }
            }

            // Save if needed
            if (needsSave)
            {
                // Saves at most once, and only when at least one object changed. The
                // multiple-configuration definitions are saved in the same step.
                ms.ViewManager.SaveIntoDatabase();
                ms.DefMultipleConfigManager.SaveIntoDatabase();
            }
        }
    }
}
