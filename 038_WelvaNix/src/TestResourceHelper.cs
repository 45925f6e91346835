/*
 * Test helpers. One reads an embedded resource as text, building its manifest name from T's
 * namespace, a folder and a file name. The other starts a system-admin model source for the first
 * alias whose name has a given prefix, or returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlfaCore;

namespace WelvaNix
{
  internal static class TestResourceHelper
  {
    internal static string GetTextFromResource<T>(string aResourceName, string ResourceFolderName = "Resources")
      where T : class
    {
      // For example, T in WelvaNix gives "WelvaNix.Resources.LegitimateHTML.html".
      string resourceName = String.Join(".", new[] { typeof(T).Namespace, ResourceFolderName, aResourceName });

      using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
      {
        using (StreamReader reader = new StreamReader(str))
        {
          return reader.ReadToEnd();
        }
      }
    }

    internal static AlfaModelSource CreateModelSource(string anAliasPrefix = "IssueDemo")
    {
      var msAliasMan = new AlfaMSAliasManager();

      msAliasMan.ReadXml();

      var msAlias = msAliasMan.Aliases.Cast<AlfaMSAlias>().FirstOrDefault((al) => al.Name.StartsWith(anAliasPrefix));
      if (null == msAlias)
        return null;

      var ms = new AlfaModelSource(true);

      var loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(msAlias);

      ms.Start(loginInfo, true, true, false);

      return ms;
    }
  }
}
