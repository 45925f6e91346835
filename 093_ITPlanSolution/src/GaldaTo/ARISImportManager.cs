/* AlfaScriptC#*******************************************************/
// Start of User Code Header - Zusätzliche Operationen für die Klasse - bitte User Code wird erst nach diesem Kommentar ausgewertet! ALFA:qGE6mj8ArxknOFmBicH/0Q
// Created by ITPlanScript at 10.07.2024 09:03:29
using QuanoLix;
using AlfaCore;
namespace GaldaTo
{
    [AlfaClass("ClassHandler")]

    public class ARISImportManager : AlfaExecutable
    {
        public ARISImportManager()
        {
        }

		public void Start(AlfaReference aBatchJobRef, string[] args)
		{

			AlfaLogWriter lw = (AlfaLogWriter)Cntx.LogWriter;
			
			// Do not edit code before the SEMI-Colon! ALFA:s7wrhcUoiEC32cm+ccVl5Q

			AlfaReference dlgRef = AlfaReference.Empty;
			ITPlanSolution.BusinessProcessPlanManager manager = ITPlanSolution.SolutionFactory.CreateBusinessProcessPlanManager(Cntx);


			AlfaInstance inst = Cntx.CreateInstance("SolutionBusinessProcessModel");
			inst.PutValue("ARIS_Import", true);
			
			
			
			manager.CreateSolutionModel(dlgRef, inst.Reference);

        }
	}
}
