/*
 * Base for chat parameters: it holds the model source and the option count, and declares the
 * exact, keyword and fuzzy searches that each subclass implements.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public abstract class Parameter : IParameter
    {
        // number of all possible options before lowering it down to max options
        public int TotalOptionsCount { get; set; }

        // AlfaModelSource
        [JsonIgnore]
        public AlfaModelSource MS { get; set; }
    
        /// <summary>
        /// Leaves MS unset; the subclasses' protected parameterless constructors chain here.
        /// </summary>
        public Parameter()
        {
            
        }

        protected Parameter(AlfaModelSource ms)
        {
            MS = ms;
        }

        public abstract void Find(string caption);

        public abstract void FindByKeywords(List<string> keywords);
        public abstract void FindFuzzy(string caption);
    }
}
