/*
 * Post-processes imported ARIS objects of class BusinessProcess. It rewrites their IDs into
 * numeric form and attaches each one to its parent process as found from its dotted ID. Top-level
 * processes without a BusinessUnit go to a placeholder OrgaUnit named after the ARIS file.
 * RunAfterCreateDCServicesMethod sets up that unit and then runs a full ID pass before the
 * hierarchy pass, because parent lookup compares the rewritten IDs. The dummyOrgaUnit field is
 * shared between the steps.
 */
using QuanoLix;
using AlfaCore;

namespace ZentaTro.ArisImport;

public class ArisTransfAfterCreateMethods
{
   private readonly AlfaModelSource ms;
   private readonly ArisTransformer trnsf;
   protected bool bExpPropSetted;
   /// <summary>
   /// Placeholder unit that receives top-level processes lacking a BusinessUnit; filled by
   /// CreateDummyOrgaUnit.
   /// </summary>
   private AlfaReference dummyOrgaUnit;
   protected string dummyOrgaUnitName = "";

   public ArisTransfAfterCreateMethods(AlfaModelSource ms, ArisTransformer trnsf)
   {
      this.ms = ms;
      this.trnsf = trnsf;
   }

   public void RunAfterCreateDCServicesMethod()
   {
      SetDummyOrgName();
      CreateDummyOrgaUnit();

      // All IDs must be rewritten before any parent search, or parent and child IDs would be
      // compared in mixed forms.
      for (var i = 0; i < trnsf.ArisObjects.Count; i++)
      {
         ChangeBusinessProcessID(trnsf.ArisObjects[i]);
      }

      for (var i = 0; i < trnsf.ArisObjects.Count; i++)
      {
         BuildBusinessProcessHierarchy(trnsf.ArisObjects[i]);
      }
   }

   protected virtual void SetDummyOrgName()
   {
      // Strips folders and extension, so "C:\models\Sales.xml" becomes "Sales".
      var strList = new AlfaStrArray(trnsf.ArisFile, new[] { '\\' });

      if (strList.Count < 2) dummyOrgaUnitName = trnsf.ArisFile;

      strList = new AlfaStrArray(strList[strList.Count - 1], new[] { '.' });

      if (strList.Count == 0) dummyOrgaUnitName = trnsf.ArisFile;

      dummyOrgaUnitName = strList[0];
   }

   /// <summary>
   ///    Build hierarchy of Business processes based on their ID so that child BPs belong to parent one
   ///    Processes with ID without "." are associated with the very dummy OrgaUnit, taken from the ARIS file
   ///    name
   /// </summary>
   protected virtual void BuildBusinessProcessHierarchy(ArisObjectElement arisObj)
   {
      if (arisObj.classDef.alfaName != "BusinessProcess")
         return;

      // Registers the extra properties the hierarchy pass writes so they are part of the class's
      // import set.
      if (!bExpPropSetted)
      {
         arisObj.classDef.importPropNames.Adjoin("BelongsTo");
         arisObj.classDef.importPropNames.Adjoin("BusinessUnit");
         arisObj.classDef.importPropNames.Adjoin("IDNum");
      }

      var srcObj = arisObj.instance;
      if (srcObj == null)
         return;

      var strObj = srcObj.GetStrValue("ID");
      if (strObj == null)
         return;

      var srcID = strObj.Datum;

      var parentObj = FindParentBusinessProcess(srcObj, srcID);
      if (parentObj == null)
         return;

      // Links the child to its parent process; no link is made when no parent is found.
      ms.AddRelation(srcObj, "BelongsTo", parentObj);
   }

