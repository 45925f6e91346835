/*
 * A link that starts in empty space and ends on a node that is not attached. Only the end side is
 * bound to a node here: SetEndObject adds the link to that node's Inputs and marks the node
 * modified.
 */
using QuanoLix;
namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class AlfaDiagramInputLink : AlfaDiagramLink
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static AlfaDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			// Each read builds a new create action with multiple creation steps.
			get
			{return new AlfaDiagramObjectCreateAction("Resources.InputLink.bmp", "Resources.InputLink.cur",AlfaDiagramObjectCreationSteps.Multiple, Name);}
		}
		//-----------------------------------------------------------------------
		public static string Name
		//-----------------------------------------------------------------------
		{
			get
			{return "Input Link";}
		}
		//-----------------------------------------------------------------------
		public static string ShortName
		//-----------------------------------------------------------------------
		{
			get
			{return "IL";}
		}
		//-----------------------------------------------------------------------
		public AlfaDiagramInputLink()
		//-----------------------------------------------------------------------
		{}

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
      return "InputLink";
    }

		//-----------------------------------------------------------------------
		protected override bool CheckStartPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// The start is accepted only where FindNode finds no node, so an input link always
			// begins on free canvas.
			if (owner.FindNode(point) != null)
				return false;
			return true;

		}

		//-----------------------------------------------------------------------
		protected override bool CheckEndPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// After the end node is bound, an end check only tests whether the point lies in that
			// node.
			if (to != null)
				return to.Contains(point);

			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return false;
			// Attached nodes cannot be the target.
			if (node.IsAttached)
				return false;

			return true;
		}

		//-----------------------------------------------------------------------
		protected override void SetEndObject(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// Binding happens once; later calls return at once, so the node's Inputs list never
			// gets the same link twice from here.
			if (to != null)
				return;
			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return;
			if (node.IsAttached)
				return;
			to = node;
			to.Inputs.Add(this);
			to.Modified = true;
		}
	} //end of TorlafenDiagramInputLink class
}
