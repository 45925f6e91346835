/*
 * Serves a presentation data set listing objects linked to a base object through a configured
 * relation. OnGetData calls ReadDefinition, which parses the XML definition once into dsConf and
 * keeps its default source in dsDef. The create, duplicate, add, detach and delete handlers then
 * use the dsDef last loaded to add or remove the forward Relation (base to item) and the optional
 * BackRelation (item to base), and OnGetSelector narrows the selector with a parameterized SQL.
 * Each handler records any exception in the object's ErrorState instead of rethrowing.
 */
using System;
using System.Data;
using System.Reflection;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{        
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectRelationExDataSet : AlfaSolutionPresentationObject
    {
		/// <summary>
		/// Null until ReadDefinition first runs; that null check means the XML is parsed at most
		/// once per handler instance.
		/// </summary>
		protected DataSetConfig dsConf = null;
		/// <summary>
		/// Starts as a fresh definition so handlers called before OnGetData never dereference a
		/// null dsDef.
		/// </summary>
		protected DataSetSourceDef dsDef = new DataSetSourceDef();

		public ObjectRelationExDataSet(): base()
		{
        }

		protected override void ReadDefinition(AlfaPresentationDataSet anObject)
		{
			// Once dsConf is set, later calls skip this block even if anObject's XmlDef has
			// changed.
			if (dsConf == null)
			{
				// Kept in the inherited xmlDef field before it is parsed.
				xmlDef = anObject.XmlDef;

				if (xmlDef == "")
					throw new AlfaSolutionException(SolTr.Translate("The dataset configuration has not been found. Define the XML Def attribute for the presentation object."));

				dsConf = new DataSetConfig(Cntx);
				dsConf.ReadXml(xmlDef);

				if (dsConf.DefaultSource == null)
					throw new AlfaSolutionException(SolTr.Translate("The dataset definition has not been found."));

				dsDef = dsConf.DefaultSource;
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first so that if anything below fails, the presentation object holds no
				// data set rather than the previous one.
				anObject.DataSet = null;
				ReadDefinition(anObject);

				// A definition without a class name is rejected before any data set is requested.
				if (dsDef.ClassName == "")
					throw new AlfaSolutionException(SolTr.Translate("The dataset definition is not correct. The class name must be defined."));

				// The base and context references let the configured source resolve rows relative
				// to the current object; a null result skips the default info but is still
				// assigned.
				AlfaDataSet dataSet = dsConf.GetDataSet(dsDef, anObject.BaseReference, anObject.ContextReference);
				if (dataSet != null)
					dsConf.CreateDefaultDataSetInfo(dataSet);

				anObject.DataSet = dataSet;
			}
			catch (Exception e)
			{
				// The error is recorded, not rethrown, so the caller continues with DataSet left
				// null from the first step.
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// DefaultCreateValues is a comma-separated list of property=value pairs; e.g.
				// "Status=New, Owner = X" sets Status to "New" and Owner to "X" after trimming.
				if (dsDef.DefaultCreateValues != "")
				{
					AlfaStrArray values = new AlfaStrArray(dsDef.DefaultCreateValues, ',');
					for (int j = 0; j < values.Count; j++)
					{
						AlfaStrArray array = new AlfaStrArray(values[j], '=');
						for (int i = 0; i < array.Count; i++)
						{
							// A pair that does not split into exactly two parts, such as "Status"
							// or "a=b=c", aborts the whole handler, so no relations are added
							// either.
							if (array.Count != 2)
								throw new AlfaSolutionException(SolTr.Translate("Create Default Values: Invalid format - ") + values[j]);


							string property = array[0].Trim();
							string value = array[1].Trim();

							// Names are looked up on the newly created instance; an unknown
							// property throws instead of being ignored.
							AlfaValue attr = anInfo.Instance.GetValue(property);
							if (attr == null)
								throw new AlfaSolutionException(String.Format(SolTr.Translate("Create Default Values: Property {0} does not exist."), property));

							attr.Set(value);
						}
					}
				}

				// Forward link from the base object to the new instance; the back link below
				// points the other way, and each is skipped when its name is empty.
				if (dsDef.Relation != "")
					Cntx.AddRelation(anObject.BaseReference, dsDef.Relation, anInfo.Reference);

				if (dsDef.BackRelation != "")
					Cntx.AddRelation(anInfo.Reference, dsDef.BackRelation, anObject.BaseReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Duplicates get the same relation wiring as created instances, but no default
				// values are applied and aSrcRef is not read here.
				if (dsDef.Relation != "")
				{
					Cntx.AddRelation(anObject.BaseReference, dsDef.Relation, anInfo.Reference);
				}

				if (dsDef.BackRelation != "")
				{
					Cntx.AddRelation(anInfo.Reference, dsDef.BackRelation, anObject.BaseReference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (dsDef.Relation != "")
				{
					//Check if it is a hierarchy
					if (dsDef.BackRelation != "")
					{
						// With both relations set, the links form a hierarchy where BackRelation
						// points child to parent, so walking it from the base yields the base's
						// ancestors. E.g. if B was earlier added under A, B has a BackRelation to
						// A; adding A under B finds A in that walk and throws.
						if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, dsDef.BackRelation).Contains(anInfo.Reference))
							throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") +
								SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
								SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
					}
					// Reached only after the loop check passes, so a rejected selection leaves
					// both relations unchanged.
					Cntx.AddRelation(anObject.BaseReference, dsDef.Relation, anInfo.Reference);
				}

				if (dsDef.BackRelation != "")
				{
					Cntx.AddRelation(anInfo.Reference, dsDef.BackRelation, anObject.BaseReference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public virtual void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Removes exactly the two links that the add and create handlers make, in the same
				// directions.
				if (dsDef.Relation != "")
				{
					Cntx.RemoveRelation(anObject.BaseReference, dsDef.Relation, anInfo.Reference);
				}

				if (dsDef.BackRelation != "")
				{
					Cntx.RemoveRelation(anInfo.Reference, dsDef.BackRelation, anObject.BaseReference);
				}
			}

			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (dsDef.Relation != "")
				{
					Cntx.RemoveRelation(anObject.BaseReference, dsDef.Relation, anInfo.Reference);
				}

				if (dsDef.BackRelation != "")
				{
					Cntx.RemoveRelation(anInfo.Reference, dsDef.BackRelation, anObject.BaseReference);
				}

				// OnDeleteMethod must have four dot-separated parts: the first goes to GetClass as
				// its first argument, the middle two are rejoined as the class name, and the last
				// names the method; e.g. "X.Ns.Cls.Run" looks up "Ns.Cls" with "X" and calls Run.
				if (dsDef.OnDeleteMethod != "")
				{
					AlfaReference aRef = anInfo.Reference;
					AlfaStrArray method = new AlfaStrArray(dsDef.OnDeleteMethod, '.');
					if (method.Count != 4)
						throw new AlfaSolutionException(SolTr.Translate("Invalid OnDeleteMethod: ") + dsDef.OnDeleteMethod);

					Type type = Cntx.ModelSource.AssemblyManager.GetClass(method[0], method[1]+"."+ method[2]);
					if (type == null)
						throw new AlfaSolutionException(SolTr.Translate("Cannot find the class: ") + method[0] + "." + method[1] + "." + method[2]);

					// Lookup by name alone finds only public methods, and an overloaded name makes
					// GetMethod throw, which lands in ErrorState.
					MethodInfo m = type.GetMethod(method[3]);
					if (m == null)
						throw new AlfaSolutionException(SolTr.Translate("Method not found: ") + method[0] + "." + method[1] + "." + method[2] + "." + method[3]);

					// Invoked with a null target, so the method must be static and take the
					// context and the deleted instance's reference; an exception inside it arrives
					// wrapped in a TargetInvocationException.
					m.Invoke(null, new object[] { Cntx, aRef });
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The caption is set even when no selector SQL is configured.
				anInfo.SelectorInfo.Caption = "Select " + anInfo.Button.ClassName;

				if (dsDef.SelectorSql != "")
				{
					// The configured SQL is parameterized against the base and context references,
					// then registered for the button's class.
					string sql = AlfaSql.GetParametrizedSql(Cntx, dsDef.SelectorSql, anObject.BaseReference, anObject.ContextReference);
					anInfo.SelectorInfo.AddClassSql(anInfo.Button.ClassName, sql);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

	}
}
