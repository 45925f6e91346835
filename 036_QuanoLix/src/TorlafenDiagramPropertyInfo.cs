/*
 * Reflected property accessor that also stores a before value and an after value for undo and
 * redo. FillSourceValue and FillTargetValue read the live property into the stored slots.
 * SetFromSourceValue and SetFromTargetValue write a slot back through the setter. A slot that was
 * never filled holds null, and writing it back passes null to the setter.
 */
using System.Reflection;

namespace QuanoLix
{
	public class AlfaDiagramPropertyInfo : AlfaPropertyInfo
	{
		//--------------------------------------------------------------------
		private object sourceValue;
		/// <summary>
		/// Holds whatever GetValue returned when FillTargetValue ran, or a value assigned directly.
		/// </summary>
		private object targetValue;
		//--------------------------------------------------------------------
		public AlfaDiagramPropertyInfo (object aBaseObject, MethodInfo aGetter, MethodInfo aSetter) : base (aBaseObject, aGetter, aSetter)
		{
		}
		
		public AlfaDiagramPropertyInfo (object aBaseObject, string aProperty) : base (aBaseObject, aProperty)
		{
		}	
		//--------------------------------------------------------------------
		public object SourceValue
		{
			set
			{
				sourceValue = value;
			}
			get
			{
				return sourceValue;
			}
		}
		//--------------------------------------------------------------------
		public object TargetValue
		{
			set
			{
				targetValue = value;
			}
			get
			{
				return targetValue;
			}
		}
		//--------------------------------------------------------------------
		public void SetFromSourceValue ()
		{
			// Writes through the base SetValue, so a property with no public setter is left
			// unchanged.
			SetValue (sourceValue);
		}
		//--------------------------------------------------------------------
		public void SetFromTargetValue ()
		{
			SetValue (targetValue);
		}
		//--------------------------------------------------------------------
		public void FillSourceValue ()
		{
			// Reads the current value; with no getter this stores null.
			sourceValue = GetValue ();
		}
		//--------------------------------------------------------------------
		public void FillTargetValue ()
		{
			targetValue = GetValue ();
		}
	}
}