   /// <summary>
   ///    Building Hierarchy partly depends of BP ID value. The code below does somewhat like restructuring of ID values
   ///    to respect relations between BPs.
   /// </summary>
   protected virtual void ChangeBusinessProcessID(ArisObjectElement arisObj)
   {
      if (arisObj.classDef.alfaName != "BusinessProcess")
         return;

      var srcObj = arisObj.instance;
      if (srcObj == null)
         return;

      var strObj = srcObj.GetStrValue("ID");
      if (strObj == null)
         return;

      var srcID = strObj.Datum;

      // An empty ID gets "0000"; otherwise the prefixes become digits, so "MP01.BP3" becomes
      // "101.23".
      if (string.IsNullOrEmpty(srcID))
         srcID = "0000";
      else
      {
         srcID = srcID.Replace("MP", "1");
         srcID = srcID.Replace("BP", "2");
      }

      srcObj.PutValue("ID", srcID);
      // Keeps the sortable IDNum in step with the rewritten ID.
      UpdateIDNum(ms, srcObj.Reference);
   }

   protected virtual void CreateDummyOrgaUnit()
   {
      // Doubles single quotes so a file name containing an apostrophe stays a valid literal in the
      // filter.
      var aSql = new AlfaSql("OrgaUnit", "Name")
                 {
                    Where = $"Name = '{(dummyOrgaUnitName ?? "").Replace("'", "''")}'"
                 };

      var dSet = ms.GetDataSet(aSql);
      if (dSet != null && dSet.Count != 0)
      {
         // Reuses the first existing unit of that name instead of creating a duplicate.
         dummyOrgaUnit = dSet[0].Reference;
         return;
      }

      var aClass = ms.FindClassByName("OrgaUnit");
      // If no OrgaUnit class exists, dummyOrgaUnit stays unset.
      if (aClass != null)
      {
         var newRel = ms.CreateInstance(aClass);
         newRel.PutValue("Name", dummyOrgaUnitName);
         dummyOrgaUnit = newRel.Reference;
      }
   }

   protected virtual AlfaInstance? FindParentBusinessProcess(AlfaInstance anInst, string? childID)
   {
      var strList = new AlfaStrArray(childID, new[] { '.' });

      // An ID with no dot, such as "101", is top level and has no parent process.
      if (strList.Count < 2)
      {
         var aRef = anInst.GetRefValue("BusinessUnit");
         if (aRef == null || !aRef.Defined())
         {
            // Creates the placeholder on demand if it was not set up beforehand.
            if (dummyOrgaUnit == null)
            {
               SetDummyOrgName();
               CreateDummyOrgaUnit();
            }

            ms.AddRelation(dummyOrgaUnit, "Processes", anInst.Reference);
         }

         return null;
      }

      // Drops the last segment, so "101.23.5" looks for the parent "101.23".
      strList.RemoveAt(strList.Count - 1);
      var possParentID = strList.ToString(".");

      // Linear search over all imported objects; the first BusinessProcess with the exact ID wins.
      for (var i = 0; i < trnsf.ArisObjects.Count; i++)
      {
         var anObj = trnsf.ArisObjects[i];

         if (anObj.classDef.alfaName != "BusinessProcess")
            continue;

         var bpObj = anObj.instance;
         if (bpObj == null)
            continue;

         var strID = bpObj.GetStrValue("ID");

         if (strID != null && strID.Datum == possParentID)
            return bpObj;
      }

      return null;
   }

   /// <summary>
   ///    Static method which updates IDNm for sorting. It should be called for all instances that define
   ///    import property ID
   /// </summary>
   public static void UpdateIDNum(AlfaModelSource ms, AlfaReference aRef)
   {
      var srcID = ms.GetStrValue(aRef, "ID").Datum;

      if (srcID == "")
      {
         ms.PutValue(aRef, "IDNum", "000");
         return;
      }

      // Each dot segment is left-padded to four characters and concatenated, so "101.23" gives
      // "01010023". Longer segments are kept as they are.
      var strList = new AlfaStrArray(srcID, '.');
      var fullID = "";

      for (var i = 0; i < strList.Count; i++)
      {
         var idStr = strList[i];

         while (idStr.Length < 4)
            idStr = $"{'0'}{idStr}";

         fullID += idStr;
      }

      ms.PutValue(aRef, "IDNum", fullID);
   }
}
