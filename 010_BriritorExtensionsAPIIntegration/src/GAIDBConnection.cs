/*
 * Holds one stored API connection: identifiers and reference, name, connection text, status and
 * description, OAuth2 refresh and access tokens with their lifetime and last update time, the
 * connection object and the OAS resource bundle it uses. The p-prefixed constants name these
 * fields as properties; pOrganization has no matching field in this class.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public class GAIDBConnection
    {
        public string ID;
        public string REFSTR;
        public AlfaReference Reference;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;
        public string OAuth2RefreshToken;
        public string OAuth2Token;
        public int Expires_In;
        public DateTime LastTokenUpdate;
        public GAIConnection XMLConnection;
        public AlfaReference OASResourceBundleSet;
        public string OASResourceBundleItem;

        public const string pName = "Name";
        public const string pConnection = "Connection";
        public const string pOrganization = "Organization";
        public const string pOAuth2RefreshToken = "OAuth2RefreshToken";
        public const string pOAuth2Token = "OAuth2Token";
        public const string pExpires_In = "Expires_In";
        public const string pLastTokenUpdate = "LastTokenUpdate";
        public const string pOASResourceBundleSet = "OASResourceBundleSet";
        public const string pOASResourceBundleItem = "OASResourceBundleItem";
    }
}
