/*
 * Lists, creates and links the objects tied to an issue through DemandFeatureIssue relation
 * instances. OnInitObject stores the issue's owner and decides whether a new demand also gets a
 * DemandArch link to that owner. OnGetData reads the view definition, sets the create buttons and
 * queries DemandFeatureIssue joined to the one configured class. The create actions copy issue
 * values into the new demand or feature and then add a relation instance, add skips objects that
 * are already linked, and detach deletes the relation instance. The issueOwner and
 * bDemandArchElement fields set in OnInitObject are read later by EnableButtons, CreateDemand and
 * CreateFeature, which otherwise see their empty defaults.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ISU_DerivedObjects : ObjectRelationDataSet
	{
		public ISU_DerivedObjects()
		{
			this.bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]		//$H2wk
		override public void OnInitObject(AlfaPresentationObject anObject)
		{
			base.OnInitObject(anObject);
			try
			{
				// The owner is kept in a field because button enabling, demand creation and
				// feature creation all need it after initialisation.
				this.issueOwner = this.Cntx.GetRefValue(anObject.BaseReference, "Owner");
				string lOwnerClassName = this.Cntx.GetClassName(this.issueOwner);

				// The selector definition is read only when the view has a CreateDemand button;
				// otherwise bDemandArchElement stays false and no DemandArch instance is ever
				// created.
				if (anObject.FindButtonByName("CreateDemand") != null)
				{
					AlfaModelSource lModel = this.Cntx.ModelSource;
					AlfaXmlObject lXmlObject = lModel.ViewManager.GetXmlObjectDef("DEM_ArchitectureElementSelectorDef");
					if (lXmlObject != null)
					{
						ObjectSelectorDef lDef = new ObjectSelectorDef();
						lDef.ReadXml(lXmlObject.XmlDef, lModel);
						// True only when the selector definition has a class entry for the owner's
						// class.
						this.bDemandArchElement = lDef.GetClassDef(lOwnerClassName) != null;
					}
				}
			}
			catch (Exception anException)
			{
				// Errors are recorded on the presentation object instead of being thrown to the
				// caller.
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]		//$H2wk
		override public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO) anObject).DataSet = (AlfaDataSet) null;
				// The data set was cleared first, so every early return below leaves an empty
				// table.
				this.ReadDefinition(anObject);

				// With no class entries the method returns before the buttons are updated or any
				// query runs.
				if (this.vx.Entries.Count == 0)
					return;

				this.EnableButtons(anObject);

				AlfaClassEntry lEntry = this.vx.Entries[0];	// We have only one class
				string lClassName = lEntry.ClassName;

				AlfaStrArray lShowArray = new AlfaStrArray(lEntry.ShowProps, ',');
				// REFSTR is requested only so TranslateStereotype can read each row's reference,
				// and it is removed again below. For class C with ShowProps "Name,Status" the
				// shown columns become C.Name,C.Status,C.REFSTR.
				lShowArray.Add("REFSTR");
				lShowArray.AddPrefix(lClassName + ".");

				AlfaStrArray lSortArray = new AlfaStrArray(lEntry.SortProps, ',');
				lSortArray.AddPrefix(lClassName + ".");

				AlfaSql lSql = new AlfaSql("DemandFeatureIssue", lShowArray.ToCommaString(), lSortArray.ToCommaString());
				// The inner join keeps only relation rows whose Object is an instance of the
				// configured class.
				lSql.Join = String.Format("INNERJOIN {0} ON DemandFeatureIssue.Object = {0}.REFSTR", lClassName);
				// Limits the rows to relations whose Issue is the current base object, with the
				// reference placed inside quotes.
				lSql.Where = String.Format("DemandFeatureIssue.Issue = '{0}'", ((AlfaPresentationObject) anObject).BaseReference);

				AlfaDataSet lDataSet = this.Cntx.GetDataSet(lSql);

				// This must run before the REFSTR column is removed, because it reads the
				// references from that column.
				lDataSet.TranslateStereotype(this.Cntx.ModelSource, lClassName + ".REFSTR", lClassName + ".Stereotype");
				lDataSet.RemoveColumn(lClassName + ".REFSTR");

				lDataSet.CreateClassBasedDSInfo(lDataSet.Columns, lClassName, false);

				((PageableDataSetBasedPO) anObject).DataSet = lDataSet;
			}
			catch (Exception anException)
			{
				((AlfaPresentationObject) anObject).ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]		//$H2wk
		override public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the two names below are handled; any other action name does nothing.
				switch (anInfo.Name)
				{
					case "CreateDemand":
						AlfaInstance lIssueObj = this.Cntx.GetInstance(anObject.BaseReference);
						if (lIssueObj != null)
						{
							// The demand instance named by the action is filled from the issue
							// before the relation instance links the two.
							AlfaInstance lDemandObj = this.Cntx.GetInstance(anInfo.Reference);
							this.CreateDemand(lIssueObj, lDemandObj);

							// This relation instance is what makes the new demand show up in the
							// list built by OnGetData.
							this.CreateRelationObject(lIssueObj.Reference, lDemandObj.Reference);
						}
						break;

					case "CreateFeature":
						AlfaInstance lIssueObject = this.Cntx.GetInstance(anObject.BaseReference);
						if (lIssueObject != null)
						{
							AlfaInstance lFeatureObj = this.Cntx.GetInstance(anInfo.Reference);
							// Same sequence as for a demand: copy the values first, then link.
							this.CreateFeature(lIssueObject, lFeatureObj);

							this.CreateRelationObject(lIssueObject.Reference, lFeatureObj.Reference);
						}
						break;
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]		//$H2wk
		override public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Before trying to create a relation object make sure it doesn't already exist.
				Dictionary<AlfaReference, AlfaReference> lIssueObjects = this.GetIssueObjects(anObject.BaseReference);

				// GetIssueObjects is keyed by linked object reference, so any selected object that
				// is already linked to this issue is skipped.
				for (int i = 0; i < anInfo.RefBlock.Count; i++)
				{
					AlfaReference lObjRef = anInfo.RefBlock[i];

					if (!lIssueObjects.ContainsKey(lObjRef))
						this.CreateRelationObject(anObject.BaseReference, lObjRef);
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]		//$H2wk
		override public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The row reference is the DemandFeatureIssue instance, as the navigate and edit
				// handlers show by reading its Object value, so only that relation instance is
				// deleted.
				this.Cntx.DeleteInstance(anInfo.Reference);
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]		//$H2wk
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// use the referenced object instead of the relation object
				AlfaReference lRef = this.Cntx.GetRefValue(anInfo.Reference, "Object");
				// When the relation has no Object value, the action goes ahead on the relation
				// instance itself.
				if (!lRef.IsEmpty)
					anInfo.Reference = lRef;
			}
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]   //$H2wk
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// use the referenced object instead of the relation object
				AlfaReference lRef = this.Cntx.GetRefValue(anInfo.Reference, "Object");
				// Same redirect as OnBeforeNavigate, applied to edit actions.
				if (!lRef.IsEmpty)
					anInfo.Reference = lRef;
			}
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


		/// <summary>
		/// Runs on every OnGetData. CreateFeature is enabled only when FeatureManager lists the
		/// owner's class, and the state of CreateDemand is left to DemandManager.
		/// </summary>
		private void EnableButtons(AlfaPresentationObject anObject)
		{
			string lOwnerClassName = this.Cntx.GetClassName(this.issueOwner);

			AlfaButton lFeatureButton = anObject.FindButtonByName("CreateFeature");
			if (lFeatureButton != null)
			{
				FeatureManager lFtrMgr = new FeatureManager(this.Cntx);
				lFtrMgr.Init();

				bool lEnable = lFtrMgr.AvailableClasses.Contains(lOwnerClassName);
				lFeatureButton.Enabled = lEnable;
			}


			lFeatureButton = anObject.FindButtonByName("CreateDemand");
			if (lFeatureButton != null)
			{
				DemandManager lDemMgr = new DemandManager(this.Cntx);
				lDemMgr.Init();
				lDemMgr.UpdateCreateButton(anObject, "CreateDemand");	// Enable/Disable the button depending on the issue type
			}
		}

		/// <summary>
		/// Maps each object linked to the issue to the DemandFeatureIssue instance that links it.
		/// If two rows link the same object, the later row wins. OnAddInstance uses only the keys.
		/// </summary>
		private Dictionary<AlfaReference, AlfaReference> GetIssueObjects(AlfaReference aBaseRef)
		{
			Dictionary<AlfaReference, AlfaReference> lDict = new Dictionary<AlfaReference, AlfaReference>();

			AlfaSql lSql = new AlfaSql("DemandFeatureIssue", "Object", "");
			lSql.Where = "Issue = " + aBaseRef.ToSqlString();
			AlfaDataSet lDataSet = this.Cntx.GetDataSet(lSql);

			for (int i = 0; i < lDataSet.Count; i++)
			{
				AlfaReference lIssueObjRef = lDataSet[i].Reference;	// Remember this is a DemandFeatureIssue instance
				// Column 0 is Object, the only selected property, and it becomes the key.
				AlfaReference lIssueRef = lDataSet[i].GetReference(0);

				lDict[lIssueRef] = lIssueObjRef;
			}

			return lDict;
		}

		/// <summary>
		/// Copies Name, Description and TargetDate, a priority that fits the demand, and the
		/// attachments from the issue into the demand. It returns the same demand instance it was
		/// given.
		/// </summary>
		private AlfaInstance CreateDemand(AlfaInstance anIssue, AlfaInstance aDemand)
		{
			// Copy the values from the issue to the demand
			string lPriority = this.Cntx.GetStrValue(anIssue, "Priority", false);

			this.Cntx.ModelSource.CopyInstance(anIssue, aDemand, "Name,Description,TargetDate");

			// The priority enum is different between issues and demands, so only copy the value if
			// the demand priority enum contains the corresponding item.
			AlfaEnum lEnum = this.Cntx.ModelSource.EnumManager.FindEnum("DemandPriority");
			// If the DemandPriority enum is not found, the priority is never copied.
			if (lEnum != null && lEnum.Items.FindByNative(lPriority) != null)
				aDemand.PutValue("Priority", lPriority);

			ArtifactManager lDestMgr = new ArtifactManager(this.Cntx);
			lDestMgr.CopyAttachments(anIssue, aDemand);

			// Set in OnInitObject when the selector definition covers the owner's class; the
			// DemandArch instance links the demand to the issue owner.
			if (this.bDemandArchElement)
			{
				AlfaInstance lInst = this.Cntx.CreateInstance("DemandArch");
				lInst.PutValue("Demand", aDemand.Reference);
				lInst.PutValue("Object", this.issueOwner);
			}

			return aDemand;
		}

		/// <summary>
		/// Fills the feature from the issue, links it to the issue owner, and adds an
		/// ImpactedObjSubStructure relation for each associated element of one of five listed
		/// classes.
		/// </summary>
		private AlfaInstance CreateFeature(AlfaInstance anIssue, AlfaInstance aFeature)
		{
			// Copy the values from the issue to the feature
			this.Cntx.ModelSource.CopyInstance(anIssue, aFeature, "Name,Description");
			// The issue's TargetDate is stored in the feature's TargetCompletionDate.
			aFeature.PutValue("TargetCompletionDate", anIssue.GetValue("TargetDate"));

			aFeature.PutValue("Object", this.issueOwner);

			// Now copy the attachments
			ArtifactManager lDestMgr = new ArtifactManager(this.Cntx);
			lDestMgr.CopyAttachments(anIssue, aFeature);

			// Now copy the references to all LocalComponent, PlatformElement, BusinessService, and information flow instances.
			// First create the list of classes we need to find.
			AlfaStrArray lClassNameArray = AlfaStrArray.FromCommaString("LocalComponent,PlatformElement,BusinessService,InformationFlow,PlatformInformationFlow");
			// Keyed by class id so that IssueAssoc rows can be matched by their reference's
			// ClassId; a listed class missing from the model is simply left out.
			Dictionary<int, string> lClassNameDict = new Dictionary<int, string>();

			foreach (string lClassName in lClassNameArray)
			{
				AlfaClass lClass = this.Cntx.FindClassByName(lClassName);
				if (lClass != null)
					lClassNameDict[lClass.Id] = lClassName;
			}

			// Now get the affected elements from the IssueAssoc and if the class is one of the
			// specified types then create a relation to the feature.

			AlfaSql lSql = new AlfaSql("IssueAssoc", "Element", "");
			// Element is the only selected column, which is why GetReference(0) reads it below.
			lSql.Where = String.Format("Issue = '{0}'", anIssue.Reference);
			AlfaDataSet lDataSet = this.Cntx.GetDataSet(lSql);

			// An issue with no associations gets no impacted-object relations.
			if (!AlfaDataSet.IsNullOrEmpty(lDataSet))
			{
				for (int i = 0; i < lDataSet.Count; i++)
				{
					AlfaReference lRef = lDataSet[i].GetReference(0);
					// Elements of any other class are ignored.
					if (lClassNameDict.ContainsKey(lRef.ClassId))
					{
						// Create an impacted object relation between the feature and the element.
						this.Cntx.AddRelation(aFeature.Reference, "ImpactedObjSubStructure", lRef);
					}

				}
			}

			return aFeature;
		}

		/// <summary>
		/// Creates a single DemandFeatureIssue with Issue and Object set. It does no duplicate
		/// check itself; OnAddInstance filters first, and the create paths link freshly created
		/// instances.
		/// </summary>
		private void CreateRelationObject(AlfaReference anIssueRef, AlfaReference anObjRef)
		{
			AlfaInstance lInst = this.Cntx.CreateInstance("DemandFeatureIssue");
			lInst.PutValue("Issue", anIssueRef);
			lInst.PutValue("Object", anObjRef);
		}


		/// <summary>
		/// Set in OnInitObject and read by CreateDemand.
		/// </summary>
		private bool bDemandArchElement = false;
		/// <summary>
		/// Owner of the issue, read from its Owner value; it stays Empty until OnInitObject
		/// succeeds.
		/// </summary>
		private AlfaReference issueOwner = AlfaReference.Empty;

	}
}
