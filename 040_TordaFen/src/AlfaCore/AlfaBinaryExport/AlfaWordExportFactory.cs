/*
 * Builds a Word exporter for a model source, with or without an explicit page size argument.
 */
using QuanoLix;

namespace AlfaCore.AlfaBinaryExport
{
	public static class AlfaWordExportFactory
	{
		public static IWordExporter GetExporter(AlfaModelSource aMS, string aPageSize)
		{
			return new WordExporter(aMS, aPageSize);
		}

		public static IWordExporter GetExporter(AlfaModelSource aMS)
		{
			return new WordExporter(aMS);
		}
	}
}
