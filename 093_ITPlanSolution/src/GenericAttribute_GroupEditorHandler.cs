using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution {
    //////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
    /// <summary>Editor handler for Generic Attribute Group editor</summary>
    //////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
    [AlfaClass("EditorHandler")]
    public class GenericAttribute_GroupEditorHandler : AlfaExecutable
    {
        GenericAttributeManager gam;
        GenericAttributeDictionary attrs;
        // show all possible, to be able to sort them
        ClassConfigurationManager ccm;
        AlfaReference confRef = AlfaReference.Empty;
        string baseClassName = "";

        public GenericAttribute_GroupEditorHandler()
        {
        }

        //////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnEnterView</summary>
        //////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                baseClassName = Cntx.GetClassAndStereotypeName(aView.BaseReference);
                // load configuration
                ccm = new ClassConfigurationManager(Cntx);
                confRef = ccm.GetConfigurationObject(baseClassName);

                //General Manager
                gam = new GenericAttributeManager(Cntx);
                //Atributes for the Group
                attrs = gam.GetAttributesForEdit(aView.BaseReference);

                if (!confRef.IsEmpty)
                {
                    AlfaRefArray myAttrConfRefs = attrs.GetBaseAttrReferences();
                    GenericAttributeDictionary confAttrs = gam.GetAttributesForEdit(confRef);
                    foreach (string attrName in confAttrs.Keys)
                    {
                        GenericAttribute confAttr = confAttrs[attrName];
                        if (!myAttrConfRefs.Contains(confAttr.Reference) && !attrs.ContainsKey(attrName))
                        {
                            //Clone as prospect
                            confAttr.BaseAttrRef = confAttr.Reference;
                            confAttr.Reference = AlfaReference.Empty;
                            attrs.Add(attrName, confAttr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$3.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>Provide Generic Attribute grid</summary>
        //////////////@Handler.Code$3.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                //Include both Value + Properties in one editor
                anObject.ViewType = AlfaPresentationPropertyGrid.ViewTypes.Categorized;
                anObject.HasMethodTab = false;

                // turn UI to tech
                GenericAttributeDictionary techs = attrs.CreateTechDictionary();
                // desribe grid object
                anObject.SelectedObject = null;
                GenericAttributeDictionaryDescriptor techDesc = new GenericAttributeDictionaryDescriptor(anObject, techs);
                anObject.SelectedObject = techDesc;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        //////////////@Handler.Code$4.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnExitView</summary>
        //////////////@Handler.Code$4.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
				if (!bRes)
					return;
						
				foreach (GenericAttribute attr in attrs.Values) {
					if (attr.Reference.IsEmpty) {
                        AlfaInstance ai = Cntx.CreateInstance("GenericAttribute");
						gam.SetInstanceValues(ai, attr);
						ai.PutValue("Owner", aView.BaseReference);
					}
					else {
						Cntx.GetInstanceForUpdate(attr.Reference);
                        Cntx.PutValue(attr.Reference, "Value", attr.Value);
							
					}
				}	
			}
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }

			return;
		}
    }
}
