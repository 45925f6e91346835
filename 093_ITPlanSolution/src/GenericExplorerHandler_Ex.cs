/*
 * Explorer handler that answers OnGetSubNodes requests. It reads the explorer's XML definition
 * into an ExplorerDef once per instance, then hands each request to ExplorerManager starting at
 * level 0, with no context reference and no SQL parameters.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using System.Collections.Specialized;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class GenericExplorerHandler_Ex : AlfaExecutable
    {
        private bool bInitialized = false;
        private ExplorerDef explDef;

        public GenericExplorerHandler_Ex()
        {
        }

        protected void Init(IAlfaExplorer anExplorer)
        {
            if (bInitialized)
                return;

            // The flag is set before the definition is read, so Init parses at most once per
            // handler instance.
            bInitialized = true;

            string sXmlDef = ((AlfaExplorer)anExplorer).ExplorerDef.XmlDef;
            if (sXmlDef == "")
                throw new AlfaSolutionException(SolTr.Translate("XML explorer definition does not exist."));
            
            explDef = new ExplorerDef();
            explDef.ReadXml(sXmlDef);
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Init(anExplorer);
                ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, AlfaReference.Empty, explDef, new NameValueCollection(), 0);
            }
            catch (Exception ex)
            {
                // Failures, including a missing XML definition, are recorded on the explorer
                // instead of propagating.
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
