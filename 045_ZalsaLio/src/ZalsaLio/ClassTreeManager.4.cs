using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QuanoLix;
using TorlafenCore;
using ZalsaLio.MMUpdate;
using ZendeLin;
using PrideRen;
using BellaTra;
using TorlafenWin;

namespace ZalsaLio;

public partial class ClassTreeManager : DesignTreeManager
{
	/// <summary>
	/// Removes every non-private audit key under the selected node, then rebuilds the class subtree
	/// once, only if something was removed.
	/// </summary>
	private void CmDeleteAuditKeys(TorlafenUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			// The command can be run from the audit key group node or from the class node, so the
			// class is taken from the group's parent when needed.
			if (treeNode.Tag.Equals(AUDITKEYGROUP))
			{
				treeNode = treeNode.Parent;
			}
			TorlafenClass torlafenClass = (TorlafenClass)treeNode.Tag;
			int removedCount = 0;
			for (int i = 0; i < base.SelectedNode.Nodes.Count; i++)
			{
				TorlafenAuditKey torlafenAuditKey = base.SelectedNode.Nodes[i].Tag as TorlafenAuditKey;
				if (torlafenAuditKey != null && !torlafenAuditKey.IsPrivate)
				{
					removedCount++;
					MMManager.DeleteAuditKey(torlafenClass, torlafenAuditKey);
				}
			}
			if (removedCount > 0)
			{
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				// The class node's children are discarded and rebuilt from the model, so the tree
				// shows exactly the keys that remain.
				treeNode.Nodes.Clear();
				RebuildClassNodes(classRoot, torlafenClass);
				EndUpdate();
			}
			// The count is reported even when it is zero, so the user always gets feedback.
			TorlafenGui.ShowInfo(string.Format(Tr.Translate("{0} audit keys have been removed."), removedCount));
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmCreateAuditKey(TorlafenUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			// As with deletion, a group node is swapped for its parent class node before the cast.
			if (treeNode.Tag.Equals(AUDITKEYGROUP))
			{
				treeNode = treeNode.Parent;
			}
			TorlafenClass torlafenClass = (TorlafenClass)treeNode.Tag;
			TorlafenAuditKey torlafenAuditKey = MMManager.CreateAuditKey(torlafenClass);
			// In design light mode, new items are made public and visible.
			if (IsDesignLightMode)
			{
				torlafenAuditKey.Accessibility = TorlafenAccessibility.Public;
				torlafenAuditKey.Visibility = Visibility.Visible;
			}
			ms.ExpandManager.Changed = true;
			BeginUpdate();
			treeNode.Nodes.Clear();
			RebuildClassNodes(classRoot, torlafenClass);
			EndUpdate();
			// The tree was rebuilt, so the new key is located again by class and key name rather
			// than by a node reference.
			SelectAuditKey(treeNode, torlafenClass.Name, torlafenAuditKey.Name);
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmCopyPropsIntoClipboard(TorlafenUniEntry entry)
	{
		try
		{
			TreeNode classNode = GetClassNode(base.SelectedNode);
			// The names are joined with commas, and the second argument keeps the clipboard data
			// available after the application exits.
			Clipboard.SetDataObject(((TorlafenClass)classNode.Tag).GetGlobalPropertiesNames().ToCommaString(), true);
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateProperty(TorlafenUniEntry entry)
	{
		CreatePropertyImpl(entry, isCalculated: false);
	}

	private void CmCreateCalculatedProperty(TorlafenUniEntry entry)
	{
		CreatePropertyImpl(entry, isCalculated: true);
	}

	private void CreatePropertyImpl(TorlafenUniEntry entry, bool isCalculated)
	{
		try
		{
			TreeNode classNode = GetClassNode(base.SelectedNode);
			TorlafenClass torlafenClass = (TorlafenClass)classNode.Tag;
			using PropertyCreateDialog propertyCreateDialog = new PropertyCreateDialog(MMManager, torlafenClass, designManager, isCalculated);
			// If the dialog is cancelled, nothing is changed in the model or the tree.
			if (propertyCreateDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			TorlafenProperty property = propertyCreateDialog.Property;
			property.TechInfo.ChangeTechInfoAsCreated(false);
			if (property != null)
			{
				if (IsDesignLightMode)
				{
					property.Accessibility = TorlafenAccessibility.Public;
					property.Visibility = Visibility.Visible;
				}
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				classNode.Nodes.Clear();
				RebuildClassNodes(classRoot, torlafenClass);
				EndUpdate();
				// The new property is selected by name after the rebuild, in the calculated or
				// regular branch to match isCalculated.
				SelectProperty(classNode, torlafenClass.Name, property.Name, isCalculated);
			}
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmChangePropertyTechName(TorlafenUniEntry entry)
	{
		TorlafenClass torlafenClass = (TorlafenClass)base.SelectedNode.Parent.Parent.Tag;
		TorlafenProperty torlafenProperty = (TorlafenProperty)base.SelectedNode.Tag;
		TorlafenInputDlg inputDlg = new TorlafenInputDlg();
		inputDlg.Label = TorlafenCore.Tr.Translate("Property Technical Name");
		inputDlg.InputText = torlafenProperty.TechName;
		// The allowed length is 25 characters when instance translation is on for the class and
		// the property is translatable, and 30 otherwise.
		if (torlafenClass.EnableInstanceTranslation && torlafenProperty.IsTranslatable)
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
		// Input is trimmed and upper-cased before comparing, so an edit that only changes case or
		// spacing counts as no change.
		string techName = inputDlg.InputText.Trim().ToUpperInvariant();
		if (!(techName == torlafenProperty.TechName))
		{
			try
			{
				MMManager.ChangePropertyTechName(torlafenClass, torlafenProperty, techName);
				SetPropertyGridObject(base.SelectedNode);
				tree.Focus();
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(ex.Message);
			}
		}
	}

	private void CmFindReferencedClass(TorlafenUniEntry mi)
	{
		try
		{
			TorlafenProperty torlafenProperty = (TorlafenProperty)base.SelectedNode.Tag;
			string className = "";
			// With a single referenced type, the tree jumps straight to it. With several, the user
			// picks from a sorted list, and cancelling or picking nothing does nothing.
			if (torlafenProperty.TypeInfo.Count == 1)
			{
				className = torlafenProperty.TypeInfo[0];
			}
			else
			{
				TorlafenStrArray typeNames = new TorlafenStrArray(torlafenProperty.TypeInfo);
				typeNames.Sort();
				TorlafenObjectSelectDlg selectDlg = new TorlafenObjectSelectDlg();
				selectDlg.Items = typeNames;
				selectDlg.MultiSelect = false;
				selectDlg.ShowDialog(tree);
				selectDlg.Dispose();
				if (selectDlg.DialogResult != DialogResult.OK || selectDlg.SelectedIndices.Count == 0)
				{
					return;
				}
				className = typeNames[(int)selectDlg.SelectedIndices[0]];
			}
			SelectClass(classRoot, className);
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmCreateEnum(TorlafenUniEntry entry, EnumerationValuePropertyType type)
	{
		try
		{
			// The name is made unique from the "NewEnum" base through the manager.
			TorlafenEnum torlafenEnum = new TorlafenEnum(MMManager.GetEnumUniqueName("NewEnum"));
			torlafenEnum.EnumerationValuePropertyType = type;
			torlafenEnum.Changed = true;
			torlafenEnum.TechInfo.ChangeTechInfoAsCreated(false);
			MMManager.AddEnum(torlafenEnum);
			MMManager.Changed = true;
			if (IsDesignLightMode)
			{
				torlafenEnum.Accessibility = TorlafenAccessibility.Public;
				torlafenEnum.Visibility = Visibility.Visible;
			}
			BeginUpdate();
			CreateEnumNode(enumRoot, torlafenEnum, torlafenEnum);
			EndUpdate();
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateNewEnumItems(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenEnum torlafenEnum = (TorlafenEnum)base.SelectedNode.Tag;
			TorlafenStrArray newValues = new TorlafenStrArray();
			if (torlafenEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.IntegerValue)
			{
				// Integer enums get one new value automatically. The search starts at the item
				// count and skips values already used. For example, items "0","2" start the search
				// at 2, which is taken, so "3" is added. An empty enum gets "0".
				int nextValue = 0;
				if (torlafenEnum.Items != null && torlafenEnum.Items.Count > 0)
				{
					nextValue = torlafenEnum.Items.Count;
					while (torlafenEnum.Items.FindByNative(Convert.ToString(nextValue)) != null)
					{
						nextValue++;
					}
				}
				newValues.Set(Convert.ToString(nextValue));
			}
			else
			{
				string text = "";
				// String enums take free text from the user. A cancelled or blank entry returns
				// before any change.
				if (!TorlafenGui.ShowText(TorlafenCore.Tr.Translate("Enter new enum items"), ref text, true))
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
			for (int i = 0; i < newValues.Count; i++)
			{
				// Values that already exist as native values are skipped, and the change flags
				// below are set only if at least one item was added.
				if (torlafenEnum.Items.FindByNative(newValues[i]) == null)
				{
					added = true;
					TorlafenEnumItem torlafenEnumItem = new TorlafenEnumItem();
					torlafenEnumItem.NativeValue = newValues[i];
					torlafenEnum.Items.Add(torlafenEnumItem);
					CreateEnumItemNode(base.SelectedNode, torlafenEnumItem, torlafenEnumItem, torlafenEnum.EnumerationValuePropertyType);
				}
			}
			EndUpdate();
			if (added)
			{
				torlafenEnum.TechInfo.ChangeTechInfo();
				torlafenEnum.Changed = true;
				MMManager.EnumChanged = true;
				ms.ExpandManager.Changed = true;
			}
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmCreateStringEnum(TorlafenUniEntry entry)
	{
		CmCreateEnum(entry, EnumerationValuePropertyType.StringValue);
	}

	private void CmCreateIntegerEnum(TorlafenUniEntry entry)
	{
		CmCreateEnum(entry, EnumerationValuePropertyType.IntegerValue);
	}

	private void CmCreateApiCulture(TorlafenUniEntry entry)
	{
		try
		{
			int index = 1;
			bool found = false;
			// This finds the first unused "ApiCulture_N" name. After each match the scan restarts
			// with the next index. For example, with _1 and _2 present the loop ends at 3. An
			// empty list gives ApiCulture_1.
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
			TorlafenApiCulture torlafenApiCulture = new TorlafenApiCulture("ApiCulture_" + index);
			torlafenApiCulture.TechInfo.ChangeTechInfoAsCreated(false);
			MS.MultiCultureManager.ApiCultures.Add(torlafenApiCulture);
			BeginUpdate();
			CreateApiCultureNode(apiCulRoot, torlafenApiCulture, torlafenApiCulture);
			EndUpdate();
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmCreateMMCulture(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenMMCulture torlafenMMCulture = new TorlafenMMCulture();
			MS.MultiCultureManager.MMCultures.Add(torlafenMMCulture);
			BeginUpdate();
			CreateMMCultureNode(mmCulRoot, torlafenMMCulture, torlafenMMCulture);
			EndUpdate();
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmActivateInstanceTranslation(TorlafenUniEntry entry)
	{
		try
		{
			// Class columns are checked before the flag is set, so an exception from the check
			// leaves translation off.
			MMManager.CheckAllClassColumns(ms, true);
			(base.SelectedNode.Tag as TorlafenMMCulture).IsInstTrans = true;
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmUseAsConfigurationCulture(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenMMCulture torlafenMMCulture = base.SelectedNode.Tag as TorlafenMMCulture;
			ms.MultiCultureManager.DefaultCulture.ConfigCulture = torlafenMMCulture.BaseCulture;
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmUseDefaultConfigurationCulture(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenMMCulture torlafenMMCulture = base.SelectedNode.Tag as TorlafenMMCulture;
			// The configuration culture is reset to a fixed value. If that value differs from the
			// base culture, the culture with that value gets instance translation turned on.
			torlafenMMCulture.ConfigCulture = 1033;
			if (torlafenMMCulture.BaseCulture != torlafenMMCulture.ConfigCulture)
			{
				TorlafenMMCulture torlafenMMCulture2 = ms.MultiCultureManager.MMCultures.Find(torlafenMMCulture.ConfigCulture);
				if (torlafenMMCulture2 != null)
				{
					torlafenMMCulture2.IsInstTrans = true;
				}
			}
			SetPropertyGridObject(base.SelectedNode);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmDeactivateInstanceTranslation(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenMMCulture torlafenMMCulture = base.SelectedNode.Tag as TorlafenMMCulture;
			// Translation is turned off only after the user confirms the warning.
			if (TorlafenGui.ShowWarningYesNo(TorlafenCore.Tr.Translate("Are you sure that you want to deactivate the support for data translation? All translated values will be removed.")))
			{
				torlafenMMCulture.IsInstTrans = false;
				MMManager.Changed = true;
				ms.ExpandManager.Changed = true;
				SetPropertyGridObject(base.SelectedNode);
			}
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmSetCurrentCulture(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenMMCulture torlafenMMCulture = (TorlafenMMCulture)base.SelectedNode.Tag;
			// Both the model culture and the data culture are switched before the explorers are
			// rescanned, so they show the new culture.
			MS.SetMMCulture(torlafenMMCulture.BaseCulture);
			MS.SetDataCulture(torlafenMMCulture.BaseCulture);
			designManager.RescanDesignExplorers();
			base.SelectedNode.EnsureVisible();
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowInfo(ex.Message);
		}
	}

	private void CmCreateDBView(TorlafenUniEntry entry)
	{
		try
		{
			TreeNode treeNode = base.SelectedNode;
			TorlafenDbView torlafenDbView = new TorlafenDbView();
			torlafenDbView.Name = dbExtManager.Views.GetUniqueName("View");
			torlafenDbView.TechInfo.ChangeTechInfoAsCreated(false);
			// A view created on a group node takes the group's text as its group.
			if (treeNode.Tag.Equals(DBVIEW_GROUP))
			{
				torlafenDbView.Group = treeNode.Text;
			}
			if (IsDesignLightMode)
			{
				torlafenDbView.Accessibility = TorlafenAccessibility.Public;
				torlafenDbView.Visibility = Visibility.Visible;
			}
			dbExtManager.Views.Add(torlafenDbView);
			MMManager.Changed = true;
			ms.ExpandManager.Changed = true;
			BeginUpdate();
			CreateDBViewNode(treeNode, torlafenDbView, torlafenDbView);
			EndUpdate();
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmRecreateDbViews(TorlafenUniEntry entry)
	{
		try
		{
			dbExtManager.SaveIntoDatabase();
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmMergeFromFile(TorlafenUniEntry entry)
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
			// The file is read into a separate model source before the confirmation. A file that
			// fails to parse therefore aborts before the current model is touched.
			TorlafenModelSource torlafenModelSource = new TorlafenModelSource(generateName: true);
			new TorlafenMetaModel(torlafenModelSource).ReadXml(openFileDialog.FileName);
			if (!TorlafenGui.ShowWarningYesNo(TorlafenCore.Tr.Translate("Are you sure that you want to merge the classes?")))
			{
				return;
			}
			// Design mode merges directly. Otherwise the file is merged as configuration, with
			// control data fully cleared.
			if (IsDesignMode)
			{
				MMManager.MergeMetaModel(torlafenModelSource);
			}
			else
			{
				new TorlafenMMDesignManager(MS).MergeConfigClassModel(torlafenModelSource, fullClearControlData: true, null, false);
			}
			RescanTree(null);
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmReadFromFile(TorlafenUniEntry entry)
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
			TorlafenModelSource torlafenModelSource = new TorlafenModelSource(generateName: true);
			new TorlafenMetaModel(torlafenModelSource).ReadXml(openFileDialog.FileName);
			if (!TorlafenGui.ShowWarningYesNo(TorlafenCore.Tr.Translate("Are you sure that you want to substitute the classes?")))
			{
				return;
			}
			if (IsDesignMode)
			{
				MMManager.SubstituteMetaModel(torlafenModelSource, fullClearControlData: true);
			}
			else
			{
				// Outside design mode, replacement removes the existing configuration first and
				// then merges the file's model.
				TorlafenMMDesignManager mmDesignManager = new TorlafenMMDesignManager(MS);
				MMManager.RemoveConfiguration(torlafenModelSource);
				mmDesignManager.MergeConfigClassModel(torlafenModelSource, fullClearControlData: true, null, false);
			}
			RescanTree(null);
			ms.ExpandManager.Changed = true;
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowWarning(ex.Message);
		}
	}

	private void CmSaveChangesByDate(TorlafenUniEntry entry)
	{
		DateTime today = DateTime.Today;
		string text = today.ToShortDateString();
		if (!TorlafenGui.ShowText(TorlafenCore.Tr.Translate("Enter Date"), ref text, true))
		{
			return;
		}
		try
		{
			// The date is parsed with the current culture, the same one used to format the default
			// text.
			today = DateTime.Parse(text);
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
			return;
		}
		TorlafenMetaModelInfo torlafenMetaModelInfo = new TorlafenMetaModelInfo(TorlafenMetaModelInfo.Types.ClassModel);
		torlafenMetaModelInfo.Filter = new IxviDexInfoFilter();
		torlafenMetaModelInfo.Filter.UpdatedAfter = today;
		torlafenMetaModelInfo.ContainsClassModel = true;
		TorlafenMetaModel metaModel = TorlafenMMDesignManager.GetFilteredMetaModel(MS, torlafenMetaModelInfo, true);
		// No file is offered when the filtered model has neither classes nor enums updated after
		// the date.
		if (metaModel.ModelSource.Classes.Count == 0 && metaModel.ModelSource.EnumManager.Enums.Count == 0)
		{
			TorlafenGui.ShowInfo(TorlafenCore.Tr.Translate("No changes have been found."));
			return;
		}
		// The date goes into the suggested file name with two-digit day and month. For example,
		// day 5 and month 3 give "05_03_" followed by the year.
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
			metaModel.WriteXml(saveFileDialog.FileName, torlafenMetaModelInfo);
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmShowPropertyUsage(TorlafenUniEntry entry)
	{
		TorlafenProperty torlafenProperty = (TorlafenProperty)base.SelectedNode.Tag;
		TorlafenClass torlafenClass = (TorlafenClass)base.SelectedNode.Parent.Parent.Tag;
		try
		{
			using ClassPropertyUsageDlg classPropertyUsageDlg = new ClassPropertyUsageDlg(ms, torlafenClass.Name, torlafenProperty);
			classPropertyUsageDlg.ShowDialog();
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void CmShowPropGroupUsage(TorlafenUniEntry entry)
	{
		try
		{
			if (base.SelectedNode == null)
			{
				return;
			}
			if (base.SelectedNode.Tag is TorlafenPropertyGroup propertyGroup)
			{
				List<IDefAttributes> usageObjects = new List<IDefAttributes>();
				usageObjects.Add((IDefAttributes)propertyGroup);
				tree.ShowObjectsUsage(usageObjects);
			}
		}
		catch (Exception ex)
		{
			// Failures here are only logged; no message is shown to the user.
			LogHelper.WriteDebug(LogSubjects.EXCEPTION, ex.Message, ex, stw: false);
		}
	}

	private void CmCheckSolution(TorlafenUniEntry entry)
	{
		TorlafenMMAnalyzer torlafenMMAnalyzer = new TorlafenMMAnalyzer(ms);
		torlafenMMAnalyzer.FullCheck();
		TorlafenAnalyzerViewer analyzerViewer = new TorlafenAnalyzerViewer();
		analyzerViewer.AnalyzerEvent += OnShowAnalyzerError;
		analyzerViewer.Show();
		analyzerViewer.RootError = torlafenMMAnalyzer.Root;
	}

	private void CmCheckTableIndices(TorlafenUniEntry entry)
	{
		try
		{
			TorlafenDataSet dataSet = new TorlafenDataSet();
			dataSet.AddColumn("Class", TorlafenValueType.String, false);
			dataSet.AddColumn("IntegrityClass", TorlafenValueType.String, false);
			dataSet.AddColumn("IntegrityProps", TorlafenValueType.String, false);
			dataSet.Info = new TorlafenDataSetInfo();
			dataSet.Info.CreateColInfo("Class", dataSet.GetColIndex("Class"));
			dataSet.Info.CreateColInfo("Integrity Class", dataSet.GetColIndex("IntegrityClass"));
			dataSet.Info.CreateColInfo("Integrity Properties", dataSet.GetColIndex("IntegrityProps"));
			// For each integrity reference of each class, a report row is added when no key of the
			// class has exactly the same property list.
			foreach (TorlafenClass current in MS.Classes)
			{
				foreach (IntegrityInfo integrityInfo in current.GetFullIntegrityInfo())
				{
					TorlafenStrArray propNames = new TorlafenStrArray(integrityInfo.PropNames);
					bool keyFound = false;
					foreach (TorlafenClassKey torlafenClassKey in current.Keys)
					{
						// Key properties are stored as a dot-separated path and split on '.'
						// before being compared to the integrity property names.
						if (new TorlafenStrArray(torlafenClassKey.Properties, '.').Equals(propNames))
						{
							keyFound = true;
							break;
						}
					}
					if (!keyFound)
					{
						TorlafenDataSetRow torlafenDataSetRow = dataSet.AddEmptyRow();
						torlafenDataSetRow.Values[dataSet.GetColIndex("Class")].Set(current.Name);
						torlafenDataSetRow.Values[dataSet.GetColIndex("IntegrityClass")].Set(integrityInfo.ClassName);
						torlafenDataSetRow.Values[dataSet.GetColIndex("IntegrityProps")].Set(integrityInfo.PropNames.ToCommaString());
					}
				}
			}
			// When every integrity reference has a matching key, no save dialog is shown.
			if (dataSet.Count == 0)
			{
				TorlafenGui.ShowInfo("No missing indices found");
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
				new TorlafenDataSetExcelWriter(MS, new PORenderSettings
				{
					ExportType = TorlafenExportType.Excel
				}).WriteXls(saveFileDialog.FileName, dataSet);
				TorlafenGui.ShowInfo("Missing Indices have been found base on Integrity Information. Report has been generated.");
			}
		}
		catch (Exception ex)
		{
			TorlafenGui.ShowError(ex.Message);
		}
	}

	private void OnShowAnalyzerError(object sender, TorlafenAnalyzerEventArgs e)
	{
		// Only class and property errors can be navigated to. In the error source, part 0 is the
		// class name and part 1 is the property name.
		if (e.Error.Category != TorlafenMMErrorCategory.Class && e.Error.Category != TorlafenMMErrorCategory.Property)
		{
			return;
		}
		TorlafenStrArray sourcePath = new TorlafenStrArray();
		sourcePath.Set(e.Error.Source, '.');
		switch (e.Error.Type)
		{
		default:
			return;
		case TorlafenMMErrorType.InvalidAttribute:
		case TorlafenMMErrorType.MissingAttribute:
		{
			// Attribute errors open the class, then its member tab, and select the named attribute
			// if it is found.
			if (SelectClass(Nodes[0], sourcePath[0]) == null)
			{
				return;
			}
			propGrid.SelectMemberTab();
			TorlafenMemberDescriptor memberDescriptor = propGrid.FindMember(e.Error.Attr);
			if (memberDescriptor != null)
			{
				propGrid.SelectItem(memberDescriptor);
			}
			break;
		}
		case TorlafenMMErrorType.InvalidMethod:
		{
			TreeNode node;
			if (e.Error.Category == TorlafenMMErrorCategory.Class)
			{
				node = SelectClass(Nodes[0], sourcePath[0]);
			}
			else if (e.Error.Category == TorlafenMMErrorCategory.Property)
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
			TorlafenMethodDescriptor methodDescriptor = propGrid.FindMethod(e.Error.Attr);
			if (methodDescriptor != null)
			{
				propGrid.SelectItem(methodDescriptor);
			}
			break;
		}
		case TorlafenMMErrorType.InvalidPropertyAttribute:
		case TorlafenMMErrorType.MissingPropertyAttribute:
		{
			// Property attribute errors are followed only when they belong to the property
			// category.
			if (e.Error.Category != TorlafenMMErrorCategory.Property)
			{
				break;
			}
			TreeNode node = SelectProperty(Nodes[0], sourcePath[0], sourcePath[1], isCalculated: false);
			if (node != null)
			{
				propGrid.SelectMemberTab();
				TorlafenMemberDescriptor memberDescriptor2 = propGrid.FindMember(e.Error.Attr);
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
