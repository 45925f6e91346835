/*
 * Holds a static helper that, only when running as a web service, combines the application base
 * directory with bin and Plugins into a path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Common.Interfaces;

namespace Briritor.Extensions.Core.ChatBot.Common.DtSearch
{
    public class DtSearchManager
    {
        static void SetEnginePath()
        {
            if (AlfaRunTimeEnv.IsWebService)
            {
                string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "bin", "Plugins");
            }
        }
    }
}
