/*
 * Builds a three-row matrix view of a value stream: the stream itself across the top, its ordered
 * steps one per column, and under each step the domains linked to it through the "Domains"
 * relation. OnGetData fills the matrix and caches the shown step references, domain references and
 * step-to-domain mapping in fields. The edit handlers reuse the ValueStream and mapping from the
 * last OnGetData, so it must run before them. Step order changes go through ValueStream, and
 * domain links go through context relation calls. The report subclass turns off dragging and
 * attaches indicator values to each step and domain pair.
 */
using System;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using System.Drawing;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanSolution
{
	/// <summary>
	/// Matrix handler for the capability map; the same rows and columns are read back by the drag,
	/// add and detach handlers below.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class VST_CapabilityMap : AlfaExecutable
	{
		/// <summary>
		/// Created anew on every OnGetData and null before the first call, so step edits only work
		/// after data has been loaded once.
		/// </summary>
		protected ValueStream valueStream = null;
		/// <summary>
		/// When false, step and domain items are not made draggable; the report subclass clears it
		/// in its constructor.
		/// </summary>
		protected bool bEditAllowed = true;

		/// <summary>
		/// Sets of the step and domain references currently shown; the report subclass builds its
		/// indicator SQL filter from them.
		/// </summary>
		protected RefHashArray stepRefHash = new();
		protected RefHashArray domainRefHash = new();
		/// <summary>
		/// Domains per step in query order, which is by Domain.LevelIDNum within each step;
		/// OnMoveItem uses it to reject duplicate assignments.
		/// </summary>
		protected Dictionary<AlfaReference, AlfaRefArray> stepDomDict = new();
		public VST_CapabilityMap() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				// All caches are cleared so that a repeated load does not keep steps or domains
				// from the previous one.
				valueStream = new ValueStream(Cntx, anObject.BaseReference);
				stepRefHash.Clear();
				domainRefHash.Clear();
				stepDomDict.Clear();

				// The sequence order gives the column order: step i is placed in column i.
				var stepsDataSet = valueStream.CreateStepSequence();
				var stepRefArray = stepsDataSet.GetRowsReferences();
				stepRefHash.Adjoin(stepRefArray);

				// The left join returns steps without domains with an empty Domain.REFSTR, and
				// sorting by step then LevelIDNum keeps each step's domains in level order.
				AlfaSelectSql sql = new AlfaSelectSql("ValueStreamStep", stepRefArray, "ValueStreamStep.REFSTR,Domain.REFSTR,Domain.LevelIDNum,Domain.Stereotype", "ValueStreamStep.REFSTR,Domain.LevelIDNum");
				sql.Join = " LeftJoin Domain ON ValueStreamStep.Domains = Domain.REFSTR";
				
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				Dictionary<AlfaReference, string> stereotypeDict = new();
				for (int rowIndex = 0; rowIndex < ds.Count; rowIndex++)
				{
					AlfaReference stepRef = ds.GetReference(rowIndex, "ValueStreamStep.REFSTR");
					AlfaReference domRef = ds.GetReference(rowIndex, "Domain.REFSTR");
					string stereotype = ds.GetString(rowIndex, "Domain.Stereotype", false);

					// Rows where the join found no domain are skipped, so such steps get no entry
					// in stepDomDict.
					if (!stepRef.IsEmpty && !domRef.IsEmpty)
					{
						if (!stepDomDict.TryGetValue(stepRef, out var refs))
						{
							refs = new AlfaRefArray();
							stepDomDict.Add(stepRef, refs);
						}

						refs.Add(domRef);
						domainRefHash.Adjoin(domRef);
						// A domain linked to several steps is written more than once with the same
						// stereotype, so the last write is harmless.
						stereotypeDict[domRef] = stereotype;
					}
				}


				// Example: 4 steps with some domains give 4 columns and 3 rows; steps but no
				// domains give 2 rows; no steps give 1 column and 1 row holding only the header.
				int colCount = Math.Max(1, stepRefArray.Count);
				int rowCount = 1;
				if (stepRefArray.Count > 0) rowCount++;
				if (domainRefHash.Count > 0) rowCount++;

				anObject.MatrixSize = new Size(colCount, rowCount);
				anObject.FixedColCount = 0;
				// Header and step rows are fixed; OnDetachInstance relies on this to reject
				// detaching from rows 0 and 1.
				anObject.FixedRowCount = 2;

				// The header item in row 0 spans every column.
				var mainItem = anObject.CreateItem(0, 0, anObject.BaseReference);
				mainItem.StartCol = 0;
				mainItem.EndCol = colCount - 1;
				mainItem.BColor = GetClassBColor(anObject, mainItem.Reference);
				mainItem.Picture = Cntx.GetClassIcon(anObject.BaseReference);

				for (int i = 0; i < stepRefArray.Count; i++)
				{
					var stepRef = stepRefArray[i];
					var stepItem = anObject.CreateItem(1, i, stepRef);
					stepItem.BColor = GetClassBColor(anObject, stepItem.Reference);
					stepItem.Picture = Cntx.GetClassIcon(stepItem.Reference);
					if (bEditAllowed) stepItem.CanDrag = true;
					if (stepDomDict.TryGetValue(stepRef, out var refs))
					{
						for (int j = 0; j < refs.Count; j++)
						{
							var domRef = refs[j];
							// Every domain of step i is stacked into the single cell at row 2,
							// column i; the report subclass reads them back as that cell's items.
							var domItem = anObject.CreateItem(2, i, domRef);
							// The stereotype lookup cannot miss, since every domain placed in
							// stepDomDict was also placed in stereotypeDict.
							domItem.BColor = GetClassBColor(anObject, domItem.Reference, stereotypeDict[domRef]);
							domItem.Picture = Cntx.GetClassIcon(domItem.Reference, stereotypeDict[domRef]);
                            if (bEditAllowed) domItem.CanDrag = true;
                        }
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are shown through the matrix error state instead of being thrown to the
				// caller.
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Appends a new empty step for the created reference to the value stream loaded by
                // OnGetData.
                valueStream.AddEmptyStep(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // AddDomains links the dropped domains to the step of the target column; AddSteps
                // appends the sorted processes; InsertSteps places them at the first selected item
                // and does nothing when nothing is selected.
                switch (anInfo.Name)
                {
                    case "AddDomains":
                        // Row 1 of the action's column holds that column's step item.
                        var domItem = anObject.GetItem(1, anInfo.Column, 0);
                        if (domItem != null && anInfo.RefBlock.Count > 0)
                        {
                            foreach (AlfaReference aRem in anInfo.RefBlock)
                            {
                                Cntx.AddRelation(domItem.Reference, "Domains", aRem);
							}
						}
						break;
					case "AddSteps":
						AlfaRefArray steps = ValueStreamManager.GetSortedBusinessProcessObjects(Cntx, anInfo.RefBlock);
						valueStream.AddSteps(steps);
						break;
					case "InsertSteps":
						AlfaRefArray curSteps = anObject.GetSelection();
						if (curSteps.Count > 0)
						{
							var insertSteps = ValueStreamManager.GetSortedBusinessProcessObjects(Cntx, anInfo.RefBlock);
							valueStream.InsertSteps(insertSteps, curSteps[0]);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			// The dragged item's class tells whether a step or a domain is being moved.
			AlfaClass stepClass = Cntx.FindClassByName("ValueStreamStep");
			AlfaClass domainClass = Cntx.FindClassByName("Domain");
			AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;

			if (anInfo.Reference.ClassId == stepClass.Id)
			{
				// Steps may only be dropped on the step row; a drop onto a step item reorders, any
				// other target is ignored.
				if (dropInfo.Row != 1)
				{
					anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
					return;
				}
				else
				{
					AlfaMatrixItem aDropAt = anObject.GetItem(dropInfo.Row, dropInfo.Column, 0);

					if (aDropAt.Reference.ClassId != stepClass.Id) 
						return;

					bool success = false;
					// The transaction commits only if MoveStep returns normally; an exception
					// rolls back and still propagates, as this handler has no catch.
					Cntx.StartTransaction();
					try
					{
						valueStream.MoveStep(anInfo.Reference, aDropAt.Reference);
						success = true;
					}
					finally
					{
						Cntx.EndTransaction(success);
					}
				}
			}
			else if (anInfo.Reference.ClassId == domainClass.Id)
			{
				// Domains may be dropped on any row but the header; the target step is always the
				// one in row 1 of the drop column.
				if (dropInfo.Row == 0)
				{
					anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
					return;
				}
				else
				{
					AlfaMatrixItem sourceItem = anObject.GetItem(1, anInfo.Column, 0);
					AlfaMatrixItem targetItem = anObject.GetItem(1, dropInfo.Column, 0);

					// Dropping into the same column changes nothing.
					if (targetItem == sourceItem)
						return;

					// A step with no domains yet has no entry, so an empty array lets the
					// duplicate check pass.
					if (!stepDomDict.TryGetValue(targetItem.Reference, out var refs))
						refs = new AlfaRefArray();

					if (refs.Contains(anInfo.Reference))
					{
						anObject.ErrorState.SetError(SolTr.Translate("Domain already assigned to target step."));
						return;
					}

					bool success = false;
					Cntx.StartTransaction();
					try
					{
						// A plain drag moves the link away from the source step; a copy drop keeps
						// it and adds a second link.
						if (!dropInfo.Copy)
							Cntx.RemoveRelation(sourceItem.Reference, "Domains", anInfo.Reference);

						Cntx.AddRelation(targetItem.Reference, "Domains", anInfo.Reference);
						success = true;
					}
					finally
					{
						Cntx.EndTransaction(success);
					}
				}
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Only domain items below the fixed header and step rows can be detached.
                if (anInfo.Row < anObject.FixedRowCount || anInfo.Column < anObject.FixedColCount)
                {
                    anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
                    return;
                }
                else
                {
                    var item = anObject.GetItem(1, anInfo.Column, 0);
                    if (item != null)
					{
						// The link is removed from the step that owns the column.
						Cntx.RemoveRelation(item.Reference, "Domains", anInfo.Reference);
					}
                }                   
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }

        }

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Deletes the step through ValueStream, which works on the stream loaded by
                // OnGetData.
                valueStream.DeleteStep(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			return;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			return;
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
		{
			try
			{
				string toCaption = anInfo.Name;
			}
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

		/// <summary>
		/// Looks up class settings by class name and stereotype; without settings the item is shown
		/// white, and steps and the header pass no stereotype.
		/// </summary>
		protected System.Drawing.Color GetClassBColor(AlfaPresentationObject anObject, AlfaReference aRef, string aStereotype = "")
		{
			string className = anObject.ModelSource.Context.GetClassName(aRef);
			AlfaClassSettings settings = anObject.ModelSource.Solution.GetClassSettings(className, aStereotype);
			if (settings != null)
				return settings.BackColor;
			else
				return System.Drawing.Color.White;
		}
	}


	/// <summary>
	/// Read-only variant that also shows evaluation indicators on each step and domain pair.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class VST_CapabilityMapReport : VST_CapabilityMap
	{
        public VST_CapabilityMapReport()
        {
            bEditAllowed = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaMatrix anObject)
        {
            // The base builds the matrix first; indicators are only added when that succeeded.
            base.OnGetData(anObject);

            if (anObject.ErrorState.IsError)
                return;

            try
            {
                // Without steps or domains there are no pairs to evaluate, so no query is made.
                if (stepRefHash.Count == 0 || domainRefHash.Count == 0)
                    return;

                EvaluationManager indicatorsManager = new(Cntx);
				indicatorsManager.EvaluationClassSettingsKey = "AspectEvaluationTypes";

				var indicatorTypes = indicatorsManager.GetAvaliableIndicatorTypes("ValueStreamStep");
				if (AlfaDataSet.IsNullOrEmpty(indicatorTypes))
					return;

				// The position of a type in this set becomes the IndicatorIndex of its indicators.
				RefHashArray indTypeRefHash = new(indicatorTypes.GetRowsReferences());
				if (indTypeRefHash.Count == 0)
					return;

				anObject.IndicatorsAlwaysBottom = true;

                // Selects indicators whose type, object and aspect are all among the shown types,
                // steps and domains.
                AlfaSql sql = new AlfaSql("Indicator", "IndicatorType,Object,Aspect,Value");
                sql.Where = "(AND  IndicatorType ContainsOR '" + indTypeRefHash.RefArray.ToCommaString()
                    + "' Object ContainsOR '" + stepRefHash.RefArray.ToCommaString()
                    + "' Aspect ContainsOR '" + domainRefHash.RefArray.ToCommaString() + "')";

				var ds = Cntx.GetDataSet(sql);

                // Keyed by step and domain pair; when several rows share a pair, the last row
                // wins, so each domain item gets at most one indicator.
                Dictionary<Tuple<AlfaReference, AlfaReference>, int> indicatorIndexByObjAndAspect = new();
                for (int rowIdx = 0; rowIdx < ds.Count; rowIdx++)
                {
                    var objRef = ds.GetReference(rowIdx, "Object");
                    var aspectRef = ds.GetReference(rowIdx, "Aspect");

                    indicatorIndexByObjAndAspect[Tuple.Create(objRef, aspectRef)] = rowIdx;
                }

                // For each column, the step is in row 1 and its domains are the items of the cell
                // in row 2.
                for (int col = 0; col < anObject.ColCount; col++) 
                {
                    var item = anObject.GetItem(1, col, 0);
                    var group = anObject.GetCell(2, col);
                    foreach (AlfaMatrixItem domItem in group.Items)
                    {
						if (indicatorIndexByObjAndAspect.TryGetValue(Tuple.Create(item.Reference, domItem.Reference), out var indRow)) 
						{
							var indTypeRef = ds.GetReference(indRow, "IndicatorType");
							// Rows whose indicator type cannot be resolved are skipped.
							var indType = indicatorsManager.GetIndicatorType(indTypeRef);
							if (indType != null)
							{
								double indValue = ds.GetReal(indRow, "Value");
								IndicatorInfo info = new IndicatorInfo()
								{
									IndicatorIndex = indTypeRefHash.GetRefIndex(indTypeRef),
									IndicatorName = indType.GetIndicatorPicture(indValue),
									IndicatorValue = indValue
								};
								domItem.Indicators.Add(info);
							}
						}
					}
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
