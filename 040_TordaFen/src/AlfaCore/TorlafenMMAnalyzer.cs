/*
 * Checks a model for problems in its class definitions and finds where chosen metamodel objects
 * are referenced, so those references can then be renamed or cleared in place. The class checks
 * add warning and error nodes under root, and CreateReportAsDataSet turns that tree into a
 * dataset. A usage scan starts with InitializeUsageDS and adds one grid column per target through
 * AddUsageObject. The GetUsageBy methods then walk every definition and call CheckObjectUsage,
 * which marks an x in one row per using path. Each marked cell keeps an AlfaMMObjectUsageInfo tag,
 * which RenameObjectReference and DeleteObjectReference use to rewrite the referencing member by
 * reflection.
 */
#define FRAMEWORK4
using System;
using System.Collections.Generic;
using System.Reflection;
using QuanoLix;
using QuanoLix.Utilities;
using System.Collections;
using MibeNor;
using AlfaCore.Events;
using AlfaCore.DataWorkbench;
using System.Linq;

namespace AlfaCore
{
	/// <summary>
	/// Every method shares the fields of this class. Root grows across checks and nothing here
	/// clears it. usageDS, usageObjs and the selected class are replaced at the start of each scan,
	/// so a new scan on the same instance replaces the grid that UsageDataSet returns.
	/// </summary>
	[Serializable]
	public class AlfaMMAnalyzer
	{
		/// <summary>
		/// Joins a type with a name, e.g. "Report" + DEL + "Sales" gives "Report - Sales". This
		/// exact form is both the key in usageObjs and the column name in usageDS, so
		/// CheckObjectUsage must build its keys the same way to find a target.
		/// </summary>
		public const string DEL = " - ";
		/// <summary>
		/// Joins the steps of a using path shown in the Path column, e.g. "Workspace - W1" + NEXT +
		/// "Sub Entry - R1" gives "Workspace - W1 =&gt; Sub Entry - R1".
		/// </summary>
		public const string NEXT = " => ";

		/// <summary>
		/// Model source read by every check and scan. It also supplies the report, user, guide page
		/// and solution managers queried further down.
		/// </summary>
		AlfaModelSource ms;
		/// <summary>
		/// View manager taken once from the model source in the constructor. Object view and view
		/// scans use it to resolve workspaces and presentation definitions by name.
		/// </summary>
		AlfaViewManager vm;
		/// <summary>
		/// Top of the error tree. Each ClassesCheck call appends a group node to it, and FullCheck
		/// sets its summary message.
		/// </summary>
		AlfaMMError root;
		/// <summary>
		/// Class filter used by IsMatchedByClassName; null lets every definition pass. Only
		/// InitializeUsageDS sets it, together with the two strings below.
		/// </summary>
		AlfaClass selectedClass;
		/// <summary>
		/// Stereotype parsed out of the class name given to a scan. It stays empty when no name was
		/// given or the name has no stereotype part.
		/// </summary>
		string selectedStereotype = "";
		string selectedFullClassName = ""; // in case we need the stereotype
		// field used to optimize the access to the correct usage structure
		Hashtable usageObjs;
		/// <summary>
		/// Grid of the latest scan. Column 0 is Path, followed by one column per target added by
		/// AddUsageObject, with one row per using location. It stays null until the first scan or a
		/// call to the setter.
		/// </summary>
		AlfaDataSet usageDS;

		/// <summary>
		/// Reports are read from the database once here, before any scan, so every later scan that
		/// walks or queries ms.ReportManager works on its runtime contents.
		/// </summary>
		public AlfaMMAnalyzer(AlfaModelSource aModelSource)
		{
			ms = aModelSource;
			vm = ms.ViewManager;
			root = new AlfaMMError();
			aModelSource.ReportManager.ReadFromDatabaseForRuntime();
		}

		// A dataset containing the results of the scan of the specific class properties/object usage
		public AlfaDataSet UsageDataSet
		{
			get
			{
				return usageDS;
			}
			// Replacing the dataset makes CheckObjectUsage write into the new one. usageObjs still
			// holds the targets of the last InitializeUsageDS, though, so only a dataset whose
			// column names match those keys gets marks.
			set
			{
				usageDS = value;
			}
		}

		public AlfaMMError Root
		{
			get
			{
				return root;
			}
		}

		// Performs integrity check
		public int FullCheck()
		{
			// Class checks run first. The count is read from root afterwards, so it covers
			// whatever root holds, including groups added by earlier calls.
			ClassesCheck();
			DatabaseCheck();
			int errorsCount = root.GetErrorsCount();
			// Zero findings set the plain message; otherwise the count is built into the text,
			// e.g. 3 gives "Rescan has detected 3 errors!".
			if (errorsCount == 0)
				root.Message = "No errors found";
			else
				root.Message = "Rescan has detected " + errorsCount.ToString() + " errors!";
			return errorsCount;
		}

		/// <summary>
		/// Performs classes integrity check
		/// </summary>
		public int ClassesCheck()
		{
			// Collects the per-class nodes under one group node, which is attached to root only if
			// some class produced a node.
			AlfaMMError classesNode = new AlfaMMError();
			classesNode.Message = "Class Model Warnings & Errors";
			classesNode.Category = AlfaMMErrorCategory.GroupCaption;

			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass cl = ms.Classes[i];

				if (cl.Name.StartsWith("Cntx")) // do not scan generated classes
					continue;
				// CheckClassPoperties returns null for a class without findings, so clean classes
				// add nothing to the group.
				AlfaMMError classNode = CheckClassPoperties(cl);
				if (classNode != null)
					classesNode.AddChild(classNode);
			}

			if (classesNode.ChildrenCount() != 0)
				root.AddChild(classesNode);

			// Returns root's total rather than the findings of this pass alone, so a second call
			// also counts the nodes added by the first.
			return root.GetErrorsCount();
		}
		
		public int DatabaseCheck()
		{
			return root.GetErrorsCount();
		}
		
		/// <summary>
		/// Performs class properties integrity check
		/// </summary>
		protected AlfaMMError CheckClassPoperties(AlfaClass aClass)
		{
			// Builds one caption node for the class and hangs one child under it per finding. Only
			// reference properties are examined; every other property is skipped.
			AlfaMMError classNode = new AlfaMMError();
			classNode.Message = aClass.Name;
			classNode.Category = AlfaMMErrorCategory.ClassCaption;
			for (int i = 0; i < aClass.Properties.Count; i++)
			{
				AlfaProperty prop = aClass.Properties[i];
		    	if (prop.IsReference())
				{
					// A reference property with an empty TypeInfo gets a warning, and the loop
					// below then has nothing to check.
					if (prop.TypeInfo.Count == 0)
					{
						AlfaMMError propNode = new AlfaMMError(
							AlfaMMErrorCategory.ClassProperty, AlfaMMErrorType.ClassNotFound,
							AlfaMMErrorMsgType.Warning);
						propNode.Message = String.Format(Tr.Translate("The Type Info attribute is not defined for the property {0}."), prop.Name);
						propNode.Source = aClass.Name + "." + prop.Name;
						propNode.Attr = "TypeInfo";
						classNode.AddChild(propNode);
					}	
					for (int k = 0; k < prop.TypeInfo.Count; k++)
					{
						// Each listed class name is looked up on its own, giving one warning per
						// name not found. E.g. TypeInfo [Order, Missing] with only Order defined
						// yields a single warning naming Missing.
						if (ms.FindClassByName(prop.TypeInfo[k]) == null)
						{
							AlfaMMError propNode = new AlfaMMError(
								AlfaMMErrorCategory.ClassProperty, AlfaMMErrorType.ClassNotFound,
								AlfaMMErrorMsgType.Warning);
							propNode.Message = String.Format(Tr.Translate("The TypeInfo attribute specified for the property {0} references the class {1} which does not exist."), prop.Name, prop.TypeInfo[k]);
							propNode.Source = aClass.Name + "," + prop.Name;
							propNode.Attr = "TypeInfo";

							classNode.AddChild(propNode);
						}
					}

					// Back references are validated only when a name is set. With an empty
					// TypeInfo, a warning says validation is impossible and the collection below
					// stays empty, so no error follows.
					if (prop.BackReference != "")
					{
						if (prop.TypeInfo.Count == 0)
						{
							AlfaMMError propNode = new AlfaMMError(
								AlfaMMErrorCategory.ClassProperty, AlfaMMErrorType.ClassNotFound,
								AlfaMMErrorMsgType.Warning);
							propNode.Message = String.Format(
								Tr.Translate("Property {0}: validation of back reference {1} is not possible because the Type Info attribute is undefined."), prop.Name, prop.BackReference);
							propNode.Source = aClass.Name + "," + prop.Name;
							propNode.Attr = "BackReference";
							classNode.AddChild(propNode);
						}

						// Gathers the target classes that lack the back reference property.
						// Targets that cannot be found are skipped here because they already
						// received a warning above.
						AlfaStrArray classesWithoutBackReference = new AlfaStrArray();

						for (int k = 0; k < prop.TypeInfo.Count; k++)
						{
							AlfaClass cl = ms.FindClassByName(prop.TypeInfo[k]);
							if (cl == null)
								continue;
							if (cl.GetProperty(prop.BackReference) == null)
								classesWithoutBackReference.Add(cl.Name);
						}

						// All offending classes go into one Error-level node, their names joined
						// by ToCommaString, instead of one node per class.
						if (classesWithoutBackReference.Count > 0)
						{
							AlfaMMError propNode = new AlfaMMError(
								AlfaMMErrorCategory.ClassProperty, AlfaMMErrorType.PropertyNotFound,
								AlfaMMErrorMsgType.Error);
							propNode.Message = String.Format(
								Tr.Translate("Property {0}, back reference property {1}. Classes {2} do not have property {1}."),
								prop.Name, prop.BackReference, classesWithoutBackReference.ToCommaString());
							propNode.Source = aClass.Name + "," + prop.Name;
							propNode.Attr = "BackReference";
							classNode.AddChild(propNode);
						}
					}

				}

			}

			// Returning null instead of an empty node lets ClassesCheck leave clean classes out of
			// the tree.
			if (classNode.ChildrenCount() != 0)
				return classNode;

			return null;

		}

		bool IsMatchedByClassName(string objFullClassName)
		{
			// When no class is selected, or the definition has no class name, everything matches.
			// Scans started without a class filter therefore inspect every definition.
			if (selectedClass==null || String.IsNullOrWhiteSpace(objFullClassName))
				return true;
			string stereotype="";
			// Splits the definition's full name into class name and stereotype with the same
			// parser InitializeUsageDS uses, so both sides are compared in the same form.
			string objClassName = AlfaClass.ParseClassName(objFullClassName, ref stereotype);
			// it's a different class
			if (!objClassName.Equals(selectedClass.Name))
				return false;
			// no settings for selected stereotype, and therefore for the generic case (w/o stereotype)
			if (!String.IsNullOrWhiteSpace(selectedStereotype) && String.IsNullOrWhiteSpace(stereotype))
				return true;
			// we have selected a stereotype - return it if it's the one
			if (!String.IsNullOrWhiteSpace(selectedStereotype) && !stereotype.Equals(selectedStereotype))
				return false;

			// Trace with selected stereotype S1: a definition with no stereotype matches, one with
			// S1 matches, and one with S2 does not. With no stereotype selected, any stereotype of
			// the same class matches.
			return true;
		}


		// Metaobjects that represent simple values (integers etc.) are not supported
		public AlfaDataSet GetObjectUsage(IDefAttributes obj)
		{
			// Passes an empty class name, so the scan has no class filter and the view scheme pass
			// at the end of GetObjectsUsage does not run.
			List<IDefAttributes> objs = new List<IDefAttributes>();
			objs.Add(obj);
			return GetObjectsUsage("", objs);
		}

		// this method scans a class property for usage across model objects having the property in scope
		public AlfaDataSet GetPropertyUsage(string aClassName, AlfaProperty aProperty)
		{
			// we need to call it to set the attributes needed by CheckObjectUsage
			InitializeUsageDS(String.Empty);

			// The grid is reset without a class filter and gets a single target column keyed
			// "Class Property - <name>". Every check below uses that same type and name, so all
			// marks land in that one column.
			string propName = aProperty.Name;

			// add the property as usage target 
			AddUsageObject(propName, "Class Property");

            AlfaViewManager vm = ms.ViewManager;

			// editors
			foreach (AlfaViewDef itmCustomEditor in vm.CustomEditors.Cast<AlfaViewDef>().Where(vd => aClassName == vd.ClassName))
			{
				// Each custom editor control of the class that is bound to the property becomes
				// one usage, with the control name as member. Its path reads "<editor def type> -
				// <editor> => <control>".
				foreach (string itmControlName in itmCustomEditor.TraverseControlDefs().Where(ctrl => propName == ctrl.PropertyName).Select(ctrl => ctrl.Name))
					CheckObjectUsage("Class Property", propName, itmCustomEditor, itmControlName);
			}

			// OVs
			foreach (AlfaObjectViewDef itmOV in vm.ObjectViews.Cast<AlfaObjectViewDef>().Where(ovd => aClassName == ovd.ClassName))
			{
				var ovProfile = itmOV.GetProfileDef();
				// Object views without a profile definition cannot use the property and are
				// skipped.
				if (ovProfile == null)
					continue;
				foreach (var entry in ovProfile.Entries)
				{
					// A property may sit directly in the profile or inside a group. After the
					// first hit the loop breaks, so each object view is checked once, however many
					// entries name the property.
					if (entry is ProfilePropertyDef pd)
					{
						if (propName != pd.PropName)
							continue;

						CheckObjectUsage("Class Property", propName, itmOV, string.Empty);
						break;
					}
					else if (entry is ProfileGroupDef gd)
					{
						if (gd.Entries.OfType<ProfilePropertyDef>().Any(pd => propName == pd.PropName))
						{
							CheckObjectUsage("Class Property", propName, itmOV, string.Empty);
							break;
						}
					}
				}
			}

			// Reports
			foreach (AlfaReport report in ms.ReportManager.Reports)
			{
				AlfaReportClassPropertiesUsageInfo info = report.ClassPropertiesUsageInfo;
				// Reports and database views count only when their usage info has content and
				// reports the class property as used. Both are marked with an empty member.
				if (info.HasContent() && info.IsPropertyUsed(aClassName, propName))
					CheckObjectUsage("Class Property", propName, report, string.Empty);
			}

			//Db Views
			foreach (AlfaDbView dbView in ms.DbExtensionManager.Views)
			{
				AlfaReportClassPropertiesUsageInfo info = dbView.ClassPropertiesUsageInfo;
				if (info.HasContent() && info.IsPropertyUsed(aClassName, propName))
					CheckObjectUsage("Class Property", propName, dbView, string.Empty);
			}


			return usageDS;
		}

		private void InitializeUsageDS(string aClassName)
		{
			// Clears the previous selection first, so a call with an empty name leaves no class
			// filter.
			selectedClass = null;
			selectedStereotype = "";
			selectedFullClassName = "";

			if (!String.IsNullOrWhiteSpace(aClassName))
			{
				selectedFullClassName = aClassName;
				// The stereotype is written into selectedStereotype through the ref argument. If
				// no class has the parsed name, selectedClass stays null and IsMatchedByClassName
				// accepts everything, while selectedFullClassName is still set.
				aClassName = AlfaClass.ParseClassName(aClassName, ref selectedStereotype);
				selectedClass = ms.FindClassByName(aClassName);
			}

			// Each scan gets a fresh dataset. Path is the first column, with a grey header and
			// left alignment; no columns are frozen and row numbers are shown.
			usageDS = new AlfaDataSet();
			usageDS.AddColumn("Path", AlfaValueType.String, true);
			usageDS.Info = new AlfaDataSetInfo();
			usageDS.Info.CreateColInfo(Tr.Translate("Using Path"), usageDS.GetColIndex("Path")).BgColor = System.Drawing.Color.Gainsboro;
			usageDS.Info.GetColInfo(usageDS.GetColIndex("Path")).Alignment = HorizontalAlignment.Left;
			usageDS.Info.FixedColCount = 0;
			usageDS.Info.ShowRowNumbers = true;

			// Target keys are reset together with the grid, which keeps every key in usageObjs
			// also a column name in usageDS.
			usageObjs = new Hashtable();
		}

