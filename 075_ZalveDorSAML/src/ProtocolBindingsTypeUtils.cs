/*
 * Converts between SAML 2.0 binding URNs and ProtocolBindings values in both directions, using one
 * shared static table. ParseEnum looks a URN up in it, and ToString scans the same table for the
 * first entry holding the given value.
 */
using System.Collections.Generic;

namespace ZalveDor.SAML
{
    public static class ProtocolBindingsTypeUtils
    {
        //Name for serialization and value
        public static Dictionary<string, ProtocolBindings> ProtocolBindingsTypes = new Dictionary<string, ProtocolBindings>
            {
                { "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact", ProtocolBindings.Artifact },
                { "urn:oasis:names:tc:SAML:2.0:bindings:SOAP", ProtocolBindings.SOAP },
                { "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", ProtocolBindings.HTTPPOST },
                { "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", ProtocolBindings.HTTPRedirect },
            };


        public static ProtocolBindings ParseEnum(string value)
        {
            ProtocolBindings pb;
            // The lookup is exact and case-sensitive, because the dictionary uses the default
            // string comparer.
            if (ProtocolBindingsTypes.TryGetValue(value, out pb))
            {
                return pb;
            }

            // An unknown URN falls back to HTTPPOST, so it reads the same as a real HTTP-POST
            // binding.
            return ProtocolBindings.HTTPPOST;
        }

        public static string ToString(ProtocolBindings type)
        {
            KeyValuePair<string, ProtocolBindings> pair = new KeyValuePair<string, ProtocolBindings>();
           
            foreach (var item in ProtocolBindingsTypes)
            {
                if (item.Value == type)
                {
                    pair = item;
                    break;
                }
            }

            // If no entry matches, pair keeps its default and the returned Key is null.
            return pair.Key;
        }
    }
}
