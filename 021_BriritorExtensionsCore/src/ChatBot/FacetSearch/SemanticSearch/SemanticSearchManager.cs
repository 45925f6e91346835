/*
 * Declares an entity that pairs a caption with a SemSearchEntityType, and a manager that only
 * stores the context passed to its constructor.
 */
using System.Collections.Concurrent;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch
{
    public class SemanticSearchEntity
    {
        
        public SemSearchEntityType Type { get; set; }
        public string Caption { get; set; }

        public SemanticSearchEntity(string caption, SemSearchEntityType type)
        {
            Caption = caption;
            Type = type;
        }
    }

    public class SemanticSearchManager
    {
        IAlfaContext _cntx;
        public SemanticSearchManager(IAlfaContext cntx)
        {
            _cntx = cntx;
        }
    }
}