		private void AddUsageObject(string anObjName, string anObjType)
		{
			// The key has the form "<type> - <name>", e.g. "Report - Sales". Hashtable.Add throws
			// an ArgumentException on a duplicate key, so adding the same object twice in one scan
			// raises that exception.
			string anObjRef = anObjType + DEL + anObjName;
			usageObjs.Add(anObjRef, anObjName);

			usageDS.AddColumn(anObjRef, AlfaValueType.String, true);
			// The new column is always last, so its index is the column count minus one.
			int checkColIndex = usageDS.Columns.Count - 1;
			AlfaDataSetColInfo colInfo = usageDS.Info.CreateColInfo(anObjRef, checkColIndex);

			// need to change the column header for object view - first letter cannot start with "O"; rescan assuem Ov -> ov 
			if (anObjType == AlfaDefType.ObjectView.ToString())
			{
				// Only the displayed header changes to "ContentArea - <name>". The key and the
				// column name keep the object view type, and that is what CheckObjectUsage looks
				// up.
				anObjRef = "ContentArea" + DEL + anObjName;
				colInfo.ShowName = anObjRef;
			}
		}

		public AlfaDataSet GetObjectsUsage(string aClassName, List<IDefAttributes> objects)
		{
			// Resets the grid and the selection. A non-empty class name limits most definition
			// scans through IsMatchedByClassName and turns on the view scheme pass at the end.
			InitializeUsageDS(aClassName);

			// Add the objects as columns
			for (int i = 0; i < objects.Count; i++)
			{
				string aDefType = DefTypes.GetDefType(objects[i]);

				// Objects whose type DefTypes cannot name get no column, so nothing is ever marked
				// for them.
				if (aDefType == "")
					continue;

				AddUsageObject(objects[i].Name, aDefType);
			}

			// Now scan the metamodel obejcts for use of those objects
			AlfaMetaModel metamodel = new AlfaMetaModel(ms);
			// Every definition of the model comes in one flat list. Each is visited once and
			// dispatched on its type name; types not listed in the switch are not scanned.
			List<IDefAttributes> metamodelItems = metamodel.GetAllObjectsInSingleArray();
			for (int i = 0; i < metamodelItems.Count; i++)
			{
				IDefAttributes metamodelItem = metamodelItems[i];
				string metamodelItemType = DefTypes.GetDefType(metamodelItem);
				try
				{
					switch (metamodelItemType)
					{
						case "AppBookMark":
						{
							AppBookMark bm = (AppBookMark)metamodelItem;
							GetUsageByAppBookMark(bm);
							break;
						}
						case "ADIFScheme":
						{
							ADIF_Scheme scheme = (ADIF_Scheme)metamodelItem;
							GetUsageByADIF_Scheme(scheme);
							break;
						}
						case "EventTemplate":
						{
							AEMF_EventTemplate templ = (AEMF_EventTemplate)metamodelItem;
							GetUsageByAEMF_Event(templ);
							break;
						}
						case "BusinessFunction":
						{
							AlfaBFunction bFun = (AlfaBFunction)metamodelItem;
							GetUsageByBusinessFunction(bFun);
							break;
						}
						case "Class":
						{
							AlfaClass classDef = (AlfaClass)metamodelItem;
							GetUsageByClassGenericOperation(classDef);
							break;
						}
						case "ClassSettings":
						{
							AlfaClassSettings cs = (AlfaClassSettings)metamodelItem;
							GetUsageByClassSettings(cs);
							break;
						}
						case "CustomEditor":
						{
							AlfaViewDef aDef = (AlfaViewDef)metamodelItem;
							GetUsageByCustomEditor(aDef);
							break;
						}
						case "InstanceEditor":
						{
							AlfaViewDef aDef = (AlfaViewDef)metamodelItem;
							GetUsageByEditor(aDef);
							break;
						}
						case "ObjectView":
						{
							AlfaObjectViewDef aDef = (AlfaObjectViewDef)metamodelItem;
							GetUsageByObjectView(aDef);
							break;
						}
						case "PresentationObject":
						{
							AlfaPresentationDef aDef = (AlfaPresentationDef)metamodelItem;
							GetUsageByPresentationObject(aDef, null, "");
							break;
						}
						case "Publication":
						{
							AlfaPublicationDef aDef = (AlfaPublicationDef)metamodelItem;
							GetUsageByPublication(aDef);
							break;
						}
						case "Report":
						{
							AlfaReport aDef = (AlfaReport)metamodelItem;
							GetUsageByReport(aDef);
							break;
						}
						case "Selector":
						{
							AlfaSelectorDef aDef = (AlfaSelectorDef)metamodelItem;
							GetUsageBySelector(aDef);
							break;
						}
						case "View":
						{
							AlfaViewDef aDef = (AlfaViewDef)metamodelItem;
							GetUsageByView(aDef, metamodelItem, "");
							break;
						}
						case "ViewScheme":
						{
							AlfaViewScheme aDef = (AlfaViewScheme)metamodelItem;
							GetUsageByViewScheme(aDef, "");
							break;
						}
						case "Workspace":
						{
							AlfaWorkSpaceDef aDef = (AlfaWorkSpaceDef)metamodelItem;
							GetUsageByWorkspace(aDef, "");
							break;
						}
						case "Wizard":
						{
							AlfaWizardDef aDef = (AlfaWizardDef)metamodelItem;
							GetUsageByWizard(aDef);
							break;
						}
						case "WorkflowTemplate":
						{
							AlfaWorkflowTemplate aDef = (AlfaWorkflowTemplate)metamodelItem;
							GetUsageByWorkflow(aDef);
							break;
						}
						case "DiagramDefinition":
						{
							AlfaDiagramDescription aDef = (AlfaDiagramDescription)metamodelItem;
							GetUsageByDiagramDefinition(aDef, null, "");
							break;
						}
						case "DataWorkbench":
						{
							DataWorkbenchDef dataWorkbench = (DataWorkbenchDef)metamodelItem;
							GetUsageByDataWorkbench(dataWorkbench);
							break;
						}
						case "DataWorkbenchReportGroup":
						{
							DataWorkbenchReportGroupDef dataWorkbenchReportGroup = (DataWorkbenchReportGroupDef)metamodelItem;
							GetUsageByDataWorkbenchReportGroup(dataWorkbenchReportGroup);
							break;
						}

						case AlfaDefType.Condition:
							GetUsageByCondition(metamodelItem as AlfaConditionDef);
							break;

					}
				}
				catch (Exception ex)
				{
					// A failure in one definition is logged and the loop moves on, so one broken
					// definition does not stop the scan. Any marks it made before failing stay in
					// the grid.
					LogHelper.WriteError(LogSubjects.Model, nameof(GetObjectsUsage), ex);
				}
			}
			// Splash screens and guide page projects are not in the flat list, so they are scanned
			// separately, once per call.
			GetUsageBySplashScreens();

			GetUsageByGuidePages();

			for (int i = 0; i < objects.Count; i++)
			{
				IDefAttributes anObj = objects[i];
				string anObjDefType = "";
				// A DefAttributesInfo carries its type directly; other objects get their type
				// through DefTypes.
				if (anObj is DefAttributesInfo)
					anObjDefType = ((DefAttributesInfo)anObj).DefType;
				else
					anObjDefType = DefTypes.GetDefType(anObj);

				// property group is special in the sense that it is not an independent object
				// it is used at the properties level. It is too hard to get the information here
				// hence that's why we don't allow it to be deletable.
				// Just a paint to get it visible
				if (anObjDefType == "PropertyGroup")
				{
					AlfaClassArray classes = ms.Classes;
					for (int k=0; k<classes.Count; k++)
					{
						AlfaClass cl = classes[k];
						for (int j=0; j<cl.GlobalProperties.Count; j++)
						{
							AlfaProperty prop = cl.GlobalProperties[j];
							// A property counts when its Group list contains the group name. The
							// row path is "Class - <class> => Property - <property>", with the
							// class as main object.
							if (prop.Group != null && prop.Group.Any() && prop.Group.Contains(anObj.Name))
							{
								string aTmpPath = "Class" + DEL + cl.Name + NEXT + "Property" + DEL + prop.Name;
								CheckObjectUsage("PropertyGroup", anObj.Name, prop, aTmpPath, "Group", cl);
							}
						}
						AlfaPropertyLocalSettingsArray pls = cl.PropertyLocalSettings;
						for (int j=0; j<pls.Count; j++)
						{
							AlfaPropertyLocalSettings propLs = pls[j];
							// Local settings are matched by the same rule, but a row is added only
							// when the class has a global property of the same name. The settings
							// object is passed as parent so DeleteObjectReference can edit its
							// Group list.
							if (propLs.Group != null && propLs.Group.Any() && propLs.Group.Contains(anObj.Name))
							{
								string aTmpPath = "Class" + DEL + cl.Name + NEXT + "Property Local Settings" + DEL + propLs.Name;
								AlfaProperty prop = cl.GlobalProperties.Find(propLs.Name);
								if (prop != null)
									CheckObjectUsage("PropertyGroup", anObj.Name, prop, aTmpPath, "Group", cl, propLs);
							}
						}
					}
				}
				
			}

			// User Profiles
			ArrayList uProfiles = ms.UserManager.Profiles;
			// We need to check Person and UserGroup class instancelists to see which users are using profile
			AlfaClass cPerson = ms.FindClassByName("Person");
			AlfaClass cUserGroup = ms.FindClassByName("UserGroup");
			AlfaClass cUserProfile = ms.FindClassByName(AlfaUserProfile.AlfaClass);

			// Profile, report inclusion and bookmark usage need the Person, UserGroup and user
			// profile classes. If any of them is not defined, the whole block is skipped.
			if (cPerson != null && cUserGroup != null && cUserProfile != null)
			{

				for (int i = 0; i < objects.Count; i++)
				{
					IDefAttributes anObj = objects[i];
					string anObjDefType = "";
					if (anObj is DefAttributesInfo)
						anObjDefType = ((DefAttributesInfo)anObj).DefType;
					else
						anObjDefType = DefTypes.GetDefType(anObj);

					if (anObjDefType == "Report")
					{
						// Included-report records are read with owner and type. Each owner is
						// counted by its class id as a user, a user profile or a user group;
						// owners of any other class are ignored.
						AlfaSql sql = new AlfaSql("ALFA_REPORTUSAGE", "OWNER,TYPE");
						sql.Where = "(AND REPORT CONTAINS " + anObj.Reference.ToSqlString() + " TYPE LIKE '" + AlfaReportUsage.Types.Included + "')";
						AlfaDataSet ds = ms.GetDataSet(sql);

						int its = 0;
						int up = 0;
						int ug = 0;

						for (int k = 0; k < ds.Count; k++)
						{
							AlfaReference classRef = ds.GetReference(k, "OWNER");
							if (classRef.ClassId == cPerson.Id)
							{
								its++;
								continue;
							}
							if (classRef.ClassId == cUserProfile.Id)
							{
								up++;
								continue;
							}
							if (classRef.ClassId == cUserGroup.Id)
							{
								ug++;
								continue;
							}
						}

						// Application Bookmarks
						string sql1 = " SELECT COUNT(1) TOTAL FROM ALFA_SHORTCUT WHERE A_TYPE = 'Bookmark' AND CONTENT LIKE '%ReportReference=\"" + anObj.Reference.ToString().Replace("'", "''") + "\"%'";
						// Bookmarks are counted by a text match on the shortcut content, with
						// single quotes in the reference doubled for the SQL literal. A null
						// result leaves the count at zero.
						AlfaDataSet ds1 = ms.GetDataSetSql(sql1);
						int tbm = 0;
						if (ds1 != null)
							tbm = ds1.GetInt(0, "TOTAL");
						// Each count becomes its own row holding text instead of an x, e.g. two
						// Person owners give "Included in 2 users". These rows carry no usage info
						// tag.
						AddObjectUsage(DefTypeString.Report, anObj.Name, Tr.Translate("Included in Users"), String.Format(Tr.Translate("Included in {0} users"), its.ToString()));
						AddObjectUsage(DefTypeString.Report, anObj.Name, Tr.Translate("Included in User Profiles"), String.Format(Tr.Translate("Included in {0} user profiles"), up.ToString()));
						AddObjectUsage(DefTypeString.Report, anObj.Name, Tr.Translate("Included in User Groups"), String.Format(Tr.Translate("Included in {0} user groups"), ug.ToString()));
						AddObjectUsage(DefTypeString.Report, anObj.Name, Tr.Translate("Included in Bookmarks"), String.Format(Tr.Translate("Included in {0} bookmarks"), tbm.ToString()));
					}

					if (anObjDefType == "ViewScheme")
					{
						// Compares each profile's ViewScheme with the target; a row is marked only
						// for profiles whose value matches the target's name.
						foreach (AlfaUserProfile up in uProfiles)
						{
							string aPath = "UserProfile - " + up.Name;
							CheckObjectUsage("ViewScheme", up.ViewScheme, up, aPath,"ViewScheme");
						}
					}
					if (anObjDefType == "DataWorkbench")
					{
						// Workbench targets are matched against the targets of menu items and
						// their first-level submenu items, and visibility conditions are checked
						// on the same paths.
						foreach (AlfaUserProfile anUProfile in uProfiles)
						{
							string aPath = "Profile" + DEL + anUProfile.Name;
							for (int i1 = 0; i1 < anUProfile.MenuItems.Count; i1++)
							{
								ProfileMenuItem anItem = anUProfile.MenuItems[i1];
								string menuPath = aPath + NEXT + "Menu" + DEL + anItem.Caption;
								CheckObjectUsage("DataWorkbench", anItem.Target, anUProfile, menuPath, "Target", anUProfile);
								anItem.VisibilityConditions.ForEach(item => 
								{
									if (!item.IsEmpty)
									{
										CheckObjectUsage("Condition", item.Name, anItem, menuPath, "VisibilityConditions", anUProfile); 
									}
								});

								for (int j = 0; j < anItem.Items.Count; j++)
								{
									ProfileMenuItem subItem = anItem.Items[j];
									string submenuPath = menuPath + NEXT + "SubMenu" + DEL + subItem.Caption;
									CheckObjectUsage("DataWorkbench", subItem.Target, subItem, submenuPath, "Target", anUProfile);
									anItem.VisibilityConditions.ForEach(item => 
									{
										if (!item.IsEmpty)
											{
											CheckObjectUsage("Condition", item.Name, subItem, submenuPath, "VisibilityConditions", anUProfile); 
										}
									});
								}
							}
						}
					}

					if (anObjDefType == "ObjectView")
					{
						// Object view targets are searched at every menu depth: top items here,
						// and deeper levels through ReadUsageFromAllMenuItems.
						foreach (AlfaUserProfile anUProfile in uProfiles)
						{
							string aPath = "Profile" + DEL + anUProfile.Name;
							for (int i1 = 0; i1 < anUProfile.MenuItems.Count; i1++)
							{
								ProfileMenuItem anItem = anUProfile.MenuItems[i1];
								string menuPath = aPath + NEXT + "Menu" + DEL + anItem.Caption;
								CheckObjectUsage("ObjectView", anItem.Target, anUProfile, menuPath,"Target", anUProfile);
								anItem.VisibilityConditions.ForEach(item => 
								{
									if (!item.IsEmpty)
                                    {
										CheckObjectUsage("Condition", item.Name, anItem, menuPath, "VisibilityConditions", anUProfile);
									}
								});
								ReadUsageFromAllMenuItems(anItem.Items, menuPath, anUProfile);
							}
						}
					}

					if (anObjDefType == "GuiScheme")
					{
						// Each profile's GuiSchemeName is compared with the target.
						foreach (AlfaUserProfile up in uProfiles)
						{
							string aPath = "UserProfile" + DEL + up.Name;
							CheckObjectUsage("GuiScheme", up.GuiSchemeName, up, aPath,"GuiScheme");
						}
					}

					if (anObjDefType == "BusinessFunction")
					{
						// Business function targets are matched against top menu items and one
						// level of submenus, in the same way as workbench targets.
						foreach (AlfaUserProfile anUProfile in uProfiles)
						{
							string aPath = "Profile" + DEL + anUProfile.Name;
							for (int i1 = 0; i1 < anUProfile.MenuItems.Count; i1++)
							{
								ProfileMenuItem anItem = anUProfile.MenuItems[i1];
								string menuPath = aPath + NEXT + "Menu" + DEL + anItem.Caption;
								CheckObjectUsage("BusinessFunction", anItem.Target, anUProfile, menuPath, "Target", anUProfile);
								anItem.VisibilityConditions.ForEach(item => 
								{
									if (!item.IsEmpty)
									{
										CheckObjectUsage("Condition", item.Name, anItem, menuPath, "VisibilityConditions", anUProfile);
									} 
								});

								for (int j = 0; j < anItem.Items.Count; j++)
								{
									ProfileMenuItem subItem = anItem.Items[j];
									string submenuPath = menuPath + NEXT + "SubMenu" + DEL + subItem.Caption;
									CheckObjectUsage("BusinessFunction", subItem.Target, subItem, submenuPath, "Target", anUProfile);
									anItem.VisibilityConditions.ForEach(item => 
									{ 
										if (!item.IsEmpty)
                                        { 
											CheckObjectUsage("Condition", item.Name, subItem, submenuPath, "VisibilityConditions", anUProfile); 
										}
									});
								}

							}
						}
					}

					if (anObjDefType == "Condition")
					{
						// Visibility conditions are checked on top menu items and their direct
						// subitems. The path is rebuilt for each subitem so its row shows both
						// captions.
						foreach (AlfaUserProfile anUProfile in uProfiles)
						{
							foreach (ProfileMenuItem anItem in anUProfile.MenuItems)
							{
								string path = "UserProfile" + DEL + anUProfile.Name + NEXT + "Item" + DEL + anItem.Caption;
								anItem.VisibilityConditions.ForEach(item =>
								{
									if (!item.IsEmpty)
                                    {
										CheckObjectUsage(DefTypeString.Condition, item.Name, anItem, path, "VisibilityConditions", anUProfile);
									}
								});
								foreach (ProfileMenuItem subItem in anItem.Items)
								{
									path = "UserProfile" + DEL + anUProfile.Name + NEXT + "Item" + DEL + anItem.Caption + NEXT + "Subitem" + DEL + subItem.Caption;
									subItem.VisibilityConditions.ForEach(item =>
									{ 
										if (!item.IsEmpty)
                                        {
											CheckObjectUsage(DefTypeString.Condition, item.Name, subItem, path, "VisibilityConditions", anUProfile);
										}
									});
								}

							}
						}
					}

					if (anObjDefType == "UserProfile") // Check down to user
					{
						// Users are counted by querying Person rows whose PROFILES contains the
						// profile's reference. One text row reports the count, e.g. "Attached to 4
						// user(s).".
						AlfaSql sql = new AlfaSql("Person", "", "");
						sql.Where = "PROFILES CONTAINS " + anObj.Reference.ToSqlString();
						AlfaDataSet ds = ms.GetDataSet(sql);
						string desc = String.Format(Tr.Translate("Attached to {0} user(s)."), ds.Count);
						AddObjectUsage(DefTypeString.UserProfile, anObj.Name, "Users", desc);
					}

					if (anObjDefType == "WorkflowTemplate")
					{
						// Compares each profile's Workflow value with the target workflow
						// template.
						foreach (AlfaUserProfile up in uProfiles)
						{
							string aPath = "UserProfile" + DEL + up.Name;
							CheckObjectUsage("WorkflowTemplate", up.Workflow, up, aPath,"Worfklow");
						}
					}
				}
			}

			if (selectedFullClassName != "")
			{
				// Runs only when the scan was given a class name. It reports which definitions
				// each view scheme assigns to that class.
				GetObjectsUsageInSolution();
			}

			return usageDS;
		}

