/*
 * Supplies two read-only tables for an object in the model: its connections to and from other
 * objects, and the diagrams it appears in. Each presentation call queries the model source with
 * SQL built from the object's reference string and keeps no state between calls, so OnEnterView
 * has nothing to prepare. Objects are labelled by the display name that ArisHelper.GetTypeName
 * gives for their class plus their AT_NAME value. Relation and diagram types go through the same
 * helper.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
   public class ARIS_Analyse_Editor : AlfaExecutable
   {
       public ARIS_Analyse_Editor()
       { }

       [AlfaMethod("EditorHandler", "OnEnterView")]
       public void OnEnterView(IAlfaView aView)
       {

       }

       [AlfaMethod("EditorHandler", "OnGetPresentationData")]
       public void OnGetRelations(AlfaPresentationDataSet anObject)
       {
           try
           {
               // Cleared first so that an exception leaves the presentation with no table, only an
               // error state.
               anObject.DataSet = null;
               AlfaReference aref = anObject.BaseReference;
               // Label of the viewed object as type name, colon, AT_NAME; every row uses it for
               // the viewed object's side of the relation.
               string sBase = ArisHelper.GetTypeName( Cntx.GetInstance(aref).Class.Name)+ ":" + Cntx.GetStrValue(aref, "AT_NAME");

               AlfaDataSet ds = Cntx.CreateDataSet();
               ds.AddColumn("FROM", AlfaValueType.String);
               ds.AddColumn("RELATION", AlfaValueType.String);
               ds.AddColumn("TO", AlfaValueType.String);
               // Single quotes are doubled so the reference fits inside the quoted SQL literal; a
               // ' inside the reference becomes ''.
               string sRef = aref.ToString().Replace("'", "''");
               // Ermittle Beziehungen von
               string selSql = $"SELECT * FROM ARIS_CXN WHERE FROMREF = '{sRef}'";
               AlfaDataSet foundDs = Cntx.ModelSource.GetDataSetSql(selSql);
               if (foundDs.Count > 0)
               {
                   // All target references are loaded in one GetInstances call instead of one
                   // lookup per row.
                   AlfaInstRefArray instRefsTo = new AlfaInstRefArray(foundDs.GetColumnRefArray("TOREF"));
                   Cntx.ModelSource.GetInstances(instRefsTo);
                   // Maps a reference string to its label; references whose instance did not load
                   // get no entry.
                   Hashtable htTo = new Hashtable();
                   for (int i = 0; i < instRefsTo.Count; ++i)
                   {
                       if (instRefsTo[i].Instance != null)
                           htTo[instRefsTo[i].ToRefString()] = ArisHelper.GetTypeName(instRefsTo[i].Instance.Class.Name)+ ":" + Cntx.GetStrValue(instRefsTo[i].Instance, "AT_NAME");
                   }
                   // Each found connection becomes one output row; outgoing rows come before
                   // incoming ones.
                   for (int i = 0; i < foundDs.Count; ++i)
                   {
                       ds.AddEmptyRow();
                       ds.PutValue(ds.Count - 1, "FROM", sBase);
                       string sRel = foundDs.GetString(i, "ARIS_TYPE");
                       sRel = ArisHelper.GetTypeName(sRel);
                       ds.PutValue(ds.Count - 1, "RELATION", sRel);
                       // The Hashtable returns null for a missing key, so a row whose target did
                       // not load keeps an empty TO cell.
                       string sTo = htTo[foundDs.GetString(i, "TOREF")] as string;
                       if (!string.IsNullOrEmpty(sTo))
                           ds.PutValue(ds.Count - 1, "TO", sTo);
                   }
               }
               // Ermittle Beziehungen zu
               selSql = $"SELECT * FROM ARIS_CXN WHERE TOREF = '{sRef}'";
               // Same steps in the other direction: the viewed object is the target, and labels
               // are looked up for the source references.
               foundDs = Cntx.ModelSource.GetDataSetSql(selSql);
               if (foundDs.Count > 0)
               {
                   AlfaInstRefArray instRefsFrom = new AlfaInstRefArray(foundDs.GetColumnRefArray("FROMREF"));
                   Cntx.ModelSource.GetInstances(instRefsFrom);
                   Hashtable htFrom = new Hashtable();
                   for (int i = 0; i < instRefsFrom.Count; ++i)
                   {
                       if (instRefsFrom[i].Instance != null)
                           htFrom[instRefsFrom[i].ToRefString()] = ArisHelper.GetTypeName(instRefsFrom[i].Instance.Class.Name) + ":" + Cntx.GetStrValue(instRefsFrom[i].Instance, "AT_NAME");
                   }
                   for (int i = 0; i < foundDs.Count; ++i)
                   {
                       ds.AddEmptyRow();
                       string sFrom = htFrom[foundDs.GetString(i, "FROMREF")] as string;
                       if (!string.IsNullOrEmpty(sFrom))
                           ds.PutValue(ds.Count - 1, "FROM", sFrom);
                       ds.PutValue(ds.Count - 1, "TO", sBase);
                       string sRel = foundDs.GetString(i, "ARIS_TYPE");
                       sRel = ArisHelper.GetTypeName(sRel);
                       ds.PutValue(ds.Count - 1, "RELATION", sRel);
                   }
               }

               // Captions for the three columns; with no connections the table is still returned
               // with its columns and no rows.
               ds.Info = new AlfaDataSetInfo();
               ds.Info.CreateColInfo("From Object", ds.GetColIndex("FROM"));
               ds.Info.CreateColInfo( "Relation", ds.GetColIndex("RELATION"));
               ds.Info.CreateColInfo( "To Object", ds.GetColIndex("TO"));
               anObject.DataSet = ds;
           }
           catch (Exception e)
           {
                anObject.ErrorState.Set(e);
           }
       }
       [AlfaMethod("EditorHandler", "OnGetPresentationData")]
       public void OnGetDiagrams(AlfaPresentationDataSet anObject)
       {
           try
           {
               anObject.DataSet = null;
               AlfaReference aref = anObject.BaseReference;
               // Only AT_NAME here, without the type prefix used in the relations table.
               string sBase = Cntx.GetStrValue(aref, "AT_NAME");

               AlfaDataSet ds = Cntx.CreateDataSet();
               ds.AddColumn("OBJECT", AlfaValueType.String);
               ds.AddColumn("DIAGRAM", AlfaValueType.String);
               ds.AddColumn("DIAGRAM_TYPE", AlfaValueType.String);
               string sRef = aref.ToString().Replace("'", "''");
               // Ermittle Diagramme, in denen aref vorkommt
               string selSql = $"SELECT D.NAME DGRM, D.ARIS_MODELTYPE DGRMTYPE FROM RELATIONS R INNER JOIN ARIS_DIAGRAM D ON D.REFSTR = R.FROMREF AND R.TOREF = '{sRef}' AND R.PROPERTY = N'SEMOBJECTS' ";
               // Joins relation rows whose PROPERTY is SEMOBJECTS and whose target is this object
               // to the diagram whose REFSTR is the relation's source, giving one row per matching
               // relation with diagram name and model type.
               AlfaDataSet foundDs = Cntx.ModelSource.GetDataSetSql(selSql);
               if (foundDs.Count > 0)
               {
                   for (int i = 0; i < foundDs.Count; ++i)
                   {
                       ds.AddEmptyRow();
                       ds.PutValue(ds.Count - 1, "OBJECT", sBase);
                       ds.PutValue(ds.Count - 1, "DIAGRAM", foundDs.GetString(i, "DGRM"));
                       string sType = foundDs.GetString(i, "DGRMTYPE");
                       sType = ArisHelper.GetTypeName(sType);
                       ds.PutValue(ds.Count - 1, "DIAGRAM_TYPE", sType);
                   }
               }

               // An object found in no diagram still gets an empty table with these captions.
               ds.Info = new AlfaDataSetInfo();
               ds.Info.CreateColInfo( "Object", ds.GetColIndex("OBJECT"));
               ds.Info.CreateColInfo( "Model", ds.GetColIndex("DIAGRAM"));
               ds.Info.CreateColInfo( "Model Type", ds.GetColIndex("DIAGRAM_TYPE"));
               anObject.DataSet = ds;
           }
           catch (Exception e)
           {
                anObject.ErrorState.Set(e);
           }
       }
   }
}
