/*
 * Shows the IT resources requested by the base object in a sorted grid and creates new resource
 * instances linked to that requestor. On its first call, OnGetData builds a ResourceManager, reads
 * its XML and adds one child button under "&New" for each usable resource sub-stereotype. Each of
 * those buttons carries "CreateResource" and its sub-stereotype in Tag, which OnDuplicateInstance
 * reads to check the chosen provider and fill the new resource. OnDuplicateInstance uses the
 * manager kept in the field, so OnGetData must have run first.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class RSRC_RequestorResources : ObjectRelationDataSet
	{
		/// <summary>
		/// Set once by OnGetData and kept for the handler's lifetime; the CreateResource branch of
		/// OnDuplicateInstance uses it to set the default cost type.
		/// </summary>
		protected	ResourceManager		mngr;

		public RSRC_RequestorResources()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Called before vx is used below for the shown properties and the fixed column
				// count.
				ReadDefinition(anObject);

				// This guard means the manager is built, its XML read and its buttons added only
				// on the first call, so buttons are not added twice.
				if( mngr == null )
				{
					mngr = new ResourceManager(Cntx);	
					mngr.ReadXml();
					CreateButtons(anObject);
				}

				string		properties = vx.GetClassShowProps("ITResource");
				AlfaDataSet	lst;

				// The comma-separated list of ITResource property names becomes the column set,
				// and the requestor is the base reference.
				lst = mngr.GetResourceDataSetByRequestor(anObject.BaseReference, new AlfaStrArray(properties, ','));

				// A null or empty result is handed to the view as is and returns before the
				// columns are set up.
				if( AlfaDataSet.IsNullOrEmpty(lst) )
				{
					anObject.DataSet = lst;
					return;
				}

				// GetColIndex returns -1 for a column that is absent, so the date subtype is set
				// only on date columns that are present.
				if( lst.GetColIndex("ITResource.StartDate") != -1 )
					lst.SetColDateSubType("ITResource.StartDate", AlfaValueType.Date);

				if( lst.GetColIndex("ITResource.EndDate") != -1 )
					lst.SetColDateSubType("ITResource.EndDate", AlfaValueType.Date);

				// Every column is a sort key, taken in column order.
				lst.SortColumns.Set(lst.Columns);
				lst.Sort();

				lst.Info = new AlfaDataSetInfo();
				lst.Info.FixedColCount = vx.NumberOfFixedColumns;

				AlfaClass cls = Cntx.FindClassByName("ITResource");

				// Column names have the form "Class.Property", for example "ITResource.StartDate"
				// splits into two parts. Only two-part names get a header: ITResource columns take
				// their caption and default width from the class metadata, Object.Name is labelled
				// Provider and CostType.Name is labelled Cost Type, both 30 wide. Any other column
				// gets no header info.
				for( int i = 0; i < lst.Columns.Count; i++)
				{
					AlfaStrArray pr = new AlfaStrArray(lst.Columns[i], '.');
					if( pr.Count == 2 )
					{
						if( pr[0].Equals("ITResource") )
						{
							AlfaProperty prop = cls.GetProperty(pr[1]);
							if( prop != null )
							{
								int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
								lst.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, width);
							}
						}
						else if( pr[0].Equals("Object") )
						{
							if( pr[1].Equals("Name") )
								lst.Info.CreateColInfo(Tr.TranslateMM("Provider"), i, 30);
						}
						else if( pr[0].Equals("CostType") )
						{
							if( pr[1].Equals("Name") )
								lst.Info.CreateColInfo(Tr.TranslateMM("Cost Type"), i, 30);
						}
					}
				}

				anObject.DataSet = lst;
			}
			catch(Exception ex)
			{
				// Exceptions are stored on the presentation object's error state and are not
				// rethrown.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// "CreateNew" sets only the requestor to the base instance; every other action
				// falls back to the base handler.
				if(anInfo.Name == "CreateNew")
				{
					anInfo.Instance.PutValue("Requestor", anObject.BaseReference);
				}
				else
					base.OnCreateInstance(anObject, anInfo);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// aSrcRef is the provider the user picked, and Tag holds the sub-stereotype that
				// CreateButtons attached to the button.
				if(anInfo.Parameters.Equals("CreateResource"))
				{
					ArtifactStereotype st = (ArtifactStereotype)anInfo.Button.Tag;
					AlfaInstance src = Cntx.GetInstance(aSrcRef);
					if( src == null )
						throw new AlfaSolutionException(SolTr.Translate("The source object no longer exists."));

					// The provider must belong to the sub-stereotype's class. When the
					// sub-stereotype has a name, the provider's Stereotype value must also equal
					// that name.
					if( !src.Class.Name.Equals(st.ClassName) )
						throw new AlfaSolutionException(SolTr.Translate("The selected resource provider is not valid."));

					if( !string.IsNullOrEmpty(st.Name) )
					{
						string stereotype = Cntx.GetStrValue(src, "Stereotype");
						if(  !st.Name.Equals(stereotype) )
							throw new AlfaSolutionException(SolTr.Translate("The selected resource provider is not valid."));
					}

					// The new resource's stereotype is the ResourceStereotype property if set,
					// otherwise the sub-stereotype name, otherwise its class name. For example,
					// with no ResourceStereotype and Name "X", it becomes "X".
					string resourceStereotype = st.GetStringProperty("ResourceStereotype");
					if(  !string.IsNullOrEmpty(resourceStereotype) )
					{
						anInfo.Instance.SetStereotypeAndID(resourceStereotype);
					}
					else if( !string.IsNullOrEmpty(st.Name) )
					{
						anInfo.Instance.SetStereotypeAndID(st.Name);
					}
					else
					{
						anInfo.Instance.SetStereotypeAndID(st.ClassName);
					}


					anInfo.Instance.PutValue("Requestor", anObject.BaseReference);
					anInfo.Instance.PutValue("Provider", aSrcRef);

					mngr.SetDefaultCostType(anInfo.Instance, st);

					// Start and end dates come from the requestor, Name comes from the provider
					// and Count starts at 1. Currency is set only when the requestor has one.
					DateTime startDate = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
					anInfo.Instance.PutValue("StartDate", startDate);
					DateTime endDate = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
					anInfo.Instance.PutValue("EndDate", endDate);
					anInfo.Instance.PutValue("Name", Cntx.GetStrValue(src, "Name"));
					anInfo.Instance.PutValue("Count", 1);
					AlfaReference currency = Cntx.GetRefValue(anObject.BaseReference, "Currency");
					if(  !currency.IsEmpty )
						anInfo.Instance.PutValue("Currency", currency);
				}
				else if(anInfo.Name == "&Copy")
				{
					AlfaInstance src = Cntx.GetInstance(aSrcRef);
					if(src == null)
						throw new AlfaSolutionException(SolTr.Translate("The source object no longer exists."));

					Cntx.ModelSource.CopyInstance(src, anInfo.Instance, "");

					// This local release-status manager hides the mngr field inside this branch.
					AlfaReleaseStatusManager mngr = new AlfaReleaseStatusManager();
					mngr.Init(Cntx.ModelSource);
					anInfo.Instance.PutValue("Status", mngr.GetDefaultStatus("ITResource"));
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Returns without adding anything if there is no "&amp;New" button, no base instance, or
		/// no requestor stereotype for the instance's class and stereotype.
		/// </summary>
		protected void CreateButtons(AlfaPresentationObject anObject)
		{
			AlfaButton btn = anObject.FindButtonByName("&New");
			if( btn == null )
				return;

			AlfaInstance obj = Cntx.GetInstance(anObject.BaseReference);
			if( obj == null )
				return;

			string cls = obj.Class.Name;
			string stereo = Cntx.GetStrValue(obj, "Stereotype");

			ArtifactStereotype st = mngr.GetRequestorStereotype(cls, stereo);
			if( st == null )
				return;

			// A sub-stereotype is skipped if it has no caption or no known class, or if it names a
			// stereotype its class does not define. Otherwise methamodelInstance becomes "Class"
			// or "Class:Stereotype".
			for( int i = 0; i < st.SubStereotypes.Count; i++ )
			{
				ArtifactStereotype subSt = st.SubStereotypes[i];
				if(  string.IsNullOrEmpty(subSt.Caption) )
					continue;

				AlfaClass subCls = Cntx.FindClassByName(subSt.ClassName);
				if( subCls == null )
					continue;

				string methamodelInstance = subCls.Name;
				if( !string.IsNullOrEmpty(subSt.Name) )
				{
					if( subCls.Stereotypes.Find(subSt.Name) == null )   
						continue;

					methamodelInstance = methamodelInstance + ":" + subSt.Name;
				}

				AlfaButton subBtn = btn.CreateChildButton();
				// The name uses the loop index, so skipped entries leave gaps, such as Resource_0
				// followed by Resource_2.
				subBtn.Name = "Resource_" + i.ToString();
				// OnDuplicateInstance matches this value and reads Tag.
				subBtn.Parameters = "CreateResource";
				subBtn.ClassName = "ITResource";

				string customCaption = subSt.GetStringProperty("ButtonCaption");
				if(  !string.IsNullOrEmpty(customCaption) )
					subBtn.Caption = Tr.TranslateMM(customCaption);
				else
					subBtn.Caption = string.Format(SolTr.Translate("Create {0} Resource"), Tr.TranslateMM(subSt.Caption));
				subBtn.Operation = ButtonOperation.Create;
				subBtn.ApplyTo = "BaseInstance";
				subBtn.EditAfterCreate = true;
				subBtn.Transaction = true;
				subBtn.ShowStereotypeDlg = false;
				subBtn.Tag = subSt;

				// The selector is taken from the sub-stereotype's Selector property, or else from
				// the class selector. With neither, the button stays but is disabled.
				string selector = subSt.GetStringProperty("Selector");
				if( string.IsNullOrEmpty(selector) )
					selector = Cntx.ModelSource.Solution.GetClassSelector(methamodelInstance);

				if( string.IsNullOrEmpty(selector) )
					subBtn.Enabled = false;

				subBtn.ObjectSelector = selector;
			}

			anObject.RootButton.SetId(anObject.Id + "B");
		}

	}
}