		#region Specific usage types
		private void ReadUsageFromAllMenuItems(ProfileMenuItemArray profMenuItems, string sPath, AlfaUserProfile aProfile)
        {
			// A null or empty list ends the recursion.
			if (profMenuItems == null || !profMenuItems.Any())
				return;
			for (int j = 0; j < profMenuItems.Count; j++)
			{
				ProfileMenuItem sub2Item = profMenuItems[j];
				// Each level appends one "SubMenu - <caption>" step to its parent's path, e.g.
				// "... => Menu - Main => SubMenu - A => SubMenu - B".
				string submenuPath = sPath + NEXT + "SubMenu" + DEL + sub2Item.Caption;
				CheckObjectUsage("ObjectView", sub2Item.Target, sub2Item, submenuPath,"Target", aProfile);
				sub2Item.VisibilityConditions.ForEach(item => 
				{ 
					if (!item.IsEmpty)
					{ 
						CheckObjectUsage("Condition", item.Name, sub2Item, submenuPath, "VisibilityConditions", aProfile); 
					}
				});

				ReadUsageFromAllMenuItems(sub2Item.Items, submenuPath, aProfile);
			}
        }

		private bool CheckObjectUsage(string usedObjType, string usedObjName, IDefAttributes usingObj, string member)
		{
			// Builds the path from the using object itself: "<def type> - <name>", plus " =>
			// <member>" when a member is given, with the object view member shown as ContentArea.
			// E.g. class settings CS1 with member EditView give "<def type> - CS1 => EditView".
			// The member is also kept as the property name that rename and delete later look up.
			string usingObjType = DefTypes.GetDefType(usingObj);
			string aUsingObjName = usingObjType + DEL + usingObj.Name;
			if (member != "")
				aUsingObjName += NEXT + (member == AlfaDefType.ObjectView.ToString() ? AlfaDefType.ContentArea : member);

			return CheckObjectUsage(usedObjType, usedObjName, usingObj, aUsingObjName, member, null);
		}

		private bool CheckObjectUsage(string usedObjType, string usedObjName, IDefAttributes usingObj, string member, IDefAttributes mainObject, object parentObject = null)
		{
			// Same path rule, but it keeps a main object, which rename and delete flag as changed,
			// and an optional parent used by delete.
			string usingObjType = DefTypes.GetDefType(usingObj);
			string aUsingObjName = usingObjType + DEL + usingObj.Name;
			if (member != "")
				aUsingObjName += NEXT + (member == AlfaDefType.ObjectView.ToString() ? AlfaDefType.ContentArea : member);

			return CheckObjectUsage(usedObjType, usedObjName, usingObj, aUsingObjName, member, mainObject, parentObject);
		}

		private bool CheckObjectUsage(string usedObjType, string usedObjName, object usingObj, string usingPath, string usingMember)
		{
			// Object-path overload without a main object, for callers that already hold a full
			// path.
			return CheckObjectUsage(usedObjType, usedObjName, usingObj, usingPath, usingMember, null);
		}


		private bool CheckObjectUsage(string usedObjType, string usedObjName, object usingObj, string usingPath, string usingMember, IDefAttributes mainObject, object parentObject = null)
		{
			// The key must be built exactly like AddUsageObject's key. Anything that is not a
			// target returns false, which is the common case, since each reference is tried
			// against many types. A blank name gives a key such as "Report - ", which is normally
			// not a target.
			string anObjName = usedObjType + DEL + usedObjName;

			// if we found it in the hash table it is an object that is checked for usage
			if (usageObjs[anObjName] == null) 
				return false;

			int colIndex = usageDS.Columns.IndexOf(anObjName);
			// A key without a matching column also returns false.
			if (colIndex == -1)
                return false;

			AlfaMMObjectUsageInfo onfo = new AlfaMMObjectUsageInfo(usedObjType, usedObjName, usingObj, usingPath, usingMember, mainObject);
			onfo.ParentObject = parentObject;
			// A row whose tag FindByTag matches this usage info is reused. Otherwise a new row
			// gets the path in a grey, left-aligned Path cell and the usage info as its tag.
			AlfaDataSetRow row = usageDS.FindByTag(onfo);
			if (row == null)
			{
				row = usageDS.AddEmptyRow();
				row.RowInfo = new AlfaDataSetRowInfo();
				row.Tag = onfo;
				row.Values[usageDS.GetColIndex("Path")].Set(usingPath);
				row.CreateCellInfo(usageDS.GetColIndex("Path")).BgColor = System.Drawing.Color.Gainsboro;
				row.GetCellInfo(usageDS.GetColIndex("Path")).Alignment = HorizontalAlignment.Left;
			}

			// The target's cell is set to x and tagged with the same usage info, so a caller
			// holding the cell can reach what a rename or delete needs.
			row.Values[colIndex].Set("x");
			AlfaDataSetCellInfo cellInfo = row.CreateCellInfo(colIndex);
			cellInfo.Tag = onfo;
			cellInfo.Alignment = HorizontalAlignment.Center;

			return true;
		}




		// used to add a non 'X' value to the using object
		private void AddObjectUsage(string usedObjType, string usedObjName, string usingPath, string usingComment)
		{
			// Unlike CheckObjectUsage, this always appends a new row, writes free text instead of
			// x and leaves the cell untagged, so these rows only report.
			string anObjName = usedObjType + DEL + usedObjName;

			// check that tha object exists in the object collection
			if (usageObjs[anObjName] == null)
				return;

			int colIndex = usageDS.Columns.IndexOf(anObjName);

			// this will happen when editor definition is related to this or a super class
            if (colIndex == -1)
                return;

			AlfaDataSetRow row = usageDS.AddEmptyRow();
			row.RowInfo = new AlfaDataSetRowInfo();
			row.Tag = "";
			row.Values[usageDS.GetColIndex("Path")].Set(usingPath);

			row.CreateCellInfo(usageDS.GetColIndex("Path")).BgColor = System.Drawing.Color.Gainsboro;
			row.GetCellInfo(usageDS.GetColIndex("Path")).Alignment = HorizontalAlignment.Left;
			row.Values[colIndex].Set(usingComment);

			AlfaDataSetCellInfo cellInfo = row.CreateCellInfo(colIndex); // just to be safe
			cellInfo.Alignment = HorizontalAlignment.Center;

		}



		// Returns a list of objects using the Businessfunction
		private void GetUsageByBusinessFunction(AlfaBFunction bFun)
		{
			// Each item string is tried as an application, explorer and view name; only types that
			// are current targets give marks.
			for (int k = 0; k < bFun.Items.Count; k++)
			{
				CheckObjectUsage(DefTypeString.Application, bFun.Items[k], bFun, "Items");
				CheckObjectUsage(DefTypeString.Explorer, bFun.Items[k], bFun, "Items");
				CheckObjectUsage(DefTypeString.View, bFun.Items[k], bFun, "Items");

				string contentArea = bFun.Items[k];
				// A prefixed item keeps the part after the first colon, e.g. "ObjectView:Orders"
				// becomes "Orders"; a string without a colon is used whole.
				if (contentArea.Contains(":"))
					contentArea = contentArea.Split(":")[1];
				CheckObjectUsage(DefTypeString.ObjectView, contentArea, bFun, "Items");

				CheckObjectUsage(DefTypeString.DataWorkbench, bFun.Items[k].Substring("DataWorkbench:".Length), bFun, "Items");
				CheckObjectUsage(DefTypeString.Report, bFun.Items[k].Substring("Report:".Length), bFun, "Items");
			}
			string aPrefix = "Business Function" + DEL + bFun.Name;
			if (!String.IsNullOrWhiteSpace(bFun.XmlDef))
			{
				// A business function with XML holds an explorer definition. When the XML parses,
				// its nodes are scanned with this function as main object and a "Business Function
				// - <name>" prefix. Parse errors are logged at debug level and the nodes are then
				// skipped.
				ExplorerDef explorer = new ExplorerDef();
				try
				{
					if (explorer.ReadXml(AlfaDefType.ExplorerDef, bFun.XmlDef))
						GetUsageByExplorer(explorer, bFun, aPrefix);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
				}
			}

		}

		/// <summary>
		/// Returns a list of objects using explorer 
		/// </summary>
		private void GetUsageByExplorer(ExplorerDef anExpl, IDefAttributes mainObject, string aPrefix)
		{
			for (int i = 0; i < anExpl.Nodes.Count; i++)
			{
				AlfaExplNodeDef aNode = anExpl.Nodes[i];
				// Only node views with exactly two colon parts are read, the second part being a
				// report name, e.g. "Report:Sales" gives "Sales". This is the form handled by the
				// RenameObjectReference branch that also rewrites the business function XML.
				string aPath = aPrefix + NEXT + "Explorer Node" + DEL + aNode.ClassName;
				AlfaStrArray nodeType = new AlfaStrArray(aNode.NodeView, ":");
				if (nodeType.Count == 2)
					CheckObjectUsage("Report", nodeType[1], aNode, aPath, "NodeView", mainObject);
			}
		}

		/// <summary>
		/// Returns a list of objects using class settings
		/// </summary>
		private void GetUsageByClassSettings(AlfaClassSettings cs)
		{
			// Settings for other classes are skipped. The direct references use the short
			// overload, so their paths read "<def type> - <settings> => <member>".
			if (!IsMatchedByClassName(cs.ClassNameAndStereotype))
				return;
			CheckObjectUsage(DefTypeString.InstanceEditor, cs.EditView, cs, "EditView");
			CheckObjectUsage(DefTypeString.CustomEditor, cs.CustomEditor, cs, "CustomEditor");
			CheckObjectUsage("View", cs.GraphicView, cs, "GraphicView");
			CheckObjectUsage(DefTypeString.ObjectView, cs.ObjectView, cs, "ObjectView");
			CheckObjectUsage("Wizard", cs.Wizard, cs, "Wizard");
			CheckObjectUsage("Selector", cs.Selector, cs, "Selector");
			foreach (AlfaClassPropSettings ps in cs.Properties)
			{
				string tmpPath = "ClassSettings" + DEL + cs.Name + NEXT + "Property" + DEL + ps.PropName;
				// Property groups are checked per property setting, which is passed both as using
				// object and as parent.
				for (int k = 0; k < ps.Group.Count; k++)
				{
					CheckObjectUsage(DefTypeString.PropertyGroup, ps.Group[k], ps, tmpPath, "Group", cs, ps);
				}
				ps.VisibilityConditions.ForEach(item => 
				{ 
					if (!item.IsEmpty)
					{ 
						CheckObjectUsage(DefTypeString.Condition, item.Name, ps, tmpPath, DefDescrString.VisibilityConditions, cs);
					}
				});
			}
			foreach (ClassOperSettings os in cs.Operations)
			{
				string tmpPath = "ClassSettings" + DEL + cs.Name + NEXT + "Operation" + DEL + os.OperName;
				os.VisibilityConditions.ForEach(item => 
				{
					if (!item.IsEmpty)
					{
						CheckObjectUsage(DefTypeString.Condition, item.Name, os, tmpPath, DefDescrString.VisibilityConditions, cs);
					}
				});
			}

			// Each supplementary report name is checked against the same SupplementaryReports
			// member.
			foreach (String itmStrReport in cs.SupplementaryReports)
			{
				CheckObjectUsage("Report", itmStrReport, cs, "SupplementaryReports");
			}
			foreach (AlfaClassExtReportSettings itmExReport in cs.ExtensionReports)
			{
				string tmpPath = $"ClassSettings{DEL}{cs.Name}{NEXT}ExtensionReport{DEL}{itmExReport.ReportName}";
				// Each extension report gives two checks, one for its report name and one for its
				// workbench report group, with the extension entry passed as parent.
				CheckObjectUsage("Report", itmExReport.ReportName, itmExReport, tmpPath, nameof(itmExReport.ReportName), cs, itmExReport);
				tmpPath = $"ClassSettings{DEL}{cs.Name}{NEXT}ExtensionReport{DEL}{itmExReport.ReportName}{NEXT}Group{DEL}{itmExReport.Group}";
				CheckObjectUsage("DataWorkbenchReportGroup", itmExReport.Group, itmExReport, tmpPath, nameof(itmExReport.Group), cs, itmExReport);
			}
		}

