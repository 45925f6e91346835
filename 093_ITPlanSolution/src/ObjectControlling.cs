/*
 * Maps an object reference to the object that controls it, using a static table that pairs a class
 * name with the name of a reference property. A reference whose class is listed is replaced by the
 * value of that property, and any other reference is returned unchanged. The table is built on the
 * first lookup and kept afterwards, and it holds one entry: Application to ICTObject.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using FlexCel.Core;
namespace ITPlanSolution
{
	/// <summary>
	/// Pairs a class name with the reference property whose value names the controlling object.
	/// Both values default to empty strings.
	/// </summary>
	public class ObjectControllingDef
	{
		private string className = "";
		private string propertyName = "";

		public ObjectControllingDef()
		{
		}

		public ObjectControllingDef(string aClassName, string aPropertyName)
		{
			className = aClassName;
			propertyName = aPropertyName;
		}

        public string ClassName
		{
			get{return className;}
			set{className = value;}
		}

        public string PropertyName
		{
			get{return propertyName;}
			set{propertyName = value;}
		}
	}	

    public class ObjectControlling
    {
        /// <summary>
        /// Stays null until the first GetDef call that resolves a class name, at which point
        /// ReadDefinitions fills it.
        /// </summary>
        protected static ArrayList controllingDefs;

        /// <summary>
        /// For an Application reference, reads its ICTObject property and returns that reference.
        /// For a class with no table entry, returns objRef itself.
        /// </summary>
        public static QuanoLix.AlfaReference GetControllingObject(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference objRef)
        {
            ObjectControllingDef def = GetDef(aCntx, objRef);
            if (def == null)
                return objRef;

            return aCntx.GetRefValue(objRef, def.PropertyName);
        }

        /// <summary>
        /// The result keeps the input's count and order, with one entry per input; references
        /// without a mapping are copied through as they are.
        /// </summary>
        public static AlfaCore.AlfaRefArray GetControllingObjects(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaRefArray objRefs)
        {
            AlfaRefArray refs = new AlfaRefArray(objRefs.Count);

            for (int index = 0; index < objRefs.Count; index++)
            {
                QuanoLix.AlfaReference objRef = objRefs[index];
                ObjectControllingDef def = GetDef(aCntx, objRef);
                if (def == null)
                {
                    refs.Add(objRef);
                    continue;
                }

                QuanoLix.AlfaReference controllingRef = aCntx.GetRefValue(objRef, def.PropertyName);
                refs.Add(controllingRef);
            }

            return refs;
        }

        protected static ObjectControllingDef GetDef(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference objRef)
        {
            // An empty class name returns null before the table is loaded, so such a reference is
            // treated as having no controller.
            string className = aCntx.GetClassName(objRef.ClassId);
            if (className == "")
                return null;

            if (controllingDefs == null)
                ReadDefinitions(aCntx);

            for (int index = 0; index < controllingDefs.Count; index++)
            {
                ObjectControllingDef def = (ObjectControllingDef)controllingDefs[index];
                if (def.ClassName == className)
                    return def;
            }

            return null;
        }

        protected static void ReadDefinitions(AlfaCore.IAlfaContext aCntx)
        {
            controllingDefs = new ArrayList();
            controllingDefs.Add(new ObjectControllingDef("Application", "ICTObject"));
        }
    }
}
