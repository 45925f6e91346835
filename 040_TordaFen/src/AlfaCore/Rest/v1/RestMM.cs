/*
 * Data contract types that describe a class's metadata for serialization: the class itself, its
 * persistent non-static properties and its unique keys, each tagged with a fixed kind string. The
 * constructors copy values from AlfaClass, AlfaProperty and AlfaClassKey, and the parameterless
 * constructors leave the field defaults in place. DataMember applies to private fields as well,
 * and the Order values set the member order in the output.
 */
using System.Collections.Generic;
using System.CodeDom;
using System.Runtime.Serialization;

namespace AlfaCore.Rest.v1
{
    [DataContract]
    public class RestMMClass
    {
        /// <summary>
        /// Order 2 places id after name, so the output order is kind, name, id, comment and so on.
        /// </summary>
        [DataMember(Order = 2)]
        int id;
        [DataMember(Order = 0)]
        public string kind = "CLASS";
        [DataMember(Order = 1)]
        string name = "";
        [DataMember(Order = 3)]
        string comment = "";
        [DataMember(Order = 4)]
        string caption = "";
        [DataMember(Order = 5)]
        string parents = "";
        [DataMember(Order = 6)]
        bool hastable = true;
        [DataMember(Order = 7)]
        string tablename = "";
        [DataMember(Order = 8)]
        string stereotypes = "";
        [DataMember(Order = 9)]
        List<RestMMProp> properties = new List<RestMMProp>();        
        [DataMember(Order = 10)]
        List<RestMMKey> uniquekeys = new List<RestMMKey>();

        public RestMMClass()
        {

        }
        /// <summary>
        /// Copies the class's scalar metadata, joins the stereotype names, and keeps only the
        /// filtered properties and keys.
        /// </summary>
        public RestMMClass(AlfaClass aClass)
        {
            id = aClass.Id;
            name =aClass.Name;
            comment = aClass.Comment;
            caption = aClass.Caption;
            parents = aClass.ParentNames;
            hastable = aClass.HasTable;
            this.tablename =aClass.TechName;
            for (int i = 0; i < aClass.Stereotypes.Count; i++)
            {
                // A separator goes before every name except the first, so stereotypes "A" and "B"
                // become "A,B".
                if (stereotypes !="")
                {
                    stereotypes += ",";
                }
                stereotypes += aClass.Stereotypes[i].Name;
            }
            for (int i = 0; i < aClass.GlobalProperties.Count;i++)
            {
                AlfaProperty aProp = (AlfaProperty)aClass.GlobalProperties[i];
                // Only properties that are persistent and not static are described.
                if (aProp.IsPersistent && !aProp.IsStatic)
                {
                    properties.Add(new RestMMProp(aClass, (AlfaProperty)aClass.GlobalProperties[i]));
                }
            }
            for (int i = 0; i < aClass.Keys.Count; i++)
            {
                // Keys that are not unique are left out.
                if (aClass.Keys[i].Unique)
                {
                    uniquekeys.Add(new RestMMKey(aClass.Keys[i]));
                }
            }
        }
    }

    [DataContract]
    public class RestMMProp
    {
        [DataMember(Order = 0)]
        public string kind = "PROPERTY";
        [DataMember(Order = 1)]
        string name = "";
        [DataMember(Order = 2)]
        string comment = "";
        /// <summary>
        /// RestMMProp has no member with Order 3, and size and mandatory share Order 6; within an
        /// equal Order the data contract serializer sorts members alphabetically, so mandatory
        /// comes before size.
        /// </summary>
        [DataMember(Order = 4)]
        string caption = "";
        [DataMember(Order = 5)]
        string datatype = "";
        [DataMember(Order = 6)]
        int size;
        [DataMember(Order = 6)]
        bool mandatory;
        [DataMember(Order = 7)]
        string colname = "";
        [DataMember(Order = 8)]
        bool translatable = false;

        public RestMMProp()
        {

        }

        public RestMMProp(AlfaClass aClass, AlfaProperty aProp)
        {
            name = aProp.Name;
            caption = aClass.GetPropertyCaption(aProp);
            comment = aProp.Comment;
            datatype = AlfaValue.GetTypePrintName(aProp.Type);
            size = aProp.Size;
            mandatory = aProp.Mandatory;
            colname = aProp.TechName;
            // True only when the class enables instance translation and the property is
            // translatable.
            this.translatable = aClass.EnableInstanceTranslation && aProp.IsTranslatable;

        }

    }

    [DataContract]
    public class RestMMKey
    {
        [DataMember(Order = 0)]
        public string kind = "KEY";
        [DataMember(Order = 1)]
        string name = "";
        [DataMember(Order = 2)]
        string properties = "";

        public RestMMKey()
        {

        }
        public RestMMKey(AlfaClassKey aKey)
        {
            name = aKey.Name;
            properties = aKey.Properties;
        }

    }

}
