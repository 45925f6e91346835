using System;


using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Lists the sub-capabilities of a capability, or the top-level capabilities when the base
	/// object is something else.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAP_Structure : ObjectRelationDataSet
	{
        /// <summary>
        /// Set by OnGetData and read by OnCreateInstance, so data must be read before an instance
        /// is created.
        /// </summary>
        private String baseClassName = "";

        public ITCAP_Structure()
		{
            bAllowClipboard = false;
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
                anObject.DataSet = null;

                // ReadDefinition fills vx. Without an ITCapability entry or class, the grid stays
                // empty.
                ReadDefinition(anObject);

                // Utläs de alternativa attributen som skall visa för klassen
                AlfaClassEntry entry = vx.Entries.Find("ITCapability");

                if (entry == null) return;

                AlfaClass theClass = Cntx.ModelSource.FindClassByName("ITCapability");

                if (theClass == null) return;

                AlfaDataSet ds = null;

                AlfaStrArray showProps = new AlfaStrArray(entry.ShowProps);
                AlfaStrArray sortProps = new AlfaStrArray(entry.SortProps);

                // Lägg till attributen som behöver finnas med för att när upp i trädet eller 
                // vara sorterande.
                showProps.Adjoin("LevelIDNum");
                // LevelIDNum gives the sort order, and LevelID and Name are needed for the joined
                // caption below.
                sortProps.Adjoin("LevelIDNum");

                showProps.Adjoin("LevelID");
                sortProps.Adjoin("LevelID");

                showProps.Adjoin("Name");
                sortProps.Adjoin("Name");

                baseClassName = Cntx.GetClassName(anObject.BaseReference);

                // Ta hem underliggande kapabiliteter om roten i context är en kapabilitet, i annat
                // fall ta hem samtliga kapabiliteter på toppnivå. 
                if (baseClassName == "ITCapability")
                {
                    AlfaSql cmd = new AlfaSql("ITCapability", showProps.ToCommaString(), sortProps.ToCommaString());
                    // Only capabilities whose Parent holds the base capability.
                    cmd.Where = "Parent CONTAINS '" + anObject.BaseReference + "'";

                    ds = Cntx.GetDataSet(cmd);
                }
                else
                {
                    // Top-level capabilities have no parent to add to or detach from, so both
                    // buttons are turned off.
                    anObject.EnableButton("Add", false);
                    anObject.EnableButton("Detach", false);

                    AlfaSql cmd = new AlfaSql("ITCapability", showProps.ToCommaString(), sortProps.ToCommaString());
                    cmd.Where = "Parent IS NULL";

                    ds = Cntx.GetDataSet(cmd);
                }

                // Vi vill inte ha kvar detta attributet i datasetet då det bara utnyttjas för sorteringen.
                ds.RemoveColumn("LevelIDNum");

                // Vi kan nu hopfoga detta till ett attribut
                ds.JoinColumns("LevelID,Name", "Name", " ");

                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Skapa upp en column info per kolumn i det erhållna datasetet. Om property inte är
                // funnet använder vi standard.
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // Runs over the columns left after the join, so the column infos line up with
                    // what the grid shows.
                    AlfaProperty property = theClass.GetProperty(ds.Columns[i]);

                    int width = AlfaDataSet.GetDataSetColDefaultWidth(property);
                    ds.Info.CreateColInfo(Cntx.GetPropertyCaption(theClass, property, true), i, width);
                }

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Om vi hämtat hem underordnade kapabiliteter skall vi lägga till en ny instans med
                // denne som förälder. Om vi hämtar hem toppnivåkapabiliteterna skall vi inte göra _nå_
                if (baseClassName == "ITCapability")
                {
                    // Only under a capability base does the new capability get that capability as
                    // its Parent. Top-level creations stay parentless.
                    anInfo.Instance.PutValue("Parent", anObject.BaseReference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Adding an existing capability makes it a child of the base object.
                Cntx.AddRelation(anInfo.Reference, "Parent", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Detach removes only the Parent link, never the capability itself.
                Cntx.RemoveRelation(anInfo.Reference, "Parent", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}
	}
}
