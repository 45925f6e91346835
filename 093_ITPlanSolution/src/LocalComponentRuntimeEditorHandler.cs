using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Diagnostics.CodeAnalysis;


namespace ITPlanSolution
{
	// Конфигурируемый элемент
	[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
	public class LocalComponentRuntimeEditorHandler
		: RuntimeEditorHandler
	{
	}	// LocalComponentRuntimeEditorHandler
}	// namespace ITPlanSolution
