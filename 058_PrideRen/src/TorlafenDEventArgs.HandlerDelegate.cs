namespace PrideRen
{
	/// <summary>
	/// Handler signature for events that carry a TorlafenDEventArgs, raised through the object
	/// descriptor's member-change calls.
	/// </summary>
	public delegate void AlfaObjDescrEventHandler(object sender, AlfaDEventArgs e);
}
