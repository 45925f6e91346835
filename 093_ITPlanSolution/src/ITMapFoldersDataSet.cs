using System;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaCore.AlfaClass("PresentationObjectHandler")]
	public class ITMapFoldersDataSet : ObjectRelationDataSet
	{
		public ITMapFoldersDataSet()
		{
		}

		/// <summary>
		/// A new folder is always tied to an ITPlan: the base plan itself, or the plan of the base
		/// folder.
		/// </summary>
		[AlfaCore.AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
            try
            {
                base.OnCreateInstance(anObject, anInfo);

                // Om vi skapar katalogerna från en karta, utgå från den rot som kartan ligger under,
                // skulle vi skapa en ny underkatalog till en katalog skall på detta vis relateras till
                // dennes rot.
                string sParentClass = Cntx.GetClassName(anObject.BaseReference);
                // Stays Empty until the base is found to be an ITPlan or an ITMapFolder; any other
                // base is rejected.
                QuanoLix.AlfaReference rParentRef = QuanoLix.AlfaReference.Empty;

                switch (sParentClass)
                {
                    case "ITPlan":
                        {
                            //To be able to place this folder anywhere,
                            //add any ITPlan to enable support of default img feature
                            rParentRef = anObject.BaseReference;
                            break;
                        }

                    case "ITMapFolder":
                        {
                            // Sök fram roten till katalogen som skapats och lägg in den under denna.
                            rParentRef = Cntx.GetRefValue(anObject.BaseReference, "ITPlan");
                            break;
                        }

                    default:
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("A folder must be created under an ITPlan or an ITMapFolder."));
                }

                Cntx.AddRelation(anInfo.Reference, "ITPlan", rParentRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }
    }
}