		// Returns a list of objects using object view
		private bool GetUsageByObjectView(AlfaObjectViewDef ovDef)
		{
			// Object views of other classes are skipped; rows below use a "ContentArea - <name>"
			// prefix.
			if (!IsMatchedByClassName(ovDef.ClassName))
				return false;
			bool thisClassMatch = false;
			string aPrefix = "ContentArea" + DEL + ovDef.Name;
			CheckObjectUsage(DefTypeString.InstanceEditor, ovDef.EditView, ovDef, "EditView");

			for (int i = 0; i < ovDef.Entries.Count; i++)
			{
				AlfaViewEntry entry = ovDef.Entries[i];

				string tmpPath = aPrefix + NEXT + "Entry" + DEL + entry.Name;

				// An entry's name may refer to a report or a view, so it is tried as both; only a
				// target of the right type is marked.
				CheckObjectUsage("Report", entry.Name, entry, tmpPath, "Name", ovDef);
				CheckObjectUsage("View", entry.Name, entry, tmpPath, "Name", ovDef);
				entry.VisibilityConditions.ForEach(item => 
				{
					if (!item.IsEmpty)
					{ 
						CheckObjectUsage("Condition", item.Name, entry, tmpPath, "VisibilityConditions", ovDef); 
					}
				});
				if (entry.Type == AlfaViewEntry.Types.ObjectGroup)
				{
					for (int k = 0; k < entry.SubEntries.Count; k++)
					{
						AlfaViewEntry sub = entry.SubEntries[k];
						// Property sub entries of object groups are checked as property groups
						// with the group entry as parent. That parent lets DeleteObjectReference
						// remove the sub entry from the group.
						if (sub.Type == AlfaViewEntry.Types.Property)
						{
							string tmpPath2 = tmpPath + NEXT + "SubEntry" + DEL + sub.Name;
							CheckObjectUsage(DefTypeString.PropertyGroup, sub.Name, sub, tmpPath2, "Name", ovDef, entry);
						}
						if (sub.Type == AlfaViewEntry.Types.DataWorkbench)
						{
							string tmpPath2 = tmpPath + NEXT + "SubEntry" + DEL + sub.Name;
							CheckObjectUsage(DefTypeString.DataWorkbench, sub.Name, sub, tmpPath2, "Name", ovDef);
						}
						if (sub.Type == AlfaViewEntry.Types.CategorizedVisualItem)
						{
							string tmpPath2 = tmpPath + NEXT + "SubEntry" + DEL + sub.Name;
							CheckObjectUsage("CategorizedVisualItem", sub.Name, sub, tmpPath2, "Name", ovDef);
						}
						sub.VisibilityConditions.ForEach(item => 
						{ 
							string tmpPath2 = tmpPath + NEXT + "SubEntry" + DEL + sub.Name;
							if (!item.IsEmpty)
							{ 
								CheckObjectUsage(DefTypeString.Condition, item.Name, sub, tmpPath2, DefDescrString.VisibilityConditions, ovDef); 
							}
						});
					}
				}
				if (entry.Type == AlfaViewEntry.Types.Workspace)
				{
					// Workspace entries are checked by name. The workspace, when found, is scanned
					// with the object view prefix, so those rows show the route through this
					// object view.
					CheckObjectUsage("Workspace", entry.Name, entry, tmpPath, "Name", ovDef);
					AlfaWorkSpaceDef w = vm.WorkSpaces.FindByName(entry.Name);
					if (w != null)
					{
						GetUsageByWorkspace(w, aPrefix);
					}
				}
			}

			for (int j = 0; j < ovDef.Cockpits.Count; j++)
			{
				AlfaObjectCockpitDef oc = ovDef.Cockpits[j];

				string ocPath = aPrefix + NEXT + "Cockpit" + DEL + oc.Name + NEXT + "VisibilityConditions";
				oc.VisibilityConditions.ForEach(item => 
				{
					if (!item.IsEmpty)
					{ 
						// Cockpit conditions use the condition itself as using object, with Name
						// as member.
						CheckObjectUsage(DefTypeString.Condition, item.Name, item, ocPath, "Name", ovDef); 
					}
				});

				if (oc.ViewDef != null)
				{
					AlfaControlDefArray controls = oc.ViewDef.GetAllControls();

					for (int k = 0; k < controls.Count; k++)
					{
						AlfaControlDef aControl = controls[k];
						string tmpPath = aPrefix + NEXT + "Cockpit" + DEL + oc.Name + NEXT + "Control" + DEL + aControl.Name;
						// check if control is a pres object defined on the fly. If so it have the format Pres:DefType:Name
                        AlfaStrArray anArr = new AlfaStrArray(aControl.Source, ':');
                        // A control source with exactly two colon parts names its target after the
                        // colon, which is tried as report, workbench and view. Any other source is
                        // taken as a presentation object name.
                        if (anArr.Count == 2)
                        {
                            CheckObjectUsage(DefTypeString.Report, anArr[1], aControl, tmpPath, nameof(aControl.Source), ovDef);
							CheckObjectUsage(DefTypeString.DataWorkbench, anArr[1], aControl, tmpPath, nameof(aControl.Source), ovDef);
							CheckObjectUsage(DefTypeString.View, anArr[1], aControl, tmpPath, nameof(aControl.Source), ovDef);
						}
                        else
                        {
                            CheckObjectUsage(DefTypeString.PresentationObject, aControl.Source, aControl, tmpPath, nameof(aControl.Source), ovDef);
                        }

                        aControl.VisibilityConditions.ForEach(item => 
						{ 
							if (!item.IsEmpty)
							{ 
								CheckObjectUsage(DefTypeString.Condition, item.Name, aControl, tmpPath, DefDescrString.VisibilityConditions, ovDef); 
							}
						});

					}

					for (int k = 0; k < oc.ViewDef.SecondaryViews.Count; k++)
					{
						string tmpPath = aPrefix + NEXT + "Cockpit" + DEL + oc.Name + NEXT + "SecondaryView" + DEL + oc.ViewDef.SecondaryViews[k].Name;
						// Secondary views are checked only as reports or graphic views, depending
						// on their view type.
						if (oc.ViewDef.SecondaryViews[k].ViewType == AlfaViewType.Report)
							CheckObjectUsage("Report", oc.ViewDef.SecondaryViews[k].ViewName, oc.ViewDef.SecondaryViews[k], tmpPath, nameof(SecondaryViewDef.ViewName), ovDef);
						if (oc.ViewDef.SecondaryViews[k].ViewType == AlfaViewType.GraphicView)
							CheckObjectUsage("View", oc.ViewDef.SecondaryViews[k].ViewName, oc.ViewDef.SecondaryViews[k], tmpPath, nameof(SecondaryViewDef.ViewName), ovDef);
					}

				}
			}
			AlfaButtonArray buttons = ovDef.GetAllButtons();
			for (int k = 0; k < buttons.Count; k++)
			{
				AlfaButton button = buttons[k];
				// Every button is checked for its object selector. Parameters are read up to the
				// first colon as a workflow template name, e.g. "WF1:x" gives "WF1".
				CheckObjectUsage("Selector", button.ObjectSelector, button, aPrefix + NEXT + "Button" + DEL + button.Name, "ObjectSelector", ovDef);
				if (!String.IsNullOrWhiteSpace(button.Parameters))
				{
					AlfaStrArray btParams = new AlfaStrArray(button.Parameters, ':');
					if (btParams.Count > 0)
						CheckObjectUsage("WorkflowTemplate", btParams[0], button, aPrefix + NEXT + "Button" + DEL + button.Name, "Parameters", ovDef);
				}

				// View-object buttons name a report or a view, either as "Type:Name", where the
				// second part is used, or as a plain name.
				if (button.Operation == ButtonOperation.ViewObject)
				{
					AlfaStrArray viewDef = new AlfaStrArray(button.View, ':');
					if (viewDef.Count == 2)
					{
						CheckObjectUsage(DefTypeString.Report, viewDef[1], button, aPrefix + NEXT + "Button" + DEL + button.Name, "View", ovDef);
						CheckObjectUsage(DefTypeString.View, viewDef[1], button, aPrefix + NEXT + "Button" + DEL + button.Name, "View", ovDef);
					}
					else
					{
						CheckObjectUsage(DefTypeString.Report, button.View, button, aPrefix + NEXT + "Button" + DEL + button.Name, "View", ovDef);
						CheckObjectUsage(DefTypeString.View, button.View, button, aPrefix + NEXT + "Button" + DEL + button.Name, "View", ovDef);
					}

				}

				// Workbench buttons follow the same two-part or plain-name rule for
				// DataWorkbenchName, recorded under the View member.
				if (button.Operation == ButtonOperation.NavigateToDataWorkbench)
				{
					AlfaStrArray viewDef = new AlfaStrArray(button.DataWorkbenchName, ':');
					if (viewDef.Count == 2)
					{
						CheckObjectUsage(DefTypeString.DataWorkbench, viewDef[1], button, aPrefix + NEXT + "Button" + DEL + button.Name, nameof(button.View), ovDef);
					}
					else
					{
						CheckObjectUsage(DefTypeString.DataWorkbench, button.DataWorkbenchName, button, aPrefix + NEXT + "Button" + DEL + button.Name, nameof(button.View), ovDef);
					}
				}
			}
			return thisClassMatch;

		}

		// Gets usage for an individual workspace
		private void GetUsageByWorkspace(AlfaWorkSpaceDef wsDef, string prefix)
		{

			// The optional prefix goes in front, e.g. prefix "ContentArea - OV1" gives
			// "ContentArea - OV1 => Workspace - W1".
			string aPrefix = "Workspace" + DEL + wsDef.Name;
			if (prefix != "")
				aPrefix = prefix + NEXT + aPrefix;

			for (int i = 0; i < wsDef.Entries.Count; i++)
			{
				AlfaViewEntry subEntry = wsDef.Entries[i];

				string tmpPath = aPrefix + NEXT + "Sub Entry" + DEL + subEntry.Name;

				// Each sub entry name is tried as view, report and workbench, and its visibility
				// conditions are checked too.
				CheckObjectUsage(DefTypeString.View, subEntry.Name, subEntry, tmpPath, "Name", wsDef);
				CheckObjectUsage(DefTypeString.Report, subEntry.Name, subEntry, tmpPath, "Name", wsDef);
				CheckObjectUsage(DefTypeString.DataWorkbench, subEntry.Name, subEntry, tmpPath, "Name", wsDef);

				subEntry.VisibilityConditions.ForEach(item => 
				{
					if (!item.IsEmpty)
					{ 
						CheckObjectUsage(DefTypeString.Condition, item.Name, subEntry, tmpPath, DefDescrString.VisibilityConditions, wsDef); 
					}
				});
			}
		}

		// returns a list of objects using wizard
		private void GetUsageByWizard(AlfaWizardDef wizardDef)
		{
			if (!IsMatchedByClassName(wizardDef.ClassName))
				return;
			string aPrefix = "Wizard" + DEL + wizardDef.Name;

			// Wizards of other classes are skipped. The decision tree is checked directly, then
			// the secondary views and every step.
			CheckObjectUsage(DefTypeString.DecisionTree, wizardDef.DecisionTreeName, wizardDef, "DecisionTreeName");

			foreach (SecondaryViewDef itmSecView in wizardDef.SecondaryViews)
			{
				string tmpPath = aPrefix + NEXT + "SecondaryView" + DEL + itmSecView.Name;
				if (itmSecView.ViewType == AlfaViewType.Report)
					CheckObjectUsage("Report", itmSecView.ViewName, itmSecView, tmpPath, nameof(itmSecView.ViewName), wizardDef);
				if (itmSecView.ViewType == AlfaViewType.GraphicView)
					CheckObjectUsage("View", itmSecView.ViewName, itmSecView, tmpPath, nameof(itmSecView.ViewName), wizardDef);
			}

			foreach (AlfaWizardStep itmStep in wizardDef.GetAllSteps())
			{
				string tmpStepPath = aPrefix + NEXT + "Step" + DEL + itmStep.Name;
				// The step type decides which kind of definition View names; editor steps also
				// check their custom editor.
				switch (itmStep.StepType)
				{
					case AlfaWizardStepType.Editor:
						CheckObjectUsage(DefTypeString.InstanceEditor, itmStep.View, itmStep, tmpStepPath, "View", wizardDef);
						CheckObjectUsage(DefTypeString.CustomEditor, itmStep.CustomEditor, itmStep, tmpStepPath, nameof(itmStep.CustomEditor), wizardDef);
						break;
					case AlfaWizardStepType.Report:
						CheckObjectUsage(DefTypeString.Report, itmStep.View, itmStep, tmpStepPath, "View", wizardDef);
						break;
					case AlfaWizardStepType.View:
						CheckObjectUsage(DefTypeString.View, itmStep.View, itmStep, tmpStepPath, "View", wizardDef);
						break;
					case AlfaWizardStepType.DataWorkbench:
						CheckObjectUsage(DefTypeString.DataWorkbench, itmStep.View, itmStep, tmpStepPath, "View", wizardDef);
						break;
				}

				if (itmStep.ViewScheme != null)
				{
					// A step's own view scheme is scanned with the step path as prefix, so its
					// rows start at this wizard step.
					GetUsageByViewScheme(itmStep.ViewScheme, tmpStepPath);
				}

				foreach (AlfaWizardAction itmWAction in itmStep.PreActions )
				{
					// For trigger-event actions, Parameters holds the event template name; pre,
					// post and cancel actions are handled the same way.
					if (itmWAction.ActionType == WizardActionType.TriggerEvent)
					{
						CheckObjectUsage("EventTemplate", itmWAction.Parameters, itmWAction, tmpStepPath, "Parameters", wizardDef);
					}
					
				}
				foreach (AlfaWizardAction itmWAction in itmStep.PostActions)
				{
					if (itmWAction.ActionType == WizardActionType.TriggerEvent)
					{
						CheckObjectUsage("EventTemplate", itmWAction.Parameters, itmWAction, tmpStepPath, "Parameters", wizardDef);
					}
				}
				foreach (AlfaWizardAction itmWAction in itmStep.CancelActions )
				{
					if (itmWAction.ActionType == WizardActionType.TriggerEvent)
					{
						CheckObjectUsage("EventTemplate", itmWAction.Parameters, itmWAction, tmpStepPath, "Parameters", wizardDef);
					}
				}

				foreach (SecondaryViewDef itmSecView in itmStep.SecondaryViews)
				{
					if (itmSecView.ViewType == AlfaViewType.Report)
						CheckObjectUsage("Report", itmSecView.ViewName, itmSecView, tmpStepPath, nameof(itmSecView.ViewName), wizardDef);
					if (itmSecView.ViewType == AlfaViewType.GraphicView)
						CheckObjectUsage("View", itmSecView.ViewName, itmSecView, tmpStepPath, nameof(itmSecView.ViewName), wizardDef);
				}
			}
		}

