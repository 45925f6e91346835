using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;

using PrideRen;
using MibeNor;

namespace ITPlanSolution {
    //////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
    /// <summary>Edit handler for GenericAttribute editors</summary>
    //////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
    [AlfaClass("EditorHandler")]
    public class GenericAttribute_EditorHandler : AlfaExecutable
    {
        /// <summary>The generic attribute manager for handling editing</summary>
        GenericAttributeManager gam;

        /// <summary>The edited attribute currently edited</summary>
        GenericAttribute attr;

        /// <summary>All possible attribute values, initialized if type is enumeration</summary>
        AlfaDataSet valueDS;

        bool isNew = false;

        string defaultRange = "";

        public GenericAttribute_EditorHandler()
        {
        }

        //////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>General onEnterView</summary>
        //////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // create context
				gam = new GenericAttributeManager(Cntx);
				// load attribute to edit
                attr = gam.GetAttributeForEdit(aView.BaseReference);
                if (attr == null)
                {
                    isNew = true;
                    attr = new GenericAttribute();
                }
                // attr.Name is displayed in caption
                attr.Name = "Value";

                defaultRange = Cntx.GetStrValue(aView.BaseReference, "Range");
				if (Cntx.GetStrValue(aView.BaseReference, "Type")!= AttributeType.StringEnum.ToString())
					Cntx.ClearValue(aView.BaseReference, "Range");

			}
			catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }

        }

        //////////////@Handler.Code$4.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnGetTypes</summary>
        //////////////@Handler.Code$4.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTypes( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaControl ctrl = (AlfaControl)aCtrl;
                ctrl.ClearData();
                AlfaDataSet ds = gam.CreateTypesDataSet();
                if (attr != null)
                {
                    ds.Select(attr.RawType, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }


        }

        //////////////@Handler.Code$7.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>Get property's range enumeration values</summary>
        //////////////@Handler.Code$7.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRange(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
				if (aView.GetCntxStrValue("Type") != AttributeType.StringEnum.ToString())
				{
					((AlfaControl)aCtrl).ClearData();
					aCtrl.Enabled = false;
				}
				else
				{
					aCtrl.Enabled = true;
					((AlfaControl)aCtrl).Data = defaultRange;
					Cntx.PutValue(aView.BaseReference, "Range", defaultRange);
				}
			}
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$5.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnGetGroups</summary>
        //////////////@Handler.Code$5.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetGroups( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaReference ownerRef = Cntx.GetRefValue(aView.BaseReference, "Owner");
                AlfaDataSet ds = gam.GetAttributeGroups(ownerRef, true);
                if (!isNew)
                {
                    ds.Select(attr.Group, true);
                }
                aCtrl.DataSet = ds;
                aCtrl.Data = Cntx.GetStrValue(aView.BaseReference, "Group");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$6.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnGetPropertyGroups</summary>
        //////////////@Handler.Code$6.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPropertyGroups( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaReference ownerRef = Cntx.GetRefValue(aView.BaseReference, "Owner");
                AlfaDataSet ds = gam.GetAttributePropertyGroups(ownerRef, true);
                aCtrl.DataSet = ds;
                string selectedGroup = Cntx.GetStrValue(aView.BaseReference, "PropertyGroup");
                ds.Select(selectedGroup, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$8.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>Provide the GenericAttribute properties editor</summary>
        //////////////@Handler.Code$8.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                //Separate to value editor, but include them in properties
                anObject.IsOneValueEditor = true;
                anObject.ViewType = AlfaPresentationPropertyGrid.ViewTypes.Alphabetical;
                // make a dictionary with all attributes
                GenericAttributeDictionary attrs = new GenericAttributeDictionary();
                attrs.Add(attr.Name, attr);
                // turn UI to tech
                GenericAttributeDictionary techs = attrs.CreateTechDictionary();
                // desribe grid object
                anObject.SelectedObject = null;
                GenericAttributeDictionaryDescriptor techDesc = new GenericAttributeDictionaryDescriptor(anObject,techs);
                anObject.SelectedObject = techDesc;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        //////////////@Handler.Code$10.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>Exit view</summary>
        //////////////@Handler.Code$10.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
				if (!bRes)
					return;

				if (valueDS != null)
				{
					//Only one row is represented by valueDS - one row per one queried attribute (mandatory first)
					AlfaValue aValue = valueDS[0][0];
					attr.SetAlfaValue(aValue);
				}

				Cntx.PutValue(aView.BaseReference, "Value", attr.Value);

				// Property does not have editors, data updated through valueDS
				
				if (!isNew)
					PropagateChangesToChildObjects(aView);

				AlfaStrArray range = CheckRange(aView.BaseReference);
				if (range != null && !string.IsNullOrEmpty(attr.Value) && !range.Contains(attr.Value))
					throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected value '{0}' is not part of the configured range"), attr.Value));

                #region Update data workbench cache for attributes of ClassConfiguration
                AlfaClass classConfiguration = Cntx.ModelSource.FindClassByName("ClassConfiguration");
                if (classConfiguration != null)
                {
                    AlfaReference owner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                    if (!AlfaReference.IsNullOrEmpty(owner) && owner.ClassId == classConfiguration.Id)
                    {
                        AlfaClass cls = Cntx.FindClassByName(Cntx.GetStrValue(owner, "ClassName"));
                        string stereotype = Cntx.GetStrValue(owner, "Stereotype");
                        GenericAttributeClassConfigurationManager.Reset(cls, stereotype);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        AlfaStrArray CheckRange(AlfaReference aBaseRef)
        {
            string range = Cntx.GetStrValue(aBaseRef, "Range", false).Trim();
            if (string.IsNullOrEmpty(range))
                return null;
            AlfaStrArray res = new AlfaStrArray() ;
            res.Set(range);

            for (int i = res.Count-1; i >= 0; i--)
				if (res[i].Trim() == "")
					res.RemoveAt(i);

            if (res.Count == 0)
                return res;

			int maxlen = 128;

			for (int i = 0; i < res.Count; i++)
				if (res[i].Length > maxlen)
					throw new Exception(string.Format(SolTr.Translate("Value {0} exceeds allowed length {1}."), res[i], maxlen));
				
			return res;
		}

        private void PropagateChangesToChildObjects(IAlfaView aView)
        {
            AlfaSql sql = new AlfaSql("GenericAttribute", "Base");
            sql.Where = "(AND Base="+aView.BaseReference.ToSqlString() +")";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Rows.Count > 0)
            {
                string name =Cntx.GetStrValue(aView.BaseReference, "Name");
                string pgroup = Cntx.GetStrValue(aView.BaseReference, "PropertyGroup");
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    AlfaInstance childObj = Cntx.GetInstanceForUpdate(row.Reference);
                    childObj.PutValue("Name", name);
                    childObj.PutValue("PropertyGroup", pgroup);
                }

            }
        }

        //////////////@Handler.Code$11.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On type changed</summary>
        //////////////@Handler.Code$11.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTypeChanged( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                string type = Cntx.GetStrValue(aView.BaseReference, "Type");
                // set value type, empty value will be created
                attr.SetType(type);
                // create value control, irrelated to current one
                gam.CreateControlInfo(attr, true, true );
                // clear value
                attr.Value = "";
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }
    }
}
