/*
 * Content provider for the view page, whose CreateContent reads the 'url' attribute from args into
 * a local variable.
 */
using SolnoLor.Common;
using QuanoLix;

namespace SolnoLor {
    public class ViewContentProvider : ApplicationContentProvider {
        public ViewContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) {
        }


        public override void CreateContent() {
            string url = args.GetAttribute("url");
        }
    }
}
