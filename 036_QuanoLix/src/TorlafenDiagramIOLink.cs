using QuanoLix;

namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class AlfaDiagramIOLink : AlfaDiagramLink
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static AlfaDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			// Each read builds a new create action that uses multiple creation steps, one for each
			// clicked point.
			get
			{return new AlfaDiagramObjectCreateAction("Resources.IOLink.bmp", "Resources.IOLink.cur",AlfaDiagramObjectCreationSteps.Multiple, Name);}
		}
		//-----------------------------------------------------------------------
		public static string Name
		//-----------------------------------------------------------------------
		{
			get
			{return "Input-Output Link";}
		}
		//-----------------------------------------------------------------------
		public static string ShortName
		//-----------------------------------------------------------------------
		{
			get
			{return "IOL";}
		}
		//-----------------------------------------------------------------------
		public AlfaDiagramIOLink()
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
      return "IOLink";
    }

		//-----------------------------------------------------------------------
		protected override bool CheckStartPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// A link connecting two nodes: both its start and its end must lie on a node that is
			// not attached. Once the start node is fixed, a start check only tests whether the
			// point is still on that node.
			if (from != null)
				return from.Contains(point);

			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return false;
			// Attached nodes cannot be link endpoints.
			if (node.IsAttached)
				return false;

			return true;
		}

		//-----------------------------------------------------------------------
		protected override void SetStartObject(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// SetStartObject does nothing once from is set, so the start node is bound and
			// registered only once.
			if (from != null)
				return;
			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return;
			if (node.IsAttached)
				return;
			from = node;
			// The link is added to the start node's Outputs, and the node is marked modified so
			// the change is recorded.
			from.Outputs.Add(this);
			from.Modified = true;
		}

		//-----------------------------------------------------------------------
		protected override bool CheckEndPosition(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// Once to is bound, an end check only tests containment in that node.
			if (to != null)
				return to.Contains(point);

			AlfaDiagramNode node = owner.FindNode(point);
			if (node == null)
				return false;
			if (node.IsAttached)
				return false;

			// If the link ends on its own start node, it is rejected when every point except the
			// last lies inside that node. A self-link must therefore leave the node through at
			// least one bend point. For example, with points [inside, outside, inside] the link is
			// accepted; with [inside, inside] it is rejected.
			if (from == node) {
				bool bOk = true;
				for (int i = 0; i < (LinkShape.Points.Count - 1); i ++) {
					if (!node.Contains(LinkShape.Points[i])) {
						bOk = false;
						break;
					}
				}
				if (bOk) {
					return false;
				}
			}
			return true;
		}

		//-----------------------------------------------------------------------
		protected override void SetEndObject(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			// The mirror of SetStartObject: the end node is bound once and gets the link in its
			// Inputs.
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
	} //end of TorlafenDiagramIOLink class
}
