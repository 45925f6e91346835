namespace QuanoLix
{
	public abstract partial class ObjectViewBaseDef
	{
		/// <summary>The name of the class the object view is defined for; "" when it is not bound to one.</summary>
		public string ClassName
		{
			get { return className; }
			set { className = value ?? ""; }
		}
	}
}
