/*
 * Turns configured "type, assembly" strings into live resetter objects. The constructor keeps its
 * own copy of the list. GetResetters walks the list: it parses each entry, resolves the type
 * through the given AlfaAssemblyManager, checks that the type implements
 * IMetaModelDependentServiceResetter, and creates an instance. It yields resetters one at a time,
 * so format and lookup errors surface during enumeration, not when GetResetters is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen.Infrastructure
{
    internal class SolutionResettersCollection
    {
        private readonly string[] _configuredResetters;
        internal IEnumerable<IMetaModelDependentServiceResetter> GetResetters(
            AlfaAssemblyManager asmManager
        )
        {
            // Each enumeration creates fresh instances, and the first bad entry stops it after the
            // earlier resetters have already been yielded.
            foreach (string configuredResetter in _configuredResetters)
            {
                // expected format "Resetter-class-full-name, resetter-assembly-name"
                var resetterType = ParseResetterType(configuredResetter);

                Type resetter = asmManager.GetClass(
                    resetterType.AssemblyName,
                    resetterType.TypeName
                );
                if (resetter == null)
                {
                    throw new AlfaSolutionException(
                        Tr.Translate("Type was not found: ")
                            + string.Join(
                                ", ",
                                resetterType.TypeName,
                                resetterType.AssemblyName
                            )
                    );
                }

                if (!(typeof(IMetaModelDependentServiceResetter).IsAssignableFrom(resetter)))
                {
                    throw new AlfaSolutionException(
                        string.Format(
                            Tr.Translate(
                                "Type {0}, {1} does not implement interface {2}."
                            ),
                            resetterType.TypeName,
                            resetterType.AssemblyName,
                            typeof(IMetaModelDependentServiceResetter).FullName
                        )
                    );
                }

                IMetaModelDependentServiceResetter resetterObject =
                    (IMetaModelDependentServiceResetter)Activator.CreateInstance(resetter);
                yield return resetterObject;
            }
        }

        record ResetterType(string TypeName, string AssemblyName);

        internal SolutionResettersCollection(string[] configuredResetters)
        {
            // A null list becomes empty, so GetResetters yields nothing; copying the array keeps
            // later changes by the caller from affecting it.
            if (configuredResetters == null)
            {
                _configuredResetters = Array.Empty<string>();
            }
            else
            {
                _configuredResetters = configuredResetters.ToArray();
            }
        }

        private ResetterType ParseResetterType(string aValue)
        {
            // Splits at the last comma, so "My.Ns.Resetter, MyAsm" gives type "My.Ns.Resetter" and
            // assembly "MyAsm", and commas inside the type name stay in the type part.
            int commaIndex = aValue.LastIndexOf(',');
            if (commaIndex == -1)
            {
                throw new AlfaSolutionException(
                    Tr.Translate(
                        "Invalid resetter description format. Expected 'type-full-name,assembly-name': "
                            + aValue
                    )
                );
            }
            // Both parts are trimmed, and a part that is empty after trimming is rejected.
            string rTypeName = aValue.Substring(0, commaIndex).Trim();
            if (rTypeName == string.Empty)
            {
                throw new AlfaSolutionException(
                    Tr.Translate("Type name is absent:" + aValue)
                );
            }
            string rAssemblyName = aValue.Substring(commaIndex + 1).Trim();
            if (rAssemblyName == string.Empty)
            {
                throw new AlfaSolutionException(
                    Tr.Translate("Assembly name is absent:" + aValue)
                );
            }
            return new ResetterType(rTypeName, rAssemblyName);
        }
    }
}
