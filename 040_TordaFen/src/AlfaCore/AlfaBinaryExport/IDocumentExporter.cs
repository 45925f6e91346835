using System;

namespace AlfaCore.AlfaBinaryExport
{
    /// <summary>
    /// A document opened from a publication template (a Word or PowerPoint exporter). The
    /// publication generator holds the prototype through this interface, hands it to the
    /// format's generator, and disposes it when the entry is done.
    /// </summary>
    public interface IDocumentExporter : IDisposable
    {
    }
}
