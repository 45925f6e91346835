/*
 * Handles a list of the instances, versions and components that belong to an ICT object, which is
 * the base reference of the presentation object. Framework events arrive as OnGetData, create,
 * duplicate, add, detach, delete, action and selector calls. Each one dispatches on the action or
 * class name to the application, component, standard platform, vendor product or version managers.
 * OnGetData loads the base data. For VendorProduct and Component lists it loads the product info
 * once into tpInfo, and it then sets button captions and visibility from the base object's
 * stereotype. EnableTechnopediaButtons reads tpInfo to enable the hardware or non-hardware
 * creation button. The managers are created on first use and kept in fields for the handler's
 * lifetime.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for ICTO_Instances.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_Instances : ObjectRelationDataSet
	{
		ApplicationManager appMngr;
		ComponentManager compMngr;
		ICTObjectManager ictoMngr;

		public ICTO_Instances()
		{
		}

		/// <summary>
		/// Creates the application manager through the factory on first access and reuses it
		/// afterwards.
		/// </summary>
		private ApplicationManager ApplicationMngr
		{
			get 
			{
				if (appMngr == null)
					appMngr = SolutionFactory.CreateApplicationManager(Cntx);
				return appMngr;
			}
		}

		private ComponentManager ComponentMngr
		{
			get 
			{
				if (compMngr == null)
					compMngr = SolutionFactory.CreateComponentManager(Cntx);
				return compMngr;
			}
		}

		/// <summary>
		/// Product info read by SetVendorProductContext. Once it is set, even to an empty object,
		/// OnGetData does not query it again.
		/// </summary>
		private TechnopediaManager.ProductInfo tpInfo;

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{	
				// The ICT object manager is created lazily here, before the stereotype lookup that
				// needs it.
				if (ictoMngr == null)
					ictoMngr = new ICTObjectManager (Cntx);
				base.OnGetData (anObject);
				if (anObject.DataSet != null)
					ICTObjectVersionManager.SetCategoryForInterimOperations(anObject.DataSet, "");
				ArtifactStereotype st = ictoMngr.GetObjectStereotype (anObject.BaseReference);
				// Product info is only loaded when the class name of vx is VendorProduct or
				// Component.
				if (vx.ClassName == "VendorProduct" || vx.ClassName == "Component")
				{
					if (tpInfo == null)
						SetVendorProductContext(anObject);
				}
				EnableButtons (anObject, st);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}

		}

		/// <summary>
		/// Appends the version link columns to the base show list; for a Component with base
		/// "Name,Status" the result is "Name,Status,PreviousVersion,NextVersion".
		/// </summary>
		protected override string GetClassShowProperties (AlfaClass aClass)
		{
			string sRes = base.GetClassShowProperties (aClass);
			AlfaStrArray arr = GetVersionProps(aClass);
			AlfaStrArray arr1 = new AlfaStrArray (sRes, ',');
			arr1.Adjoin (arr);
			return arr1.ToCommaString();
		}

		/// <summary>
		/// The same version properties are returned as hidden columns, so they sit in the show list
		/// without being displayed.
		/// </summary>
		protected override AlfaStrArray GetHiddenColumns (AlfaClass aClass)
		{
			return GetVersionProps (aClass);
		}

		/// <summary>
		/// Only Application, Component and StandardPlatform carry the version links; any other
		/// class gets an empty list.
		/// </summary>
		private AlfaStrArray GetVersionProps (AlfaClass aClass)
		{
			AlfaStrArray arr = new AlfaStrArray();
			switch(aClass.Name)
			{
				case "Application":
				case "Component":
				case "StandardPlatform":
					arr.Add ("PreviousVersion");
					arr.Add ("NextVersion");
					break;
			}
			return arr;
		}

		/// <summary>
		/// Prefills the new instance from the base object: it is linked as ICTObject and gives its
		/// Name, dates and Icon. If the base instance is missing, nothing is prefilled.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
		public override void OnCreateInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaInstance inst = Cntx.GetInstance(anObject.BaseReference);
				if (inst == null)
					return;

				anInfo.Instance.PutValue ("ICTObject", anObject.BaseReference);
				anInfo.Instance.PutValue ("Name", Cntx.GetStrValue(inst, "Name"));
				anInfo.Instance.PutValue ("StartDate", Cntx.GetDateTimeValue(inst, "StartDate"));
				anInfo.Instance.PutValue ("EndDate", Cntx.GetDateTimeValue(inst, "EndDate"));
				anInfo.Instance.PutValue ("Icon", Cntx.GetStrValue(inst, "Icon"));
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler","OnDuplicateInstance")]
		public override void OnDuplicateInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string cmd = anInfo.Name;
				switch (cmd)
				{
					case "CreateVersion":
						CreateVersion (anObject, aSrcRef, anInfo);
						break;

					case "CreateNewVersionPredecessor":
						CreateNewInterimVersion (anObject, aSrcRef, anInfo, true);
						break;

					case "CreateNewVersionSuccessor":
						CreateNewInterimVersion (anObject, aSrcRef, anInfo, false);
						break;

					// Copies the vendor product found at aSrcRef into the new component and links
					// the result to the base object.
					case "CreateFromTechnopedia_HW":
					case "CreateFromTechnopedia":
						AlfaInstance instVendProd = Cntx.GetInstance (aSrcRef);
						if (instVendProd == null)
							throw new AlfaSolutionException (SolTr.Translate ("The object cannot be found."));
						ComponentMngr.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, instVendProd);
						Cntx.AddRelation (anInfo.Reference, "ICTObject", anObject.BaseReference);
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}

		/// <summary>
		/// Picks the manager by the source's class. An unknown class throws, so the Find follow-up
		/// and the message are set only after a version was created.
		/// </summary>
		private void CreateVersion (AlfaPresentationObject anObject, AlfaReference aSrcRef, AlfaActionInfo anInfo)
		{
			string clName = Cntx.GetClassName (aSrcRef);
			switch (clName)
			{
				case "Application":
					ApplicationMngr.CreateNewVersion (aSrcRef, anInfo.Reference);
					break;

				case "Component":
					ComponentMngr.CreateNewVersion (aSrcRef, anInfo.Reference);
					break;

				case "StandardPlatform":
					StandardPlatformManager.CreateNewVersion (Cntx, aSrcRef, anInfo.Reference);
					break;

				case "VendorProduct":
					VendorProductManager.CreateNewVersion (Cntx, aSrcRef, anInfo.Reference);
					break;

				default:
					throw new AlfaSolutionException (String.Format(SolTr.Translate("The object {0} is not an ICT object version."), clName));
			}
			anInfo.NextOperation = ButtonOperation.Find;
			anInfo.Message = "New Version of " + clName + " created.";
		}

		/// <summary>
		/// The flag selects whether the source becomes the predecessor or the successor of the
		/// interim version.
		/// </summary>
		private void CreateNewInterimVersion (AlfaPresentationObject anObject, AlfaReference aSrcRef, AlfaActionInfo anInfo, bool bSourceAsPredecessor)
		{
			string clName = Cntx.GetClassName (aSrcRef);
			switch (clName)
			{
				case "Application":
					ApplicationMngr.CreateNewInterimVersion (aSrcRef, anInfo.Reference, bSourceAsPredecessor);
					break;

				case "Component":
					ComponentMngr.CreateNewInterimVersion (aSrcRef, anInfo.Reference, bSourceAsPredecessor);
					break;

				case "StandardPlatform":
					StandardPlatformManager stpm = new StandardPlatformManager (Cntx);
					stpm.CreateNewInterimVersion (aSrcRef, anInfo.Reference, bSourceAsPredecessor);
					break;

				case "VendorProduct":
					return;		// VPs can never have an interim version!!

				default:
					throw new AlfaSolutionException (String.Format(SolTr.Translate("The object {0} is not an ICT object version."), clName));
			}
			anInfo.NextOperation = ButtonOperation.Find;
			anInfo.Message = "New Version of " + clName + " created.";
		}

		#region Add / Remove

		[AlfaMethod ("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string cmd = anInfo.Name;
				switch (cmd)
				{
					// Merge needs exactly one selected row, otherwise it does nothing. The
					// incoming reference is saved in Globals as "MergeWithObject" and replaced by
					// the selected row, so the merge target travels on in anInfo.
					case "MergeComponent":
					case "MergeVendorProduct":
						AlfaRefArray arr = anObject.GetSelection();
						if (arr.Count != 1)
							return;
						anObject.Globals["MergeWithObject"] = anInfo.Reference;
						anInfo.Reference = arr[0];
						break;

					case "AddObject":
						// Reassigns an existing instance to the base ICT object.
						ICTObjectVersionManager.ChangeICTObject (Cntx, anInfo.Reference, anObject.BaseReference); 
						break;

					case "CreateFromTechnopedia_HW":
					case "CreateFromTechnopedia":
						Cntx.AddRelation (anInfo.Reference, "ICTObject", anObject.BaseReference);
						break;

					case "CreateNewVersionWithTechnopedia_HW":
					case "CreateNewVersionWithTechnopedia":
						// Creates a new version of the selected component from the chosen vendor
						// product. It swaps anInfo's instance and reference to the new version
						// before linking it, so later handling sees the new object.
						AlfaInstance instVendProd = Cntx.GetInstance (anInfo.Reference);
						if (instVendProd == null)
							throw new AlfaSolutionException (SolTr.Translate("The object cannot be found."));
						AlfaReference rfSelComp = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance newInst = ComponentMngr.CreateNewVersionWithVendorProduct (rfSelComp, anInfo.Reference);
						anInfo.Instance = newInst;
						anInfo.Reference = newInst.Reference;
						Cntx.AddRelation (anInfo.Reference, "ICTObject", anObject.BaseReference);
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}

		[AlfaMethod ("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Detaching clears the instance's ICT object link by setting an empty reference,
				// without deleting the instance.
				ICTObjectVersionManager.ChangeICTObject (Cntx,anInfo.Reference, AlfaReference.Empty); 
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}
		#endregion

		[AlfaMethod("PresentationObjectHandler","OnDeleteInstance")]
		public override void OnDeleteInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Components go through their own delete routine; every other class is handled as
				// an ICT object version.
				if (Cntx.GetClassName(anInfo.Reference) == "Component")
					ComponentMngr.DeleteComponent (anInfo.Reference);
				else
					ICTObjectVersionManager.OnDeleteICTObjectVersion (Cntx, anInfo.Reference);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
		public override void OnExecuteAction (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// ShiftTime prepares a time shift for the current selection; every other action
				// goes to the base class.
				if (anInfo.Name == "ShiftTime")
					ObjectLifeCycleManagerHelper.PrepareShiftOperation (Cntx, anObject.GetSelection(), anInfo);
				else
					base.OnExecuteAction (anObject, anInfo);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}		
		}

		[AlfaMethod ("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string cmd = anInfo.Button.Name;
				switch (cmd)
				{
					// Checks the selected component's next version before the selector opens; an
					// exception thrown here is recorded in ErrorState.
					case "CreateNewVersionWithTechnopedia_HW":
					case "CreateNewVersionWithTechnopedia":
						AlfaReference rfCompRef = ComponentManager.GetSelectedComponent (anObject);
						AlfaInstance compInst = Cntx.GetInstance (rfCompRef);
						ComponentMngr.CheckNextVersion (compInst);
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		}

		/// <summary>
		/// Without a stereotype only the Technopedia buttons are handled, with both flags true, and
		/// the other buttons keep their state. When vx is null nothing is changed.
		/// </summary>
		protected virtual void EnableButtons (AlfaPresentationObject anObject, ArtifactStereotype aSt)
		{
			if (aSt == null)
			{
				EnableTechnopediaButtons (anObject, true, true);
				return;
			}
			if (vx == null)
				return;

			bool bClassAllowed = false;
			bool bAllowCreate = false;
			AlfaStrArray arrSt = new AlfaStrArray();
			AlfaStrArray arrCaptionNames = new AlfaStrArray();

			if (aSt.GetStrArrayProperty ("CreateClasses").Contains (vx.ClassName))
				bAllowCreate = true;

			// Allowed artifacts are "Class" or "Class:Stereotype". Only entries naming an existing
			// class equal to the class name of vx count. For "Component:Server" with a matching
			// class stereotype, "Server" goes to arrSt and its caption is used; otherwise the
			// class caption is used.
			for (int i=0; i<aSt.AllowedArifacts.Count; i++)
			{
				AlfaStrArray ar = new AlfaStrArray (aSt.AllowedArifacts[i], ':');
				AlfaClass cl = Cntx.FindClassByName (ar[0]);
				if (cl == null)
					continue;
				if (cl.Name.Equals (vx.ClassName))
				{
					bClassAllowed = true;
					if (ar.Count == 2)
					{
						if (cl.HasStereotypes)
						{
							AlfaStereotype st = cl.Stereotypes.Find (ar[1]);
							if (st != null)
							{
								arrSt.Adjoin (ar[1]);
								arrCaptionNames.Adjoin (Tr.TranslateMM(st.Caption));
							}
							else
								arrCaptionNames.Adjoin (Tr.TranslateMM(cl.Caption));
						}
						else
							arrCaptionNames.Adjoin (Tr.TranslateMM(cl.Caption));
					}
					else
						arrCaptionNames.Adjoin (Tr.TranslateMM(cl.Caption));
				}
			}
			
			EnableTechnopediaButtons (anObject, bClassAllowed, bAllowCreate);

			AlfaButton rootBtn = null;
			rootBtn = anObject.FindButtonByName ("CreateObject");
			if (rootBtn != null)
			{
				// Captions join every matched caption with "/", such as "Create New
				// Server/Component...".
				rootBtn.Caption = String.Format (SolTr.Translate("Create New {0}..."), arrCaptionNames.ToString("/"));
				// Create, version, delete and edit buttons need both flags. AddObject needs only
				// the class to be allowed, and Retire needs only create permission.
				rootBtn.Visible = bAllowCreate & bClassAllowed;
				rootBtn.Stereotypes.Set (arrSt);
			}

			rootBtn = anObject.FindButtonByName ("CreateVersion");
			if (rootBtn != null)
			{
				rootBtn.Caption = String.Format (SolTr.Translate("Create New Version of Selected {0}..."), arrCaptionNames.ToString("/"));
				rootBtn.Visible = bAllowCreate & bClassAllowed;
			}

			rootBtn = anObject.FindButtonByName ("CreateNewVersionPredecessor");
			if (rootBtn != null)
			{
				rootBtn.Caption = String.Format (SolTr.Translate("Create an Interim Version with Predecessor {0}..."), arrCaptionNames.ToString("/"));
				rootBtn.Visible = bAllowCreate & bClassAllowed;
			}
			rootBtn = anObject.FindButtonByName ("CreateNewVersionSuccessor");
			if (rootBtn != null)
			{
				rootBtn.Caption = String.Format (SolTr.Translate("Create an Interim Version with Successor {0}..."), arrCaptionNames.ToString("/"));
				rootBtn.Visible = bAllowCreate & bClassAllowed;
			}

			rootBtn = anObject.FindButtonByName ("Delete");
			if (rootBtn != null)
			{
				rootBtn.Visible = bAllowCreate & bClassAllowed;
			}

			rootBtn = anObject.FindButtonByName ("Edit");
			if (rootBtn != null)
			{
				rootBtn.Visible = bAllowCreate & bClassAllowed;
			}

			rootBtn = anObject.FindButtonByName ("AddObject");
			if (rootBtn != null)
			{
				rootBtn.Caption = String.Format (SolTr.Translate("Add Existing {0} to {1}..."), arrCaptionNames.ToString("/"), Tr.TranslateMM(aSt.Caption));
				rootBtn.Stereotypes.Set (arrSt);
				rootBtn.Visible = bClassAllowed;
			}

			// The New menu is shown only if at least one of its items is visible and is not a "-"
			// separator.
			rootBtn = anObject.FindButtonByName ("&New");
			if (rootBtn != null)
			{
				bool b = false;
				for (int i=0; i<rootBtn.MenuItems.Count; i++)
				{
					if (rootBtn.MenuItems[i].Visible && !rootBtn.MenuItems[i].Caption .Equals("-"))
					{
						b = true;
						break;
					}
				}
				rootBtn.Visible = b;
			}

			rootBtn = anObject.FindButtonByName ("Retire");
			if (rootBtn != null)
			{
				rootBtn.Caption = string.Format (SolTr.Translate("Retire {0}..."), arrCaptionNames.ToString("/"));
				rootBtn.Visible = bAllowCreate;
			}
		}

		/// <summary>
		/// For a Component the button check is passed to ComponentManager; otherwise the two
		/// Technopedia buttons are handled here.
		/// </summary>
		protected virtual void EnableTechnopediaButtons (AlfaPresentationObject anObject, bool bClassAllowed, bool bAllowCreate)
		{
			if (vx.ClassName == "Component")
			{
				ComponentManager.CheckTechnopediaButtons (Cntx, anObject, bAllowCreate & bClassAllowed);
				return;
			}

			AlfaButton avpBtn = null;
			TechnopediaManager tpMngr = null;
			avpBtn = anObject.FindButtonByName("CreateFromTechnopedia");
			if (avpBtn != null)
			{
				// The Technopedia manager is created once per call, only if one of the buttons
				// exists.
				if (tpMngr == null)
					tpMngr = new TechnopediaManager(Cntx);
				// Visibility is only narrowed: a hidden button stays hidden, and a visible one
				// stays visible only if Technopedia is active and both flags hold.
				if (avpBtn.Visible)
					avpBtn.Visible = tpMngr.IsActive & bAllowCreate & bClassAllowed;
				// With a known product id the non-hardware button is enabled only for types other
				// than "Hardware", and the hardware button only for "Hardware".
				if (avpBtn.Visible && tpInfo != null && tpInfo.Id != "")
					avpBtn.Enabled = tpInfo.Type != "Hardware";
			}
			avpBtn = anObject.FindButtonByName("CreateFromTechnopedia_HW");
			if (avpBtn != null)
			{
				if (tpMngr == null)
					tpMngr = new TechnopediaManager(Cntx);
				if (avpBtn.Visible)
					avpBtn.Visible = tpMngr.IsActive & bAllowCreate & bClassAllowed;
				if (avpBtn.Visible && tpInfo != null && tpInfo.Id != "")
					avpBtn.Enabled = tpInfo.Type == "Hardware";
			}
		}

		private void SetVendorProductContext (AlfaPresentationObject anObject)
		{
			// Reads name, id and type from the ICT object row of the base reference.
			string sql = "SELECT NAME,TP_ID,TP_TYPE FROM ICTOBJECT" + 
				" WHERE REFSTR = " + anObject.BaseReference.ToSqlString();
			AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql (sql);
			// tpInfo is assigned even when no row comes back, which stops OnGetData from repeating
			// the query.
			tpInfo = new TechnopediaManager.ProductInfo();
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				tpInfo.Name = ds[0].GetString (0, true);
				// Id and type are filled and published in Globals as "TechnopediaProduct" only
				// when the name is not empty.
				if (tpInfo.Name != "")
				{
					tpInfo.Id = ds[0].GetString (1, true);
					tpInfo.Type = ds[0].GetString (2, true);
					anObject.Globals["TechnopediaProduct"] = tpInfo;
				}
			}
		}

	}
}
