/*
 * Per-request helpers: response headers that stop caching, choosing the thread culture from
 * Accept-Language among the cultures configured in MainMS's MultiCultureManager, and building a
 * client address string.
 */
using System;
using System.Threading;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace SolnoLor.Common
{
  static public class ResponseHelper
  {
    /// <summary>
    /// Създава заглавната част на http response-a.
    /// </summary>
    /// <param name="aContext"></param>
    static public void CreatePageResponseHeader(IAlfaRequestContext aContext)
    {
      // These four keys tell IE to always hit the server for a response.

      aContext.AddResponseHeader("X-UA-Compatible", "IE=edge");
      aContext.SetResponseNonCahceable();
      aContext.AddResponseHeader("Pragma","no-cache");
      aContext.AddResponseHeader("Expires","0");
    }

    /// <summary>
    /// Set the current thread culture to the browser's preferred culture.
    /// </summary>
    /// <param name="aRequestContext"></param>
    static public void SetDefaultBrowserCulture(IAlfaRequestContext aRequestContext)
    {
      // Without a main MS or configured cultures, the thread culture is left unchanged.
      if (AlfaWebApplication.MainMS == null || AlfaWebApplication.MainMS.MultiCultureManager.MMCultures.Count == 0) return;

      AlfaMultiCultureManager MultiCultureManager = AlfaWebApplication.MainMS.MultiCultureManager;

      CultureInfo cultureInfo = null;
      System.Collections.Hashtable prefferedNeutralCultures = new System.Collections.Hashtable();
      System.Collections.Hashtable cultures = new System.Collections.Hashtable();

      // Builds two lookups: full names such as "bg-BG", and a neutral prefix such as "bg" pointing
      // to the first configured culture with that prefix; Hashtable.Add throws if two configured
      // cultures share a name.
      CultureInfo[] MMSCultures = new CultureInfo[MultiCultureManager.MMCultures.Count];
      for (int i = 0; i < MultiCultureManager.MMCultures.Count; i++)
      {
        CultureInfo ci = MultiCultureManager.MMCultures[i].CreateCultureInfo();
        MMSCultures[i] = ci;
        cultures.Add(ci.Name, ci);
        AlfaStrArray SMMculture = new AlfaStrArray(ci.Name, '-');
        if (SMMculture.Count == 2)
        {
          if (!prefferedNeutralCultures.ContainsKey(SMMculture[0]))
            prefferedNeutralCultures.Add(SMMculture[0], ci);
        }
      }

      string HTTP_ACCEPT_LANGUAGE = aRequestContext.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
      AlfaStrArray acceptLanguages = new AlfaStrArray(HTTP_ACCEPT_LANGUAGE, ',');
      // Entries are tried in header order, not by weight; e.g. "de-AT,bg;q=0.8" with only "bg-BG"
      // configured finds no match for "de-AT", then picks bg-BG through the "bg" prefix.
      for (int i = 0; i < acceptLanguages.Count; i++)
      {
        // An entry's ";q=" weight and surrounding spaces are dropped before matching.
        string lang = acceptLanguages[i];
        int semi = lang.IndexOf(';');
        if (semi >= 0)
          lang = lang.Substring(0, semi);
        lang = lang.Trim();
        cultureInfo = (CultureInfo)cultures[lang];
        if (cultureInfo != null)
        {
          break;
        }
        AlfaStrArray culture = new AlfaStrArray(lang, '-');
        if (culture.Count > 0)
        {
          cultureInfo = (CultureInfo)prefferedNeutralCultures[culture[0]];
          if (cultureInfo != null)
          {
            break;
          }
        }

      }
      // Only CurrentCulture is set; CurrentUICulture is left as is.
      if (cultureInfo != null)
        Thread.CurrentThread.CurrentCulture = cultureInfo;
    }

    static public string GetUserIPAddress(IAlfaRequestContext aRequestContext)
    {
      string userHostAddress = aRequestContext.ServerVariables["REMOTE_ADDR"];
      // Is this a proxy host?
      string forwardedFor = aRequestContext.ServerVariables["HTTP_X_FORWARDED_FOR"];
      // With a proxy header the result is the REMOTE_ADDR value, " : ", then the X-Forwarded-For
      // value; otherwise REMOTE_ADDR alone.
      if (!String.IsNullOrEmpty(forwardedFor))
        userHostAddress = userHostAddress + " : " + forwardedFor;

      return userHostAddress;
    }
  }

}
