/*
 * Holds the settings for a Word export header or footer: its kind, fixed when the object is built,
 * and an optional data set.
 */
namespace AlfaCore.AlfaBinaryExport
{
	public class AlfaBinaryWordExportHeaderFooter
	{
		public enum AlfaBinaryWordHeaderFooterType
		{
			Header,
			Footer
		}
		AlfaBinaryWordHeaderFooterType type;
		
		AlfaDataSet? ds;
		bool bDataSet;

		public AlfaBinaryWordExportHeaderFooter(AlfaBinaryWordHeaderFooterType type)
		{
			this.type = type;
		}
		public AlfaDataSet DataSet
        {
            get { return ds; }
            // Setting DataSet, even to null, makes IsDataSet true, and nothing resets it.
            set { ds = value; bDataSet = true; }
        }
		internal bool IsDataSet
		{
			get { return bDataSet; }
		}
		internal AlfaBinaryWordHeaderFooterType Type
        {
            get { return type; }
        }
    }
}