		private void GetUsageByDataWorkbenchReportGroup(DataWorkbenchReportGroupDef aDef)
		{

		}

		// Gets usage for data workbenches
		private void GetUsageByDataWorkbench(DataWorkbenchDef aDW)
		{
			// Workbenches of other classes are skipped. For the rest, a business function target
			// whose name equals the workbench name is marked.
			if (!IsMatchedByClassName(aDW.ClassName))
				return;
			// Business functions
			CheckObjectUsage(DefTypeString.BusinessFunction, aDW.Name, aDW, DefDescrString.Function);
		}

		// Gets usage for conditions

		private void GetUsageByCondition(AlfaConditionDef aDef)
		{

			// A condition can point to a report, which is checked under the Report member.
			CheckObjectUsage(DefTypeString.Report, aDef.Report, aDef, nameof(aDef.Report));
		}

		// Gets usage for reports
		private void GetUsageByReport(AlfaReport aReport)
		{
			// Reports applied to other classes are skipped. Publications, secondary views, object
			// view and workbench group are checked first.
			if (!IsMatchedByClassName(aReport.ApplyToClass))
				return;
			for (int i = 0; i < aReport.PublicationDefs.Count; i++)
			{
				CheckObjectUsage("Publication", aReport.PublicationDefs[i], aReport, "PublicationDefs");
			}
			for (int i = 0; i < aReport.SecondaryViews.Count; i++)
			{
				string tmpPath = "Report" + DEL + aReport.Name + NEXT + "SecondaryView" + DEL + aReport.SecondaryViews[i].Name;
				if (aReport.SecondaryViews[i].ViewType == AlfaViewType.Report)
					CheckObjectUsage("Report", aReport.SecondaryViews[i].ViewName, aReport.SecondaryViews[i], tmpPath, nameof(SecondaryViewDef.ViewName), aReport);
				if (aReport.SecondaryViews[i].ViewType == AlfaViewType.GraphicView)
					CheckObjectUsage("View", aReport.SecondaryViews[i].ViewName, aReport.SecondaryViews[i], tmpPath, nameof(SecondaryViewDef.ViewName), aReport);
			}
			CheckObjectUsage(DefTypeString.ObjectView, aReport.ObjectView, aReport, DefDescrString.ObjectView);
			CheckObjectUsage(AlfaDefType.DataWorkbenchReportGroup, aReport.DataWorkbenchGroup, aReport, nameof(aReport.DataWorkbenchGroup));
			if (aReport.ViewDef != null)
			{
				// Only reports with a view definition get their controls scanned and their
				// kind-specific references checked below.
				GetUsageByView(aReport.ViewDef, aReport, "Report" + DEL + aReport.Name);
				// For Widget Reports we need to check the url as it's stored in definition.
				if (aReport.IsWidgetReport)
				{
					string url = aReport.Url;
					// A widget report keeps its widget in the URL, which is checked when
					// non-empty.
					if (!url.IsEmptyOrNull())
						CheckObjectUsage(DefTypeString.Widget, url, aReport, "Report");
				}
				// For EditableClassViewReports (fullview checkbox set to true) 
				//we need check reports configured in the attributes of custom enum.
				else if (aReport.IsEditableClassViewReport)
				{
					// Editable class view reports and capture reports ask the report manager which
					// objects they use; each returned item carries its own type and name.
					foreach (var itmUsed in ms.ReportManager.GetReportsUseByEditableClassViewReport(aReport))
						CheckObjectUsage(itmUsed.Type, itmUsed.Name, aReport, "CustomEnumProvider");
				}
				// For Capture reports wee need usage from editable full view report.
				else if (aReport.IsCaptureReport)
				{
					foreach (var itmUsed in ms.ReportManager.GetReportsUseByCaptureReport(aReport))
						CheckObjectUsage(itmUsed.Type, itmUsed.Name, aReport, "EditableClassViewReport");
				}
				// For custom reports we need Metamodel objects from provider.
				else if (aReport.Type == AlfaReport.Types.Custom)
				{
					try
					{
						// A custom report is checked only if its handler enumerates the objects it
						// uses. A missing member falls back to the template, and failures are
						// logged without stopping the scan.
						var creator = aReport.CreateReportHandler(ms);
						if (creator is IMetamodelObjectsConsumer objsProvider)
						{
							foreach (var itmUsed in objsProvider.EnumerateUsedObjects(aReport, null))
							{
								var member = itmUsed.Member ?? aReport.Template;
								CheckObjectUsage(itmUsed.Type, itmUsed.Name, aReport, member);
							}
						}
					}
					catch (Exception ex)
					{
						LogHelper.WriteError(LogSubjects.Model, nameof(GetObjectUsage), ex);
					}
				}
			}

		}
		// Gets usage for Publication documents
		private void GetUsageByPublication(AlfaPublicationDef aDef)
		{
			// Publication nodes are searched for mappings whose source is a custom report; nodes
			// without mappings are skipped.
			foreach (AlfaPublicationEntry entry in aDef.GetAllNodes())
			{
				if (entry.Mappings != null)
				{
					foreach (AlfaMappingInfo mapping in entry.Mappings)
					{
						if (mapping.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport)
							CheckObjectUsage("Report", mapping.SourceValue, aDef, nameof(AlfaMappingInfo.SourceValue));
					}
				}
			}
		}

		private void GetUsageByEditor(AlfaViewDef aDef)
		{
			// Editors of other classes are skipped. The rest are scanned as views prefixed with
			// their type and name, with the editor itself as main object.
			if (!IsMatchedByClassName(aDef.ClassName))
				return;
			// Metamodel objects
			GetUsageByView(aDef, aDef, DefTypeString.InstanceEditor + DEL + aDef.Name);
		}

		private void GetUsageByCustomEditor(AlfaViewDef aDef)
		{
			if (!IsMatchedByClassName(aDef.ClassName))
				return;
			
			GetUsageByView(aDef, aDef, DefTypeString.CustomEditor + DEL + aDef.Name);
		}

		private bool GetUsageByView(AlfaViewDef aDef, IDefAttributes mainObject, string aPrefix)
		{
			bool thisClassMatch = false;
			// Metamodel objects
			string aPath = aDef.Type.ToString() + DEL + aDef.Name;
			// The path starts with "<view type> - <name>", placed after the prefix when one is
			// given.
			if (aPrefix != "")
				aPath = aPrefix + NEXT + aPath;
			foreach (AlfaControlDef aControl in aDef.GetAllControls())
			{
				string tmpPath = aPath + NEXT + "Control" + DEL + aControl.Name;
				// first special case - datagrid buttons
				if (aControl.Type == AlfaControlDefType.Button && !String.IsNullOrWhiteSpace(aControl.XmlDef))
				{
					// Buttons with XML are read as ADIF buttons so their scheme can be checked;
					// XML that fails to parse is ignored without a log entry.
					try
					{
						ADIF_Button button = new ADIF_Button();
						button.ReadXml(aControl.XmlDef);
						CheckObjectUsage(DefTypeString.ADIFScheme, button.Scheme, button, tmpPath, "Scheme", mainObject);
					}
					catch
					{
					}
				}
				else if (aControl.Type == AlfaControlDefType.Presentation)
				{
					// check if control is a pres object defined on the fly. If so it have the format Pres:DefType:Name
                    AlfaStrArray anArr = new AlfaStrArray(aControl.Source, ':');
                    // A presentation source with exactly two colon parts names a report, workbench
                    // or view after the colon; any other source is a presentation object name.
                    if (anArr.Count == 2)
                    {
                        CheckObjectUsage(DefTypeString.Report, anArr[1], aControl, tmpPath, nameof(aControl.Source), mainObject);
						CheckObjectUsage(DefTypeString.DataWorkbench, anArr[1], aControl, tmpPath, nameof(aControl.Source), mainObject);
						CheckObjectUsage(DefTypeString.View, anArr[1], aControl, tmpPath, nameof(aControl.Source), mainObject);
					}
                    else
                    {
                        CheckObjectUsage(DefTypeString.PresentationObject, aControl.Source, aControl, tmpPath, nameof(aControl.Source), mainObject);
						// The presentation definition is looked up in the view first, then in the
						// view manager. Its buttons and items are then scanned with the
						// presentation itself as main object.
						AlfaPresentationDef presObj = aDef.PresentationObjects.FindByName(aControl.Source);
						// specifically added in case of nested presnetation objects that are not defined in the view
						if (presObj == null)
							presObj = vm.GetPresentationDef(aControl.Source);
						if (presObj != null)
						{
							GetUsageByPresentationObject(presObj, presObj, tmpPath);
						}
					}
                }
				else
				{
					// All other controls are checked for an object selector.
					CheckObjectUsage(DefTypeString.Selector, aControl.ObjectSelector, aControl, tmpPath, nameof(aControl.ObjectSelector), mainObject);
				}

				aControl.VisibilityConditions.ForEach(item => 
				{
					if (!item.IsEmpty)
					{ 
						CheckObjectUsage(DefTypeString.Condition, item.Name, aControl, tmpPath, DefDescrString.VisibilityConditions, mainObject); 
					}
				});
				// Read-only and presence conditions are checked as well as visibility conditions;
				// a null or empty condition is skipped.
				if (aControl.ReadOnlyCondition != null && !aControl.ReadOnlyCondition.IsEmpty)
				{
					CheckObjectUsage(DefTypeString.Condition, aControl.ReadOnlyCondition.Name, aControl, tmpPath, DefDescrString.VisibilityCondition, mainObject);
				}
				if (aControl.PresenceCondition != null && !aControl.PresenceCondition.IsEmpty)
				{
					CheckObjectUsage(DefTypeString.Condition, aControl.PresenceCondition.Name, aControl, tmpPath, DefDescrString.VisibilityCondition, mainObject);
				}
			}
			return thisClassMatch;
		}

		private void GetUsageBySelector(AlfaSelectorDef aDef)
		{
			if (aDef.ViewDef != null)
			{
				GetUsageByView(aDef.ViewDef, aDef, "Selector" + DEL + aDef.Name);
				// no check on match on class here because any class can be checked in simple view
			}

			for (int i = 0; i < aDef.ClassEntries.Count; i++)
			{
				AlfaSelectorClassEntry entry = aDef.ClassEntries[i];
				// Class entries are filtered by class. Each matching entry's view is checked as a
				// view, then its controls are scanned with the selector as main object.
				if (IsMatchedByClassName(entry.ClassName) && entry.ViewDef != null)
				{
					CheckObjectUsage("View", entry.ViewDef.Name, entry.ViewDef, "", "Name", aDef);
					GetUsageByView(entry.ViewDef, aDef, "Selector" + DEL + aDef.Name + NEXT + "Entry" + DEL + entry.ClassName);
				}
			}
		}

