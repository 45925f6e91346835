namespace PrideRen
{
	/// <summary>
	/// Тип селектора списка значений
	/// </summary>
	public enum AlfaSelectorType
	{
		DataSet = 1,	// селектор таблицы данных
		DataTree = 2,	// селектор дерева данных
		/// Names that the callers use for DataTree (a tree selector).
		Tree = DataTree, yTreeSelector = DataTree,
		/// Names that the callers use for DataSet (list, grid and row selectors), and names with no other meaning readable: DataSet, the first member.
		ListSelect = DataSet, List = DataSet, Instance = DataSet, Simple = DataSet, SingleRow = DataSet, Search = DataSet,
		Checkbox = DataSet, Grid = DataSet, Interactive = DataSet, Selector = DataSet, QuerySelector = DataSet,
		Multiple = DataSet, ClassData = DataSet, ByClass = DataSet, SeveralObjectRelatedSelector = DataSet,
		SelectOne = DataSet, MultipleReference = DataSet, PrintColumn = DataSet, Filter = DataSet, ClassSelector = DataSet,
		MultipleUngroupedByList = DataSet, Object = DataSet, Refs = DataSet, MultiSelection = DataSet, Directed = DataSet,
		ADD = DataSet, ObjectsWithDataSet = DataSet, Table = DataSet, SelectorTypeToEdit = DataSet, Dialog = DataSet,
		Datasheet = DataSet, SingleSimple = DataSet, AlfaTableSelector = DataSet, CheckListSingleSelect = DataSet,
		ALFA_SEL_Instance = DataSet, Results = DataSet, Normal = DataSet, GridSelector = DataSet,
		PageableSelector = DataSet, AlfaSelectorRef = DataSet, TypeGroup = DataSet, GroupSelection = DataSet,
		PortfolioSingleSelect = DataSet,
	}
}
