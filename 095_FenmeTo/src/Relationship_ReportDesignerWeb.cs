/*
 * Backs the designer view for a relationship report. On entry it finds the report's first DataSet
 * presentation control, parses that control's XML into a RelationshipReportDef, fills in default
 * queries where they are blank, and copies the settings onto the view's instance. Control-data
 * handlers fill the dropdowns from the model, and each one enables itself only for the
 * relationship type it belongs to. On a confirmed exit the edited values go back into the same
 * reportDef field, which is serialized into the control's XmlDef and reported to the designer.
 * Because that field is shared, OnEnterView has to run before OnExitView for stored values to
 * carry over.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace FenmeTo
{
    /// <summary>
    /// Tags the class for the "EditorHandler" role. Every public method below carries an AlfaMethod
    /// tag naming the view event it answers. Several methods share the OnGetControlData tag, so
    /// that tag alone does not say which control a method serves.
    /// </summary>
    [AlfaClass("EditorHandler")]

    public class Relationship_ReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Holds the report definition between OnEnterView and OnExitView. OnExitView overwrites
        /// only the fields for the chosen relationship type, so the other type's settings keep
        /// whatever OnEnterView parsed from the XML.
        /// </summary>
        ITPlanSolution.RelationshipReportDef reportDef = new(); 

        public Relationship_ReportDesignerWeb()
        {
        }
        /// <summary>
        /// Runs when the view opens. It loads the stored definition into the view's fields so the
        /// dropdown handlers and OnExitView can read it.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aIView)
        {
            try
            {
                // InitBase runs first because the lines below use alfaReport and ms, and
                // OnExitView later uses controlDef and reportDesigner.
                InitBase(aIView);
                AlfaView aView = aIView as AlfaView;
                AlfaViewDef def = alfaReport.ViewDef;
                // A report without a view definition gets a custom report view built from the
                // model source, so the control search below always has a definition to scan.
                if (def == null)
                {
                    def = alfaReport.CreateCustomReportView(ms);
                }
                AlfaControlDefArray cdArr = def.GetAllControls();
                for (int i = 0; i < cdArr.Count; ++i)
                {
                    AlfaControlDef cDef = cdArr[i];
                    // Only the first control whose Type is "Presentation" and whose SubType is
                    // "DataSet" is used. The break stops at it, and any later matching controls
                    // are ignored.
                    if (cDef.Type.Equals("Presentation") && cDef.SubType.Equals("DataSet"))
                    {
                        controlDef = cDef;
                        break;
                    }
                }
                // Nothing is loaded or copied to the view unless a DataSet control was found.
                if (controlDef != null)
                {
                    // A fresh definition is created before ReadXml, so values parsed from an
                    // earlier control cannot leak into this one.
                    reportDef = new ITPlanSolution.RelationshipReportDef();
                    reportDef.ReadXml(controlDef.XmlDef);
                    // A horizontal query that is empty or only whitespace is replaced by a
                    // built-in default. That default holds the query text, an Instructions block
                    // and a QUERY_XML block listing the properties to show.
                    if (reportDef.HorzQuery.Trim() == "")
                    {
                        reportDef.HorzQuery = "BRIRITOR_QUERY_500 FIND BusinessObject AS B1" +
                                  "\r\nInnerJoin BusinessData AS B2 ON B2.TYPE = B1.REFSTR" +
                                  "\r\nInstructions" +
                                  "\r\n  GROUPBY_EX(\"B1.REFSTR\",\"B2.REFSTR\",\"B1\", 0);" +
                                  "\r\n  REMOVECOLUMNS(\"B1.REFSTR\");" +
                                  "\r\n  REMOVECOLUMNS(\"B2.REFSTR\");" +
                                  "\r\nEndOfInstructions" +
                                  "\r\nAUTODSINFO" +
                                  "\r\nQUERY_XML" +
                                  "\r\n<QueryDef>" +
                                  "\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessObject\" ClassAlias=\"B1\" Name=\"REFSTR\" />" +
                                  "\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessObject\" ClassAlias=\"B1\" Name=\"Name\" />" +
                                  "\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessData\" ClassAlias=\"B2\" Name=\"Name\" />" +
                                  "\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessData\" ClassAlias=\"B2\" Name=\"REFSTR\" />" +
                                  "\r\n</QueryDef>";
                    }
                    // The vertical query gets the same treatment: blank means the built-in default
                    // is used. That default lists SortProperty entries alongside ShowProperty
                    // entries.
                    if (reportDef.VertQuery.Trim() == "")
                    {
                        reportDef.VertQuery = "BRIRITOR_QUERY_500" +
                                   "\r\nFIND ICTObject AS B1" +
                                   "\r\n  InnerJoin Application AS B2 ON B2.ICTObject = B1.REFSTR" +
                                   "\r\nInstructions" +
                                   "\r\n  GROUPBY_EX(\"B1.REFSTR\",\"B2.REFSTR\",\"B1\", 0);" +
                                   "\r\n  REMOVECOLUMNS(\"B1.REFSTR\");" +
                                   "\r\n  REMOVECOLUMNS(\"B2.REFSTR\");" +
                                   "\r\nEndOfInstructions" +
                                   "\r\nAUTODSINFO" +
                                   "\r\nQUERY_XML" +
                                   "\r\n<QueryDef>" +
                                   "\r\n  <ShowProperty Type=\"Property\" ClassName=\"ICTObject\" ClassAlias=\"B1\" Name=\"REFSTR\" />" +
                                   "\r\n  <ShowProperty Type=\"Property\" ClassName=\"ICTObject\" ClassAlias=\"B1\" Name=\"Name\" ShowName=\"ICT Object\" />" +
                                   "\r\n  <SortProperty Type=\"Property\" ClassName=\"Application\" ClassAlias=\"B2\" Name=\"REFSTR\" />" +
                                   "\r\n  <SortProperty Type=\"Property\" ClassName=\"Application\" ClassAlias=\"B2\" Name=\"Name\" />" +
                                   "\r\n</QueryDef>";

                    }
                    // Copies every definition field onto the view instance, under the names the
                    // handlers and OnExitView read back. Some names differ from the field names:
                    // FromClass becomes "FromClassName", Relation becomes "RelName", RelClassName
                    // becomes "RelClass", and ColProperty and RowProperty become "ColPropName" and
                    // "RowPropName".
                    aView.BaseInstance.PutValue("VertQuery", reportDef.VertQuery);
                    aView.BaseInstance.PutValue("VertInstructions", reportDef.VertQueryInstructions);
                    aView.BaseInstance.PutValue("HorzQuery", reportDef.HorzQuery);
                    aView.BaseInstance.PutValue("HorzInstructions", reportDef.HorzQueryInstructions);
                    aView.BaseInstance.PutValue("MaxColLength", reportDef.MaxColLength);
                    aView.BaseInstance.PutValue("RelType", reportDef.RelType);
                    aView.BaseInstance.PutValue("FromLocation", reportDef.FromLocation);
                    aView.BaseInstance.PutValue("FromClassName", reportDef.FromClass);
                    aView.BaseInstance.PutValue("RelName", reportDef.Relation);
                    aView.BaseInstance.PutValue("ToClassName", reportDef.ToClass);
                    aView.BaseInstance.PutValue("RelClass", reportDef.RelClassName);
                    aView.BaseInstance.PutValue("ColPropName", reportDef.ColProperty);
                    aView.BaseInstance.PutValue("RowPropName", reportDef.RowProperty);
                }
            }
            catch (Exception e)
            {
                // Any exception during loading is recorded on the view's error state as an error
                // and is not rethrown.
                aIView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Offers the two relationship types, "Simple" and "Complex", and preselects the stored
        /// one.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRelationshipTypeData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray aStrArr = new AlfaStrArray();
                aStrArr.Add("Simple");
                aStrArr.Add("Complex");
                aCtrl.DataSet = Cntx.CreateStringDataSet(aStrArr, false, false, false);
                string relType = Cntx.GetStrValue(aView.BaseReference, "RelType");
                // Index 0 ("Simple") is chosen when the stored RelType is empty or "Simple". Any
                // other value, such as "Complex", selects index 1. A new report therefore starts
                // as Simple.
                if (string.IsNullOrWhiteSpace(relType) || relType.Equals("Simple"))
                {
                    aCtrl.DataSet.Select(0, true);
                }
                else
                {
                    aCtrl.DataSet.Select(1, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Reads the relationship type from the view instance. The handlers use it to decide
        /// whether their control is enabled.
        /// </summary>
        private string GetRelationType(AlfaView aView)
        {
            return Cntx.GetStrValue(aView.BaseInstance, "RelType"); 
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetFromLocationData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The from-location choice applies only to Simple relationships. For any other
                // type the control is disabled and keeps its previous data set.
                if (!GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;
                AlfaStrArray aStrArr = new AlfaStrArray();
                aStrArr.Add("ROW"); 
                aStrArr.Add("COLUMN"); 
                aCtrl.DataSet = Cntx.CreateStringDataSet(aStrArr, false, false, false);
                string fromLocation = Cntx.GetStrValue(aView.BaseReference, "FromLocation");
                // As with the relationship type, an empty stored value falls back to "ROW".
                // Anything other than "ROW" selects "COLUMN".
                if (string.IsNullOrWhiteSpace(fromLocation) || fromLocation.Equals("ROW"))
                {
                    aCtrl.DataSet.Select(0, true);
                }
                else
                {
                    aCtrl.DataSet.Select(1, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error); 
            }
        }

        /// <summary>
        /// Lists the candidate source classes for a Simple relationship: classes gathered under
        /// "Artifact" that have a table.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetFromClassData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;
                AlfaClass artifactCl = ms.FindClassByName("Artifact");
                // If the model has no "Artifact" class, the method returns with the control
                // enabled but its data set left untouched.
                if (artifactCl == null)
                {
                    return;
                }
                AlfaClassArray aClassArr = new AlfaClassArray();
                artifactCl.GetAllChildren(aClassArr);
                // The gathered classes are sorted before the loop, so the dropdown rows come out
                // in the order Sort gives.
                aClassArr.Sort();
            
                string strFromClassName = Cntx.GetStrValue(aView.BaseReference, "FromClassName");
                
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                // The single "Name" column is typed Reference and each row holds the class itself.
                // The selection is matched by comparing the class Name with the stored
                // FromClassName.
                dSet.AddColumn("Name", AlfaValueType.Reference, false);

                for (int i = 0; i < aClassArr.Count; ++i)
                {
                    // Classes without a table are skipped, so only classes that have a table can
                    // be picked.
                    if (aClassArr[i].HasTable)
                    {
                        AlfaDataSetRow aRow = dSet.AddEmptyRow();
                        aRow[0].Set(aClassArr[i]);
                        if (aClassArr[i].Name.Equals(strFromClassName))
                        {
                            aRow.IsSelected = true;
                        }
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Lists the source class's relations as "ClassName.PropertyName" strings. OnGetToClassData
        /// later splits that same format.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRelationData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;
                string fromClassName = Cntx.GetStrValue(aView.BaseReference, "FromClassName");
                // No relations can be listed until a from-class is chosen. With an empty
                // FromClassName the control stays enabled but gets no new data set.
                if (string.IsNullOrWhiteSpace(fromClassName))
                {
                    return;                    
                }
                string strRelation = Cntx.GetStrValue(aView.BaseReference, "RelName");

                AlfaClass fromClass = ms.FindClassByName(fromClassName);
                if (fromClass == null)
                {
                    return;
                }
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                dSet.AddColumn("Name", AlfaValueType.Reference, false);

                for (int i = 0; i < fromClass.GlobalProperties.Count; i++)
                {
                    AlfaProperty property = fromClass.GlobalProperties[i];
                    // Only reference properties that are persistent and not static count as
                    // relations. OnGetToClassData checks the same three conditions again.
                    if(property.IsReference() && (!property.IsStatic) && property.IsPersistent)
                    {
                        AlfaDataSetRow aRow = dSet.AddEmptyRow();
                        // For example, class "ClassA" with reference property "PropB" gives the
                        // row value "ClassA.PropB", which is compared with the stored RelName to
                        // restore the selection.
                        string strRel = $"{fromClass.Name}.{property.Name}";
                        aRow[0].Set(strRel);
                        if (strRel.Equals(strRelation))
                        {
                            aRow.IsSelected = true;
                        }
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the possible target classes of the chosen relation, taken from the reference
        /// property's type information.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetToClassData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;

                string strRelation = Cntx.GetStrValue(aView.BaseReference, "RelName");
                if (string.IsNullOrWhiteSpace(strRelation))
                {
                    return;
                }
                // The stored relation is split on '.', and exactly two parts are required.
                // "ClassA.PropB" gives ["ClassA", "PropB"], while "ClassA" or "A.B.C" ends the
                // method without changing the data set.
                AlfaStrArray aRelationArr = new AlfaStrArray(strRelation, '.');
                if (aRelationArr.Count != 2)
                {
                    return;
                }
                AlfaClass fromClass = ms.FindClassByName(aRelationArr[0]);
                if (fromClass == null)
                {
                    return;
                }
                AlfaProperty property = fromClass.GetProperty(aRelationArr[1]);
                // Re-checks the property against the same rules used to list it. A stored RelName
                // that no longer matches a persistent, non-static reference property yields no
                // targets.
                if (property == null || !property.IsPersistent || property.IsStatic ||! property.IsReference())
                {
                    return;
                }
                AlfaStrArray aToClasses = new AlfaStrArray();
                // Each entry of the property's TypeInfo is looked up as a class name, and names
                // the model cannot resolve are skipped. The fromClass variable is reused here to
                // hold each target class.
                for (int i = 0; i < property.TypeInfo.Count; i++)
                {
                    fromClass = ms.FindClassByName(property.TypeInfo[i]);
                    if (fromClass == null)
                    {
                        continue; 
                    }
                    AlfaClassArray aClsArr = new AlfaClassArray();
                    fromClass.GetAllChildren(aClsArr);
                    for (int j = 0; j < aClsArr.Count; j++)
                    {
                        if (aClsArr[j].HasTable)
                        {
                            // Only classes that have a table are added. Adjoin is used so the same
                            // class name can come up under several TypeInfo entries.
                            aToClasses.Adjoin(aClsArr[j].Name); 
                        }
                    }
                }

                string strToClassName = Cntx.GetStrValue(aView.BaseReference, "ToClassName");
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                dSet.AddColumn("Name", AlfaValueType.Reference, false);

                for (int i = 0; i < aToClasses.Count; i++)
                {
                    AlfaDataSetRow aRow = dSet.AddEmptyRow();
                    aRow[0].Set(aToClasses[i]);
                    if (aToClasses[i].Equals(strToClassName))
                    {
                        aRow.IsSelected = true;
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the relation-class choice. Unlike the Simple-only handlers, this control is
        /// enabled only when the relationship type is not "Simple".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRelClass(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if(GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;

                // Despite its name, strRelType holds the stored "RelClass" value, which is used to
                // mark the selected row.
                string strRelType = Cntx.GetStrValue(aView.BaseReference, "RelClass"); 
                // The candidate list comes from RelationshipReportDef.GetComplexRelationClasses,
                // not from the loaded model. Each name becomes one row, in the order returned.
                AlfaStrArray strClasses = ITPlanSolution.RelationshipReportDef.GetComplexRelationClasses();
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                dSet.AddColumn("Name", AlfaValueType.Reference, false);
                for (int i = 0; i < strClasses.Count; ++i)
                {
 
                    AlfaDataSetRow aRow = dSet.AddEmptyRow();
                    aRow[0].Set(strClasses[i]);
                    if (strClasses[i].Equals(strRelType))
                    {
                        aRow.IsSelected = true;
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Lists the String-typed properties of the chosen relation class as column-property
        /// choices. It is enabled only for non-Simple relationships.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetColPropName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;

                string strClassName = Cntx.GetStrValue(aView.BaseReference, "RelClass");
                if(string.IsNullOrWhiteSpace(strClassName))
                {
                    return;
                }
                string strPropValue= Cntx.GetStrValue(aView.BaseReference, "ColPropName");
                // The stored RelClass value goes through RelationshipReportDef.ExtractClass before
                // the class lookup. If the result names no class in the model, the control is left
                // enabled with no new data set.
                AlfaClass cls = ms.FindClassByName(ITPlanSolution.RelationshipReportDef.ExtractClass(strClassName));
                if (cls == null)
                {
                    return;
                }
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                dSet.AddColumn("Name", AlfaValueType.Reference, false);

                for (int i = 0; i < cls.GlobalProperties.Count; ++i)
                {
                    // Only properties whose Type is String are offered; properties of any other
                    // type are left out.
                    if (cls.GlobalProperties[i].Type == AlfaValueType.String)
                    {
                        string name = cls.GlobalProperties[i].Name;
                     
                        AlfaDataSetRow aRow = dSet.AddEmptyRow();
                        aRow[0].Set(name);
                        if (name.Equals(strPropValue))
                        {
                            aRow.IsSelected = true;
                        }
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Works exactly like OnGetColPropName but for the row property. It reads and restores
        /// "RowPropName" instead of "ColPropName".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRowPropName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (GetRelationType(aView as AlfaView).Equals("Simple"))
                {
                    aCtrl.Enabled = false;
                    return;
                }
                aCtrl.Enabled = true;

                string strClassName = Cntx.GetStrValue(aView.BaseReference, "RelClass");
                if (string.IsNullOrWhiteSpace(strClassName))
                {
                    return;
                }
                string strPropValue = Cntx.GetStrValue(aView.BaseReference, "RowPropName");
                // Resolves the class the same way OnGetColPropName does, so both dropdowns always
                // list the same candidates.
                AlfaClass cls = ms.FindClassByName(ITPlanSolution.RelationshipReportDef.ExtractClass(strClassName));
                if (cls == null)
                {
                    return;
                }
                AlfaDataSet dSet = new AlfaDataSet();
                dSet.ModelSource = Cntx.ModelSource;
                dSet.AddColumn("Name", AlfaValueType.Reference, false);

                for (int i = 0; i < cls.GlobalProperties.Count; ++i)
                {
                    if (cls.GlobalProperties[i].Type == AlfaValueType.String)
                    {
                        string name = cls.GlobalProperties[i].Name;

                        AlfaDataSetRow aRow = dSet.AddEmptyRow();
                        aRow[0].Set(name);
                        if (name.Equals(strPropValue))
                        {
                            aRow.IsSelected = true;
                        }
                    }
                }
                aCtrl.DataSet = dSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Writes the edited values back into the definition and the control's XML when the view
        /// closes.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When bRes is false nothing is read back and the stored definition stays as it was.
            if (!bRes)
            {
                return;
            }
            try
            {
                
                reportDef.VertQuery = Cntx.GetStrValue(aView.BaseReference, "VertQuery");
                reportDef.VertQueryInstructions = Cntx.GetStrValue(aView.BaseReference, "VertInstructions");
                reportDef.HorzQuery = Cntx.GetStrValue(aView.BaseReference, "HorzQuery");
                reportDef.HorzQueryInstructions = Cntx.GetStrValue(aView.BaseReference, "HorzInstructions");

                // MaxColLength is normalized so that zero and anything below -1 become -1. For
                // example, 0 becomes -1 and -5 becomes -1, while -1 and 40 are kept.
                reportDef.MaxColLength = Cntx.GetIntValue(aView.BaseReference, "MaxColLength");
                if (reportDef.MaxColLength < -1 || reportDef.MaxColLength == 0)
                {
                    reportDef.MaxColLength = -1;
                }

                reportDef.RelType = Cntx.GetStrValue(aView.BaseReference, "RelType");
                // Only the field group for the chosen type is read. A Simple report updates
                // location, classes and relation; any other RelType updates relation class and
                // properties. The unselected group keeps the values reportDef already holds.
                if (reportDef.RelType == "Simple")
                {
                    reportDef.FromLocation = Cntx.GetStrValue(aView.BaseReference, "FromLocation");
                    reportDef.FromClass = Cntx.GetStrValue(aView.BaseReference, "FromClassName");
                    reportDef.Relation = Cntx.GetStrValue(aView.BaseReference, "RelName");
                    reportDef.ToClass = Cntx.GetStrValue(aView.BaseReference, "ToClassName");

                }
                else
                {
                    reportDef.RelClassName = Cntx.GetStrValue(aView.BaseReference, "RelClass");
                    reportDef.ColProperty = Cntx.GetStrValue(aView.BaseReference, "ColPropName");
                    reportDef.RowProperty = Cntx.GetStrValue(aView.BaseReference, "RowPropName");
                }

                // The serialized definition is written back only when OnEnterView found a DataSet
                // control. Even without one, the designer below is still told of the change.
                if (controlDef != null)
                {
                    controlDef.XmlDef = reportDef.GetDefAsString();
                }
                
                ((ExpandDesigner)reportDesigner).SetChanges(alfaReport);
            }
            catch (Exception e)
            {
                // Failures while saving, including a reportDesigner that is not an ExpandDesigner,
                // are recorded on the view's error state and not rethrown.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}
