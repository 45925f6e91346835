/*
 * Extension and static helpers that read class metadata from an IAlfaContext to build property
 * lists, class and stereotype name lists, and instance copies. Most property queries go through
 * GetBriritorProperties, which copies a class's global properties into a new list and, by default,
 * strips several value types and the ID property. Callers then filter that copy without touching
 * the model. CreateInstanceCopy chains GetBriritorProperties, RemoveInvalidCopyProperties and
 * GetUniqueName to fill a new instance from an existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

using AlfaCore;
using QuanoLix;

using ITPlan;

namespace Briritor.Extensions.Helpers
{
   /// <summary>
   /// Common helper methods
   /// </summary>
   public static class AlfaClassUtils
   {

      /// <summary>
      /// GetBriritorProperties runs with editable on, so the list already lacks StringArray, Date,
      /// Real, Integer, TimeSpan, DateTime, Time, Reference and the ID property; this method
      /// further drops Bindata.
      /// </summary>
      public static List<AlfaProperty> GetBriritorPrimitiveProperties(this IAlfaContext aCntx, string className)
      {
         var oPropArray = GetBriritorProperties(aCntx, className);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Reference);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Bindata);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Reference);
         return oPropArray;
      }

      /// <summary>
      /// Filters like GetBriritorPrimitiveProperties but returns the result as an AlfaPropertyArray.
      /// </summary>
      public static AlfaPropertyArray GetAlfaPrimitiveProperties(this IAlfaContext aCntx, string className)
      {
         // Same filtering as GetBriritorPrimitiveProperties, after which each remaining property
         // is added in order to a fresh AlfaPropertyArray.
         var oPropArray = GetBriritorProperties(aCntx, className);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Reference);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Bindata);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Reference);
         AlfaPropertyArray array = new AlfaPropertyArray();
         oPropArray.ForEach(p => array.Add(p));
         return array;
      }


      public static List<AlfaProperty> GetBriritorReferenceProperties(IAlfaContext aCntx, string className, bool editable = true)
      {
         return GetBriritorProperties(aCntx, className).Where(s => s.Type == AlfaValueType.Reference).ToList();
      }

      /// <summary>
      /// Builds a new list from the class's GlobalProperties, so removals never alter the class
      /// itself; with editable false, every global property is returned.
      /// </summary>
      public static List<AlfaProperty> GetBriritorProperties(IAlfaContext aCntx, string className, bool editable = true)
      {
         var oPropArray = aCntx.FindClassByName(className).GlobalProperties.ToArray().Select(s => s).ToList();

         if (editable)
         {
            RemoveInvalidProperties(oPropArray);
         }
         return oPropArray;
      }

      /// <summary>
      /// With classNames null, every model class is listed. With a list, each name is resolved and
      /// names matching no class are skipped, so an empty list gives an empty result. Each entry
      /// pairs the class name with its caption run through Tr.TranslateMM.
      /// </summary>
      public static List<AlfaStrValue> GetAllAlfaClassNamesWithTr(IAlfaContext aCntx, List<string> classNames = null)
      {
         AlfaClassArray oClasses = new AlfaClassArray();
         if (classNames != null)
         {
            foreach (string className in classNames)
            {
               AlfaClass oClass = aCntx.ModelSource.FindClassByName(className);
               if (oClass != null)
               {
                  oClasses.Add(oClass);
               }
            }
         }
         else
         {
            oClasses = aCntx.ModelSource.Classes;
         }

         List<AlfaStrValue> alfaClasses = new List<AlfaStrValue>();
         foreach (AlfaClass ac in oClasses)
         {
            AlfaStrValue se = new AlfaStrValue(ac.Name, Tr.TranslateMM(ac.Caption));
            alfaClasses.Add(se);
         }
         return alfaClasses;
      }

      /// <summary>
      /// Same class selection as GetAllAlfaClassNamesWithTr, but each entry holds only the class
      /// name.
      /// </summary>
      public static List<AlfaStrValue> GetAllAlfaClassNames(IAlfaContext aCntx, List<string> classNames = null)
      {
         AlfaClassArray oClasses = new AlfaClassArray();
         if (classNames != null)
         {
            foreach (string className in classNames)
            {
               AlfaClass oClass = aCntx.ModelSource.FindClassByName(className);
               if (oClass != null)
               {
                  oClasses.Add(oClass);
               }
            }
         }
         else
         {
            oClasses = aCntx.ModelSource.Classes;
         }

         List<AlfaStrValue> alfaClasses = new List<AlfaStrValue>();
         foreach (AlfaClass ac in oClasses)
         {
            AlfaStrValue se = new AlfaStrValue(ac.Name);
            alfaClasses.Add(se);
         }
         return alfaClasses;
      }

      /// <summary>
      /// Lists the named class's stereotypes in collection order, each as its name paired with the
      /// translated caption.
      /// </summary>
      public static List<AlfaStrValue> GetClassStereotypeNamesWithTr(IAlfaContext aCntx, string className)
      {
         AlfaClass thisClass = aCntx.FindClassByName(className);
         List<AlfaStrValue> alfaStereoTypes = new List<AlfaStrValue>();
         foreach (AlfaStereotype astr in thisClass.Stereotypes)
         {
            AlfaStrValue se = new AlfaStrValue(astr.Name, Tr.TranslateMM(astr.Caption));
            alfaStereoTypes.Add(se);
         }
         return alfaStereoTypes;
      }

      /// <summary>
      /// Works in place. The ID match uses ordinal, case-sensitive string.Equals, so only a
      /// property named exactly "ID" is removed.
      /// </summary>
      private static void RemoveInvalidProperties(List<AlfaProperty> oPropArray)
      {
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.StringArray);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Date);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Real);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Integer);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.TimeSpan);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.DateTime);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Reference);
         oPropArray.RemoveAll(s => s.Type == AlfaValueType.Time);
         oPropArray.RemoveAll(s => s.Name.Equals("ID"));
      }

      /// <summary>
      /// Only Name, Mandatory, Caption, Type, Hint and TypeInfo are carried over; any other member
      /// keeps the default of a new AlfaProperty.
      /// </summary>
      public static AlfaProperty CreateAlfaPropertyCopy(AlfaProperty alfaProperty)
      {
         return new AlfaProperty
         {
            Name = alfaProperty.Name,
            Mandatory = alfaProperty.Mandatory,
            Caption = alfaProperty.Caption,
            Type = alfaProperty.Type,
            Hint = alfaProperty.Hint,
            TypeInfo = alfaProperty.TypeInfo
         };
      }
      /// <summary>
      /// Copy from instance
      /// </summary>
      public static AlfaInstance CreateInstanceCopy(IAlfaContext aCntx, AlfaInstance newInst, AlfaInstance fromInst)
      {
         // The class comes from the target instance, so property names are taken from newInst's
         // class, while values are read from fromInst.
         AlfaClass fromClass = aCntx.FindClassById(newInst.ClassId);
         AlfaStrValue name = GetUniqueName(aCntx, fromInst.Reference);

         // Uses the editable property set, so dates, numbers, references and ID are never copied;
         // the audit fields are removed next.
         List<AlfaProperty> oPropArray = GetBriritorProperties(aCntx, fromClass.Name);
         RemoveInvalidCopyProperties(oPropArray);

         foreach (AlfaProperty property in oPropArray)
         {
            AlfaValue alfaValue = fromInst.GetValue(property.Name);
            // Null or empty source values are skipped, leaving whatever newInst already holds for
            // that property.
            if (!AlfaValue.IsNullOrEmpty(alfaValue))
            {
               newInst.PutValue(property.Name, alfaValue);
            }
         }
         // Written after the loop so the unique name overrides any Name copied above.
         newInst.PutValue("Name", name);

         return newInst;
      }

      /// <summary>
      /// Appends _1, _2 and so on to the referenced instance's Name until a query on its class
      /// finds no instance with that Name; the bare name is never tried. For example, "Server" with
      /// Server_1 already present returns Server_2. One query runs per candidate, and the loop has
      /// no upper bound.
      /// </summary>
      public static AlfaStrValue GetUniqueName(IAlfaContext aCntx, AlfaReference refValue)
      {      
         AlfaClass fromClass = aCntx.FindClassById(refValue.ClassId);
         string name = aCntx.GetInstance(refValue).GetStrValue("Name").Datum;
         int startNum = 1;
         while(true)
         {
            string newName = name + "_" + startNum;
            AlfaSql sql = new AlfaSql(fromClass.Name, "Name", "");
            // Single quotes are doubled so the name stays inside the SQL string literal: O'Neil_1
            // becomes O''Neil_1.
            sql.Where = "Name='" + newName.Replace("'", "''") + "'";
            if(aCntx.GetDataSet(sql).Count == 0)
            {
               return new AlfaStrValue(newName,newName);
            }
            startNum++;
         }

      }

      /// <summary>
      /// Drops the creation and last-update audit fields by exact name so a copy starts without
      /// them; a null list is ignored.
      /// </summary>
      public static void RemoveInvalidCopyProperties(List<AlfaProperty> oPropArray)
      {
         if (oPropArray == null)
         {
            return;
         }

         List<string> properties = new List<string>();
         properties.Add("CREATION_DATE");
         properties.Add("LAST_UPDATE");
         properties.Add("CREATION_USER");
         properties.Add("LAST_UPDATE_USER");
         properties.Add("CREATION_USER_REF");
         oPropArray.RemoveAll(s => properties.Contains(s.Name));
      }


      /// <summary>
      /// A null or empty stereotype name selects the class-level overload with false; otherwise
      /// settings are looked up for the class together with that stereotype.
      /// </summary>
      public static AlfaClassSettings GetClassSettings(AlfaModelSource ms, string className, string stereotypeName)
      {
         AlfaClassSettings result = null;
         if (string.IsNullOrEmpty(stereotypeName))
            result = ms.Solution.GetClassSettings(className, false);
         else
         {
            result = ms.Solution.GetClassSettings(className, stereotypeName);
         }

         return result;
      }
   }
}
