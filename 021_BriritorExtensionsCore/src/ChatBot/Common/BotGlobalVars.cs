/*
 * Holds process-wide chatbot state in one eagerly created instance reached through Inst;
 * OfflineMode starts false and any caller can change it.
 */
using System;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    public class BotGlobalVars
    {
        private static readonly BotGlobalVars _instance = new BotGlobalVars();

        private BotGlobalVars() { }

        public Boolean OfflineMode { get; set; } = false;

        public static BotGlobalVars Inst
        {
            get
            {
                return _instance;
            }
        }
    }
}
