/*
 * Builds and edits a tree-shaped grid of objects tied to a base instance through responsibility
 * and deputy links. When the base is a Person, the grid lists the objects where that person is
 * named in a Deputy instance, grouped by class under bold gray caption rows. For any other class,
 * the grid lists information flows, business support entries and, when a solution option is set,
 * business data linked to an Application or Component. Each of those rows shows its responsible
 * user's name and its comma-joined deputies. The action handlers take either the current selection
 * or every row reference of the grid, and add or remove deputy instances and ResponsibleUser
 * relations. The before-edit handler fills one reused temporary context instance with the chosen
 * objects and hands it to the substitute actions.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Text;
using System.Drawing;


namespace ITPlanSolution
// Должностные обязанности
{
/// <summary>
/// The attributes on the class and its methods bind them by name to presentation events, so the
/// method names and parameter types must stay as they are.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class RightsDependendObjects : AlfaExecutable
		{
		// --- Обработчик событий представления
		private AlfaInstance aDeputySubstituteCntxInst;
        AlfaStrArray toClasses = new AlfaStrArray();

		public RightsDependendObjects()
			{
			}

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
			{
            try
				{
               // The class name of the base reference picks the builder and decides which column
               // captions are set below.
               string className = Cntx.GetClassName(anObject.BaseReference.ClassId);
               // Person bases get the flat deputy-assignment grid. Every other class goes to the
               // artifact builder, which fills rows only for Application or Component and
               // otherwise returns just the three columns.
               if (className=="Person")  
                     anObject.DataSet = GetPersonObjectsDataSet(anObject); 
               else     
                     anObject.DataSet = GetArtifactDependendObjectsDataSet(anObject,className);   
               // A freshly built dataset may carry no column info, so it is created before
               // captions and widths are assigned.
               if (anObject.DataSet.Info==null) 
                   anObject.DataSet.Info = new AlfaDataSetInfo();
                anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Object"), anObject.DataSet.Columns.IndexOf("Object"), 40);
                // Only the artifact grid defines the ResponsibleUser and Deputies columns, so
                // these captions are skipped for Person.
                if (className!="Person") anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Authorized Access"), anObject.DataSet.Columns.IndexOf("ResponsibleUser"), 40);
                if (className!="Person") anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Deputies"), anObject.DataSet.Columns.IndexOf("Deputies"), 50);
                anObject.DataSet.Info.ShowRowNumbers = false;
                }
            catch (Exception e)
                {
                // Failures are recorded on the presentation instead of being thrown, so the grid
                // may be left partly built or unset.
                anObject.ErrorState.Set(e, AppError.Error);
                }
			}

        /// <summary>
        /// Emits up to three groups. Each group is a bold gray header row whose sub-rows carry a
        /// linked instance reference, its display text, its responsible user's name and its
        /// deputies. A group appears only when its query returns rows, so a base with no links
        /// yields just the column definitions.
        /// </summary>
        AlfaDataSet GetArtifactDependendObjectsDataSet(AlfaPresentationDataSet anObject,string aClassName)
            {
            // The application font from the GUI scheme supplies the face and size for the bold
            // header rows of every group.
            TextAttributes attributes = Cntx.ModelSource.GuiScheme.AppFont;
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Object",AlfaValueType.String, false);
            ds.AddColumn("ResponsibleUser",AlfaValueType.String, false);
            ds.AddColumn("Deputies",AlfaValueType.String, false);
            // Applications and components are the only classes given dependents here. Any other
            // class falls through to the tree setup with no rows.
            if (aClassName=="Application" || aClassName=="Component") 
                {
                // Connections are fetched for the base reference wrapped in a one-element array.
                AlfaDataSet connDs = ApplicationManager.GetConnectionsDataSet(Cntx,new AlfaRefArray(anObject.BaseReference)); 
                if (connDs!=null && connDs.Count > 0)
                    {
                    AlfaRefArray nameRefs = connDs.GetRowsReferences();
                    // The loop reads row i of nameDs together with row i of connDs, so it relies
                    // on both sets following the order of nameRefs.
                    AlfaDataSet nameDs = Cntx.GetDataSet(nameRefs,"ResponsibleUser.Name","");
                    // A header row has no reference, which is why the action handlers later drop
                    // empty references when they take all row references.
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                    row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                    String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "InformationFlow");
                    ds.SetValue(row,"Object", objClassTrName);
                    for (int i = 0; i < connDs.Count; i++)
                        {
                        // Items hang under the header as sub-rows; together with IsTree this gives
                        // the grid its collapsible groups.
                        AlfaDataSetRow subRow = row.CreateSubRow();
                        AlfaReference subRef = connDs[i].Reference;
                        subRow.Reference = subRef;
                                               
                        String subItemField2 = connDs.GetString(i,"Name");
                        ds.SetValue(subRow,"Object", subItemField2);
                        
                        String rUser = nameDs.GetString(i,"ResponsibleUser.Name");
                        ds.SetValue(subRow,"ResponsibleUser",rUser);
                        
                        // Deputies are looked up one row at a time, so every sub-row costs one
                        // extra query.
                        ds.SetValue(subRow,"Deputies",GetDeputiesStr(subRef));
                        
                        }
                    }
                
                // Business support entries are listed only for applications, not for components.
                if (aClassName=="Application")
                    {
                    // The left joins pull names from the business process or domain on XObject and
                    // from the org unit or market product on YObject. A join that finds no match
                    // leaves its columns empty, and the caption builder combines what is present.
                    string columns = "Application.Name,Application.Version,BusinessProcess.Name,BusinessProcess.LevelID,Domain.Name,Domain.LevelID,OrgaUnit.Name,MarketProduct.Name,Person.Name";
                    string className =  "BusinessSupport";
		            AlfaSql sql = new AlfaSql(className,columns,"");
		            sql.Join = "LeftJoin Person ON " + className + ".ResponsibleUser = Person.RefStr ";
		            sql.Join += "LeftJoin BusinessProcess ON " + className + ".XObject = BusinessProcess.RefStr ";
		            sql.Join += "LeftJoin Domain ON " + className + ".XObject = Domain.RefStr ";
		            sql.Join += "LeftJoin OrgaUnit ON " + className + ".YObject = OrgaUnit.RefStr ";
		            sql.Join += "LeftJoin MarketProduct ON " + className + ".YObject = MarketProduct.RefStr ";
		            sql.Join += "LeftJoin Application ON " + className + ".Object = Application.RefStr ";
		            sql.Join += "LeftJoin ICTObject ON " + className + ".Object = ICTObject.RefStr ";
		            sql.Join += "LeftJoin ICTObjectVirtual ON " + className + ".Object = ICTObjectVirtual.RefStr ";
		            // Selects BusinessSupport rows whose Object value contains the quoted
		            // reference string of the base.
		            sql.Where = className + ".Object Contains '" + anObject.BaseReference?.ToString() + "'";
                    connDs = Cntx.GetDataSet(sql);
                    if (connDs!=null && connDs.Count > 0)
                        {
                         AlfaDataSetRow row = ds.AddEmptyRow();
                         row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                         row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                         String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "BusinessSupport");
                         ds.SetValue(row,"Object",objClassTrName);
                         for (int i = 0; i < connDs.Count; i++)
                            {
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.Reference = connDs[i].Reference;
                            // The caption is built by BusinessSupportManager from the joined
                            // columns of row i, not read from a single name field.
                            String subItemField2 = BusinessSupportManager.GetJoinDataSetBusinessSupportCaption(connDs,i);
                            ds.SetValue(subRow,"Object", subItemField2);
                            String rUser = connDs.GetString(i,"Person.Name");
                            ds.SetValue(subRow,"ResponsibleUser", rUser);
                            ds.SetValue(subRow,"Deputies",GetDeputiesStr(subRow.Reference));
                            }     
                        }
                    }
                // This block sits outside the Application check, so it runs for both applications
                // and components whenever the option is set.
                if (SolutionOptionsManager.GetOptions(Cntx).CreateBusinessDataOutsideBO)
                    {
                    AlfaSql sql = new AlfaSql("BusinessData","");
                    // BusinessDataUsage links a data item to an object, and the inner join keeps
                    // only BusinessData rows with a usage for this base.
                    sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = BusinessData.REFSTR";
                     sql.Where = "BusinessDataUsage.Object = '" + anObject.BaseReference?.ToString() + "'";
                     AlfaRefArray boRefs = Cntx.GetDataSet(sql).GetRowsReferences(); 
                     // A data item used several times by the same object comes back once per
                     // usage, so duplicates are removed before names are loaded.
                     boRefs.RemoveDuplications();
                     // Rows are loaded sorted by Name, and the responsible user's name is read
                     // through the relation.
                     connDs = Cntx.GetDataSet(boRefs,"Name,ResponsibleUser.Name","Name"); 
                     if (connDs!=null && connDs.Count > 0)
                        {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                        row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                        String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "BusinessData");
                        ds.SetValue(row,"Object", objClassTrName);
                        for (int i = 0; i < connDs.Count; i++)
                            {
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.Reference = connDs[i].Reference;
                            String subItemField2 = connDs.GetCombinedString(i,"Name"," ",true);
                            ds.SetValue(subRow,"Object",subItemField2);
                            String rUser = connDs.GetString(i,"ResponsibleUser.Name");
                            ds.SetValue(subRow,"ResponsibleUser",rUser);
                            ds.SetValue(subRow,"Deputies",GetDeputiesStr(subRow.Reference));
                            }
                        }
                    
                    }
                }  
            // The dataset is marked as a tree first, so the expansion below opens each group with
            // its sub-rows.
            ds.IsTree = true;
            ExpandDataSetRows(ds);
            return ds;
            }
        /// <summary>
        /// Looks up Deputy instances whose Object contains aRef and joins their Deputy.Name values
        /// into one comma-separated string. It returns an empty string when none are found or the
        /// query yields no dataset.
        /// </summary>
        String GetDeputiesStr(AlfaReference aRef)
            {
            AlfaSql sql = new AlfaSql("Deputy","Deputy.Name","");
            sql.Where = "Object Contains " + aRef.ToSqlString();
            AlfaDataSet oDs = Cntx.GetDataSet(sql);
            if (oDs!=null && oDs.Count > 0)
                {
                return oDs.GetColumnStrArray("Deputy.Name",false).ToCommaString();
                }
            else return "";
            }
        /// <summary>
        /// Runs the same query as GetDeputiesStr but returns references to the Deputy instances
        /// themselves. OnExecuteAction deletes those instances to clear assignments, and it gets an
        /// empty array when there are none.
        /// </summary>
        AlfaRefArray GetDeputies(AlfaReference aRef)
            {
            AlfaSql sql = new AlfaSql("Deputy","Deputy.Name","");
            sql.Where = "Object Contains " + aRef.ToSqlString();
            AlfaDataSet oDs = Cntx.GetDataSet(sql);
            if (oDs!=null && oDs.Count > 0)
                {
                return oDs.GetRowsReferences();
                }
            else return new AlfaRefArray();
            }
        /// <summary>
        /// Expands only rows that own sub-rows, so header rows with children open and rows without
        /// children are left alone.
        /// </summary>
        void ExpandDataSetRows(AlfaDataSet ds)
            {
            for (int i = 0; i < ds.Count; i++)
                {
                if (ds[i].Rows!=null) ds.ExpandRow(i); 
                }
            }
        /// <summary>
        /// Finds every Deputy instance naming the person and collects the distinct Object
        /// references. It then emits one group each for Application, InformationFlow, Component and
        /// StandardPlatform when matches exist. Unlike the artifact grid, items follow their header
        /// as flat rows that carry the instance reference, not as sub-rows.
        /// </summary>
        AlfaDataSet GetPersonObjectsDataSet(AlfaPresentationDataSet anObject)
            {
             TextAttributes attributes = Cntx.ModelSource.GuiScheme.AppFont; 
             AlfaDataSet ds = Cntx.CreateDataSet("","");
             ds.AddColumn("Object",AlfaValueType.String, false);
             ds.CreateEmptyCopy(false);
             AlfaDataSet dsRes;
             AlfaSql query = new AlfaSql("Deputy","Object","");
				 query.Where = "Deputy Contains '" + anObject.BaseReference?.ToString() + "'";
				 AlfaDataSet d = Cntx.GetDataSet(query);
             // A person with no deputy assignments gets the grid with only its Object column and
             // no rows.
             if (d==null || d.Count==0) 
                  return ds;
             AlfaRefArray objects = d.GetColumnRefArray("Object");
             // One object can be named by several Deputy instances, so duplicates are removed
             // before grouping.
             objects.RemoveDuplications();
             int classid;
             // application processing:
             AlfaRefArray nObjects = new AlfaRefArray(objects);
             // Each group works on a fresh copy of objects because RemoveIfClass changes the array
             // in place. With false, it narrows the copy for the class whose caption heads the
             // group.
             classid = Cntx.GetClassId("Application");
             nObjects.RemoveIfClass(classid,false);
             if (nObjects.Count > 0)
                  {
                   AlfaDataSetRow row = ds.AddEmptyRow();
                   row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                   row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                   String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "Application");
                   ds.SetValue(row,"Object", objClassTrName);
                   // Items are loaded sorted by ID, then Name, and shown as the two joined by a
                   // space. For example, ID A1 and Name CRM give "A1 CRM".
                   dsRes = Cntx.GetDataSet(nObjects,"ID,Name","ID,Name");
                   for (int i=0; i < dsRes.Count; i++)
                       {
                       // Passing the reference when adding the row ties it to the instance, so the
                       // selection and all-rows actions can read it back.
                       row = ds.AddEmptyRow(dsRes[i].Reference);
                       String val = dsRes.GetCombinedString(i,"ID,Name"," ",true);
                       ds.SetValue(row,"Object",val);
                       }
                   }
             // InformationFlow processing:
             nObjects = new AlfaRefArray(objects);
             classid = Cntx.GetClassId("InformationFlow");
             nObjects.RemoveIfClass(classid,false);
             if (nObjects.Count > 0)
                  {
                   AlfaDataSetRow row = ds.AddEmptyRow();
                   row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                   row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                   String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "InformationFlow");
                   ds.SetValue(row,"Object", objClassTrName);
                   dsRes = Cntx.GetDataSet(nObjects,"From,FromOwner,To,ToOwner,Name,Version",""); 
                   // The loaded flows are replaced by the set InformationFlowManager returns, and
                   // only its Name column is displayed.
                   dsRes = InformationFlowManager.ReviseConnectionDataSet(Cntx,dsRes);
                   for (int i=0; i < dsRes.Count; i++)
                       {
                       row = ds.AddEmptyRow(dsRes[i].Reference);
                       String val = dsRes.GetString(i,"Name");
                       ds.SetValue(row,"Object",val);
                       }
                   }
             // Component processing:
             nObjects = new AlfaRefArray(objects);
             classid = Cntx.GetClassId("Component");
             nObjects.RemoveIfClass(classid,false);
             if (nObjects.Count > 0)
                  {
                   AlfaDataSetRow row = ds.AddEmptyRow();
                   row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                   row.RowInfo.Font = ds.GetFont(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold);
                   String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "Component");
                   ds.SetValue(row,"Object", objClassTrName);
                   dsRes = Cntx.GetDataSet(nObjects,"ID,Name","ID,Name");
                   for (int i=0; i < dsRes.Count; i++)
                       {
                       row = ds.AddEmptyRow(dsRes[i].Reference);
                       String val = dsRes.GetCombinedString(i,"ID,Name"," ",true);
                       ds.SetValue(row,"Object",val);
                       }
                   }
               // StandardPlatform processing:
             nObjects = new AlfaRefArray(objects);
             classid = Cntx.GetClassId("StandardPlatform");
             nObjects.RemoveIfClass(classid,false);
             if (nObjects.Count > 0)
                  {
                   AlfaDataSetRow row = ds.AddEmptyRow();
                   row.RowInfo = new AlfaDataSetRowInfo(Color.Black,Color.LightGray);
                   // This header builds a System.Drawing.Font in points directly, where the other
                   // groups get their font through ds.GetFont.
                   row.RowInfo.Font = new System.Drawing.Font(attributes.Name, attributes.Size, System.Drawing.FontStyle.Bold,
                                             GraphicsUnit.Point);
                   String objClassTrName = CommonUtil.GetClassTrCaption(Cntx, "StandardPlatform");
                   ds.SetValue(row,"Object", objClassTrName);
                   dsRes = Cntx.GetDataSet(nObjects,"ID,Name","ID,Name");
                   for (int i=0; i < dsRes.Count; i++)
                       {
                       row = ds.AddEmptyRow(dsRes[i].Reference);
                       String val = dsRes.GetCombinedString(i,"ID,Name"," ",true);
                       ds.SetValue(row,"Object",val);
                       }
                   }
             return ds;
            }

        /// <summary>
        /// Handles the add actions by name. The deputy actions create a deputy assignment of
        /// anInfo.Reference on each object, and the responsible actions relate anInfo.Reference as
        /// ResponsibleUser. The Objects variants use the grid selection, and the All variants use
        /// every row reference, from which the reference-less header rows drop out through
        /// RemoveEmpty.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
                {
                try
					{
                    string actionName = anInfo.Name;
                    AlfaReference cUser;
                    switch (actionName)
                    {
                      case "SetObjectsDeputy" :
                        {
                        // The reference of the logged-in model user is passed with each deputy
                        // assignment.
                        cUser = Cntx.ModelSource.User.Reference;
                        AlfaReference instRef = anInfo.Reference;
                        AlfaRefArray objRefs = anObject.GetSelection();
                        objRefs.RemoveEmpty();
                        // An empty list ends the action without changes.
                        if (objRefs.Count==0)
                           break;
                        AlfaUser currentUser = Cntx.GetCurrentUser();
                        for (int i = 0; i < objRefs.Count; i++)
                            ResponsibilitiesManager.AddDebutyToObject(Cntx,instRef,objRefs[i],cUser); 
                         break;
                        }
                      case "SetAllObjectsDeputy" :
                        {
                        cUser = Cntx.ModelSource.User.Reference;
                        AlfaReference instRef = anInfo.Reference;
                        AlfaRefArray objRefs = anObject.DataSet.GetRowsReferences();
                        objRefs.RemoveEmpty();
                        if (objRefs.Count==0)
                           break;
                        AlfaUser currentUser = Cntx.GetCurrentUser();
                        for (int i = 0; i < objRefs.Count; i++)
                            ResponsibilitiesManager.AddDebutyToObject(Cntx,instRef,objRefs[i],cUser); 
                         break;
                        }  
                      case "SetObjectsResponsible" :
                        {
                        AlfaReference instRef = anInfo.Reference;
                        AlfaRefArray objRefs = anObject.GetSelection();
                        objRefs.RemoveEmpty();

                        for (int i = 0; i < objRefs.Count; i++)
                            {  
                             // Each object gets a ResponsibleUser relation to the chosen instance;
                             // an empty list simply loops zero times.
                             Cntx.AddRelation(objRefs[i],"ResponsibleUser",instRef);
                            
                            }
                          break;
                        }
                      case "SetAllObjectsResponsible" :
                         {
                        AlfaReference instRef = anInfo.Reference;
                        AlfaRefArray objRefs = anObject.DataSet.GetRowsReferences();
                        objRefs.RemoveEmpty();

                        for (int i = 0; i < objRefs.Count; i++)
                            {  
                             Cntx.AddRelation(objRefs[i],"ResponsibleUser",instRef);
                            
                            }
                          break;
                        }   
                      
                      
                      // Action names not listed here are ignored.
                      default:
                        break;
                    }
                    }
                    catch (Exception e)
					{
                        anObject.ErrorState.Set(e, AppError.Error);
                    }
                    
				}
                
        /// <summary>
        /// Removal counterparts of the add actions. The deputy cases delete every Deputy instance
        /// found for each object, and the responsible cases remove each object's current
        /// ResponsibleUser relation. The Objects variants use the selection, and the All variants
        /// use every non-empty row reference.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
                {
                try
					{
                    string actionName = anInfo.Name;
                    
                    switch (actionName)
                    {
                      case "ClearObjectsDeputies" :
                        {
                        AlfaRefArray objRelRefs;
                        AlfaRefArray objRefs = anObject.GetSelection();
                        objRefs.RemoveEmpty();
                        for (int i = 0; i < objRefs.Count; i++)
                            {  
                            // GetDeputies returns Deputy instance references, so deleting them
                            // removes the assignments for this object.
                            objRelRefs = this.GetDeputies(objRefs[i]);
                            for (int j = 0; j < objRelRefs.Count; j++)
                               Cntx.DeleteInstance(objRelRefs[j]);
                           }
                        break;
                        }
                      case "ClearAllObjectsDeputies" :
                        {
                        AlfaRefArray objRelRefs;
                        AlfaRefArray objRefs = anObject.DataSet.GetRowsReferences();
                        objRefs.RemoveEmpty();
                        for (int i = 0; i < objRefs.Count; i++)
                            {  
                            objRelRefs = this.GetDeputies(objRefs[i]);
                            for (int j = 0; j < objRelRefs.Count; j++)
                               Cntx.DeleteInstance(objRelRefs[j]);
                           }
                        break;
                        }
                      case "ClearObjectsResponsible" :
                        {
                        AlfaRefArray objRefs = anObject.GetSelection();
                        objRefs.RemoveEmpty();
                        for (int i = 0; i < objRefs.Count; i++)
                            {
                            // Removing a relation needs its current target, so that target is read
                            // first, and objects without a responsible user are skipped.
                            AlfaReference RespUserRef = Cntx.GetRefValue(objRefs[i],"ResponsibleUser"); 
                            if (!RespUserRef.IsEmpty) Cntx.RemoveRelation(objRefs[i],"ResponsibleUser",RespUserRef);
                            
                            }
                          break;
                        }
                      case "ClearAllObjectsResponsible" :
                        {
                        AlfaRefArray objRefs = anObject.DataSet.GetRowsReferences();
                        objRefs.RemoveEmpty();
                        for (int i = 0; i < objRefs.Count; i++)
                            {
                            AlfaReference RespUserRef = Cntx.GetRefValue(objRefs[i],"ResponsibleUser"); 
                            if (!RespUserRef.IsEmpty) Cntx.RemoveRelation(objRefs[i],"ResponsibleUser",RespUserRef);
                            }
                          break;
                        }
                      
                      default:
                        break;
                    }
                    }
                    catch (Exception e)
					{
                        anObject.ErrorState.Set(e, AppError.Error);
                    }
                    
				}
        /// <summary>
        /// For the two substitute actions, puts the affected object references into the shared
        /// CntxDeputySubstitute instance and hands that instance to the edit through
        /// anInfo.Instance. Any other action name leaves anInfo untouched.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
			{
            try
				{
                    if (anInfo.Name == "SubstituteObjectsDeputy")
                        {
                        AlfaRefArray objRefs = anObject.GetSelection();
                        objRefs.RemoveEmpty();
                        // Created once and then reused, with Objects overwritten on every call so
                        // the instance holds the latest list.
                        if (aDeputySubstituteCntxInst==null) 
                             aDeputySubstituteCntxInst = Cntx.CreateTmpInstance("CntxDeputySubstitute");
                        aDeputySubstituteCntxInst.PutValue("Objects",objRefs);
                        anInfo.Instance = aDeputySubstituteCntxInst; 
                        }
                     else  
                        if (anInfo.Name == "SubstituteAllObjectsDeputy")
                        {
                        AlfaRefArray objRefs = anObject.DataSet.GetRowsReferences();
                        objRefs.RemoveEmpty();
                         if (aDeputySubstituteCntxInst==null) 
                             aDeputySubstituteCntxInst = Cntx.CreateTmpInstance("CntxDeputySubstitute");
                        aDeputySubstituteCntxInst.PutValue("Objects",objRefs);
                        anInfo.Instance = aDeputySubstituteCntxInst;       
                        }
					}
                catch (Exception e)
					{
                        anObject.ErrorState.Set(e, AppError.Error);
                    }
			}
    }
}
