/*
 * Abstract AlfaExecutable base declaring three operations that concrete subclasses must supply:
 * one returning an int from action info, a context and a reference, and two returning strings from
 * a context and a reference.
 */
using QuanoLix;

using AlfaCore;
using PrideRen;

namespace ITPlanSolution.OpenAPI
{
    public abstract class OpenApiManagerBase : AlfaExecutable
    {
        protected OpenApiManagerBase() : base()
        {   
        }

        public abstract int CreateServiceFromOpenAPI(AlfaActionInfo anInfo, IAlfaContext Cntx, AlfaReference compRef);
        public abstract string GenerateOpenAPISpecification2(IAlfaContext aCntx, AlfaReference serRef);
        public abstract string GenerateOpenApi(IAlfaContext aCntx, AlfaReference serRef);
    }
}
