namespace ITPlanSolution
{
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	/// <summary>
	/// Data set handler for data set v_DOM_ApplicationBuildingBlocks of class DOM_ApplicationCell.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class DOM_ApplicationBuildingBlocks : ObjectRelationDataSet
	{
		/// <summary>
		/// The constructor of the handler.
		/// </summary>
		public DOM_ApplicationBuildingBlocks() : base()
		{
		}
	}
}
