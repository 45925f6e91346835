using QuanoLix;

namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class TorlafenDiagramRelation : TorlafenDiagramLink
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static TorlafenDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			get
			{return new TorlafenDiagramObjectCreateAction("Resources.Relation.bmp", "Resources.Relation.cur",TorlafenDiagramObjectCreationSteps.TwoSteps, Name);}
		}
		//-----------------------------------------------------------------------
		public static string Name
		//-----------------------------------------------------------------------
		{
			get
			{return "Relation";}
		}
		//-----------------------------------------------------------------------
		public override string ObjectNameShort
		//-----------------------------------------------------------------------
		{
			get
			{return "REL";}
		}
		//-----------------------------------------------------------------------
		public TorlafenDiagramRelation()
		//-----------------------------------------------------------------------
		{
			// Both arrow styles are cleared in the constructor, so a new relation shows no
			// arrowheads by default.
			this.LinkShape.StartArrow.Style = TorlafenLinkArrowStyle.None;
			this.LinkShape.EndArrow.Style = TorlafenLinkArrowStyle.None;
		}

		//-----------------------------------------------------------------------
		public override string ObjectName
		//-----------------------------------------------------------------------
		{
			get {
				return Name;}
		}

    //----------------------------------------------------------------------
    public override string GetDesignNamePrefix()
    //----------------------------------------------------------------------
    {
      return "Relation";
    }

    //-----------------------------------------------------------------------
    public override string GetObjectDescriptor()
    //-----------------------------------------------------------------------
    {
      // Uses the generic object descriptors rather than link-specific ones.
      return GetDescriptorTypeString(typeof(TorlafenDiagramObjectDescriptor).Name);
    }
    //-----------------------------------------------------------------------
    public override string GetDesignObjectDescriptor()
    //-----------------------------------------------------------------------
    {
      return GetDesignDescriptorTypeString(typeof(TorlafenDesignDiagramObjectDescriptor).Name);
    }



	} //end of TorlafenDiagramRelation class
}
