/*
 * Reads and maintains release items, each linking a release to one object, and derives from them
 * the applications, peripherals and projects of a release. Objects come either from a query on the
 * release or from an item dataset already loaded and filtered by status. Projects can add their
 * to-be inventory applications or peripherals, obtained from ArchitecturePlanManager. The one
 * context passed to the constructor is used for every call.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class EnterpriseReleaseManager 
	{
		private IAlfaContext cntx = null;

		public EnterpriseReleaseManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}
        public IAlfaContext Cntx => cntx;


		/// <summary>
		/// Sets the default release status through ArtifactManager before linking the release and
		/// the object and setting the name; returns the new item's reference.
		/// </summary>
		public AlfaReference CreateReleaseItem(AlfaReference aReleaseRef, AlfaReference anObjRef)
        {
            AlfaInstance itemInst = cntx.CreateInstance("ReleaseItem");
            ArtifactManager.SetDefaultReleaseStatus(cntx, itemInst);
            cntx.AddRelation(itemInst.Reference, "Release", aReleaseRef);
            cntx.AddRelation(itemInst.Reference, "Object", anObjRef);
            string img = GetObjectImage(anObjRef);
            itemInst.PutValue("Name", img);
            return itemInst.Reference;
        }

        public void DeleteReleaseItem(AlfaReference anItemRef)
        {
            cntx.DeleteInstance(anItemRef);
        }


        private string GetObjectImage(AlfaReference aRef)
        {
            return "";
        }

        /// <summary>
        /// Returns the Object column of the release's items, or an empty array when the query gives
        /// a null or empty dataset.
        /// </summary>
        public AlfaRefArray GetReleaseObjects(AlfaReference aRef)
        {
            AlfaSql itemSql = new AlfaSql("ReleaseItem", "Object", "");
            itemSql.Where = " Release Contains " + aRef.ToSqlString();

            AlfaDataSet itemSet = cntx.GetDataSet(itemSql);
            if (AlfaDataSet.IsNullOrEmpty(itemSet))
                return new AlfaRefArray();

            return itemSet.GetColumnRefArray("Object");
        }

        /// <summary>
        /// Collects the release's Application objects into a RefHashArray. When
        /// bProjectApplications is set, it also adds the to-be inventory applications of each
        /// Project listed in the release.
        /// </summary>
        public AlfaRefArray GetApplicationObjects(AlfaReference aRef, bool bProjectApplications)
        {
            AlfaRefArray itemObjs = GetReleaseObjects(aRef);
            AlfaRefArray objs;

            RefHashArray resultObjs = new RefHashArray();
            objs = itemObjs.GetArrayIfClass(cntx.GetClassId("Application"), true);
            resultObjs.Adjoin(objs);

            if (bProjectApplications)
            {
                AlfaRefArray projs = itemObjs.GetArrayIfClass(cntx.GetClassId("Project"), true);
                for (int i = 0; i < projs.Count; i++)
                {
                    objs = ArchitecturePlanManager.GetToBeInventoryApplications(cntx, projs[i]);
                    resultObjs.Adjoin(objs);
                }
            }
            return resultObjs.RefArray;
        }

        /// <summary>
        /// Works like GetApplicationObjects, but for Peripheral objects and the projects' to-be
        /// inventory peripherals.
        /// </summary>
        public AlfaRefArray GetPeripheralObjects(AlfaReference aRef, bool bProjectPeripherals)
        {
            AlfaRefArray itemObjs = GetReleaseObjects(aRef);
            AlfaRefArray objs;

            RefHashArray resultObjs = new RefHashArray();
            objs = itemObjs.GetArrayIfClass(cntx.GetClassId("Peripheral"), true);
            resultObjs.Adjoin(objs);

            if (bProjectPeripherals)
            {
                AlfaRefArray projs = itemObjs.GetArrayIfClass(cntx.GetClassId("Project"), true);
                for (int i = 0; i < projs.Count; i++)
                {
                    objs = ArchitecturePlanManager.GetToBeInventoryPeripherals(cntx, projs[i]);
                    resultObjs.Adjoin(objs);
                }
            }
            return resultObjs.RefArray;
        }

        public AlfaRefArray GetProjectObjects(AlfaReference aRef)
        {
            AlfaRefArray itemObjs = GetReleaseObjects(aRef);
            return itemObjs.GetArrayIfClass(cntx.GetClassId("Project"), true);
        }


        /// <summary>
        /// Loads Status and Object of the release's items; these are the two columns the dataset
        /// overloads below read.
        /// </summary>
        public AlfaDataSet GetReleaseItems(AlfaReference aRef)
        {
            AlfaSql itemSql = new AlfaSql("ReleaseItem", "Status,Object", "");
            itemSql.Where = " Release Contains " + aRef.ToSqlString();
            return cntx.GetDataSet(itemSql);
        }

        /// <summary>
        /// Null or empty statuses select every item. Otherwise an item is kept only if its Status
        /// text exactly equals one of the given statuses: with statuses holding only Planned, an
        /// item whose status is Done is skipped.
        /// </summary>
        public AlfaRefArray GetReleaseObjects(AlfaDataSet dsItems, AlfaStrArray statuses)
        {
            AlfaRefArray result = new AlfaRefArray();

            Hashtable statTable = new Hashtable();
            if (statuses != null)
            {
                for (int i = 0; i < statuses.Count; i++)
                {
                    string stat = statuses[i];
                    statTable[stat] = stat;
                }
            }
            bool bSelectAllStates = statTable.Count == 0;

            if (!AlfaDataSet.IsNullOrEmpty(dsItems))
            {
                for (int i = 0; i < dsItems.Count; i++)
                {
                    //check if result is not selected
                    if (!bSelectAllStates)
                    {
                        string stat = dsItems.GetString(i,"Status",false);
                        if (statTable[stat] == null)
                            continue;
                    }
                    //get the object
					AlfaReference objRef = dsItems.GetReference(i,"Object");
                    result.Add(objRef);
                }
            }
            return result;
        }

        /// <summary>
        /// Works like the release-based overload, but starts from the status-filtered objects of an
        /// item dataset.
        /// </summary>
        public AlfaRefArray GetApplicationObjects(AlfaDataSet dsItems, AlfaStrArray statuses, bool bProjectApplications)
        {
            AlfaRefArray itemObjs = GetReleaseObjects(dsItems, statuses);
            AlfaRefArray objs;

            RefHashArray resultObjs = new RefHashArray();
            objs = itemObjs.GetArrayIfClass(cntx.GetClassId("Application"), true);
            resultObjs.Adjoin(objs);

            if (bProjectApplications)
            {
                AlfaRefArray projs = itemObjs.GetArrayIfClass(cntx.GetClassId("Project"), true);
                for (int i = 0; i < projs.Count; i++)
                {
                    objs = ArchitecturePlanManager.GetToBeInventoryApplications(cntx, projs[i]);
                    resultObjs.Adjoin(objs);
                }
            }
            return resultObjs.RefArray;
        }

        /// <summary>
        /// Returns only the Project objects among the status-filtered items.
        /// </summary>
        public AlfaRefArray GetProjectObjects(AlfaDataSet dsItems, AlfaStrArray statuses)
        {
            AlfaRefArray itemObjs = GetReleaseObjects(dsItems, statuses);
            AlfaRefArray objs = itemObjs.GetArrayIfClass(cntx.GetClassId("Project"), true);
            return objs;
        }

    }
}
