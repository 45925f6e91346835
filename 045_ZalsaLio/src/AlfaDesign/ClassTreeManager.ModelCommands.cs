/*
 * Handles the context-menu commands of the class design tree. Most handlers read the selected
 * TreeNode's Tag to find the model object, change the metamodel through MMManager, dbExtManager or
 * the multi-culture manager, and then refresh the tree. Commands that add class members clear the
 * class node's children, rebuild them with RebuildClassNodes between BeginUpdate and EndUpdate,
 * and then reselect the new item by name; other commands append a single node. Most handlers set
 * MMManager.Changed and ms.ExpandManager.Changed to mark the model and the expansion state dirty,
 * and they report exceptions through AlfaGui message boxes. OnShowAnalyzerError links the analyzer
 * viewer opened by CmCheckSolution back to the tree and the property grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using BellaTra;
using AlfaWin;

namespace AlfaDesign;

public partial class ClassTreeManager : DesignTreeManager
{
	/// <summary>
	/// Works from either a class node or its audit-key group node. The scan loop, though, walks the
	/// children of the originally selected node, and the 'as' cast skips any child whose tag is not
	/// an AlfaAuditKey.
	/// </summary>
	private void CmDeleteAuditKeys(AlfaUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			// AUDITKEYGROUP is a marker tag. When the group node is selected, this step climbs to
			// its parent so that alfaClass is always the owning class.
			if (treeNode.Tag.Equals(AUDITKEYGROUP))
			{
				treeNode = treeNode.Parent;
			}
			AlfaClass alfaClass = (AlfaClass)treeNode.Tag;
			int removedCount = 0;
			for (int i = 0; i < base.SelectedNode.Nodes.Count; i++)
			{
				AlfaAuditKey alfaAuditKey = base.SelectedNode.Nodes[i].Tag as AlfaAuditKey;
				// Private keys are neither deleted nor counted. With three keys, one of them
				// private, the message reports 2.
				if (alfaAuditKey != null && !alfaAuditKey.IsPrivate)
				{
					removedCount++;
					MMManager.DeleteAuditKey(alfaClass, alfaAuditKey);
				}
			}
			// The tree is rebuilt only when something was removed, but the info message is shown
			// even when the count is 0.
			if (removedCount > 0)
			{
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				// The class node's children are cleared and then repopulated from alfaClass by
				// RebuildClassNodes. BeginUpdate/EndUpdate bracket the whole rebuild.
				treeNode.Nodes.Clear();
				RebuildClassNodes(classRoot, alfaClass);
				EndUpdate();
			}
			AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} audit keys have been removed."), removedCount));
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	/// <summary>
	/// Resolves the class the same way as the delete command and asks MMManager for a new key.
	/// After the rebuild it selects the key by class and key name, so selection must come after
	/// RebuildClassNodes has recreated the node.
	/// </summary>
	private void CmCreateAuditKey(AlfaUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			if (treeNode.Tag.Equals(AUDITKEYGROUP))
			{
				treeNode = treeNode.Parent;
			}
			AlfaClass alfaClass = (AlfaClass)treeNode.Tag;
			AlfaAuditKey alfaAuditKey = MMManager.CreateAuditKey(alfaClass);
			// In design light mode, new items are made public and visible at once. The same
			// pattern is used for properties, enums and DB views.
			if (IsDesignLightMode)
			{
				alfaAuditKey.Accessibility = AlfaAccessibility.Public;
				alfaAuditKey.Visibility = Visibility.Visible;
			}
			ms.ExpandManager.Changed = true;
			BeginUpdate();
			treeNode.Nodes.Clear();
			RebuildClassNodes(classRoot, alfaClass);
			EndUpdate();
			SelectAuditKey(treeNode, alfaClass.Name, alfaAuditKey.Name);
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void CmCopyPropsIntoClipboard(AlfaUniEntry entry)
	{
		try
		{
			TreeNode classNode = GetClassNode(base.SelectedNode);
			// The names are joined with ToCommaString. The true argument makes Windows Forms keep
			// the clipboard data after the application exits. Failures show as warnings.
			Clipboard.SetDataObject(((AlfaClass)classNode.Tag).GetGlobalPropertiesNames().ToCommaString(), true);
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateProperty(AlfaUniEntry entry)
	{
		CreatePropertyImpl(entry, isCalculated: false);
	}

	private void CmCreateCalculatedProperty(AlfaUniEntry entry)
	{
		CreatePropertyImpl(entry, isCalculated: true);
	}

	/// <summary>
	/// Shared by the plain and calculated property commands. isCalculated goes both to the dialog
	/// and to SelectProperty, so creation and reselection agree on the kind of property.
	/// </summary>
	private void CreatePropertyImpl(AlfaUniEntry entry, bool isCalculated)
	{
		try
		{
			TreeNode classNode = GetClassNode(base.SelectedNode);
			AlfaClass alfaClass = (AlfaClass)classNode.Tag;
			using PropertyCreateDialog propertyCreateDialog = new PropertyCreateDialog(MMManager, alfaClass, designManager, isCalculated);
			if (propertyCreateDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			AlfaProperty property = propertyCreateDialog.Property;
			property.TechInfo.ChangeTechInfoAsCreated(false);
			if (property != null)
			{
				if (IsDesignLightMode)
				{
					property.Accessibility = AlfaAccessibility.Public;
					property.Visibility = Visibility.Visible;
				}
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				classNode.Nodes.Clear();
				RebuildClassNodes(classRoot, alfaClass);
				EndUpdate();
				// Selection runs after the rebuild because the cleared child nodes were replaced
				// with new ones.
				SelectProperty(classNode, alfaClass.Name, property.Name, isCalculated);
			}
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmChangePropertyTechName(AlfaUniEntry entry)
	{
		// Expects a property node two levels below its class node; the class is taken from the
		// grandparent's tag.
		AlfaClass alfaClass = (AlfaClass)base.SelectedNode.Parent.Parent.Tag;
		AlfaProperty alfaProperty = (AlfaProperty)base.SelectedNode.Tag;
		AlfaInputDlg inputDlg = new AlfaInputDlg();
		inputDlg.Label = AlfaCore.Tr.Translate("Property Technical Name");
		inputDlg.InputText = alfaProperty.TechName;
		// The allowed name length is shorter for translatable properties of classes that enable
		// instance translation.
		if (alfaClass.EnableInstanceTranslation && alfaProperty.IsTranslatable)
		{
			inputDlg.MaxLength = 25;
		}
		else
		{
			inputDlg.MaxLength = 30;
		}
		DialogResult dialogResult = inputDlg.ShowDialog(tree);
		inputDlg.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		// Input is trimmed and upper-cased, so " abc " becomes "ABC". A name that is unchanged
		// after this normalisation does nothing. Only the rename itself is guarded by try/catch.
		string techName = inputDlg.InputText.Trim().ToUpperInvariant();
		if (!(techName == alfaProperty.TechName))
		{
			try
			{
				MMManager.ChangePropertyTechName(alfaClass, alfaProperty, techName);
				SetPropertyGridObject(base.SelectedNode);
				tree.Focus();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
	}

	private void CmFindReferencedClass(AlfaUniEntry mi)
	{
		try
		{
			AlfaProperty alfaProperty = (AlfaProperty)base.SelectedNode.Tag;
			string className = "";
			// TypeInfo holds the referenced class names. With exactly one entry the command jumps
			// straight to it; otherwise the user picks one from a sorted, single-select list.
			if (alfaProperty.TypeInfo.Count == 1)
			{
				className = alfaProperty.TypeInfo[0];
			}
			else
			{
				AlfaStrArray typeNames = new AlfaStrArray(alfaProperty.TypeInfo);
				typeNames.Sort();
				AlfaObjectSelectDlg selectDlg = new AlfaObjectSelectDlg();
				selectDlg.Items = typeNames;
				selectDlg.MultiSelect = false;
				selectDlg.ShowDialog(tree);
				selectDlg.Dispose();
				if (selectDlg.DialogResult != DialogResult.OK || selectDlg.SelectedIndices.Count == 0)
				{
					return;
				}
				// The selected index refers to the sorted copy given to the dialog, so the name is
				// read from typeNames and not from TypeInfo.
				className = typeNames[(int)selectDlg.SelectedIndices[0]];
			}
			SelectClass(classRoot, className);
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	/// <summary>
	/// Creates an enum whose name GetEnumUniqueName derives from "NewEnum", registers it, and
	/// appends one node under enumRoot without rebuilding the tree. Both the enum's own Changed
	/// flag and the manager's flag are set.
	/// </summary>
	private void CmCreateEnum(AlfaUniEntry entry, EnumerationValuePropertyType type)
	{
		try
		{
			AlfaEnum alfaEnum = new AlfaEnum(MMManager.GetEnumUniqueName("NewEnum"));
			alfaEnum.EnumerationValuePropertyType = type;
			alfaEnum.Changed = true;
			alfaEnum.TechInfo.ChangeTechInfoAsCreated(false);
			MMManager.AddEnum(alfaEnum);
			MMManager.Changed = true;
			if (IsDesignLightMode)
			{
				alfaEnum.Accessibility = AlfaAccessibility.Public;
				alfaEnum.Visibility = Visibility.Visible;
			}
			BeginUpdate();
			CreateEnumNode(enumRoot, alfaEnum, alfaEnum);
			EndUpdate();
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateNewEnumItems(AlfaUniEntry entry)
	{
		try
		{
			AlfaEnum alfaEnum = (AlfaEnum)base.SelectedNode.Tag;
			AlfaStrArray newValues = new AlfaStrArray();
			// Integer enums get one value generated automatically; other enums ask the user for
			// text.
			if (alfaEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.Integer)
			{
				int nextValue = 0;
				if (alfaEnum.Items != null && alfaEnum.Items.Count > 0)
				{
					// The search starts at the item count and steps past values already in use.
					// With items 0, 1 and 3 the count is 3; 3 is taken, so 4 is used. With no
					// items the value is 0.
					nextValue = alfaEnum.Items.Count;
					while (alfaEnum.Items.FindByNative(Convert.ToString(nextValue)) != null)
					{
						nextValue++;
					}
				}
				newValues.Set(Convert.ToString(nextValue));
			}
			else
			{
				string text = "";
				// ShowText returns false on cancel. Text that is empty or only whitespace also
				// aborts without any change.
				if (!AlfaGui.ShowText(AlfaCore.Tr.Translate("Enter new enum items"), ref text, true))
				{
					return;
				}
				text = text.Trim();
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
				newValues.Set(text);
			}
			bool added = false;
			BeginUpdate();
			// Values that already exist as a native value are skipped. New nodes go directly under
			// the selected enum node, and the enum, the manager and the expansion state are marked
			// changed only if at least one item was added.
			for (int i = 0; i < newValues.Count; i++)
			{
				if (alfaEnum.Items.FindByNative(newValues[i]) == null)
				{
					added = true;
					AlfaEnumItem alfaEnumItem = new AlfaEnumItem();
					alfaEnumItem.NativeValue = newValues[i];
					alfaEnum.Items.Add(alfaEnumItem);
					CreateEnumItemNode(base.SelectedNode, alfaEnumItem, alfaEnumItem, alfaEnum.EnumerationValuePropertyType);
				}
			}
			EndUpdate();
			if (added)
			{
				alfaEnum.TechInfo.ChangeTechInfo();
				alfaEnum.Changed = true;
				MMManager.EnumChanged = true;
				ms.ExpandManager.Changed = true;
			}
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateStringEnum(AlfaUniEntry entry)
	{
		CmCreateEnum(entry, EnumerationValuePropertyType.String);
	}

	private void CmCreateIntegerEnum(AlfaUniEntry entry)
	{
		CmCreateEnum(entry, EnumerationValuePropertyType.Integer);
	}

	private void CmCreateApiCulture(AlfaUniEntry entry)
	{
		try
		{
			// Finds the smallest index from 1 upward whose "ApiCulture_" + index name is unused.
			// Each match bumps the index and restarts the scan, and a full pass without a match
			// ends the loop. With ApiCulture_1 and ApiCulture_2 present the result is 3; with an
			// empty list it is 1.
			int index = 1;
			bool found = false;
			while (!found)
			{
				if (MS.MultiCultureManager.ApiCultures.Count == 0)
				{
					found = true;
				}
				for (int i = 0; i < MS.MultiCultureManager.ApiCultures.Count; i++)
				{
					if (MS.MultiCultureManager.ApiCultures[i].Name == "ApiCulture_" + index)
					{
						index++;
						break;
					}
					if (i == MS.MultiCultureManager.ApiCultures.Count - 1)
					{
						found = true;
					}
				}
			}
			AlfaApiCulture alfaApiCulture = new AlfaApiCulture("ApiCulture_" + index);
			alfaApiCulture.TechInfo.ChangeTechInfoAsCreated(false);
			MS.MultiCultureManager.ApiCultures.Add(alfaApiCulture);
			BeginUpdate();
			CreateApiCultureNode(apiCulRoot, alfaApiCulture, alfaApiCulture);
			EndUpdate();
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmCreateMMCulture(AlfaUniEntry entry)
	{
		try
		{
			// The new culture is built with the default constructor and gets a node under
			// mmCulRoot. No naming or duplicate check is done here.
			AlfaMMCulture alfaMMCulture = new AlfaMMCulture();
			MS.MultiCultureManager.MMCultures.Add(alfaMMCulture);
			BeginUpdate();
			CreateMMCultureNode(mmCulRoot, alfaMMCulture, alfaMMCulture);
			EndUpdate();
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmActivateInstanceTranslation(AlfaUniEntry entry)
	{
		try
		{
			// CheckAllClassColumns runs first, so if it throws, the culture is not switched to
			// instance translation.
			MMManager.CheckAllClassColumns(ms, true);
			(base.SelectedNode.Tag as AlfaMMCulture).IsInstTrans = true;
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmUseAsConfigurationCulture(AlfaUniEntry entry)
	{
		try
		{
			AlfaMMCulture alfaMMCulture = base.SelectedNode.Tag as AlfaMMCulture;
			// Changes the configuration culture of the default culture, not of the selected one.
			// The selected node's grid is refreshed to show the result.
			ms.MultiCultureManager.DefaultCulture.ConfigCulture = alfaMMCulture.BaseCulture;
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmUseDefaultConfigurationCulture(AlfaUniEntry entry)
	{
		try
		{
			AlfaMMCulture alfaMMCulture = base.SelectedNode.Tag as AlfaMMCulture;
			// The configuration culture is reset to a fixed value. If that value differs from the
			// base culture, the culture with that id, when present, gets instance translation
			// enabled.
			alfaMMCulture.ConfigCulture = 1033;
			if (alfaMMCulture.BaseCulture != alfaMMCulture.ConfigCulture)
			{
				AlfaMMCulture alfaMMCulture2 = ms.MultiCultureManager.MMCultures.Find(alfaMMCulture.ConfigCulture);
				if (alfaMMCulture2 != null)
				{
					alfaMMCulture2.IsInstTrans = true;
				}
			}
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmDeactivateInstanceTranslation(AlfaUniEntry entry)
	{
		try
		{
			AlfaMMCulture alfaMMCulture = base.SelectedNode.Tag as AlfaMMCulture;
			// Confirmation is required because the prompt states that translated values are
			// removed. Answering No leaves everything unchanged.
			if (AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Are you sure that you want to deactivate the support for data translation? All translated values will be removed.")))
			{
				alfaMMCulture.IsInstTrans = false;
				MMManager.Changed = true;
				ms.ExpandManager.Changed = true;
				SetPropertyGridObject(base.SelectedNode);
			}
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmSetCurrentCulture(AlfaUniEntry entry)
	{
		try
		{
			AlfaMMCulture alfaMMCulture = (AlfaMMCulture)base.SelectedNode.Tag;
			// Both the metamodel culture and the data culture switch to the selected culture's
			// base culture. All design explorers are then rescanned, and the selected node is
			// scrolled into view.
			MS.SetMMCulture(alfaMMCulture.BaseCulture);
			MS.SetDataCulture(alfaMMCulture.BaseCulture);
			designManager.RescanDesignExplorers();
			base.SelectedNode.EnsureVisible();
		}
		catch (Exception ex)
		{
			AlfaGui.ShowInfo(ex.Message);
		}
	}

	private void CmCreateDBView(AlfaUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			AlfaDbView alfaDbView = new AlfaDbView();
			alfaDbView.Name = dbExtManager.Views.GetUniqueName("View");
			alfaDbView.TechInfo.ChangeTechInfoAsCreated(false);
			// When invoked on a view group node, the view takes the group's text as its Group and
			// its node is created under that group. Otherwise the node goes under whatever node is
			// selected.
			if (treeNode.Tag.Equals(DBVIEW_GROUP))
			{
				alfaDbView.Group = treeNode.Text;
			}
			if (IsDesignLightMode)
			{
				alfaDbView.Accessibility = AlfaAccessibility.Public;
				alfaDbView.Visibility = Visibility.Visible;
			}
			dbExtManager.Views.Add(alfaDbView);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
			BeginUpdate();
			CreateDBViewNode(treeNode, alfaDbView, alfaDbView);
			EndUpdate();
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void CmRecreateDbViews(AlfaUniEntry entry)
	{
		try
		{
			// Delegates entirely to dbExtManager.SaveIntoDatabase; any exception is shown as an
			// error.
			dbExtManager.SaveIntoDatabase();
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void CmMergeFromFile(AlfaUniEntry entry)
	{
		try
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "XML Files (*.xml)|*.xml";
			openFileDialog.RestoreDirectory = true;
			openFileDialog.Multiselect = false;
			DialogResult dialogResult = openFileDialog.ShowDialog();
			openFileDialog.Dispose();
			if (dialogResult != DialogResult.OK && openFileDialog.FileNames.Length == 0)
			{
				return;
			}
			// The XML is read into a fresh AlfaModelSource before the confirmation prompt, so a
			// file that fails to parse raises a warning before the user is asked anything.
			AlfaModelSource alfaModelSource = new AlfaModelSource(generateName: true);
			new AlfaMetaModel(alfaModelSource).ReadXml(openFileDialog.FileName);
			if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Are you sure that you want to merge the classes?")))
			{
				return;
			}
			// Design mode merges through MMManager. Otherwise a new AlfaMMDesignManager merges the
			// file as configuration classes. The whole tree is rescanned afterwards.
			if (IsDesignMode)
			{
				MMManager.MergeMetaModel(alfaModelSource);
			}
			else
			{
				new AlfaMMDesignManager(MS).MergeConfigClassModel(alfaModelSource, fullClearControlData: true, null, false);
			}
			RescanTree(null);
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmReadFromFile(AlfaUniEntry entry)
	{
		try
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "XML Files (*.xml)|*.xml";
			openFileDialog.RestoreDirectory = true;
			openFileDialog.Multiselect = false;
			DialogResult dialogResult = openFileDialog.ShowDialog();
			openFileDialog.Dispose();
			if (dialogResult != DialogResult.OK && openFileDialog.FileNames.Length == 0)
			{
				return;
			}
			AlfaModelSource alfaModelSource = new AlfaModelSource(generateName: true);
			new AlfaMetaModel(alfaModelSource).ReadXml(openFileDialog.FileName);
			if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Are you sure that you want to substitute the classes?")))
			{
				return;
			}
			// Follows the same flow as the merge command but replaces the model. Design mode
			// substitutes the metamodel. Otherwise the configuration is removed first and the
			// file's classes are then merged in, so removal must precede the merge.
			if (IsDesignMode)
			{
				MMManager.SubstituteMetaModel(alfaModelSource, fullClearControlData: true);
			}
			else
			{
				AlfaMMDesignManager mmDesignManager = new AlfaMMDesignManager(MS);
				MMManager.RemoveConfiguration(alfaModelSource);
				mmDesignManager.MergeConfigClassModel(alfaModelSource, fullClearControlData: true, null, false);
			}
			RescanTree(null);
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	private void CmSaveChangesByDate(AlfaUniEntry entry)
	{
		DateTime today = DateTime.Today;
		string text = today.ToShortDateString();
		if (!AlfaGui.ShowText(AlfaCore.Tr.Translate("Enter Date"), ref text, true))
		{
			return;
		}
		try
		{
			// DateTime.Parse follows the current culture's date format. Unparseable text shows an
			// error and stops before any model is built.
			today = DateTime.Parse(text);
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
			return;
		}
		// The filter keeps only items updated after the given date. If the result has neither
		// classes nor enums, nothing is offered for saving.
		AlfaMetaModelInfo alfaMetaModelInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Standard);
		alfaMetaModelInfo.Filter = new IxviDexInfoFilter();
		alfaMetaModelInfo.Filter.UpdatedAfter = today;
		alfaMetaModelInfo.ContainsClassModel = true;
		AlfaMetaModel metaModel = AlfaMMDesignManager.GetFilteredMetaModel(MS, alfaMetaModelInfo, true);
		if (metaModel.ModelSource.Classes.Count == 0 && metaModel.ModelSource.EnumManager.Enums.Count == 0)
		{
			AlfaGui.ShowInfo(AlfaCore.Tr.Translate("No changes have been found."));
			return;
		}
		// The default file name puts the day and month as two digits each, then the year, so day 5
		// of month 3 gives "05_03_" followed by the four-digit year.
		text = today.Day.ToString("D2") + "_" + today.Month.ToString("D2") + "_" + today.Year;
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		saveFileDialog.Filter = "xml files (*.xml)|*.xml";
		saveFileDialog.RestoreDirectory = true;
		saveFileDialog.FileName = "ClassModel_Changes_" + text + ".xml";
		DialogResult dialogResult = saveFileDialog.ShowDialog();
		saveFileDialog.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		try
		{
			metaModel.WriteXml(saveFileDialog.FileName, alfaMetaModelInfo);
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void CmShowPropertyUsage(AlfaUniEntry entry)
	{
		// Uses the same grandparent lookup as the rename command. The usage dialog receives the
		// class by name and is disposed by the using declaration.
		AlfaProperty alfaProperty = (AlfaProperty)base.SelectedNode.Tag;
		AlfaClass alfaClass = (AlfaClass)base.SelectedNode.Parent.Parent.Tag;
		try
		{
			using ClassPropertyUsageDlg classPropertyUsageDlg = new ClassPropertyUsageDlg(ms, alfaClass.Name, alfaProperty);
			classPropertyUsageDlg.ShowDialog();
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void CmShowPropGroupUsage(AlfaUniEntry entry)
	{
		try
		{
			if (base.SelectedNode == null)
			{
				return;
			}
			// Only property group nodes are handled; any other selection does nothing. Errors go
			// to the debug log only and are not shown to the user.
			if (base.SelectedNode.Tag is AlfaPropertyGroup propertyGroup)
			{
				List<IDefAttributes> usageObjects = new List<IDefAttributes>();
				usageObjects.Add((IDefAttributes)propertyGroup);
				tree.ShowObjectsUsage(usageObjects);
			}
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex, stw: false);
		}
	}

	private void CmCheckSolution(AlfaUniEntry entry)
	{
		// Runs a full analysis and then shows the viewer modelessly, handing it the root error.
		// The viewer's AnalyzerEvent is handled by OnShowAnalyzerError, which navigates to the
		// reported item. This handler has no try/catch.
		AlfaMMAnalyzer alfaMMAnalyzer = new AlfaMMAnalyzer(ms);
		alfaMMAnalyzer.FullCheck();
		AlfaAnalyzerViewer analyzerViewer = new AlfaAnalyzerViewer();
		analyzerViewer.AnalyzerEvent += OnShowAnalyzerError;
		analyzerViewer.Show();
		analyzerViewer.RootError = alfaMMAnalyzer.Root;
	}

	private void CmCheckTableIndices(AlfaUniEntry entry)
	{
		try
		{
			AlfaDataSet dataSet = new AlfaDataSet();
			dataSet.AddColumn("Class", AlfaValueType.String, false);
			dataSet.AddColumn("IntegrityClass", AlfaValueType.String, false);
			dataSet.AddColumn("IntegrityProps", AlfaValueType.String, false);
			dataSet.Info = new AlfaDataSetInfo();
			// Column captions are registered in the info under display names, separate from the
			// internal column names used for lookups.
			dataSet.Info.CreateColInfo("Class", dataSet.GetColIndex("Class"));
			dataSet.Info.CreateColInfo("Integrity Class", dataSet.GetColIndex("IntegrityClass"));
			dataSet.Info.CreateColInfo("Integrity Properties", dataSet.GetColIndex("IntegrityProps"));
			foreach (AlfaClass current in MS.Classes)
			{
				// For each class and each of its integrity entries, the code looks for a class key
				// whose property list matches the entry's property names. Entries without a
				// matching key become report rows.
				foreach (IntegrityInfo integrityInfo in current.GetFullIntegrityInfo())
				{
					AlfaStrArray propNames = new AlfaStrArray(integrityInfo.PropNames);
					bool keyFound = false;
					foreach (AlfaClassKey alfaClassKey in current.Keys)
					{
						// Key property paths are split on '.' and compared with the integrity
						// property names as AlfaStrArray values.
						if (new AlfaStrArray(alfaClassKey.Properties, '.').Equals(propNames))
						{
							keyFound = true;
							break;
						}
					}
					if (!keyFound)
					{
						AlfaDataSetRow alfaDataSetRow = dataSet.AddEmptyRow();
						alfaDataSetRow.Values[dataSet.GetColIndex("Class")].Set(current.Name);
						alfaDataSetRow.Values[dataSet.GetColIndex("IntegrityClass")].Set(integrityInfo.ClassName);
						alfaDataSetRow.Values[dataSet.GetColIndex("IntegrityProps")].Set(integrityInfo.PropNames.ToCommaString());
					}
				}
			}
			// When no row was produced, only a message is shown and no file is written.
			if (dataSet.Count == 0)
			{
				AlfaGui.ShowInfo("No missing indices found");
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "Classes_Indices_" + Utils.GetFileNameTimeStampSufix() + ".xlsx";
			saveFileDialog.Filter = "Excel File (*.xlsx)|*.xlsx|Excel File (*.xls)|*.xls";
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.OverwritePrompt = true;
			DialogResult dialogResult = saveFileDialog.ShowDialog();
			saveFileDialog.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				// The report is written to Excel with the Export render type, to the file name
				// chosen in the dialog.
				new AlfaDataSetExcelWriter(MS, new PORenderSettings
				{
					ExportType = AlfaExportType.Export
				}).WriteXls(saveFileDialog.FileName, dataSet);
				AlfaGui.ShowInfo("Missing Indices have been found base on Integrity Information. Report has been generated.");
			}
		}
		catch (Exception ex)
		{
			AlfaGui.ShowError(ex.Message);
		}
	}

	private void OnShowAnalyzerError(object sender, AlfaAnalyzerEventArgs e)
	{
		// Only errors in the class and class-property categories are handled; all others are
		// ignored.
		if (e.Error.Category != AlfaMMErrorCategory.Class && e.Error.Category != AlfaMMErrorCategory.ClassProperty)
		{
			return;
		}
		AlfaStrArray sourcePath = new AlfaStrArray();
		// Error.Source is split on '.'. The first part is the class name and, for property errors,
		// the second part is the property name; for example "Order.Total" gives [Order, Total].
		// Nodes[0] is the search root.
		sourcePath.Set(e.Error.Source, '.');
		switch (e.Error.Type)
		{
		default:
			return;
		// A missing assembly class selects the class node, then the member tab, then the member
		// named by Error.Attr if the grid finds it.
		case AlfaMMErrorType.AsmClassNotFound:
		{
			if (SelectClass(Nodes[0], sourcePath[0]) == null)
			{
				return;
			}
			propGrid.SelectMemberTab();
			AlfaMemberDescriptor memberDescriptor = propGrid.FindMember(e.Error.Attr);
			if (memberDescriptor != null)
			{
				propGrid.SelectItem(memberDescriptor);
			}
			break;
		}
		// A missing assembly method selects either the class or the property, depending on the
		// category, and then the method named by Error.Attr on the method tab.
		case AlfaMMErrorType.AsmMethodNotFound:
		{
			TreeNode node;
			if (e.Error.Category == AlfaMMErrorCategory.Class)
			{
				node = SelectClass(Nodes[0], sourcePath[0]);
			}
			else if (e.Error.Category == AlfaMMErrorCategory.ClassProperty)
			{
				node = SelectProperty(Nodes[0], sourcePath[0], sourcePath[1], isCalculated: false);
			}
			else
			{
				return;
			}
			if (node == null)
			{
				return;
			}
			propGrid.SelectMethodTab();
			AlfaMethodDescriptor methodDescriptor = propGrid.FindMethod(e.Error.Attr);
			if (methodDescriptor != null)
			{
				propGrid.SelectItem(methodDescriptor);
			}
			break;
		}
		// A missing property is handled only for class-property errors, by selecting the property
		// and the member named by Error.Attr.
		case AlfaMMErrorType.PropertyNotFound:
		{
			if (e.Error.Category != AlfaMMErrorCategory.ClassProperty)
			{
				break;
			}
			TreeNode node = SelectProperty(Nodes[0], sourcePath[0], sourcePath[1], isCalculated: false);
			if (node != null)
			{
				propGrid.SelectMemberTab();
				AlfaMemberDescriptor memberDescriptor2 = propGrid.FindMember(e.Error.Attr);
				if (memberDescriptor2 != null)
				{
					propGrid.SelectItem(memberDescriptor2);
				}
			}
			break;
		}
		}
	}
}
