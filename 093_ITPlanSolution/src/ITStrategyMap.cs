/*
 * Places "StrategicBusinessSupport" states on an x/y grid and ties each state to a base strategy
 * reference. The states data set is built from the visible x and y references. An optional
 * business appraisal layer comes first, and the states of the base strategy follow it. States that
 * are created or copied get an "ITStrategy" relation to the base strategy. Two static queries
 * fetch states for a strategy: one builds an AlfaSql filter and returns row references, and the
 * other builds raw SQL that joins aspects and adds object name and icon columns.
 */
using QuanoLix;
using AlfaCore;

using System;
using PrideRen;

namespace ITPlanSolution
{
	public class ITStrategyMap : ITMap
	{
        /// <summary>
        /// Stays empty after the context-only constructor. In that case GetStatesDataSet adds no
        /// strategy states, and new states are related to the empty reference.
        /// </summary>
        private AlfaReference baseStrategy = AlfaReference.Empty;

        public ITStrategyMap(IAlfaContext aCntx)
			: base(aCntx)
		{
            elementClass = "StrategicBusinessSupport";
        }

		public ITStrategyMap(IAlfaContext aCntx, AlfaReference aMapRef, AlfaReference aStrategyRef)
			: base(aCntx, aMapRef)
		{
            baseStrategy = aStrategyRef;
            elementClass = "StrategicBusinessSupport";
		}

        public AlfaReference BaseStrategyRef
        {
            get { return baseStrategy; }
        }

		public override AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
		{
			AlfaRefArray xReferences = xTree.GetAllReferences();
			AlfaRefArray yReferences = yTree.GetAllReferences();
			// Hidden references are removed before any data is fetched, so the appraisal layer and
			// the state layer see the same visible rows and columns.
			xReferences = xReferences.Difference(hiddenXRefs);
			yReferences = yReferences.Difference(hiddenYRefs);
			if (mapFilter != null)
			{
				xReferences = xReferences.Difference(mapFilter.HiddenRefs);
				yReferences = yReferences.Difference(mapFilter.HiddenRefs);
			}
			AlfaDataSet aResDS = null;
			if (bShowBAppraisal && mapDef.BusinessAppraisalDef.IsActive)
			{
				AlfaDataSet backgroundDS = GetAppraisalDataSet(xReferences, yReferences);
				if (!AlfaDataSet.IsNullOrEmpty(backgroundDS))
				{
					if (aResDS == null)
					{
						aResDS = backgroundDS;
					}
					else
					{
						aResDS.AddDataSet(backgroundDS);
					}
				}
			}
			// Strategy states are added after the appraisal data, so they are appended to it when
			// both exist.
			if (!baseStrategy.IsEmpty)
			{
				AlfaDataSet stateDS = GetStrategicBusinessSupportDataSet(xReferences, yReferences, baseStrategy);
				if (!AlfaDataSet.IsNullOrEmpty(stateDS))
				{
					if (aResDS == null)
					{
						aResDS = stateDS;
					}
					else
					{
						aResDS.AddDataSet(stateDS);
					}
				}
			}
			// Returns null when the appraisal is off or empty and no strategy states are found.
			return aResDS;
		}

		public override AlfaInstance CreateNewStateForVirtualObject(AlfaReference aStateRef, int x, int y)
		{
			return base.CreateNewStateForVirtualObject(aStateRef, x, y);
		}

		public override AlfaInstance CreateNewState(AlfaReference anObjRef, int x, int y)
		{
			// Checked before base creation, so no state is made when there is no map instance.
			if (mapInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the map object."));
			}
			AlfaInstance stateInst = base.CreateNewState(anObjRef, x, y);
            // The base call must finish first, because the relation needs the new state's
            // reference.
            cntx.AddRelation(stateInst.Reference, "ITStrategy", baseStrategy);
            return stateInst;
		}

		public override AlfaInstance CopyState(AlfaReference aStateRef, int x, int y)
		{
			AlfaInstance stateInst = base.CopyState(aStateRef, x, y);
            cntx.AddRelation(stateInst.Reference, "ITStrategy", baseStrategy);
            return stateInst;
		}

