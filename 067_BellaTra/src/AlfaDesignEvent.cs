using System;

namespace BellaTra
{
	/// <summary>
	/// Summary description for AlfaDesignEvent.
	/// </summary>
	public class AlfaDesignEvent
	{
		private AlfaDesignEventType type;
		private object              arg;

		public AlfaDesignEvent( AlfaDesignEventType aType, object anArg )
		{
			this.type = aType;
			this.arg = anArg;
		}

		public AlfaDesignEventType Type
		{
			get {return type;}
			set {type = value;}
		}

		public object Argument
		{
			get {return arg;}
			set {arg = value;}
		}
	} // end class AlfaDesignEvent
} // end namespace
