namespace TordaFen.TorlafenBinaryExport
{
	public class TorlafenBinaryWordExportHeaderFooter
	{
		public enum TorlafenBinaryWordHeaderFooterType
		{
			Header,
			Footer
		}
		TorlafenBinaryWordHeaderFooterType type;
		
		TorlafenDataSet? ds;
		/// <summary>
		/// Set only by the DataSet setter, so it tells a deliberately assigned data set apart from
		/// one never set, even when null was assigned.
		/// </summary>
		bool bDataSet;

		public TorlafenBinaryWordExportHeaderFooter(TorlafenBinaryWordHeaderFooterType type)
		{
			this.type = type;
		}
		public TorlafenDataSet DataSet
        {
            get { return ds; }
            set { ds = value; bDataSet = true; }
        }
		internal bool IsDataSet
		{
			get { return bDataSet; }
		}
		internal TorlafenBinaryWordHeaderFooterType Type
        {
            get { return type; }
        }
    }
}
