/*
 * A plain link between diagram objects with no arrowheads at either end, because the constructor
 * sets both arrow styles to None. Unlike the input, output and input-output links, it has no
 * static ShortName; ObjectNameShort returns its short text directly. It reports the generic object
 * descriptors rather than the line descriptors.
 */
using QuanoLix;

namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class AlfaDiagramRelation : AlfaDiagramLink
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static AlfaDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			// Each read builds a new create action that uses multiple creation steps.
			get
			{return new AlfaDiagramObjectCreateAction("Resources.Relation.bmp", "Resources.Relation.cur",AlfaDiagramObjectCreationSteps.Multiple, Name);}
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
		public AlfaDiagramRelation()
		//-----------------------------------------------------------------------
		{
			// Clearing both arrow styles in the constructor means every new relation starts
			// without arrowheads; callers can still change them afterwards.
			this.LinkShape.StartArrow.Style = AlfaLinkArrowStyle.None;
			this.LinkShape.EndArrow.Style = AlfaLinkArrowStyle.None;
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
      // The descriptors are the general object ones, not the AlfaDiagramLineDescriptor family.
      return GetDescriptorTypeString("AlfaDiagramObjectDescriptor");
    }
    //-----------------------------------------------------------------------
    public override string GetDesignObjectDescriptor()
    //-----------------------------------------------------------------------
    {
      return GetDesignDescriptorTypeString("AlfaDesignDiagramObjectDescriptor");
    }



	} //end of TorlafenDiagramRelation class
}
