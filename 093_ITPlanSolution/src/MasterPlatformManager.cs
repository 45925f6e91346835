/*
 * Helpers for master platforms and their elements, built on the inherited ICT object version
 * handling. Platform elements are found through their Owner value. A new element is attached by
 * storing the source element as ComponentCategory and the platform as Owner, and by copying the
 * source's name. Deleting a category is refused by exception while its ConsistsOf relation is not
 * empty.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class MasterPlatformManager : ICTObjectVersionManager
    {
        public MasterPlatformManager(IAlfaContext aCntx) : base(aCntx)
        {
        }

        public static AlfaRefArray GetPlatformElements(IAlfaContext aCntx, AlfaReference aPlatRef)
        {
            AlfaSql sql = new AlfaSql("MasterPlatformElement", "");
            sql.Where = "Owner = '" + aPlatRef + "'";
            return aCntx.GetDataSet(sql).GetRowsReferences();
        }


        public static void AttachPlatformElement(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aSourceElementRef, AlfaInstance aNewElement)
        {
            aNewElement.PutValue("ComponentCategory", aSourceElementRef);
            aNewElement.PutValue("Owner", aPlatformRef);
            var srcName = aCntx.GetStrValue(aSourceElementRef, "Name");
            aNewElement.PutValue("Name", srcName);
        }

        public static void DeleteMasterPlatformCategory(IAlfaContext aCntx, AlfaReference aRef)
        {
            var instance = aCntx.GetInstance(aRef);
            // A missing instance is ignored; the method deletes nothing itself and only throws
            // when sub-categories exist.
            if (instance == null) return;

            var masterPlatformRefs = aCntx.GetRefArrayValue(instance, "ConsistsOf");
            if (masterPlatformRefs.Count != 0)
            {
                throw new AlfaSolutionException(SolTr.Translate("The master platform category contains sub-categories and therefore it cannot be deleted."));
            }
        }
    }
}
