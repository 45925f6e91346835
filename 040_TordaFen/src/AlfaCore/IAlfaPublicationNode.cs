/*
 * Forms a publication tree in which each node has a settable name, a read-only parent and a
 * read-only collection of child nodes.
 */
namespace AlfaCore
{
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;
    using MibeNor;

    public interface IAlfaPublicationNode
    {
        string Name { get; set; }
        IAlfaPublicationNode Parent { get; }
        AlfaPublicationEntryArray Nodes { get; }
    }
}
