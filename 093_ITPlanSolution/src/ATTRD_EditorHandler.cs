/*
 * Edits an attribute definition through a grid of meta-attributes. OnEnterView loads the
 * definition from the view's instance into attrDef and fills orgDef from it for Reset and for the
 * reference-range update at exit. Each data request first writes earlier grid edits back into
 * attrDef, then rebuilds meta-definitions, values and the grid from it, unless an action just
 * cleared bGetObjectData. Actions delete rows, restore the original, or react to Type and Class
 * edits by resetting dependent values and toggling row visibility. A confirmed exit saves the grid
 * into attrDef and writes it into the instance.
 */
using System;
using System.Text;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ATTRD_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Created in OnEnterView; every other handler uses it and relies on that entry having run.
        /// </summary>
        private AttributeManager am;
        /// <summary>
        /// Null before the first data request and after Reset; null makes the next request rebuild
        /// without saving the old grid.
        /// </summary>
        private AlfaDataSet dsDef;
        private AttributeDefArray metaDefs;
        /// <summary>
        /// Holds the edited meta-values; SaveChanges copies the grid into it before anything reads
        /// it.
        /// </summary>
        private AttributeValueArray metaValues;
        private AlfaRefArray orgRefRange = new AlfaRefArray();
        private AlfaRefArray currRefRange = new AlfaRefArray();
        /// <summary>
        /// Definition as loaded on entry; Reset copies it back into a fresh attrDef and exit passes
        /// its RefRange to UpdateRefRange.
        /// </summary>
        private AttributeDef orgDef = new AttributeDef();
        private AttributeDef attrDef = new AttributeDef();
        /// <summary>
        /// When false, the next data request returns the current dsDef without rebuilding it, and
        /// that request sets the flag back to true.
        /// </summary>
        private bool bGetObjectData = true;
        /// <summary>
        /// Culture of the last built grid; UpdateDef uses it to store a TypeCaption edit as a
        /// translation or as the plain datum.
        /// </summary>
        private int dataCulture = AlfaMultiCultureManager.Invariant;

        public ATTRD_EditorHandler() : base()
        {       
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                am = new AttributeManager(Cntx);
                AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
                // If the view has no instance, attrDef and orgDef keep their default-constructed
                // state.
                if (inst != null)
                {
                    attrDef.GetFromInstance(inst);
                    orgDef.Set(attrDef);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnAttributeGetData(AlfaAttributeDataSet anObject)
        {
            try
            {
                if (bGetObjectData)
                {
                    // Before rebuilding, the previous grid's edits go into metaValues and then
                    // attrDef, so a new request, for example in another data culture, keeps them.
                    // After Reset dsDef is null and attrDef, filled from orgDef, is used as is.
                    if (dsDef != null)
                    {
                        am.SaveChanges(AlfaReference.Empty, dsDef, metaValues, false);
                        UpdateDef(attrDef, metaValues, dataCulture);
                    }

                    // The culture is taken only after the writeback, so old edits are stored under
                    // the culture they were made in.
                    dataCulture = anObject.DataCulture;
                    metaDefs = CreateDefMetaDef();
                    metaValues = CreateDefValues(attrDef, metaDefs, dataCulture);
                    // Visibility is set from attrDef's type before the data set is built from
                    // metaValues.
                    CheckVisibility(attrDef.Type, metaValues);
                    dsDef = am.CreateAttributesDataSet(metaValues, false);
                    am.CreateColInfos(dsDef, false);
                    dsDef.Info.AllowReorder = true;                        
                }
                // Turns the skip flag back on, so an action suppresses at most one rebuild.
                bGetObjectData = true;
                anObject.DataSet = dsDef;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }  
        
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnAttributeExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string msg = anInfo.Name;
                switch (msg)
                {
                    case ("DeleteAttribute"):
                        // Removes the selected rows; clearing bGetObjectData keeps this edited
                        // grid for the next request instead of rebuilding it from attrDef.
                        am.RemoveAttributeValues(dsDef, dsDef.SelectedIndexes);
                        dsDef.ClearSelect();
                        anObject.RunTimeSettings.Clear();
                        bGetObjectData = false;
                        break;
                    case ("Reset"):
                        // A fresh definition filled from orgDef replaces the edited one, and a
                        // null dsDef makes the next request rebuild without writing back the
                        // discarded grid.
                        attrDef = new AttributeDef();
                        attrDef.Set(orgDef);
                        dsDef = null;
                        bGetObjectData = true;
                        break;
                    case ("EditAttribute"):
                        int nRow = anInfo.Row;
                        AttributeValue val = AttributeValue.GetValueObject(dsDef, nRow);
                        AttributeEditInfo info = (AttributeEditInfo)anInfo.Argument;
                        anObject.GridEditComplete(anInfo);
                        info.SolutionHandled = true;
                        // For a changed multi-valued row, its sub-rows get category StringItem for
                        // StringEnum and RefItem for ObjectEnum or Selector; other types get none.
                        if (info.Changed && val.Def.MultipleValues)
                        {
                            if (val.Def.Type == AttributeType.StringEnum)
                                am.SetRowCategory(dsDef[nRow].Rows, "StringItem");
                            else
                                if ((val.Def.Type == AttributeType.ObjectEnum) || (val.Def.Type == AttributeType.Selector))
                                am.SetRowCategory(dsDef[nRow].Rows, "RefItem");
                        }
                        // A Type edit resets the dependent rows and is reported as changed
                        // whatever the grid said.
                        if (val.Def.Name == "Type")
                        { 
                            OnChangeType();
                            info.Changed = true;
                        }
                        // A Class edit is likewise reported changed, after Objects is cleared and
                        // re-shown or hidden.
                        if (val.Def.Name == "Class")
                        {
                            OnChangeClass();
                            info.SolutionHandled = true;
                            info.Changed = true;
                        }
                        bGetObjectData = false;
                        break;                    
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    // Same save-then-update order as in OnAttributeGetData, followed by writing
                    // attrDef into the instance.
                    am.SaveChanges(AlfaReference.Empty, dsDef, metaValues, false);
                    UpdateDef(attrDef, metaValues, dataCulture);
                    AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
                    attrDef.PutIntoInstance(inst, false);
                    // UpdateRefRange receives the reference range captured on entry, next to the
                    // edited one held in attrDef.
                    attrDef.UpdateRefRange(Cntx, orgDef.RefRange);
                    AttributeManager.Reset();
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }

        /// <summary>
        /// Parses the Type row's text with Enum.Parse; text that is not an AttributeType name
        /// throws, and the calling action handler records the error.
        /// </summary>
        private AttributeType GetMetaType()
        {
            string strType = metaValues.GetString("Type");
            return (AttributeType)Enum.Parse(typeof(AttributeType), strType);
        }

        /// <summary>
        /// Saves the grid, reads the new type, clears type-dependent values, sets row visibility
        /// for that type and refreshes the grid rows by definition name.
        /// </summary>
        private void OnChangeType()
        {
            am.SaveChanges(AlfaReference.Empty, dsDef, metaValues, false);
            AttributeType aType = GetMetaType();
            ResetTypeValues(aType, metaValues);
            CheckVisibility(aType, metaValues);
            am.UpdateAttributesDataSetByDefName(dsDef, metaValues, false);      
        }

        private void OnChangeClass()
        {
            // Read before SaveChanges, so it holds the class as it was before this edit; an
            // unchanged class returns early and Objects keeps its references.
            string orgClass = metaValues.GetString("Class");
            am.SaveChanges(AlfaReference.Empty, dsDef, metaValues, false);
            AttributeType aType = GetMetaType();
            string st = metaValues.GetString("Class");
            if (st == orgClass)
                return;
            // A cleared class hides and empties Objects; a new class, e.g. Server, shows an empty
            // Objects whose control info becomes "Class:Server".
            if (st == "")
            { 
                AttributeValue val = metaValues.FindByDefName("Objects");
                val.Visible = false;
                val.RefValue = new AlfaRefArray();
            }
            else
            {
                AttributeValue val = metaValues.FindByDefName("Objects");
                val.Visible = true;
                val.RefValue = new AlfaRefArray();
                val.Def.ControlInfo = "Class:" + st;
            }
            // CheckVisibility then overrides the Objects visibility set above for the current
            // type: ObjectEnum follows IsDefined("Class"), Selector and simple types hide it,
            // StringEnum hides it too.
            CheckVisibility(aType, metaValues);
            am.UpdateAttributesDataSetByDefName(dsDef, metaValues, false);       
        }

        private void ResetTypeValues(AttributeType aType, AttributeValueArray values)
        {
            // Only types whose enum value lies from String to Selector inclusive are reset; any
            // other type leaves the values unchanged.
            if (aType >= AttributeType.String && aType <= AttributeType.Selector)
            {              
                AttributeValue val = values.FindByDefName("DefaultValue");
                if (val != null)
                { 
                    // DefaultValue is cleared and retyped to the new type so it is edited and
                    // stored as that type.
                    val.Reset();
                    val.Def.Type = aType;
                    val.Type = aType;
                }
                // Type-specific settings start empty again: single value, no range, no class and
                // no objects.
                values.SetValue("MultipleValues", false);
                values.SetValue("Range", "");
                values.SetValue("Class", "");
                values.SetValue("Objects", new AlfaRefArray());                
            }
        }

        private void CheckVisibility(AttributeType aType, AttributeValueArray values)
        {
            // Simple types show only DefaultValue; StringEnum shows MultipleValues and Range;
            // ObjectEnum and Selector show MultipleValues and Class. A type outside the listed
            // cases leaves visibility as it was.
            switch (aType)
            { 
                case AttributeType.String:
                case AttributeType.Integer:
                case AttributeType.Real:
                case AttributeType.Date:
                case AttributeType.Boolean:
                case AttributeType.Text:
                    values.SetVisible("DefaultValue", true);
                    values.SetVisible("MultipleValues", false);
                    values.SetVisible("Range", false);
                    values.SetVisible("Class", false);
                    values.SetVisible("Objects", false);
                    break;
                case AttributeType.StringEnum:
                    values.SetVisible("DefaultValue", false);
                    values.SetVisible("MultipleValues", true);
                    values.SetVisible("Range", true);
                    values.SetVisible("Class", false);
                    values.SetVisible("Objects", false);
                    break;
                case AttributeType.ObjectEnum:
                    values.SetVisible("DefaultValue", false);
                    values.SetVisible("MultipleValues", true);
                    values.SetVisible("Range", false);
                    values.SetVisible("Class", true);
                    bool bObjs = values.IsDefined("Class");
                    values.SetVisible("Objects", bObjs);
                    break;
                case AttributeType.Selector:
                    values.SetVisible("DefaultValue", false);
                    values.SetVisible("MultipleValues", true);
                    values.SetVisible("Range", false);
                    values.SetVisible("Class", true);
                    values.SetVisible("Objects", false);
                    break;
            }
        }

        /// <summary>
        /// Builds one value per meta-definition in a fixed order, each taken from the matching part
        /// of aDef.
        /// </summary>
        private AttributeValueArray CreateDefValues(AttributeDef aDef, AttributeDefArray metaDefs, int aDataCulture)
        {          
            AttributeValueArray valueList = new AttributeValueArray();            
            AttributeValue val = null;
            AlfaReference refSelf = AlfaReference.Empty;
            val = metaDefs.Find("Type").CreateValue(refSelf);
            val.TextValue = aDef.Type.ToString();
            valueList.Add(val);

            val = new AttributeValue(metaDefs.Find("TypeCaption"));
            // For a non-invariant culture the caption is the translation for that culture when
            // defined, otherwise left empty; the invariant culture uses the stored caption text.
            if (aDataCulture != AlfaMultiCultureManager.Invariant)
            {
                AlfaTrValue text = aDef.TypeCaptionVal.GetTranslation(dataCulture);
                if ((text != null) && text.Defined())
                    val.TextValue = text.Datum;
            }
            else
                val.TextValue = aDef.TypeCaptionVal.ToString();
            valueList.Add(val);

            // The DefaultValue meta-definition is retyped to the definition's type before its
            // value is created, so the XML default is read as that type.
            AttributeDef defVal = metaDefs.Find("DefaultValue");
            defVal.Type = aDef.Type;
            val = defVal.CreateValue(refSelf);
            val.SetXmlStringValue(aDef.DefValue);
            valueList.Add(val);

            val = metaDefs.Find("MultipleValues").CreateValue(refSelf);
            val.SetBool(aDef.MultipleValues);
            valueList.Add(val);

            val = metaDefs.Find("Range").CreateValue(refSelf);
            val.TextValue = aDef.ControlInfo;
            valueList.Add(val);

            val = metaDefs.Find("Class").CreateValue(refSelf);
            string strClass = "Class:";
            // ControlInfo "Class:Server" gives the Class row "Server" and the Objects
            // meta-definition "Class:Server"; other text is shown raw in both Range and Class, and
            // visibility decides which one UpdateDef reads back.
            if (aDef.ControlInfo.StartsWith(strClass))
            {
                metaDefs.Find("Objects").ControlInfo = aDef.ControlInfo;
                val.TextValue = aDef.ControlInfo.Substring(strClass.Length);
            }
            else
                val.TextValue = aDef.ControlInfo;
            valueList.Add(val);

            val = metaDefs.Find("Objects").CreateValue(refSelf);
            val.RefValue = aDef.RefRange;
            valueList.Add(val);

            return valueList;
        }

        /// <summary>
        /// Copies back only visible values, so rows hidden for the current type cannot overwrite
        /// the definition. The order matters: Class comes after Range, so a visible class replaces
        /// ControlInfo, and Objects comes after Class.
        /// </summary>
        private void UpdateDef(AttributeDef aDef, AttributeValueArray metaValues, int aDataCulture)
        {
            for (int i = 0; i < metaValues.Count; i++)
            {
                AttributeValue val = metaValues[i];
                if (!val.Visible)
                    continue;
                switch (val.Def.Name)
                {
                    case "Name":
                        aDef.Name = val.TextValue;
                        break;
                    case "Description":
                        aDef.Name = val.TextValue;
                        break;
                    case "Type":
                        // Enum.Parse throws for text that is not an AttributeType name.
                        aDef.Type = (AttributeType)Enum.Parse(typeof(AttributeType), val.TextValue);
                        break;
                    case "TypeCaption":
                        if (aDataCulture != AlfaMultiCultureManager.Invariant)
                        {
                            aDef.TypeCaptionVal.PutTranslation(val.TextValue, aDataCulture);
                        }
                        else
                            aDef.TypeCaptionVal.Datum = val.TextValue;
                        break;
                    case "DefaultValue":
                        aDef.DefValue = val.GetXmlStringValue();
                        break;
                    case "MultipleValues":
                        aDef.MultipleValues = val.GetBool();
                        break;
                    case "Range":
                        aDef.ControlInfo = val.TextValue;
                        break;
                    case "Class":
                        // An empty class drops a class limit and its objects; other ControlInfo text
                        // is left as set by Range.
                        if (val.TextValue != "")
                            aDef.ControlInfo = "Class:" + val.TextValue;
                        else if (aDef.ControlInfo != null && aDef.ControlInfo.StartsWith("Class:"))
                        {
                            aDef.ControlInfo = "";
                            aDef.RefRange = new AlfaRefArray();
                        }
                        break;
                    // When Objects is visible, its references replace any RefRange emptied by the
                    // Class case above.
                    case "Objects":
                        aDef.RefRange = val.RefValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the seven meta-definitions in the order CreateDefValues looks them up by name.
        /// </summary>
        private AttributeDefArray CreateDefMetaDef()
        {
            AttributeDefArray metaDefs = new AttributeDefArray();
            AttributeDef metaDef = null;
            metaDef = new AttributeDef("Type", AttributeType.StringEnum);
            metaDef.SetTrCaption(SolTr.Translate("Type"));
            // These names are parsed back into AttributeType with Enum.Parse, so each must match
            // an enum member exactly.
            AlfaStrArray sa = new AlfaStrArray("String,Integer,Real,Date,Boolean,Text,StringEnum,ObjectEnum,Selector", ',');
            metaDef.Range = Cntx.CreateStringDataSet(sa, false, false, false);
            metaDefs.Add(metaDef);

            metaDef = new AttributeDef("TypeCaption", AttributeType.String);
            metaDef.SetTrCaption(SolTr.Translate("Type Caption"));
            metaDefs.Add(metaDef);
            
            metaDef = new AttributeDef("DefaultValue", AttributeType.String);
            metaDef.SetTrCaption(SolTr.Translate("Default Value"));
            metaDefs.Add(metaDef);

            metaDef = new AttributeDef("MultipleValues", AttributeType.Boolean);
            metaDef.SetTrCaption(SolTr.Translate("Multiple Values"));
            metaDefs.Add(metaDef);

            metaDef = new AttributeDef("Range", AttributeType.Text);
            metaDef.SetTrCaption(SolTr.Translate("Range"));
            metaDefs.Add(metaDef);

            metaDef = new AttributeDef("Class", AttributeType.StringEnum);
            metaDef.SetTrCaption(SolTr.Translate("Class"));
            metaDef.MultipleValues = false;
            // The class choices are built per model by GetClassesDataSet.
            metaDef.Range = GetClassesDataSet();
            metaDefs.Add(metaDef);

            metaDef = new AttributeDef("Objects", AttributeType.Selector);
            metaDef.SetTrCaption(SolTr.Translate("Objects"));
            metaDef.MultipleValues = true;
            metaDef.Reorderable = true;
            metaDefs.Add(metaDef);

            return metaDefs;
        }

        /// <summary>
        /// Lists selectable class contexts: a class with stereotypes adds one "Name:Stereotype"
        /// entry per stereotype, a class without them adds its bare name, and excluded or
        /// non-searchable entries are skipped.
        /// </summary>
        private AlfaDataSet GetClassesDataSet()
        {            
            AlfaStrArray classes = new AlfaStrArray(100);
            int cnt = Cntx.ModelSource.Classes.Count;
            for (int i = 0; i < cnt; i++)
            {
                AlfaClass oClass = Cntx.ModelSource.Classes[i];
                if (oClass.Stereotypes.Count > 0)
                {
                    for (int j = 0; j < oClass.Stereotypes.Count; j++)
                    {
                        string ctx = oClass.Name + ":" + oClass.Stereotypes[j].Name;
                        if (!Cntx.ModelSource.Solution.IsClassExcluded(ctx) &&
                              Cntx.ModelSource.Solution.IsClassSearchable(ctx))
                            classes.Add(ctx);
                    }
                }
                else
                if (!Cntx.ModelSource.Solution.IsClassExcluded(oClass.Name) && 
                      Cntx.ModelSource.Solution.IsClassSearchable(oClass.Name))
                    classes.Add(oClass.Name);               
            }
            AlfaStrArray cString = CommonUtil.GetClassTrCaptions(Cntx, classes);
            AlfaDataSet dsClasses = Cntx.CreateStringDataSet(classes, false, false, false);
            // Swap the translations in dsClass here.
            CommonUtil.TranslateStringDataSet(dsClasses, cString);
            // The empty row offers "" as a choice, which OnChangeClass and UpdateDef treat as no
            // class.
            dsClasses.AddEmptyRow();
            // Sorting on the first column orders the choices after their display text has been
            // translated.
            dsClasses.SortColumns.Add(dsClasses.Columns[0]);
            dsClasses.Sort();
            return dsClasses;
        
        }
    }
}