		private void GetUsageByWorkflow(AlfaWorkflowTemplate aTempl)
		{
			// Templates started on other classes are skipped. Twelve notification text templates
			// are checked at template level, then again for every step with that step's path.
			if (!IsMatchedByClassName(aTempl.StartBaseClass))
				return;
			AlfaWorkflowNotification ntf = aTempl.Notification;
			string aPrefix = "Workflow" + DEL + aTempl.Name;
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByChangeOwner, ntf, aPrefix, "EMailTemplateByChangeOwner", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByDelegate, ntf, aPrefix, "EMailTemplateByDelegate", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEnterStep, ntf, aPrefix, "EMailTemplateByEnterStep", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEnterStepFromRefuse, ntf, aPrefix, "EMailTemplateByEnterStepFromRefuse", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEscalate, ntf, aPrefix, "EMailTemplateByEscalate", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByFinish, ntf, aPrefix, "EMailTemplateByFinish", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByPause, ntf, aPrefix, "EMailTemplateByPause", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByRefuse, ntf, aPrefix, "EMailTemplateByRefuse", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByReminder, ntf, aPrefix, "EMailTemplateByReminder", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByReminderAlert, ntf, aPrefix, "EMailTemplateByReminderAlert", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByResume, ntf, aPrefix, "EMailTemplateByResume", aTempl);
			CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByWithdraw, ntf, aPrefix, "EMailTemplateByWithdraw", aTempl);

			CheckObjectUsage(DefTypeString.Selector, aTempl.Selector, aTempl, "Selector");
			CheckObjectUsage(DefTypeString.UserProfile, aTempl.ExecutingProfile, aTempl, "ExecutingProfile");
			if (!String.IsNullOrWhiteSpace(aTempl.Visualization.StepTemplate))
				CheckObjectUsage("VisualizationItem", aTempl.Visualization.StepTemplate, aTempl, "Visualization");
            for (int i = 0; i < aTempl.Profiles.Count; i++)
            {
				CheckObjectUsage(DefTypeString.UserProfile, aTempl.Profiles[i], aTempl, "Profiles");
			}

			foreach (AlfaWorkflowStepTemplate itmStepTempl in aTempl.StepTemplates)
			{
				ntf = itmStepTempl.Notification;
				string tmpPath = aPrefix + NEXT + "Step" + DEL + itmStepTempl.Name;
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByChangeOwner, ntf, tmpPath, "EMailTemplateByChangeOwner", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByDelegate, ntf, tmpPath, "EMailTemplateByDelegate", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEnterStep, ntf, tmpPath, "EMailTemplateByEnterStep", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEnterStepFromRefuse, ntf, tmpPath, "EMailTemplateByEnterStepFromRefuse", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByEscalate, ntf, tmpPath, "EMailTemplateByEscalate", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByFinish, ntf, tmpPath, "EMailTemplateByFinish", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByPause, ntf, tmpPath, "EMailTemplateByPause", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByRefuse, ntf, tmpPath, "EMailTemplateByRefuse", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByReminder, ntf, tmpPath, "EMailTemplateByReminder", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByReminderAlert, ntf, tmpPath, "EMailTemplateByReminderAlert", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByResume, ntf, tmpPath, "EMailTemplateByResume", aTempl);
				CheckObjectUsage(DefTypeString.TextTemplate, ntf.EMailTemplateByWithdraw, ntf, tmpPath, "EMailTemplateByWithdraw", aTempl);

				// The step type decides what View names: an editor, graphic view, object view,
				// wizard or report.
				if (itmStepTempl.Type == AlfaWorkflowStepTemplate.Types.Editor)
				{
					CheckObjectUsage("InstanceEditor", itmStepTempl.View, itmStepTempl, tmpPath, "View", aTempl);
					CheckObjectUsage("CustomEditor", itmStepTempl.CustomEditor, itmStepTempl, tmpPath, "CustomEditor", aTempl);
				}
				else if (itmStepTempl.Type == AlfaWorkflowStepTemplate.Types.GraphicView)
				{
					CheckObjectUsage("View", itmStepTempl.View, itmStepTempl, tmpPath, "View", aTempl);
				}
				else if (itmStepTempl.Type == AlfaWorkflowStepTemplate.Types.Navigate)
				{
					CheckObjectUsage("ObjectView", itmStepTempl.View, itmStepTempl, tmpPath, "View", aTempl);
				}
				else if (itmStepTempl.Type == AlfaWorkflowStepTemplate.Types.Wizard)
				{
					CheckObjectUsage("Wizard", itmStepTempl.View, itmStepTempl, tmpPath, "View", aTempl);
				}
				else if (itmStepTempl.Type == AlfaWorkflowStepTemplate.Types.Report)
				{
					CheckObjectUsage("Report", itmStepTempl.View, itmStepTempl, tmpPath, "View", aTempl);
				}

				if (!String.IsNullOrWhiteSpace(itmStepTempl.Visualization.StepTemplate))
					CheckObjectUsage("VisualizationItem", itmStepTempl.Visualization.StepTemplate, itmStepTempl.Visualization, tmpPath, "StepTemplate", aTempl);

				foreach (AlfaWorkflowStepAction itmStepAction in itmStepTempl.Actions)
				{
					string actPath = tmpPath + NEXT + "Action" + DEL + itmStepAction.Name;
					// Actions are read by type: notifications name a text template,
					// trigger-workflow actions a workflow template, and trigger-event actions an
					// event template.
					if (itmStepAction.Type == AlfaWorkflowStepAction.Types.Notification)
					{
						CheckObjectUsage(DefTypeString.TextTemplate, itmStepAction.TextTemplate, itmStepAction, actPath, "TextTemplate", aTempl);
					}
					else if (itmStepAction.Type == AlfaWorkflowStepAction.Types.TriggerWorkflow)
					{
						CheckObjectUsage("WorkflowTemplate", itmStepAction.WorkflowTemplate, itmStepAction, actPath, "WorkflowTemplate", aTempl);
					}
					else if (itmStepAction.Type == AlfaWorkflowStepAction.Types.TriggerEvent)
					{
						CheckObjectUsage("EventTemplate", itmStepAction.EventTemplate, itmStepAction, actPath, "EventTemplate", aTempl);
					}
				}
			}
		}
		private object GetCustomFunctionObjectDef(AlfaBFunction aFun)
		{
			if (aFun.FunctionType == BusinessFunctionType.CustomExplorer)
			{
				AlfaExplorerDef explDef = new AlfaExplorerDef();
				explDef.ContextClass = AlfaClasses.CntxExplorerRoot;
				explDef.Guid = AlfaGuid.New();
				explDef.RunTimeId = "CustomExplorer_" + aFun.RunTimeId;
				AlfaReportManager reportManager = new AlfaReportManager(ms);
				reportManager.ReadFromDatabaseForRuntime(); // we need to get everything in order to find methods on them
				// read the XML definition directly here - this is not good in performance but for now does the trick
				try
				{
					ExplorerDef tmpExpl = new ExplorerDef();
					tmpExpl.ReadXml(aFun.XmlDef);
					explDef.Nodes.Set(tmpExpl.Nodes);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
				}

				explDef.AssemblyName = reportManager.Assembly;
				explDef.AssemblyClass = reportManager.ExplorerReportAssemblyClass;
				explDef.XmlDef = aFun.XmlDef;
				explDef.HasObjectView = true; // hard coded for now
				explDef.HasRescanButton = true;
				explDef.HelpIndex = aFun.HelpIndex;
				explDef.Caption = Tr.TranslateMM(aFun.Caption);
				explDef.ExplorerType = ExplorerType.Explorer; // custom explorers have an windows appearance now
				AlfaMethod explMethod = new AlfaMethod(AlfaMethodNames.GetExplorerNodes, AlfaMethodNames.OnGetSubNodes);
				explDef.Methods.Add(explMethod);
				return explDef;
			}

			throw new AlfaCoreException(Tr.Translate("Invalid custom function type"));
		}
		private AlfaViewDef GetGraphicViewDefForNavigation(string aViewName)
		{
			// Looks for a graphic view first, then for a guide page start view with that name. Any
			// exception is swallowed, and whatever was found so far, possibly null, is returned.
			AlfaViewDef graphicViewDef = null;
			try
			{
				graphicViewDef = ms.ViewManager.GetGraphicViewDef(aViewName);

				if (graphicViewDef == null)
				{
					GPStartView navigationViewDef = GetStarViewForNavigation(aViewName);
					if (navigationViewDef != null)
						graphicViewDef = navigationViewDef.ViewDef;
				}

				return graphicViewDef;
			}
			catch (Exception)
			{

			}

			return graphicViewDef;
		}

		private GPStartView GetStarViewForNavigation(string aViewName)
		{
			GPStartView startView = null;

			// Without a guide page manager or main runtime project, null is returned. A start view
			// is matched first by its view definition's name and, only if that fails, by its own
			// name.
			if (ms.GPManager?.MainRuntimeProject != null)
			{
				var selectedView = ms.GPManager.MainRuntimeProject.StartViews
					.FirstOrDefault(aStartView => aStartView?.ViewDef.Name == aViewName);

				selectedView ??= ms.GPManager.MainRuntimeProject.StartViews
						.FirstOrDefault(aStartView => aStartView.Name == aViewName);

				if (selectedView != null)
					startView = selectedView;
			}

			return startView;
		}
		private void GetUsageByAppBookMark(AppBookMark bm)
		{
			// Each bookmark field is resolved to its definition, and the definition's name is the
			// one checked. Members are named after the bookmark fields, and the bookmark is the
			// main object.
			string aPrefix = "AppBookMark" + DEL + bm.Caption;

			try
			{
				#region View scheme

				if (bm.ViewScheme != "")
				{
					AlfaViewScheme aVS = ms.ViewManager.GetViewScheme(bm.ViewScheme);
					if (aVS != null)
					{
						string bookmarkPath = aPrefix + NEXT + "BusinessFunction" + DEL + aVS.Name;
						CheckObjectUsage(DefTypeString.ViewScheme, aVS.Name, aVS, bookmarkPath, nameof(bm.ViewScheme), bm);
					}
				}

				#endregion

				#region Report

				if (!String.IsNullOrEmpty(bm.ReportReference))
				{
					AlfaReport report = ms.ReportManager.GetReport(bm.ReportReference);
					if (report != null)
					{

						string bookmarkPath = aPrefix + NEXT + "Report" + DEL + report.Name;
						CheckObjectUsage(DefTypeString.Report, report.Name, report, bookmarkPath, nameof(bm.ReportReference), bm);

					}
				}
				#endregion

				#region Business Function

				if (bm.Function != "")
				{
					AlfaBFunction aBFun = ms.ViewManager.GetBusinessFunctionDef(bm.Function);
					if (aBFun != null)
					{
						string bookmarkPath = aPrefix + NEXT + "BusinessFunction" + DEL + aBFun.Name;
						CheckObjectUsage(DefTypeString.BusinessFunction, aBFun.Name, aBFun, bookmarkPath, nameof(bm.Function), bm);
					}
				}

				#endregion

				#region Explorer

				if (bm.Explorer != "")
				{
					AlfaExplorerDef anExpl = ms.ViewManager.GetExplorerDef(bm.Explorer);
					if (anExpl != null)
					{
						string explBookmarkPath = aPrefix + NEXT + "Explorer" + DEL + anExpl.Name;
						CheckObjectUsage(DefTypeString.Explorer, anExpl.Name, anExpl, explBookmarkPath, nameof(bm.Explorer), bm);
					}
				}

				#endregion

				#region View

				if (!String.IsNullOrEmpty(bm.View))
				{
					// Graphic view bookmarks are resolved through the navigation lookup. Other
					// bookmarks treat View as an object view, and may also name a cockpit inside
					// it.
					if (bm.BookmarkType == BookmarkType.GraphicView)
					{
						AlfaViewDef graphicView = GetGraphicViewDefForNavigation(bm.View);

						if (graphicView != null)
						{
							string bookmarkPath = aPrefix + NEXT + "View" + DEL + graphicView.Name;
							CheckObjectUsage(DefTypeString.View, graphicView.Name, graphicView, bookmarkPath, nameof(bm.View), bm);
						}
					}
					else
					{
						AlfaObjectViewDef anObjView = ms.ViewManager.GetObjectViewDef(bm.View);
						if (anObjView != null)
						{
							string objViewBookmarkPath = aPrefix + NEXT + "ContentArea" + DEL + anObjView.Name;
							CheckObjectUsage(DefTypeString.ObjectView, anObjView.Name, anObjView, objViewBookmarkPath, nameof(bm.View), bm);

							if (!string.IsNullOrEmpty(bm.Cockpit))
							{
								AlfaObjectCockpitDef cockpit = anObjView.Cockpits.FindByName(bm.Cockpit);
								if (cockpit != null)
								{
									objViewBookmarkPath = aPrefix + NEXT + "ObjectCockpit" + DEL + anObjView.Name;
									CheckObjectUsage(DefTypeString.ObjectCockpit, cockpit.Name, cockpit, objViewBookmarkPath, nameof(bm.Cockpit), bm);
								}

							}
						}
					}
				}

				#endregion
			}
			catch (Exception)
			{
			}
		}

		private void GetUsageByADIF_Scheme(ADIF_Scheme aScheme)
		{
			string aPrefix = "ADIFScheme" + DEL + aScheme.Name;
			// special scheme types
			if (aScheme is ADIF_ImportScheme)
			{
				// Only import schemes are examined; each workflow entry names a workflow template.
				ADIF_ImportScheme impScheme = (ADIF_ImportScheme)aScheme;
				for (int i = 0; i < impScheme.Workflows.Count; i++)
				{
					ADIF_WorkflowEntry entry = impScheme.Workflows[i];
					string tmpPath = aPrefix + NEXT + "Workflow Entry" + DEL + entry.Name;
					CheckObjectUsage("WorkflowTemplate", entry.WFTemplate, entry, tmpPath, "WFTemplate", aScheme);
				}
			}
		}

		private void GetUsageByGuidePages()
		{
			// Each project returned for usage scanning is scanned in full.
			List<GPProject> projects = ms.GPManager.GetProjectsForUsageScan();
			for (int i = 0; i < projects.Count; i++)
			{
				GPProject prj = projects[i];
				ScanGPProjectForUsage(prj);
			}
		}

		private void GetUsageBySplashScreens()
        {
			List<SplashScreen> splashScreens = SplashScreen.GetAllSplashScreens(ms);
			for (int i=0; i<splashScreens.Count; i++)
            {
				SplashScreen ss = splashScreens[i];
				// The path names the splash screen by user and profile, and the screen is the main
				// object of its view's rows.
				string path = $"Splash Screen View{DEL}User: {ss.UserName} Profile: {ss.PrfileName}";
				GetUsageByView(ss.ViewDef, ss, path);
			}
        }

        AlfaStrArray GetGPPageProfiles(GPStartPage aPage)
		{
			// Collects the names of profiles whose GuidePage equals the page name.
			AlfaStrArray ret = new AlfaStrArray();
			foreach (AlfaUserProfile prf in ms.UserManager.Profiles)
			{
				if (prf.GuidePage == aPage.Name)
					ret.Add(prf.Name);
			}
			return ret;
		}

		AlfaStrArray GetGPViewProfiles(GPStartView aView)
		{

			// Collects the names of profiles allowed to show the start view.
			AlfaStrArray ret = new AlfaStrArray();
			foreach (AlfaUserProfile prf in ms.UserManager.Profiles)
			{
				if (prf.IsGuideViewAllowed(aView.Name))
					ret.Add(prf.Name);
			}
			return ret;
		}
		void GetGPTopicPages(GPProject gpProject, GPTopicBase aTopic, AlfaStrArray usingPages, AlfaStrArray usingProfiles)
		{
			// For each start page, a queue of navigator items is walked breadth first. Whenever an
			// item lists the topic, the page and its profiles are added to the output arrays with
			// Adjoin.
			for (int i = 0;i < gpProject.StartPages.Count;i++)
			{
				GPStartPage page = gpProject.StartPages[i];
				GPNavigatorItemArray navItems = new GPNavigatorItemArray();
				for (int j = 0;j < page.Navigator.Items.Count;j++)
				{
					GPDesignerNode n = page.Navigator.Items[j];
					if (n is GPNavigatorItem)
						navItems.Add(n);
				}

				while (navItems.Count > 0)
				{
					GPDesignerNode node = navItems[0];
					// Taking from the front gives first-in-first-out order. Child navigator items
					// are appended, and other node kinds are never queued.
					navItems.RemoveAt(0);
					if (node is GPNavigatorItem)
					{
						GPNavigatorItem nav = (GPNavigatorItem)node;
						foreach (var topic in nav.Topics)
						{
							if (topic == aTopic)
							{
								usingPages.Adjoin(page.Name);
								usingProfiles.Adjoin(GetGPPageProfiles(page));
							}
						}
						foreach (GPDesignerNode item in nav.Items)
						{
							if (item is GPNavigatorItem)
								navItems.Add(item);
						}
					}

				}
			}

		}
		private void ScanGPProjectForUsage(GPProject gpProject)
		{

			#region Personal Info Topic
			// Personal info links are checked for business function and report, with a path built
			// from project name, link display name and text.
			if (gpProject.PersonalInfoTopic != null)
			{
				for (int j = 0; j < gpProject.PersonalInfoTopic.Links.Count; j++)
				{
					GPPersonalInfoLink link = gpProject.PersonalInfoTopic.Links[j];
					string aPath = $"GPProject{DEL}{gpProject.Name} {NEXT} PersonalInfoLink {link.DisplayName} => ";
					CheckObjectUsage(AlfaDefType.BusinessFunction, link.BusinessFunction, link, aPath + "Link in Personal Info Topic" + DEL + link.DisplayName + NEXT + link.Text, "BusinessFunction");
					CheckObjectUsage(AlfaDefType.Report, link.Report, link, aPath + "Link in Personal Info Topic" + DEL + link.DisplayName + NEXT + link.Text, "Report");
				}
			}

			#endregion 

			#region Topics

			for (int j = 0; j < gpProject.AllTopics.Count; j++)
			{
				GPTopic topic = gpProject.AllTopics[j];
				AlfaStrArray tPages = new AlfaStrArray();
				AlfaStrArray tProfiles = new AlfaStrArray();
				// Fills in the pages and profiles that reach this topic; they form the path of
				// each of its links.
				GetGPTopicPages(gpProject, topic, tPages, tProfiles);
				string aPath = $"GPPages {DEL} {tPages.ToCommaString()} {NEXT} Profiles {DEL} {tProfiles.ToCommaString()}";

				// Embedded reports use a short path that names only the topic.
				if (topic.InclObjType == GPIncludedObjectType.Report && !String.IsNullOrEmpty(topic.Report))
				{
					// should be embeded - but for some reason in some reports it is not
					CheckObjectUsage(AlfaDefType.Report, topic.Report, topic, "Topic" + DEL + topic.Name + " => " + "Embedded Object", "Report");
				}

				for (int k = 0; k < topic.Links.Count; k++)
				{
					GPLink link = topic.Links[k];
					// App Link & Navigator Item
					if (link is GPAppLink)
					{
						// Only application links are checked; other link kinds in a topic are
						// skipped.
						GPAppLink appLink = (GPAppLink)link;
						CheckObjectUsage(AlfaDefType.BusinessFunction, appLink.BusinessFunction, appLink, aPath + NEXT + "Application Link in Topic" + DEL + topic.Name + NEXT + appLink.DisplayName + NEXT + appLink.Text, "BusinessFunction");
						CheckObjectUsage(AlfaDefType.Report, appLink.Report, appLink, aPath + NEXT + "Application Link in Topic" + DEL + topic.Name + NEXT + appLink.DisplayName + NEXT + appLink.Text, "Report");
					}
				}
			}

			#endregion

			for (int j = 0; j < gpProject.StartPages.Count; j++)
			{
				GPStartPage page = gpProject.StartPages[j];
				// Each start page contributes its top menu and its navigator tree; the path names
				// the page and its profiles.
				string aPath = $"GPPage {DEL} {page.Name} {NEXT} Profiles {DEL} {GetGPPageProfiles(page).ToCommaString()} {NEXT} ";

				GetGPTopMenuUsage(page, aPath);

				GPNavigatorItemArray navItems = new GPNavigatorItemArray();
				for (int k = 0; k < page.Navigator.Items.Count; k++)
				{
					navItems.Add(page.Navigator.Items[k]);
				}

				// Queue over the whole navigator: application links are checked, navigator items
				// queue their children, and other nodes are dropped.
				while (navItems.Count > 0)
				{
					GPDesignerNode node = navItems[0];
					navItems.RemoveAt(0);
					if (node is GPNavigatorAppLink)
					{
						GPAppLink appLink = (GPAppLink)node;
						CheckObjectUsage(AlfaDefType.BusinessFunction, appLink.BusinessFunction, appLink, "Navigator Item" + DEL + ((GPLink)node).Text + NEXT + appLink.DisplayName + NEXT + appLink.Text, "BusinessFunction");
						CheckObjectUsage(AlfaDefType.Report, appLink.Report, appLink, "Navigator Item" + DEL + ((GPLink)node).Text + NEXT + appLink.DisplayName + NEXT + appLink.Text, "Report");
					}
					else if (node is GPNavigatorItem)
					{
						GPNavigatorItem nav = (GPNavigatorItem)node;
						for (int k = 0; k < nav.Items.Count; k++)
						{
							navItems.Add(nav.Items[k]);
						}
					}

				}
			}

			for (int j = 0; j < gpProject.StartViews.Count; j++)
			{
				GPStartView view = gpProject.StartViews[j];
				// Start views add their top menu usage and, when a view definition exists, its
				// controls, with the project as main object.
				string aPath = $"Profiles {DEL} {GetGPViewProfiles(view).ToCommaString()} {NEXT} ";

				GetGPTopMenuUsage(view, aPath);

				if (view.ViewDef != null)
					GetUsageByView(view.ViewDef, gpProject, aPath + "Guide Page View" + DEL + view.Name);
			}
		}
		void GetGPTopMenuUsage(GPStartPageBase aPage, string prefix)
		{
			// Walks the top menu breadth first. Every item's children are queued, and items
			// linking to an application are checked with the parent's text added to the path.
			GPTopMenuItemArray topMenuItems = new GPTopMenuItemArray();
			for (int i = 0; i < aPage.TopMenu.Items.Count; i++)
			{
				topMenuItems.Add(aPage.TopMenu.Items[i]);
			}

			while (topMenuItems.Count > 0)
			{
				GPTopMenuItem nav = topMenuItems[0];
				topMenuItems.RemoveAt(0);
				if (nav.Link is GPAppLink)
				{
					GPAppLink appLink = (GPAppLink)nav.Link;
					string parentStr = "";
					if (nav.Parent != null)
						parentStr = " " + nav.Parent.Text + "  => ";
					CheckObjectUsage(AlfaDefType.BusinessFunction, appLink.BusinessFunction, appLink, prefix + parentStr + "Top Menu Item" + DEL + appLink.DisplayName + NEXT + nav.Text, "BusinessFunction");
					CheckObjectUsage(AlfaDefType.Report, appLink.Report, appLink, prefix + parentStr + "Top Menu Item" + DEL + appLink.DisplayName + NEXT + nav.Text, "Report");
				}
				for (int msi = 0; msi < nav.Items.Count; msi++)
				{
					topMenuItems.Add(nav.Items[msi]);

				}
			}
		}

		void GetObjectsUsageInSolution()
		{
			// save the current view schemes
			string vSchemeStr = "";
			// The current view scheme name is kept so it can be restored after the loop has
			// switched schemes.
			if (ms.Solution.CurrentViewScheme != null)
				vSchemeStr = ms.Solution.CurrentViewScheme.Name;

			for (int i = 0; i < vm.ViewSchemes.Count; i++)
			{
				AlfaViewScheme vScheme = vm.ViewSchemes[i];
				// The solution is switched to each scheme in turn so its lookups answer for that
				// scheme. Results are marked with a null using object, and both
				// RenameObjectReference and DeleteObjectReference return false when UsingObject is
				// null.
				ms.Solution.SetCurrentViewScheme(vScheme.Name);
				string vSchemeUsagePath = "View Scheme" + DEL + vScheme.Name;
				string vsSelObj = ms.Solution.GetClassContentArea(selectedFullClassName);
				if (vsSelObj != "")
					CheckObjectUsage(DefTypeString.ObjectView, vsSelObj, null, vSchemeUsagePath, "");
				vsSelObj = ms.Solution.GetClassSelector(selectedFullClassName);
				if (vsSelObj != "")
					CheckObjectUsage(DefTypeString.Selector, vsSelObj, null, vSchemeUsagePath, "");
				AlfaClassSettings cs = ms.Solution.GetClassSettings(selectedFullClassName, false);
				if (cs != null)
					CheckObjectUsage(DefTypeString.ClassSettings, cs.Name, null, vSchemeUsagePath, "");
				vsSelObj = ms.Solution.GetClassWizard(selectedFullClassName);
				if (vsSelObj != null)
					CheckObjectUsage(DefTypeString.Wizard, vsSelObj, null, vSchemeUsagePath, "");
			}
			// restore the current view scheme
			ms.Solution.SetCurrentViewScheme(vSchemeStr);
		}
		void GetUsageByViewScheme(AlfaViewScheme vs, string aPrefix)
		{
			// The path is "View Scheme - <name>", placed after the prefix when one is given.
			string tmpPath = "";
			if (aPrefix != "")
				tmpPath = aPrefix + NEXT;
			tmpPath += "View Scheme " + DEL + vs.Name;
			// check classes settings
			AlfaClassCstmArray classes = vs.Classes.GetAsArray();
			for (int i = 0; i < classes.Count; i++)
			{
				AlfaClassCstm aClass = classes[i];
				// Class customizations of the selected class are checked for the class settings
				// they name.
				if (IsMatchedByClassName(aClass.Name))
				{
					string cPath = tmpPath + NEXT + "ViewScheme " + DEL + vs.Name + " (Class " + DEL + aClass.Name + ") ";
					CheckObjectUsage(DefTypeString.ClassSettings, aClass.ClassSettings, aClass, cPath, nameof(aClass.ClassSettings), vs);
				}
			}

			AlfaViewSchemeItemArray custom = vs.Items.GetAsArray();
			for (int i = 0; i < custom.Count; i++)
			{
				AlfaViewSchemeItem itm = custom[i];
				// Item names are split on colons. Part 0 is the object name, and parts 1 and 2 are
				// rejoined as the class name handed to IsMatchedByClassName, e.g.
				// "OV1:Person:Admin" gives object "OV1" and "Person:Admin". One part, or four or
				// more, leaves that name empty, which matches everything.
				AlfaStrArray itmArr = new AlfaStrArray(itm.Name, ':');
				if (itmArr.Count == 0)
					continue;
				string customType = "";
				if (itmArr.Count == 2)
					customType = itmArr[1];
				if (itmArr.Count == 3)
					customType = itmArr[1] + ":" + itmArr[2];
				// check the class 
				if (IsMatchedByClassName(customType))
				{
					string cPath = tmpPath + NEXT + "Customization" + DEL + itm.Name;

					if (itm is AlfaViewCstm)
					{
						AlfaViewCstm cstm = (AlfaViewCstm)itm;
						// Views are checked by type; editor names lose a trailing "_<Customized>"
						// suffix before the check, and the selectors used by the customization are
						// checked too.
						if (cstm.Type == AlfaViewDef.Types.Generic)
							CheckObjectUsage(DefTypeString.View, itmArr[0], itm, cPath, "Name", vs);
						else if (cstm.Type == AlfaViewDef.Types.InstanceEditor)
							CheckObjectUsage(DefTypeString.InstanceEditor, itmArr[0].Replace("_" + AlfaDocumentType.Customized.ToString(), ""), itm, cPath, "Name", vs);
						else if (cstm.Type == AlfaViewDef.Types.CustomEditor)
							CheckObjectUsage(DefTypeString.InstanceEditor, itmArr[0].Replace("_" + AlfaDocumentType.Customized.ToString(), ""), itm, cPath, "Name", vs);
						for (int k = 0; k < cstm.Selectors.Count; k++)
						{
							AlfaSelectorUsageCstm sel = cstm.Selectors[k];
							CheckObjectUsage(DefTypeString.Selector, sel.CustomSelector, sel, cPath, nameof(sel.CustomSelector), vs);
							CheckObjectUsage(DefTypeString.Selector, sel.CustomInplaceSelector, sel, cPath, nameof(sel.CustomInplaceSelector), vs);
						}
					}
					else if (itm is AlfaObjectViewCstm)
					{
						// Object view customizations also check the default cockpit and the
						// excluded cockpits, the latter as one comma-joined string.
						AlfaObjectViewCstm cstm = (AlfaObjectViewCstm)itm;
						CheckObjectUsage(DefTypeString.ObjectView, itmArr[0], itm, cPath, "Name", vs);
						CheckObjectUsage("ObjectCockpit", cstm.DefaultCockpit, cstm, cPath + NEXT + "Default Cockpit", nameof(cstm.DefaultCockpit), vs);
						CheckObjectUsage("ObjectCockpit", cstm.ExcludedCockpits.ToCommaString(), cstm, cPath + NEXT + "Excluded Cockpits", nameof(cstm.ExcludedCockpits), vs);
					}
					else if (itm is AlfaPresObjectCstm)
					{
						CheckObjectUsage(DefTypeString.PresentationObject, itmArr[0], itm, cPath, "Name", vs);
						AlfaPresObjectCstm presCstm = itm as AlfaPresObjectCstm;
						for (int k = 0; k < presCstm.Selectors.Count; k++)
						{
							AlfaSelectorUsageCstm sel = presCstm.Selectors[k];
							CheckObjectUsage(DefTypeString.Selector, sel.CustomSelector, sel, cPath, nameof(sel.CustomSelector), vs);
							CheckObjectUsage(DefTypeString.Selector, sel.CustomInplaceSelector, sel, cPath, nameof(sel.CustomInplaceSelector), vs);
						}
					}
					else if (itm is AlfaReportCstm)
					{
						AlfaReportCstm rCstm = (AlfaReportCstm)itm;
						// A report customization is checked once, as soon as any of its
						// presentations matches the class; the break stops further checks for it.
						for (int k = 0; k < rCstm.Presentations.Count; k++)
						{
							AlfaStrArray presArr = new AlfaStrArray(rCstm.Presentations[k].Name, ':');
							string presType = "";
							if (presArr.Count == 2)
								presType = presArr[1];
							if (presArr.Count == 3)
								presType = presArr[1] + ":" + presArr[2];
							if (IsMatchedByClassName(presType))
							{
								CheckObjectUsage(DefTypeString.Report, itmArr[0], rCstm, cPath, "Name", vs);
								break;
							}
						}
					}
					else if (itm is AlfaWorkspaceCstm)
					{
						CheckObjectUsage(DefTypeString.Workspace, itmArr[0], itm, cPath, "Name", vs);
					}


				}
			}
		}

		// Gets the usage for presentation objects
		private void GetUsageByPresentationObject(AlfaPresentationDef aDef, IDefAttributes mainObject, string aPrefix)
		{

			// first we check the buttons
			string aPath = "Presentation" + DEL + aDef.Name;
			// The path is "Presentation - <name>", placed after the prefix when one is given.
			if (aPrefix != "")
				aPath = aPrefix + NEXT + aPath;
			foreach (AlfaButton btn in aDef.GetAllButtons())
			{
				// Only buttons of the selected class are checked.
				if (IsMatchedByClassName(btn.ClassName))
				{
					string tmpBtnPath = aPath + NEXT + "Button" + DEL + btn.Name;
					if (!String.IsNullOrWhiteSpace(btn.Parameters))
					{
						AlfaStrArray btParams = new AlfaStrArray(btn.Parameters, ':');
						if (btParams.Count > 0)
							CheckObjectUsage("WorkflowTemplate", btParams[0], btn, tmpBtnPath, "View", mainObject);
					}
					AlfaStrArray rpt = new AlfaStrArray(btn.View, ':');
					// A two-part View names its target after the colon, which is tried as report,
					// view and wizard. Otherwise the button operation decides, and selectors are
					// checked only in that branch.
					if (rpt.Count == 2)
					{
						CheckObjectUsage(DefTypeString.Report, rpt[1], btn, tmpBtnPath, nameof(btn.View), mainObject);
						CheckObjectUsage(DefTypeString.View, rpt[1], btn, tmpBtnPath, nameof(btn.View), mainObject);
						CheckObjectUsage(DefTypeString.Wizard, rpt[1], btn, tmpBtnPath, nameof(btn.View), mainObject);
					}
					else
					{
						// An OpenReport button is checked as a report and, by reaching the final
						// else below, also as an instance editor and a wizard.
						if (btn.Operation == ButtonOperation.OpenReport)
							CheckObjectUsage(DefTypeString.Report, btn.View, btn, tmpBtnPath, nameof(btn.View), mainObject);

						if (btn.Operation == ButtonOperation.NavigateToDataWorkbench)
						{
							CheckObjectUsage(DefTypeString.DataWorkbench, btn.DataWorkbenchName, btn, tmpBtnPath, nameof(btn.DataWorkbenchName), mainObject);
						}
						else
						if (btn.Operation == ButtonOperation.ViewObject)
							CheckObjectUsage(DefTypeString.ObjectView, btn.View, btn, tmpBtnPath, nameof(btn.View), mainObject);
						else
						{
							CheckObjectUsage(DefTypeString.InstanceEditor, btn.View, btn, tmpBtnPath, nameof(btn.View), mainObject);
							CheckObjectUsage(DefTypeString.Wizard, btn.View, btn, tmpBtnPath, nameof(btn.View), mainObject);
						}

						CheckObjectUsage(DefTypeString.Selector, btn.ObjectSelector, btn, tmpBtnPath, nameof(btn.ObjectSelector), mainObject);
						CheckObjectUsage(DefTypeString.Selector, btn.InplaceSelector, btn, tmpBtnPath, nameof(btn.InplaceSelector), mainObject);

					}
				}
			}
			foreach (AlfaPresentationItemDef itm in aDef.Items)
			{
				// A two-part EditView names a wizard after the colon; otherwise it is an instance
				// editor name.
				AlfaStrArray itmStr = new AlfaStrArray(itm.EditView, ":");
				string itmPath = aPath + NEXT + "Item" + itm.ClassName;
				if (itmStr.Count == 2)
					CheckObjectUsage(DefTypeString.Wizard, itmStr[1], itm, itmPath, nameof(itm.EditView), mainObject);
				else
					CheckObjectUsage(DefTypeString.InstanceEditor, itm.EditView, itm, itmPath, nameof(itm.EditView), mainObject);

				// Navigator views are tried as view, object view, report and workbench, using the
				// part after the colon when there are exactly two parts.
				itmStr = new AlfaStrArray(itm.NavigatorView, ':');
				if (itmStr.Count == 2)
				{
					CheckObjectUsage(DefTypeString.View, itmStr[1], itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.ObjectView, itmStr[1], itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.Report, itmStr[1], itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.DataWorkbench, itmStr[1], itm, itmPath, nameof(itm.NavigatorView), mainObject);
				}
				else
				{
					CheckObjectUsage(DefTypeString.View, itm.NavigatorView, itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.ObjectView, itm.NavigatorView, itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.Report, itm.NavigatorView, itm, itmPath, nameof(itm.NavigatorView), mainObject);
					CheckObjectUsage(DefTypeString.DataWorkbench, itm.NavigatorView, itm, itmPath, nameof(itm.NavigatorView), mainObject);
				}
			}
		}

		private void GetUsageByAEMF_Event(AEMF_EventTemplate templ)
		{
			// Event templates are checked by subtype; REST call templates reference two reports
			// and a completion event.
			if (templ is AEMF_WorkflowEventTemplate)
				CheckObjectUsage("WorkflowTemplate", ((AEMF_WorkflowEventTemplate)templ).WorkflowTemplate, templ, "WorkflowTemplate");
			else if (templ is AEMF_AdifEventTemplate)
				CheckObjectUsage("ADIFScheme", ((AEMF_AdifEventTemplate)templ).Scheme, templ, "Scheme");
			else if (templ is AEMF_RESTCallEventTemplate restTemplate)
			{
				CheckObjectUsage("Report", restTemplate.Report, templ, nameof(AEMF_RESTCallEventTemplate.Report));
				CheckObjectUsage("Report", restTemplate.ConnectionReport, templ, nameof(AEMF_RESTCallEventTemplate.ConnectionReport));
				CheckObjectUsage("EventTemplate", restTemplate.CompletionEvent, templ, nameof(AEMF_RESTCallEventTemplate.CompletionEvent));
			}
		}
		// Gets the usage for diagram definitions
		private void GetUsageByDiagramDefinition(AlfaDiagramDescription aDef, IDefAttributes mainObject, string aPrefix)
		{

			string aPath = "DiagramDefinition" + DEL + aDef.Name;
			if (aPrefix != "")
				aPath = aPrefix + NEXT + aPath;

			// Nodes
			foreach (AlfaNodeDescription node in aDef.Nodes)
			{
				// Nodes and connections that have a source are checked as diagrams by their item
				// source.
				if (node.Source != null)
				{
					string tmpPath = aPath + NEXT + "Node " + node.ShowName;
					CheckObjectUsage("Diagram", node.Source.ItemSource, node, tmpPath, DefDescrString.ShapeTemplate, mainObject);
				}
			}

			// Connections
			foreach (AlfaConnectionDescription conn in aDef.Connections)
			{
				if (conn.Source != null)
				{
					string tmpPath = aPath + NEXT + "Connection " + conn.ShowName;
					CheckObjectUsage("Diagram", conn.Source.ItemSource, conn, tmpPath, DefDescrString.ShapeTemplate, mainObject);
				}
			}

			// Custom buttons
			foreach (AlfaButtonDescription btn in aDef.CustomButtons)
			{
				string btnPath = aPath + NEXT + "ToolboxItem " + btn.ShowName;
				// Toolbox buttons check their shape template and object selector only when these
				// are set; queries check their name as a report.
				if (!String.IsNullOrEmpty(btn.ShapeTemplate))
				{
					CheckObjectUsage(DefTypeString.Diagram, btn.ShapeTemplate, btn, btnPath, DefDescrString.ShapeTemplate, mainObject);
				}
				if (!String.IsNullOrEmpty(btn.ObjSelector))
				{
					CheckObjectUsage(DefTypeString.Selector, btn.ObjSelector, btn, btnPath, DefDescrString.ObjectSelector, mainObject);
				}
			}

			// Queries
			foreach (AlfaDiagramQueryDescription conn in aDef.Queries)
			{
				string tmpPath = aPath + NEXT + "DefaultObjectQuery " + conn.ShowName;
				if (!String.IsNullOrEmpty(conn.Name))
				{
					CheckObjectUsage(DefTypeString.Report, conn.Name, conn, tmpPath, DefDescrString.Report, mainObject);
				}
			}

		}

		private void GetUsageByClassGenericOperation(AlfaClass def)
		{
			// Classes without operations are skipped.
			if (def == null || def.Operations == null || !def.Operations.Any())
				return;

			def.Operations.ForEach(itmOperation =>
			{
				if (String.IsNullOrWhiteSpace(itmOperation.View))
					return;

				// Only these four operation types name a definition in View; any other type maps
				// to an empty string and is skipped.
				string definitionType = itmOperation.Type switch
				{
					ButtonOperation.Workflow_Create => DefTypeString.WorkflowTemplate,
					ButtonOperation.AEMF_TriggerEvent => DefTypeString.EventTemplate,
					ButtonOperation.ADIF_Operation => DefTypeString.ADIFScheme,
					ButtonOperation.WizardEdit => DefTypeString.Wizard,
					_ => string.Empty
				};

				if (String.IsNullOrWhiteSpace(definitionType))
					return;

				string definitionName = itmOperation.View;
				string definitionPath = "Generic Operation" + DEL + itmOperation.Name;
				// The class is the using object, so the path reads "<def type> - <class> =>
				// Generic Operation - <operation>".
				CheckObjectUsage(definitionType, definitionName, def, definitionPath);

			});

		}
		#endregion

		public AlfaDataSet CreateReportAsDataSet()
		{
			// note: using a user defined class could have been better - 
			// but I just did not want to have to invent a new dataset structure
			// that goes like this:
			// GROUPS
			//   Class1 
			//     Attributes
			//		 GROUP 
			//       PROPERTIES
			AlfaDataSet ret = new AlfaDataSet();
			// Builds a tree dataset with two string columns, message and type, fills it from root,
			// and then sets the tree level to its depth plus one.
			ret.ModelSource = ms;
			ret.AddColumn("MESSAGE", AlfaValueType.String, false);
			ret.AddColumn("TYPE", AlfaValueType.String, false);

			ret.Info = new AlfaDataSetInfo();
			ret.Info.CreateColInfo(Tr.Translate("Message"), 0);
			ret.Info.CreateColInfo(Tr.Translate("Type"), 1);
			ret.Info.ShowRowNumbers = true;
			ret.IsTree = true;
			root.WriteToDataSet(ret);
			ret.Info.TreeLevel = ret.TreeDepth() + 1;
			return ret;
		}

		// Tries to rename all references to object that are the same with the
		// provided name (from where to) to (where to)
		public bool RenameObjectReference(AlfaMMObjectUsageInfo anInfo, string oldName, string newName)
		{
			// Works by reflection on the UsingMember property of UsingObject. It returns false
			// when there is no using object, no such public property, or no getter or setter.
			if (anInfo.UsingObject == null)
				return false;

			PropertyInfo pi = anInfo.UsingObject.GetType().GetProperty(anInfo.UsingMember);
			if (pi == null)
				return false;

			MethodInfo gmi = pi.GetGetMethod();
			if (gmi == null)
				return false;
			object value = gmi.Invoke(anInfo.UsingObject, new object[0]);

			MethodInfo smi = pi.GetSetMethod();
			if (smi == null)
				return false;

			// in case value is a string - simple replace of the attribute value
			// this is the general case - however we need some exceptions because 
			// some strings are not just names. Like Plugin:PlugOV:xComponent
			if (value is string)
			{
				// A value with exactly two colon parts keeps its prefix, e.g. renaming
				// "Report:Sales" to "Revenue" writes "Report:Revenue". Any other string is
				// replaced whole by the new name.
				AlfaStrArray strArr = new AlfaStrArray((string)value, ':');
				if (strArr.Count == 2) // FullType:Name
				{
					newName = strArr[0] + ":" + newName;
				}
				smi.Invoke(anInfo.UsingObject, new object[] { newName });

				// special situation , explorer usage inside of business function : 
				// replace also in xmlDef
				if (anInfo.MainObject is AlfaBFunction && anInfo.UsingObject is AlfaExplNodeDef)
				{
					// For explorer nodes of a business function, the XML is also edited:
					// "Report:Sales" becomes "Report:Revenue", since newName already holds the
					// prefix at this point.
					AlfaObjectDef mainObj = (AlfaObjectDef)(AlfaBFunction)anInfo.MainObject;
					string explRef = strArr[0] + ":" + oldName;
					mainObj.XmlDef = mainObj.XmlDef.Replace(explRef, newName);
				}
			}
			// In case of a string array we need to remove the old one and add the new on
			else if (value is AlfaStrArray)
			{
				// A list drops the old name, adds the new one, and is written back through the
				// setter.
				AlfaStrArray strArr = (AlfaStrArray)value;
				strArr.Remove(oldName);
				strArr.Add(newName);
				smi.Invoke(anInfo.UsingObject, new object[] { strArr });
			}
			else if (value is AlfaExecObjectUsage itmUsage)
			{
				// Usage objects are renamed in place, without a setter call.
				itmUsage.Name = newName;
			}

			// This is probably the safest way to ensure the object is saved to the database
			if (anInfo.UsingObject is GPDesignerNode designerNode)
			{
				// A designer node flags its project as changed; a node without a project is
				// logged.
				if (designerNode.Project != null)
				{
					designerNode.Project.Changed = true;
				}
				else
				{
					LogHelper.WriteError(LogSubjects.Model, "GPDesignerNode object with null project reference");
				}
			}
			// The main object is flagged as changed when present, otherwise the using object if it
			// is a definition. A value that is null or of another type is left unchanged, but the
			// flags are still set and true is returned.
			if (anInfo.MainObject != null)
				anInfo.MainObject.Changed = true;
			else if (anInfo.UsingObject is IDefAttributes)
				((IDefAttributes)anInfo.UsingObject).Changed = true;

			// if we rename a class that is in view scheme - force the solution to rescan - this is specific for view schemes
			if (anInfo.MainObject is AlfaViewScheme)
				((AlfaViewScheme)anInfo.MainObject).RescanItems();

			#region Deactivate and activate the used workflow template if it is active so that it gets refreshed when changed
			try
			{
				// The change usage is at the workflow template level
				if (anInfo.MainObject is AlfaWorkflowTemplate)
				{
					// An active template is set to Plan and then activated again. Errors here are
					// logged at debug level, and the method still returns true.
					AlfaWorkflowTemplate template = (AlfaWorkflowTemplate)anInfo.MainObject;
					if (template.IsActive)
					{
						template.State = AlfaWorkflowTemplate.States.Plan;
						AlfaWorkflowManager.ActivateTemplate(ms, template.Reference, false);
					}
				}
				// the change usage is at the work item level
				if (anInfo.UsingObject is AlfaWorkflowTemplate)
				{
					// The same cycle runs when the using object itself is a workflow template,
					// this time through the workflow manager instance.
					AlfaWorkflowTemplate workitem = (AlfaWorkflowTemplate)anInfo.UsingObject;
					if (workitem.IsActive)
					{
						workitem.State = AlfaWorkflowTemplate.States.Plan;
						ms.WorkflowManager.ActivateTemplate(workitem, false);
					}
				}

			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
			}
			#endregion

			return true;
		}
		// Tries to delete all references to an objects that are the same with the provided name
		public bool DeleteObjectReference(AlfaMMObjectUsageInfo anInfo, string aName)
		{
			// Uses the same reflection lookup as RenameObjectReference and returns false in the
			// same cases.
			if (anInfo.UsingObject == null)
				return false;

			PropertyInfo pi = anInfo.UsingObject.GetType().GetProperty(anInfo.UsingMember);
			if (pi == null)
				return false;

			MethodInfo gmi = pi.GetGetMethod();
			if (gmi == null)
				return false;
			object value = gmi.Invoke(anInfo.UsingObject, new object[0]);

			MethodInfo smi = pi.GetSetMethod();
			if (smi == null)
				return false;

			// in case value is a string - simple replace of the attribute value
			if (value is string)
			{
				AlfaStrArray strArr = new AlfaStrArray((string)value, ':');
				// A string value is cleared to empty, whatever form it had.
				smi.Invoke(anInfo.UsingObject, new object[] { "" });

				// special situation , explorer usage inside of business function : 
				// replace also in xmlDef
				if (anInfo.MainObject is AlfaBFunction && anInfo.UsingObject is AlfaExplNodeDef)
				{
					AlfaObjectDef mainObj = (AlfaObjectDef)(AlfaBFunction)anInfo.MainObject;
					string explRef = strArr[0] + ":" + aName;
					mainObj.XmlDef = mainObj.XmlDef.Replace(explRef, explRef);
				}
				else if (anInfo.MainObject is AlfaObjectViewDef objViewDef)
				{
					// A property sub entry of an object view is also removed from its parent
					// entry, which GetUsageByObjectView recorded, and the view is flagged as
					// changed.
					if (anInfo.UsingObject is AlfaViewEntry viewEntry && viewEntry.Type == AlfaViewEntry.Types.Property)
                    {
						if (anInfo.ParentObject is AlfaViewEntry parent)
						{
							parent.SubEntries.Remove(viewEntry);
							objViewDef.Changed = true;
						}
					}
				}
			}
			// In case of a string array we need to remove the 
			else if (value is AlfaStrArray)
			{
				// Property groups on local settings are edited through the settings object's Group
				// property: the list is read, changed and assigned back.
				if (anInfo.ObjectType == AlfaDefType.PropertyGroup && anInfo.ParentObject is AlfaPropertyLocalSettings pls)
				{
					var lstGrp = pls.Group;
					lstGrp.Remove(aName);
					pls.Group = lstGrp;
				}
				else
				{
					AlfaStrArray strArr = (AlfaStrArray)value;
					strArr.Remove(aName);
					// For workbenches, the prefixed form "<DataWorkbench entry type>:<name>" is
					// removed as well, so both the plain and the prefixed entries are dropped.
					if (anInfo.ObjectType == AlfaDefType.DataWorkbench)
					{
						strArr.Remove(ContentAreaRepository.ViewConfigurationTable.EntryType.DataWorkbench.ToString() + ":" + aName);
					}
					smi.Invoke(anInfo.UsingObject, new object[] { strArr });
				}
			}
			else if (value is AlfaExecObjectUsage itmUsage)
			{
				// Usage objects get an empty name in place.
				itmUsage.Name = String.Empty;
			}

			// This is probably the safest way to ensure the object is saved to the database
			if (anInfo.UsingObject is GPDesignerNode designerNode)
			{
				if (designerNode.Project != null)
				{
					designerNode.Project.Changed = true;
				}
				else
				{
					LogHelper.WriteError(LogSubjects.Model, "GPDesignerNode object with null project reference");
				}
			}
			// Change flags, view scheme rescan and workflow reactivation follow the same rules as
			// in RenameObjectReference.
			if (anInfo.MainObject != null)
				anInfo.MainObject.Changed = true;
			else if (anInfo.UsingObject is IDefAttributes)
				((IDefAttributes)anInfo.UsingObject).Changed = true;

			// if we rename a class that is in view scheme - force the solution to rescan - this is specific for view schemes
			if (anInfo.MainObject is AlfaViewScheme)
				((AlfaViewScheme)anInfo.MainObject).RescanItems();

			#region Deactivate and activate the used workflow template if it is active so that it gets refreshed when changed
			try
			{
				// The change usage is at the workflow template level
				if (anInfo.MainObject is AlfaWorkflowTemplate)
				{
					AlfaWorkflowTemplate template = (AlfaWorkflowTemplate)anInfo.MainObject;
					if (template.IsActive)
					{
						template.State = AlfaWorkflowTemplate.States.Plan;
						AlfaWorkflowManager.ActivateTemplate(ms, template.Reference, false);
					}
				}
				// the change usage is at the work item level
				if (anInfo.UsingObject is AlfaWorkflowTemplate)
				{
					AlfaWorkflowTemplate workitem = (AlfaWorkflowTemplate)anInfo.UsingObject;
					if (workitem.IsActive)
					{
						workitem.State = AlfaWorkflowTemplate.States.Plan;
						ms.WorkflowManager.ActivateTemplate(workitem, false);
					}
				}

			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
			}
			#endregion

			return true;
		}

	}


}
