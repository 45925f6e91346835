/*
 * A link that starts on a node that is not attached and ends in empty space, the mirror of the
 * input link. SetStartObject binds the start node once, adds the link to its Outputs and marks the
 * node modified. The end check accepts only points where no node is found.
 */
using QuanoLix;
namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class AlfaDiagramOutputLink : AlfaDiagramLink
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static AlfaDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			// Each read builds a new create action that uses multiple creation steps.
			get
			{return new AlfaDiagramObjectCreateAction("Resources.OutputLink.bmp", "Resources.OutputLink.cur",AlfaDiagramObjectCreationSteps.Multiple, Name);}
		}
		//-----------------------------------------------------------------------
		public static string Name
		//-----------------------------------------------------------------------
		{
			get
			{return "Output Link";}
		}
		//-----------------------------------------------------------------------
		public static string ShortName
		//-----------------------------------------------------------------------
		{
			get
			{return "OL";}
		}
		//-----------------------------------------------------------------------
		public AlfaDiagramOutputLink()
		//-----------------------------------------------------------------------
		{
		}

		//-----------------------------------------------------------------------
		public override string ObjectName
		//-----------------------------------------------------------------------
		{
			get
			{return Name;}
		}
		//-----------------------------------------------------------------------
		public override string ObjectNameShort
		//-----------------------------------------------------------------------
		{
			get
			{return ShortName;}
		}
    //----------------------------------------------------------------------
    public override string GetDesignNamePrefix()
    //----------------------------------------------------------------------
    {
      return "OutputLink";
    }

		//-----------------------------------------------------------------------
		protected override bool CheckStartPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// Once from is bound, a later start check only asks whether the point is still inside
			// that node.
			if (from != null)
				return from.Contains(point);

			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return false;
			// Attached nodes are refused as the start.
			if (node.IsAttached)
				return false;

			return true;
		}

		//-----------------------------------------------------------------------
		protected override void SetStartObject(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// Binding is done once; later calls return without adding the link to Outputs again.
			if (from != null)
				return;
			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return;
			if (node.IsAttached)
				return;

			from = node;
			from.Outputs.Add(this);
			from.Modified = true;
		}

		//-----------------------------------------------------------------------
		protected override bool CheckEndPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// The end is accepted only on free canvas, where FindNode finds no node.
			if (owner.FindNode(point) != null)
				return false;
			return true;
		}
	} //end of TorlafenDiagramOutputLink class
}
