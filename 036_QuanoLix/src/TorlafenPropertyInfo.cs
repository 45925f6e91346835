/*
 * Wraps a getter and setter method pair so that one property of one object can be read and written
 * through reflection. The name-based constructor looks the property up on the object's runtime
 * type and throws if no property has that name. A missing accessor turns reads into null and
 * writes into no-ops.
 */
using System;
using System.Reflection;

namespace QuanoLix
{
	public class AlfaPropertyInfo
	{
		//--------------------------------------------------------------------
		protected object baseObject;

		protected MethodInfo getter;
		protected MethodInfo setter;
		//--------------------------------------------------------------------
		public AlfaPropertyInfo (object aBaseObject, MethodInfo aGetter, MethodInfo aSetter)
		{
			baseObject = aBaseObject;
			getter     = aGetter;
			setter     = aSetter;
		}
		
		public AlfaPropertyInfo (object aBaseObject, string aProperty)
		{
			baseObject = aBaseObject;

			// Type.GetProperty by name finds only public properties and throws
			// AmbiguousMatchException when the name matches more than one.
			PropertyInfo info = aBaseObject.GetType().GetProperty(aProperty);

			if (info != null)
			{
				// Either accessor is null when it is not public, for example for a read-only
				// property.
				getter = info.GetGetMethod ();
				setter = info.GetSetMethod ();
			}
			else
			{
				// An unknown name fails here, at construction, instead of at the first read or
				// write.
				throw new Exception ("Invalid Property '" + aProperty + "'");
			}
		}	
		//--------------------------------------------------------------------
		public MethodInfo Getter
		{
			set
			{
				getter = value;
			}
			get
			{
				return getter;
			}
		}
		//--------------------------------------------------------------------
		public MethodInfo Setter
		{
			set
			{
				setter = value;
			}
			get
			{
				return setter;
			}
		}
		//--------------------------------------------------------------------
		public object GetValue ()
		{
			object aValue = null;
			// With no getter, the result is null.
			if (getter != null)
			{
				aValue = getter.Invoke (baseObject, null);
			}
			
			return aValue;
		}
		//--------------------------------------------------------------------
		public void SetValue (object aVal)
		{
			// With no setter, the value is dropped without an error.
			if (setter != null)
			{
				// A property setter takes exactly one argument, the new value.
				object [] parameters = new object [1];
				parameters [0] = aVal;
				setter.Invoke (baseObject, parameters);
			}
		}
		//--------------------------------------------------------------------
	}
}
