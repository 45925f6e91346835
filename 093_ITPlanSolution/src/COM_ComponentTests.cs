/*
 * Lists the test records attached to the base object and sets up new or copied tests. OnGetData
 * reads the tests whose Object holds the base reference, together with the show columns of their
 * responsible person, and lets the data layer build the column info. OnCreateInstance fills a new
 * test from the component and links its Object to it. OnDuplicateInstance copies a source test
 * into the new instance but keeps the new instance's own ID and applies the default release status
 * for copies.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("PresentationObjectHandler")]
	public class COM_ComponentTests : ObjectRelationDataSet
	{		
        public COM_ComponentTests()
		: base() 
		{

		}
		
		
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
            // Unlike the other handlers, this method has no try/catch, so an exception here goes
            // to the caller instead of into ErrorState.
            ReadDefinition(anObject);
            string classShowProps = vx.GetClassShowProps("ComponentTest");
            string classSortProps = vx.GetClassSortProps("ComponentTest");
            string linkedClassShowProps = vx.GetClassShowProps("Person");

            // Test columns get the "ComponentTest." prefix and person columns the "Person."
            // prefix; both lists form one column list, tests first.
            AlfaStrArray sqlHeader = new AlfaStrArray(classShowProps, ',');
            sqlHeader.AddPrefix("ComponentTest.");
            AlfaStrArray linkedHeader = new AlfaStrArray(linkedClassShowProps, ',');
            linkedHeader.AddPrefix("Person.");
            sqlHeader.Add(linkedHeader);
            // Sorting uses the test class's sort properties only, also prefixed so they match the
            // joined column names.
            AlfaStrArray sortProps = new AlfaStrArray(classSortProps, ',');
            sortProps.AddPrefix("ComponentTest.");

            AlfaSql lcComponentTestsSql = new AlfaSql("ComponentTest", 
                                                      sqlHeader.ToCommaString(), 
                                                      sortProps.ToCommaString());
            // The left join keeps tests that have no TestResponsible; their person columns are
            // simply empty.
            lcComponentTestsSql.Join = $"LEFTJOIN Person ON ComponentTest.TestResponsible = Person.REFSTR";
            lcComponentTestsSql.Where = $"ComponentTest.Object CONTAINS '{anObject.BaseReference}'";
            lcComponentTestsSql.AutoDSInfo = true;
            AlfaDataSet lcComponentTestsSet = Cntx.GetDataSet(lcComponentTestsSql);
            // Info is set only when the data layer produced it, so the fixed column count is
            // applied only then.
            if (lcComponentTestsSet.Info != null)
			{
                lcComponentTestsSet.Info.FixedColCount = vx.NumberOfFixedColumns;
            }
            ((PageableDataSetBasedPO)anObject).DataSet = lcComponentTestsSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance lcComponent = Cntx.GetInstance(anObject.BaseReference);
                if (lcComponent == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The source object no longer exists."));
                }
                // CopyInstance receives the ResponsibleUser,ResponsibleUserGroups list for the
                // copy from the component, and Object is then set so the test shows up in this
                // object's list.
                Cntx.ModelSource.CopyInstance(lcComponent, anInfo.Instance, "ResponsibleUser,ResponsibleUserGroups");
                anInfo.Instance.PutValue("Object", lcComponent.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaInstance lcComponent = Cntx.GetInstance(aSrcRef);
                if (lcComponent == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The source object no longer exists."));
                }
                // The ID already given to the new instance is saved before the copy and written
                // back after it, so the duplicate keeps its own ID instead of the source's.
                string lcID = Cntx.GetStrValue(anInfo.Instance, "ID");
                Cntx.ModelSource.CopyInstance(lcComponent, anInfo.Instance, "");
                ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, anInfo.Instance);
                anInfo.Instance.PutValue("ID", lcID);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