		public static AlfaRefArray GetStrategyMapStates(IAlfaContext aCntx, AlfaReference aStrategyRef, AlfaReference xRef, AlfaReference yRef, AlfaReference objRef)
		{
			AlfaSql sql = new AlfaSql("StrategicBusinessSupport", "");
            sql.Where = "ITStrategy Contains '" + aStrategyRef + "' XObject Contains '" + xRef + "' YObject Contains '" + yRef + "' Object Contains '" + objRef + "' ";
			// Wraps the four space-separated conditions in one AND group.
			sql.Where = "(AND " + sql.Where + ")";
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		public static AlfaDataSet GetStrategyMapStates(IAlfaContext aCntx, AlfaReference aStrategyRef, AlfaReference xRef, AlfaReference yRef, string aReleaseStatus, string aRelevance)
		{
			AlfaClass stateClass = aCntx.FindClassByName("StrategicBusinessSupport");
            string sql = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} ObjectState, BS.{5} StartDate, BS.{6} EndDate";
			sql = String.Format(sql,
				stateClass.DBFieldName("Object"),
				stateClass.DBFieldName("XObject"),
				stateClass.DBFieldName("YObject"),
				stateClass.DBFieldName("Status"),
				stateClass.DBFieldName("ObjectState"),
				stateClass.DBFieldName("StartDate"),
				stateClass.DBFieldName("EndDate"));
			// The left join gives one row per aspect, so a state with three aspects appears three
			// times. A state with no aspects gives one row.
			sql += ", RELATIONS.TOREF AspectRef";
            sql += "\r\n" + String.Format("FROM {0} BS", stateClass.DBTableName) + "\r\n";
			sql += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
            sql += String.Format("WHERE BS.{0} = '{1}'", stateClass.DBFieldName("ITStrategy"), aStrategyRef);
			if (!xRef.IsEmpty)
			{
				sql += " AND BS.XOBJECT = '" + xRef + "'";
			}
			if (!yRef.IsEmpty)
			{
				sql += " AND BS.YOBJECT = '" + yRef + "'";
			}
			if (aReleaseStatus != "")
			{
				sql += " AND BS.STATUS = N'" + EscapeSqlLiteral(aReleaseStatus) + "'";
			}
			if (aRelevance != "")
			{
				// The comparison is between strings, so relevance is ordered as text.
				sql += " AND BS.RELEVANCE >= N'" + EscapeSqlLiteral(aRelevance) + "' ";
			}
			// Sorting by state reference keeps each state's aspect rows next to each other for
			// ConsolidateRowAspects.
			sql += "\r\nORDER BY BS.REFSTR, AspectRef";

			AlfaDataSet aDSet = aCntx.ModelSource.GetDataSetSql(sql);
			// BSREF becomes the row reference and is then dropped as a column.
			aDSet.SetRowReferenceFromColumn("BSREF");
			aDSet.RemoveColumn("BSREF");
			ConsolidateRowAspects(aCntx, aDSet, null);
			aDSet.AddColumn("ObjectName", AlfaValueType.String);
			aDSet.AddColumn("ObjectIcon", AlfaValueType.String);
			AlfaRefArray refs = aDSet.GetColumnRefArray("Object");
			// Each object is loaded once, and empty object references are skipped.
			refs.RemoveDuplications();
			refs.RemoveEmpty();
			AlfaDataSet objectDSet = CommonUtil.GetDataSetEx(aCntx, refs, "Name,Icon", "");
			for (int i = 0; i < aDSet.Count; i++)
			{
				AlfaReference objectRef = aDSet.GetReference(i, "Object");
				int j = objectDSet.Rows.IndexOf(objectRef);
				// Rows whose object is not in objectDSet keep the new name and icon columns unset.
				if (j != -1)
				{
					aDSet.SetValue(aDSet[i], "ObjectName", objectDSet.GetCombinedString(j, "Name", " ", true));
					aDSet.SetValue(aDSet[i], "ObjectIcon", objectDSet.GetString(j, "Icon"));
				}
			}
			return aDSet;
		}

		private static string EscapeSqlLiteral(string aValue)
		{
			// Doubles single quotes, so O'Neil becomes O''Neil. Null is returned as null.
			return aValue == null ? null : aValue.Replace("'", "''");
		}
	}
}
