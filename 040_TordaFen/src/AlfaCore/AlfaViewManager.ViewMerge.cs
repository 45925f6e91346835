/*
 * Maintains icon folders and images, merges and evaluates view definitions, and updates the view
 * definitions held by the view manager. The icon part resets a static table of original-image file
 * extensions, empties each physical icon folder in parallel, writes single icon images to disk,
 * and re-encodes icons to the gallery format before saving them to the database. MergeViewDefs
 * wraps a base view and a second view into one tabbed view, renaming cloned controls and then
 * rewriting master-name references through a shared rename table. The remaining methods walk the
 * objectViews, guidedDataViews, viewSchemes, workSpaces and class collections, change entries or
 * flags, and call ChangeObject so that altered definitions are registered.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager : AlfaViewManagerDefs, ModelSource.ModelSourceServices.IViewDefinitionsProviderService
	{
		private static ulong rtID = 100;

		private static readonly object LockObject = new object();

		private static object guiSchemeAccessLocker = new object();

		/// <summary>
		/// Rebuilds the extension table first, from both the original images and the help content
		/// images, and then empties the folders of the five icon collections concurrently; a null
		/// collection skips both its extension entries and its folder.
		/// </summary>
		public static async Task DownloadIconsAsync(AlfaModelSource ms)
		{
			var iconManager = ms.IconManager;

			// Clear list and repopulate to only save original for below icons
			AlfaRunTimeEnv.ClearOriginalImagesFileExtentionsHash();

			var oIcons = iconManager.OriginalImages;
			if (oIcons != null) {
				foreach (var icon in oIcons.Values.Cast<AlfaIcon>())
				{
					AlfaRunTimeEnv.AddToOriginalImagesFileExtentionsHash(icon.Name, icon.FileExtension);
				}
			}

			var hIcons = iconManager.HelpContentImages;
			if (hIcons != null)
			{
				foreach (var icon in hIcons.Values.Cast<AlfaIcon>())
				{
					AlfaRunTimeEnv.AddToOriginalImagesFileExtentionsHash(icon.Name, icon.FileExtension);
				}
			}
			
			// Each pair ties a physical folder to its icon table; the Where filter drops pairs
			// with a null table, which is why the null-forgiving operator further down holds.
			await Parallel.ForEachAsync(new (string path, IconHashtable? icons)[]
			{
				(AlfaRunTimeEnv.SmallIconsPhysPath, iconManager.SmallIcons), (AlfaRunTimeEnv.LargeIconsPhysPath, iconManager.LargeIcons),
				(AlfaRunTimeEnv.FreeIconsPhysPath, iconManager.FreeIcons), (AlfaRunTimeEnv.OriginalImagesPhysPath, iconManager.OriginalImages),
				(AlfaRunTimeEnv.SvgImagesPhysPath, iconManager.SvgImages), 
			}.Where(tp => tp.icons is not null),
				async (tp, token) =>
				{
					await DownloadOneIconsTypeAsync(tp.path, tp.icons!);
				});
		}

		/// <summary>
		/// Creates the folder when it is missing and then deletes every file in it in parallel; a
		/// file that cannot be deleted, such as one still in use, is silently left in place.
		/// </summary>
		private static async Task DownloadOneIconsTypeAsync(string path, Hashtable icons)
		{
			// Create Directory if it doesn't already exist!
			Directory.CreateDirectory(path);

			// Clear all physical files (to avoid Green Eyed Monster)
			Directory.EnumerateFiles(path).Distinct().AsParallel().ForAll(fn =>
			{
				try
				{
					File.Delete(fn);
				}
				catch
				{
				}
			});

			// Nothing here is awaited, so the returned task is already complete when the method
			// returns.
			await Task.CompletedTask;
		}

		/// <summary>
		/// Synchronous variant: ensures the folder exists, then deletes its files one by one and
		/// ignores any delete failure.
		/// </summary>
		private static void DownloadIcons(string path, Hashtable icons)
		{
			DirectoryInfo info = new DirectoryInfo(path);
			if (!info.Exists)
			{
				info.Create();
			}
			FileInfo[] fileInfos = info.GetFiles();
			foreach (FileInfo info2 in fileInfos)
			{
				try
				{
					info2.Delete();
				}
				catch
				{
				}
			}
		}

		public static void DownloadIcon(AlfaIcon anIcon)
		{
			var iconPath = "";
			// HelpContentImage shares the original-images folder; any other icon type leaves the
			// path empty, so the file name is just name plus extension.
			switch (anIcon.IconType)
			{
				case AlfaIconType.Small:
					iconPath = AlfaRunTimeEnv.SmallIconsPhysPath;
					break;
				case AlfaIconType.Large:
					iconPath = AlfaRunTimeEnv.LargeIconsPhysPath;
					break;
				case AlfaIconType.Free:
					iconPath = AlfaRunTimeEnv.FreeIconsPhysPath;
					break;
				case AlfaIconType.OriginalImage:
					iconPath = AlfaRunTimeEnv.OriginalImagesPhysPath;
					break;
				case AlfaIconType.HelpContentImage:
					iconPath = AlfaRunTimeEnv.OriginalImagesPhysPath;
					break;
			}

			// The parts are joined by plain concatenation, so the folder path has to end with a
			// separator, e.g. "icons/" + "save" + ".png" gives "icons/save.png".
			var fileName = Path.Combine(iconPath + anIcon.Name + anIcon.FileExtension);
			Image image = null!;

			// The Bitmap copy is disposed in the finally block, even when saving throws; the
			// format comes from the icon type and the file name.
			try
			{
				image = new Bitmap(anIcon.Image);

				QuanoLixImageUtils.SaveTransparentImage(anIcon.Image, fileName, AlfaIcon.GetIconFileFormat(anIcon.IconType, fileName));
			}
			finally
			{
				image?.Dispose();
			}
		}

		/// <summary>
		/// Only the small, large and free icons are re-encoded; original, help and SVG images keep
		/// their format, and the icon manager is written to the database once at the end.
		/// </summary>
		public static void ConvertAllIconsToPng(AlfaModelSource ms)
		{
			var iconManager = ms.IconManager;

			ConvertIconsToPng(ms, iconManager.SmallIcons);
			ConvertIconsToPng(ms, iconManager.LargeIcons);
			ConvertIconsToPng(ms, iconManager.FreeIcons);

			// Save to Database
			ms.IconManager.SaveIntoDatabase();
		}

		private static void ConvertIconsToPng(AlfaModelSource ms, Hashtable icons)
		{
			IDictionaryEnumerator myEnumerator = icons.GetEnumerator();

			// Only the icon object changes, not the table's entries, so enumerating the Hashtable
			// stays valid while icons are updated.
			while (myEnumerator.MoveNext())
			{
				var icon = (AlfaIcon)myEnumerator.Value;
				// Change the Priority to PNG
				try
				{
					// Writes the image into a memory stream in the gallery format and hands that
					// stream back to the icon; the initial capacity of 1000 bytes grows as needed.
					MemoryStream memStream = new MemoryStream(1000);
					QuanoLixImageUtils.SaveTransparentImage(icon.Image, memStream, AlfaIcon.GalleryIconFileFormat);
					icon.SetImage(memStream);
				}
				catch (Exception)
				{
				}
			}
		}

		#region AlfaObjectArray AlfaViewManager.GetChangedObjectsByFilter(IxviDexInfoFilter aFilter) - added in Version '9.6.7'

		/// <summary>
		/// Method to return an array containing objects of all definitions
		/// that satisfy the given TI ("Technical Information") filter.<br/>
		/// </summary>
		/// <param name="aFilter">Technical Information Filter to determine the state of object</param>
		/// <returns>Returns an array of AlfaObjectDef</returns>
		public AlfaObjectArray GetChangedObjectsByFilter(IxviDexInfoFilter aFilter)
		{
			// Walks every container from GetAllContainers; entries that are not lists are skipped,
			// and each item is cast to AlfaObjectDef and IIxviDexInfo, so any other item type
			// throws InvalidCastException.
			AlfaObjectArray returnArray = new AlfaObjectArray();

			AlfaNameObjectCollection allContainers = GetAllContainers();
			for (int aListIndex = 0; aListIndex < allContainers.Count; aListIndex++)
			{
				if (allContainers[aListIndex] is ArrayList)
				{
					ArrayList containerList = (ArrayList)allContainers[aListIndex];
					for (int i = 0; i < containerList.Count; i++)
					{
						var objDef = (AlfaObjectDef)containerList[i];
						// The filter decides from the object's technical info and name; matching
						// objects are added in container order.
						if (aFilter.Check(((IIxviDexInfo)objDef).TechInfo, objDef.Name))
							returnArray.Add(objDef);
					}
				}
				else if (allContainers[aListIndex] is System.Collections.IList containerList)
				{
					for (int i = 0; i < containerList.Count; i++)
					{
						var objDef = (AlfaObjectDef)containerList[i];
						if (aFilter.Check(((IIxviDexInfo)objDef).TechInfo, objDef.Name))
							returnArray.Add(objDef);
					}
				}
			}

			return returnArray;
		}
		#endregion

		#region AlfaViewDef MergeViewDefs(aViewDef1, aViewDef2) - added in Version '11.6.4'

		/// <summary>
		/// This method will return a new object which is the combination of both passed objects.<br/>
		/// </summary>
		/// <param name="aViewDef1">First View Definition</param>
		/// <param name="aViewDef2">Second View Definition</param>
		/// <returns>Returns a new combining both views passed in</returns>
		public AlfaViewDef MergeViewDefs(AlfaViewDef aViewDef1, AlfaViewDef aViewDef2)
		{
			// Filled by GenerateControlName with names of the cloned controls and read again at
			// the end, where it rewrites MasterNames that refer to renamed controls.
			Hashtable renamedControls = new Hashtable();

			// Returns the first view itself, not a copy, so callers may get the same instance they
			// passed in.
			if (aViewDef2.Controls.Count == 0) // aViewDef2 is empty, aViewDef1 has all controls
				return aViewDef1;

			if (aViewDef1.Controls.Count == 0) // aViewDef1 is empty, aViewDef2 has all controls
			{
				// The second view is changed in place: both the OK and the Cancel button are
				// switched on before it is returned.
				aViewDef2.HasCancelButton = true;
				aViewDef2.HasOKButton = true;
				return aViewDef2;
			}
			// Clone the base view definition
			AlfaViewDef returnViewDef = new AlfaViewDef();
			returnViewDef.Set(aViewDef1);
			returnViewDef.OriginalName_RT = aViewDef1.Name;
			// The base name is kept in OriginalName_RT, and the merged view gets a suffix, e.g.
			// "Order" becomes "Order_Customized".
			returnViewDef.Name = aViewDef1.Name + "_Customized";
			returnViewDef.Caption = aViewDef1.Caption;

			if (!string.IsNullOrEmpty(aViewDef1.AutomatedHelpIndex))
				returnViewDef.AutomatedHelpIndex = aViewDef1.AutomatedHelpIndex;

			#region Merge Visbility Rules
			for (int i = 0; i < aViewDef2.ControlVisibilityRules.Count; i++)
			{
				AlfaVisibilityRule visRule = aViewDef2.ControlVisibilityRules[i];

				// On a name clash the base view's rule is kept; rules from the second view are
				// added as copies only when their name is new.
				if (returnViewDef.ControlVisibilityRules.FindByName(visRule.Name) == null)
					returnViewDef.ControlVisibilityRules.Add(new AlfaVisibilityRule(visRule));
			}
			#endregion

			var Dialog_Height = returnViewDef.Height;

			// Only the first top-level control is checked; if it is not a Tab, all base controls
			// are moved onto a new "Base_Page" inside a new "Base_Tab" and the height grows by 40,
			// e.g. 300 becomes 340.
			if (returnViewDef.Controls[0].Type != "Tab")
			{
				Dialog_Height += 40;

				#region Cretae a Tab for Base Wiew Definition

				AlfaControlDef baseTabControl = new AlfaControlDef();
				baseTabControl.Type = "Tab";
				baseTabControl.Name = "Base_Tab";

				AlfaControlDef tabPageControl0 = new AlfaControlDef();
				tabPageControl0.RefreshOnSubmit = true;
				tabPageControl0.Type = "Page";
				tabPageControl0.Name = "Base_Page";
				tabPageControl0.Caption = Tr.Translate("Basic Data");
				baseTabControl.Controls.Add(tabPageControl0);

				for (int i = 0; i < returnViewDef.Controls.Count; i++)
				{
					tabPageControl0.Controls.Add(returnViewDef.Controls[i]);
				}

				returnViewDef.Controls.Clear();
				returnViewDef.Controls.Add(baseTabControl);
				#endregion
			}

			// From here on Controls[0] is always a Tab, either the base's own or the Base_Tab
			// created above, so new pages go into it.
			if (aViewDef2.Controls[0].Type != "Tab")
			{
				// Height is the larger of the two, with the same 40 added for the second view:
				// base 300 becomes 340, and a second view of 380 gives max(340, 420) = 420.
				Dialog_Height = Math.Max(Dialog_Height, aViewDef2.Height + 40);
				#region Combining View Definitions
				AlfaControlDef tabPageControl1 = new AlfaControlDef();
				tabPageControl1.RefreshOnSubmit = true;
				tabPageControl1.Type = "Page";
				tabPageControl1.Name = "Page1";
				tabPageControl1.Caption = Tr.Translate("Custom Data");
				for (int i = 0; i < aViewDef2.Controls.Count; i++)
				{
					AlfaControlDef cntrlCloned = new AlfaControlDef();
					cntrlCloned.Set(aViewDef2.Controls[i]);
					tabPageControl1.Controls.Add(cntrlCloned);
				}
				// Renames the cloned controls with the "Custom" prefix and records the old and new
				// names in renamedControls.
				tabPageControl1.GenerateControlName("Custom", renamedControls);
				returnViewDef.Controls[0].Controls.Add(tabPageControl1);
				#endregion
			}
			else
			{
				// When the second view starts with a Tab, only the children of that first control
				// are taken: each is cloned, renamed with "Custom_" plus its index and appended to
				// the merged tab, with no extra 40 on the height.
				Dialog_Height = Math.Max(Dialog_Height, aViewDef2.Height);
				#region add Controls to Existing first Tab
				var lControls = aViewDef2!.Controls[0].Controls;
				for (int j = 0; j < lControls.Count; j++)
				{
					AlfaControlDef cntrlClone = new AlfaControlDef();
					cntrlClone.Set(lControls[j]);
					cntrlClone.RefreshOnSubmit = true;
					cntrlClone.GenerateControlName("Custom_" + j.ToString(), renamedControls);
					returnViewDef.Controls[0].Controls.Add(cntrlClone);
				}
				#endregion
			}

			returnViewDef.Height = Dialog_Height;
			returnViewDef.Width = Math.Max(returnViewDef.Width, aViewDef2.Width);

			returnViewDef.RunTimeId = aViewDef1.RunTimeId;

			#region Adjust the Master Name if it is Custom View (Copied from AlfaViewManager -> AdjustMasterNameForCustomViewDef)

			// After all renames, every control in the merged tree whose master name was renamed is
			// pointed at its new name, so links between cloned controls keep working; null entries
			// are skipped.
			var lAllControls = returnViewDef.GetAllControls();
			for (int i = 0; i < lAllControls.Count; i++)
			{
				AlfaControlDef lCtrl = lAllControls[i];

				for (int j = 0; j < lCtrl.MasterNames.Count; j++)
				{
					if (lCtrl.MasterNames[j] != null && renamedControls.ContainsKey(lCtrl.MasterNames[j]))
						lCtrl.MasterNames[j] = (string)renamedControls[lCtrl.MasterNames[j]]!;
				}
			}

			#endregion

			return returnViewDef;
		}

		#endregion

		/// <summary>
		/// Returns true unless one of the control's named rules fails, and stops at the first
		/// failure; with no rules on the view or an empty rule list on the control, the control is
		/// visible.
		/// </summary>
		public static bool CheckViewControlVisibilityRules(AlfaModelSource aMS, AlfaViewDef aViewDef, AlfaControlDef aCtrlDef, AlfaInstance anInst)
		{
			bool bReturn = true;

			// Do this only for new wrapped up view definitions
			if (aViewDef.ControlVisibilityRules.Count == 0)
				return true;

			// No rules specified
			if (aCtrlDef.VisibilityRules == "")
				return true;

			// Rule names are comma-separated, e.g. "R1,R2"; names with no matching rule on the
			// view are skipped.
			AlfaStrArray vis_ctrls_names = new AlfaStrArray(aCtrlDef.VisibilityRules, ",");

			for (int i = 0; i < vis_ctrls_names.Count; i++)
			{
				var sVCName = vis_ctrls_names[i];
				AlfaVisibilityRule visRule = aViewDef.ControlVisibilityRules.FindByName(sVCName)!;
				if (visRule == null) continue;

				// If Query specified as Rule
				if (visRule.Query != "")
				{
					// The query is filled in with the instance's reference; if running it throws,
					// the error is logged and the dataset stays null, which counts as an empty
					// result.
					string qstr_parametrized = AlfaSql.GetParametrizedSql(aMS, visRule.Query, anInst.Reference, AlfaReference.Empty, null);
					AlfaDataSet? lDS = null;
					try
					{
						lDS = aMS.GetDataSet(qstr_parametrized);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
					// A positive rule needs at least one row and the opposite type needs none,
					// e.g. a positive query that returns no rows hides the control.
					if (visRule.ResultType == AlfaRuleResultType.Positive)
					{
						if (!AlfaDataSet.IsNullOrEmpty(lDS))
							continue;

						bReturn = false;
						break;
					}
					else
					{
						if (AlfaDataSet.IsNullOrEmpty(lDS))
							continue;

						bReturn = false;
						break;
					}
				}
				else
				{
					// Property rules only apply when the value is a non-null string; any other
					// value lets the rule pass.
					var lVal = aMS.GetValue(anInst, visRule.Property);
					if (lVal != null && lVal.Type == AlfaValueType.String)
					{
						var sVal = lVal.ToString();
						// A positive rule requires the value to equal PropValue, and the opposite
						// type requires it to differ.
						if (visRule.ResultType == AlfaRuleResultType.Positive)
						{
							if (sVal != visRule.PropValue)
							{
								// one rule failed
								bReturn = false;
								break;
							}
						}
						else
						{
							// Property is Invisible
							if (sVal == visRule.PropValue)
							{
								// one rule failed
								bReturn = false;
								break;
							}
						}
					}
				}
			}

			return bReturn;
		}

		public bool MigrateObjectProfiles_50_51()
		{
			bool bReturn = false;
			// Migrates only views whose profile definition is missing and returns true when at
			// least one view was migrated and passed to ChangeObject.
			for (int i = 0; i < objectViews.Count; i++)
			{
				AlfaObjectViewDef aViewDef = objectViews[i];

				var aProfileDef = aViewDef.GetProfileDef();
				if (aProfileDef == null)
				{
					// Remove all 'AlfaViewEntry.Types.AttributeSection'
					for (int g = aViewDef.Entries!.Count - 1; g >= 0; g--)
					{
						if (aViewDef.Entries![g].Type == AlfaViewEntry.Types.AttributeSection)
						{
							aViewDef.Entries!.RemoveAt(g);
						}
					}

					// Find the associated Profile Definition
					AlfaStrArray aStrArray = new AlfaStrArray(aViewDef.Profile!, ':');
					string profileName = "";
					if (aStrArray.Count == 2)
						profileName = aStrArray[1];
					else if (aStrArray.Count == 1)
						profileName = aStrArray[0];

					if (profileName != "")
					{
						// Find profile definition
						AlfaXmlObject xmlObj = GetXmlObjectDef(profileName)!;
						ObjectProfileDef? objProfileDef;
						AlfaViewEntry viewEntry;
						if (xmlObj != null)
						{
							objProfileDef = new ObjectProfileDef();
							objProfileDef.ReadXml(xmlObj.XmlDef);
							viewEntry = new AlfaViewEntry("Attribute Section", AlfaViewEntry.Types.AttributeSection);
							viewEntry.Profile = objProfileDef;
							// View all links in profile preview
							for (int j = 0; j < objProfileDef.Entries!.Count; j++)
							{
								if (objProfileDef.Entries[j] is ProfileGroupDef)
								{
									objProfileDef.Entries[j].ShowInPreview = true;
								}
							}
							aViewDef.Entries!.Insert(0, viewEntry);

							aViewDef.EditView = objProfileDef.EditView;

							aViewDef.Profile = aStrArray[0];

							ChangeObject(aViewDef);
							bReturn = true;
						}
					}
				}
			}

			return bReturn;
		}

		public AlfaViewScheme CreateExpertViewScheme(string aName)
		{
			// Returns the cached scheme when one with this name exists; otherwise it creates a
			// hidden scheme that is visible in the gadget builder and saves it under the view
			// class.
			AlfaViewScheme? returnScheme = viewSchemes.FindByName(aName);
			if (returnScheme != null)
				return returnScheme;

			returnScheme = new AlfaViewScheme();
			returnScheme.Name = aName;
			returnScheme.Accessibility = AlfaAccessibility.VisibleInGadgetBuilder;
			returnScheme.Visibility = QuanoLix.Visibility.Hidden;

			AlfaClass? classDef = ms.FindClassByName(VIEW_CLASS);
			SaveInstance(classDef, returnScheme, returnScheme.Name, "ViewScheme");

			return returnScheme;
		}

		public void SaveExpertViewScheme(AlfaViewScheme aViewScheme)
		{
			// Only schemes that already have a database reference are saved; if SaveInstance
			// throws, bSuccessfull stays false and is passed to EndInMemoryTransaction in the
			// finally block.
			if (!aViewScheme.Reference.IsEmpty)
			{
				ms.StartInMemoryTransaction(true);
				bool bSuccessfull = false;
				try
				{
					AlfaClass? classDef = ms.FindClassByName(VIEW_CLASS);
					SaveInstance(classDef, aViewScheme, aViewScheme.Name, "ViewScheme");
					bSuccessfull = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(bSuccessfull);
				}
			}
		}

		public void ReadExpertViewScheme(string aName)
		{
			// Does nothing when the scheme is already cached; otherwise it loads the CONTENT
			// column for the name and adds the parsed scheme to viewSchemes.
			AlfaViewScheme? returnScheme = viewSchemes.FindByName(aName);
			if (returnScheme != null)
				return;

			AlfaSql sqlGet = new AlfaSql(VIEW_CLASS, "CONTENT");
			// Single quotes are doubled so the name stays one SQL literal, e.g. A'B becomes
			// 'A''B'; a null name matches the empty string.
			sqlGet.Where = "NAME = '" + (aName ?? string.Empty).Replace("'", "''") + "'";

			AlfaDataSet resultDS = ms.GetDataSet(sqlGet);
			// With no row or empty content the method returns without caching anything, so a later
			// call queries again.
			if (resultDS.Count == 0)
				return;

			var xmlStr = resultDS.GetString(0, "CONTENT")!;
			if (xmlStr == "")
			{
				return;
			}

			XmlTextReader? reader = null;
			try
			{
				MemoryStream stream = new MemoryStream(1024);
				byte[] arrBytes = Encoding.UTF8.GetBytes(xmlStr);
				stream.Write(arrBytes, 0, arrBytes.Length);
				// The stream is rewound after writing so the reader starts at the first byte; with
				// XmlResolver set to null, external resources are not resolved.
				stream.Seek(0, SeekOrigin.Begin);
				reader = new XmlTextReader(stream);
				reader.XmlResolver = null;
				returnScheme = new AlfaViewScheme();
				returnScheme.Name = aName;
				returnScheme.Reference = resultDS[0].Reference;
				// The scheme is added to the cache only after ReadXml succeeds; a parse error is
				// logged and nothing is added.
				returnScheme!.ReadXml(reader);
				viewSchemes.Add(returnScheme);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			return;
		}

		/// <summary>
		/// Sets the skin-ignore flag to the opposite of bOn on every FlowPanel in all cockpits and
		/// returns each view with at least one FlowPanel, even when the flag already had that
		/// value; ChangeObject is not called here.
		/// </summary>
		public List<AlfaObjectViewDef> ToggleGSStyleFlowPanels(bool bOn)
		{
			var lisReturn = new List<AlfaObjectViewDef>();

			for (int i = 0; i < objectViews.Count; i++)
			{
				AlfaObjectViewDef lViewDef = objectViews[i];

				bool bChanged = false;

				for (int k = 0; k < lViewDef.Cockpits.Count; k++)
				{
					var lControls = lViewDef.Cockpits[k].ViewDef.GetAllControls();
					for (int j = 0; j < lControls.Count; j++)
					{
						var lCtrlDef = lControls[j];

						if (lCtrlDef.Type == "FlowPanel")
						{
							lCtrlDef.IgnoreGUISchemeCommonContainerSkin = !bOn;
							bChanged = true;
						}
					}
				}

				if (bChanged)
					lisReturn.Add(lViewDef);
			}

			return lisReturn;
		}

		/// <summary>
		/// Update Property Group for a custom property in all views
		/// </summary>
		/// <param name="anClass">Class for which the custom attribute was created/edited</param>
		/// <param name="sPropName">Custom attribute</param>
		/// <param name="anPropGrops">Property groups to which the attribute should be added</param>
		public void UpdatePropertyGroups(AlfaClass anClass, string sPropName, AlfaStrArray anPropGrops)
		{
			if (anClass == null! || string.IsNullOrWhiteSpace(anClass.Name))
				return;

			// Class names are matched case-insensitively; in object views only PropertyGroup
			// sub-entries of Extended entries are examined, while guided data views are checked at
			// their top level.
			for (int i = 0; i < objectViews.Count; i++)
			{
				if (!string.IsNullOrWhiteSpace(objectViews[i].ClassName) && string.Equals(anClass.Name, objectViews[i].ClassName, StringComparison.OrdinalIgnoreCase))
				{
					// The casts need Entries and SubEntries to be List<AlfaViewEntry> at runtime;
					// any other list type throws InvalidCastException.
					foreach (var vi in (List<AlfaViewEntry>)objectViews[i].Entries)
					{
						if (vi.Type == AlfaViewEntry.Types.Extended)
						{
							foreach (var ip in (List<AlfaViewEntry>)vi.SubEntries)
							{
								if (ip.Type == AlfaViewEntry.Types.PropertyGroup)
								{
									// After both checks the property sits in exactly the listed
									// groups among those scanned: it is removed from unlisted
									// groups and added to listed ones, and ChangeObject runs
									// before each change.
									if (!anPropGrops.Contains(ip.Name) && ip.AddedGrpProperties.Contains(sPropName))
									{
										ChangeObject(objectViews[i]);
										ip.AddedGrpProperties.Remove(sPropName);
									}

									if (anPropGrops.Contains(ip.Name) && !ip.AddedGrpProperties.Contains(sPropName))
									{
										ChangeObject(objectViews[i]);
										ip.AddedGrpProperties.Add(sPropName);
									}
								}
							}
						}
					}
				}
			}

			for (int i = 0; i < guidedDataViews.Count; i++)
			{
				if (!string.IsNullOrWhiteSpace(guidedDataViews[i].ClassName) && string.Equals(anClass.Name, guidedDataViews[i].ClassName, StringComparison.OrdinalIgnoreCase))
				{
					foreach (var vi in (List<AlfaViewEntry>)guidedDataViews[i].Entries)
					{
						if (vi.Type == AlfaViewEntry.Types.PropertyGroup)
						{
							if (!anPropGrops.Contains(vi.Name) && vi.AddedGrpProperties.Contains(sPropName))
							{
								ChangeObject(guidedDataViews[i]);
								vi.AddedGrpProperties.Remove(sPropName);
							}

							if (anPropGrops.Contains(vi.Name) && !vi.AddedGrpProperties.Contains(sPropName))
							{
								ChangeObject(guidedDataViews[i]);
								vi.AddedGrpProperties.Add(sPropName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For classes with operations, table-backed ones keep only generic operations and the
		/// others lose all of them; each such class is flagged as changed.
		/// </summary>
		public void RescanClassOperations()
		{
			// Reset Operations
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass lClass = ms.Classes[i];
				if (lClass.Operations.Count > 0)
				{
					if (lClass.HasTable)
						lClass.Operations.RemoveAll(o => !o.Generic);
					else
						lClass.Operations.Clear();
					lClass.Changed = true;
				}
			}

			// Every presentation is reset to unmovable and visible and registered through
			// ChangeObject.
			for (int i = 0; i < Presentations.Count; i++)
			{
				AlfaPresentationDef lPres = Presentations[i];
				lPres.Accessibility = AlfaAccessibility.Unmovable;
				lPres.Visibility = QuanoLix.Visibility.Visible;
				ms.ViewManager.ChangeObject(lPres);
			}
		}

		/// <summary>
		/// Marks as changed each workspace whose name equals that of a workspace entry in the view;
		/// the comparison is ordinal and case-sensitive, and blank names never match.
		/// </summary>
		private void ChangeObjectViewDef(AlfaObjectViewDef anObjViewDef)
		{
			if (anObjViewDef.Entries == null || !anObjViewDef.Entries.Any())
				return;

			anObjViewDef!.Entries!.ForEach(item =>
			{
				if (item.Type != AlfaViewEntry.Types.Workspace)
					return;

				workSpaces.ForEach(itmWrkSpace =>
				{
					if (string.IsNullOrWhiteSpace(itmWrkSpace.Name) || string.IsNullOrWhiteSpace(item.Name))
						return;

					if (string.Equals(itmWrkSpace.Name , item.Name))
						itmWrkSpace.Changed = true;
				});
			});
		}
	}
}
