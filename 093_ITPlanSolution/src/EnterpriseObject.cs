/*
 * Base for model objects that mirror one stored instance, found by reference, and that carry their
 * class's public properties as name and value pairs. GetFromInstance reads those pairs for the
 * instance's class. PutIntoInstance takes the reference from the given instance and writes the
 * pairs back. UpdateReferences brings a relation into line with a new list of targets, and
 * PublicProperty is the pair type used to hold the values.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public abstract class EnterpriseObject
    {
        protected AlfaReference reference = AlfaReference.Empty;
        private PublicProperty[] publicProps = null;

        public EnterpriseObject()
        {
        }

        public EnterpriseObject(AlfaReference aReference)
        {
            reference = aReference;
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public PublicProperty[] PublicProperties
        {
            get { return publicProps; }
            set { publicProps = value; }
        }

        protected AlfaReference[] GetRefArray(AlfaRefArray refs)
        {
            // Returns a new array, so adding to or removing from refs later does not change it;
            // refs must not be null.
            AlfaReference[] rets = new AlfaReference[refs.Count];
            for (int i = 0; i < refs.Count; i++)
            {
                rets[i] = refs[i];
            }
            return rets;
        }

        public virtual void GetFromInstance(IAlfaContext aCntx)
        {
            GetPublicPropertiesFromInstance(aCntx);
        }

        public virtual void PutIntoInstance(IAlfaContext aCntx, AlfaInstance anInst)
        {
            reference = anInst.Reference;
            PutPublicPropertiesIntoInstance(aCntx);
        }

        protected void UpdateReferences(IAlfaContext aCntx, AlfaRefArray oldRefs, AlfaRefArray newRefs, string aPropName)
        {
            for (int i = 0; i < oldRefs.Count; i++)  // first eliminates all the references that are not longer required.
            {
                if (!newRefs.Contains(oldRefs[i]))
                {
                    aCntx.RemoveRelation(reference, aPropName, oldRefs[i]);
                }
            }
            // Difference keeps only entries that are not in oldRefs. For example, old {A,B} and
            // new {B,C} remove A above, keep B and add only C here.
            newRefs = newRefs.Difference(oldRefs);  // then add all the new references
            for (int i = 0; i < newRefs.Count; i++)
            {
                aCntx.AddRelation(reference, aPropName, newRefs[i]);
            }
        }

        protected virtual void GetPublicPropertiesFromInstance(IAlfaContext aCntx)
        {
            // The class is found by the reference's class id; if no class is found, loading stops
            // with an exception.
            AlfaClass c = aCntx.ModelSource.FindClassById(Reference.ClassId);
            if (c == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Class not found."));
            }

            AlfaPropertyArray props = c.PublicProperties;
            // Rebuilt on every load, with one entry per public property of the class in class
            // order; a property without a value keeps Data null.
            publicProps = new PublicProperty[props.Count];
            for (int i = 0; i < props.Count; i++)
            {
                publicProps[i] = new PublicProperty();
                publicProps[i].Name = props[i].Name;
                AlfaValue val = aCntx.GetValue(reference, props[i].Name);
                if(val != null)
                {
                    publicProps[i].Data = val.Datum;
                }
            }
        }

        protected virtual void PutPublicPropertiesIntoInstance(IAlfaContext aCntx)
        {
            AlfaClass c = aCntx.ModelSource.FindClassById(Reference.ClassId);
            if (c == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Class not found."));
            }

            // The class lookup runs before this check, so an unknown class throws even when there
            // is nothing to write.
            if (publicProps == null)
            {
                return;
            }
            for (int i = 0; i < publicProps.Length; i++)
            {
                PublicProperty p = publicProps[i];
                // Properties the instance does not return a value for are skipped.
                // A null entry stands for the class property at the same position.
                string propName = p != null ? p.Name : (i < c.PublicProperties.Count ? c.PublicProperties[i].Name : null);
                AlfaValue val = propName == null ? null : aCntx.GetValue(reference, propName);
                if (val != null)
                {
                    if (p == null)
                    {
                        // A null entry clears the stored value instead of leaving it unchanged.
                        val.Clear();
                    }
                    else
                    {
                        // The write goes through the value object that GetValue returned, not
                        // through PutValue.
                        val.Set(publicProps[i].Data);
                    }
                }                
            }
        }
    }
    /// <summary>
    /// Name and value pair for one public property; Data stays null when the instance had no value
    /// for it.
    /// </summary>
    public class PublicProperty
    {
        private string name = "";
        private object data = null;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
