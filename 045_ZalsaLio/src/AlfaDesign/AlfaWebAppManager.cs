/*
 * Builds addresses on the configured test web server and opens them through the Windows shell.
 * GetBasisUrl reads the server address from the model source, throws when it is blank and ensures
 * a trailing slash. OpenPage then encrypts the argument string through AlfaUrlManager and appends
 * it to that base. Init hands the base address to the expand manager when one exists.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.DesignSupport;
using AlfaWin;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace AlfaDesign
{
    public class AlfaWebAppManager : IDisposable
    {
        private AlfaModelSource ms;

        public AlfaWebAppManager(AlfaModelSource ms)
        {
            this.ms = ms;
        }

        public void Init()
        {
            String basisURL = GetBasisUrl();

            if (ms.ExpandManager != null)
            {
                ms.ExpandManager.TestWebBaseUrl = basisURL;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Its only effect is the check in GetBasisUrl, which throws when no test server is
        /// configured.
        /// </summary>
        public void RereadMM()
        {
            String basisURL = GetBasisUrl();
        }

        public void OpenDesignTestPage(String aParams)
        {
            String basisURL = GetBasisUrl();
            IDesignContextCreatorService dcs = ms.ServiceProvider.GetRequiredService<IDesignContextCreatorService>();
            String strParams = dcs.AddDesignTestFlowUrlArgs(aParams);
            OpenPage(basisURL, strParams);
        }

        public void OpenExpandPage(String aParams)
        {
            String basisURL = GetBasisUrl();

            // A fresh GUID is appended under ContextArgs before encryption. The leading "&"
            // assumes aParams already holds an argument, so "a=1" becomes
            // "a=1&ContextArgs=<guid>".
            String contextArgs = AlfaGuid.New();
            aParams += "&ContextArgs=" + contextArgs;

            OpenPage(basisURL, aParams);       
        }

        public void RestartWebApp()
        {
            if (!ms.ExpandManager.IsDeveloper)
            {
                String basisURL = GetBasisUrl();
            }
        }

        private String GetBasisUrl()
        {
            String baseUrl = ms.GetTestWebServer();

            if (String.IsNullOrWhiteSpace(baseUrl))
            {
                throw new Exception(Tr.Translate("Test Web Server is not defined in the environment options."));
            }

            String res = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            return res;
        }


        private void OpenPage(String baseURL, String aParams)
        {
            AlfaUrlManager urlManager = ms.ServiceProvider.GetRequiredService<AlfaUrlManager>();
            String expandUrl = baseURL + urlManager.EncryptUrlDataString(aParams);

            // ShellExecute hands the address to the system's default handler for it.
            AlfaWin32.ShellExecute(0, "open", expandUrl, null, null, 1);
        }
    }
}
