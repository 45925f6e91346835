namespace QuanoLix
{
	public partial class AlfaDiagramTextBox
	{
		/// <summary>Where the box is tied to the object it is attached to (TieInfo.Position).</summary>
		public int TiePosition
		{
			get { return TieInfo.Position; }
			set { TieInfo.Position = value; }
		}

		/// <summary>The distance of the tie (TieInfo.Distance; along a link a fraction of its length).</summary>
		public double TieDistance
		{
			get { return TieInfo.Distance; }
			set { TieInfo.Distance = value; }
		}

		/// <summary>The distance off the tie point at right angles (TieInfo.OrtoDistance).</summary>
		public double TieOrtoDistance
		{
			get { return TieInfo.OrtoDistance; }
			set { TieInfo.OrtoDistance = value; }
		}

		/// <summary>The angle of the tie (TieInfo.Angle).</summary>
		public double TieAngle
		{
			get { return TieInfo.Angle; }
			set { TieInfo.Angle = value; }
		}

		/// <summary>The box takes the text attributes of anObject (the one it is attached to).</summary>
		public void SetTextAttributes(AlfaDiagramObject anObject)
		{
			if (anObject == null || anObject.Shape == null || shape == null)
				return;
			TextAttr.Set(anObject.TextAttr);
		}
	}
}
