/*
 * Every URI resolved through this resolver throws a translated AlfaCoreException, so no external
 * DTD is loaded.
 */
using System;
using System.Xml;

namespace AlfaCore;

public class CustomUrlResovler : XmlUrlResolver
{
    public override Uri ResolveUri(Uri baseUri, string relativeUri)
    {
        throw new AlfaCoreException(Tr.Translate("An external DTD is prohibited for security reasons in this XML document."));
    }
}
