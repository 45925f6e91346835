/*
 * Picks the content provider for internal browser requests from the query string and looks up
 * stored web export context. A pubtoken parameter takes precedence over snapshottoken, and either
 * one gives a publication generator for that token. With neither, the publication source's
 * initial-load provider is used. The GetWebExportContextData overloads read ctxid and return the
 * matching entry in the runtime export context store.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

using SolnoLor.Common;

namespace SolnoLor
{
    public static class InternalBrowserContentProviderFactory
    {
        public static ContentProvider CreateContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
        {
            NameValueCollection qp = aContext.QueryParameters;
            if (qp.AllKeys.Contains("pubtoken"))
            {
                return new PublicationGeneratorContentProvider(aContext, aSessionState, qp["pubtoken"]);
            }
            else if (qp.AllKeys.Contains("snapshottoken"))
            {
                return new PublicationGeneratorContentProvider(aContext, aSessionState, qp["snapshottoken"]);
            }
            else
                return PubSourceContentProvider.CreateInitialLoadContentprovider(aContext, aSessionState);
        }

        /// <summary>
        /// Throws when ctxid is missing or empty, and separately when nothing is stored under that
        /// id. The two overloads differ only in where the query parameters come from.
        /// </summary>
        public static AlfaWebExportContextData GetWebExportContextData(IAlfaRequestContext aContext)
        {
            NameValueCollection queryParams = aContext.QueryParameters;
            string ctxId = queryParams["ctxid"];
            if (ctxId.IsEmptyOrNull())
                throw new AlfaSolutionException(Tr.Translate("Publication context ID was not found."));

            if (!AlfaRunTimeEnv.ExportContextData.TryGetValue(ctxId, out AlfaWebExportContextData ctx))
                throw new AlfaSolutionException(Tr.Translate("Publication context was not set."));

            return ctx;
        }

        public static AlfaWebExportContextData GetWebExportContextData(NameValueCollection aQueryParams)
        {
            string ctxId = aQueryParams["ctxid"];
            if (ctxId.IsEmptyOrNull())
                throw new AlfaSolutionException(Tr.Translate("Publication context ID was not found."));

            if (!AlfaRunTimeEnv.ExportContextData.TryGetValue(ctxId, out AlfaWebExportContextData ctx))
                throw new AlfaSolutionException(Tr.Translate("Publication context was not set."));

            return ctx;
        }
    }
}
