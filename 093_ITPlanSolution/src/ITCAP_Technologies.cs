/*
 * Lists the Technology objects tied to the base capability through ITCapUsage records that have no
 * Location, and adds or removes such records when technologies are attached or detached. Each
 * handler rebuilds its filter from the presentation object's base reference and the action's
 * reference. The view is refreshed by building a new data set on each OnGetData call.
 */
using System;


using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAP_Technologies : ObjectRelationDataSet
	{
		public ITCAP_Technologies()
		{
            bAllowClipboard = false;
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
                anObject.DataSet = null;

                ReadDefinition(anObject);

                // Utläs de alternativa attributen som skall visa för klassen
                AlfaClassEntry entry = vx.Entries.Find("Technology");

                // Without a Technology entry in the read definition there are no show or sort
                // properties, so DataSet is left null.
                if (entry == null) return;

                AlfaClass theClass = Cntx.ModelSource.FindClassByName("Technology");

                if (theClass == null) return;

                AlfaStrArray showProps = new AlfaStrArray(entry.ShowProps);
                AlfaStrArray sortProps = new AlfaStrArray(entry.SortProps);

                // Qualifies every property with the Technology table so that it names a Technology
                // column in the joined query, e.g. Name becomes Technology.Name.
                showProps.AddPrefix("Technology.");
                sortProps.AddPrefix("Technology.");

                AlfaSql cmd = new AlfaSql("Technology", showProps.ToCommaString(), sortProps.ToCommaString());
                cmd.Join = "INNERJOIN ITCapUsage ON ITCapUsage.Technology = Technology.REFSTR";
                // Keeps only usages without a Location whose Capability contains the base
                // reference, so each listed technology is one linked directly to this capability.
                cmd.Where = "(AND ITCapUsage.Location IS NULL ITCapUsage.Capability CONTAINS '" + anObject.BaseReference + "')";

                AlfaDataSet ds = Cntx.GetDataSet(cmd);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Restores the unprefixed names, because theClass.GetProperty looks properties up
                // by their plain names, not by Technology.Name.
                showProps = new AlfaStrArray(entry.ShowProps);

                // Skapa upp en column info per kolumn i det erhållna datasetet. Om property inte är
                // funnet använder vi standard.
                for (int i = 0; i < showProps.Count; i++)
                {
                    // Pairs the i-th show property with column i, so the captions follow the order
                    // of the show list.
                    AlfaProperty property = theClass.GetProperty(showProps[i]);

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

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                AlfaSql cmd = new AlfaSql("ITCapUsage", "Capability", "Capability");
                // Uses the same filter as OnGetData and adds the dropped technology, so it finds
                // the link that would show this technology in the list.
                cmd.Where = "(AND Location IS NULL Capability CONTAINS '" + anObject.BaseReference + "' Technology CONTAINS '" + anInfo.Reference + "')";

                // Kontrollera om det redan finns en relation definierad, i såna fall skall vi inte lägga till en ny.
                if (Cntx.GetDataSet(cmd).Count > 0) return;

                // Only reached when no matching link exists, so attaching the same technology
                // twice creates no second ITCapUsage record.
                AlfaInstance newInstance = Cntx.CreateInstance("ITCapUsage");
                newInstance.PutValue("Capability", anObject.BaseReference);
                newInstance.PutValue("Technology", anInfo.Reference);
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
                AlfaSql cmd = new AlfaDeleteSql("ITCapUsage");
                // Matches the filter in OnAddInstance, so detaching removes the link that
                // attaching created; every matching record is deleted.
                cmd.Where = "(AND Location IS NULL Capability CONTAINS '" + anObject.BaseReference + "' Technology CONTAINS '" + anInfo.Reference + "')";

                Cntx.ModelSource.ExecuteCommandSql(cmd);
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
	}
}
