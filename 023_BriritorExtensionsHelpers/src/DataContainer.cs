namespace Briritor.Extensions.Helpers
{
	/// <summary>
	/// The data an import or export handler writes to its JSON file, under "Data" (the shape the
	/// extensions' ADIF JSON files share, as 010's Root).
	/// </summary>
	public class DataContainer<T>
	{
		public DataContainer(T data)
		{
			Data = data;
		}

		public T Data { get; set; }
	}
}
