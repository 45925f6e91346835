namespace PrideRen
{
	/// <summary>
	/// Тип селектора списка значений
	/// </summary>
	public enum AlfaSelectorType
	{
		DataSet = 1,	// селектор таблицы данных
		DataTree = 2,	// селектор дерева данных
	}
}
