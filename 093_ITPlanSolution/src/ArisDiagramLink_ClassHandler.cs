/*
 * Builds a "Navigate" button that opens an ARIS diagram link for the instance. It returns null,
 * meaning no button, when the instance has no ARIS_DBCONNECTION reference or when the link comes
 * back empty.
 */
using QuanoLix;
using AlfaCore;
/*2023.12.18--Aris open api driver*/

namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class ArisDiagramLink_ClassHandler : AlfaExecutable
    {
        public ArisDiagramLink_ClassHandler() : base() { }

        [AlfaMethod("ClassHandler", "OnGetNavigationButton")]
        public AlfaButton OnGetNavigationButton(AlfaInstance anInst)
        {
            var dbOid = Cntx.GetRefValue(anInst, "ARIS_DBCONNECTION");
            if (dbOid.IsEmpty)
                return null;

            // The connection must be set before the link is requested.
            var apiManager = new ArisApiManager(Cntx);
            apiManager.SetConnection(dbOid);
            string url = apiManager.CreateArisDiagramLink(anInst.Reference);

            if (url == "")
                return null;

            return new AlfaButton(anInst.Class.Name)
            {
                Operation = ButtonOperation.None,
                Name = "Navigate",
                Id = "Navigate",
                View = url,
                Caption = Tr.Translate("Show Details")
            };
        }
    }
}
