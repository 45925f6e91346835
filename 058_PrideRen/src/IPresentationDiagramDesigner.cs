/*
 * Holds an AlfaDiagram with two untyped companions, JSConverter and EVChunk, all of them settable.
 */
using QuanoLix;

namespace PrideRen
{
	public interface IPresentationDiagramDesigner
	{
		object JSConverter { get; set; }
		object EVChunk { get; set; }
		AlfaDiagram Diagram { get; set; }
	}
}
