namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>
		/// True when data capture templates may use the class: one of its properties (its own or
		/// inherited) is enabled for them.
		/// </summary>
		public bool EnableForDataCaptureTemplates
		{
			get
			{
				AlfaPropertyArray props = GlobalProperties;
				for (int i = 0; i < props.Count; i++)
				{
					if (props[i].EnableForDataCaptureTemplates)
						return true;
				}
				return false;
			}
		}
	}
}
