/*
 * Builds an administration tree with up to three category nodes: evaluation types, prioritization
 * schemes and portfolios. Each node appears only if its context class exists in the model. Each
 * category node references the first existing instance of its context class. When none exists, it
 * references a new temporary instance, which is also kept in a field. Expanding a node switches on
 * the class of that reference: evaluation types and prioritization schemes list their records by
 * name, and any other class adds nothing.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>Administration, evaluation and prioritization class explorer handler.</summary>
    [AlfaClass("ExplorerHandler")]
    public class CONF_EvalPortfolio_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Temporary evaluation-type context instance, assigned whenever a root expansion finds no
        /// instance of that class.
        /// </summary>
        AlfaInstance inst1;

        /// <summary>
        /// Temporary prioritization-scheme context instance, assigned whenever a root expansion
        /// finds no instance of that class.
        /// </summary>
        AlfaInstance inst2;

        /// <summary>
        /// Temporary portfolio context instance, assigned whenever a root expansion finds no
        /// instance of that class.
        /// </summary>
        AlfaInstance inst3;

        public CONF_EvalPortfolio_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    AlfaClass eClass = Cntx.ModelSource.FindClassByName("CntxEvaluationType");
                    if(eClass != null)
                    {
                        AlfaInstArray aInstances = new AlfaInstArray();
                        Cntx.ModelSource.GetClassInstances(eClass, aInstances);
                        // Without an instance the category node would have no reference for the
                        // class switch below, so a temporary one is supplied.
                        if (aInstances.Count == 0)
                        {
                            inst1 = Cntx.ModelSource.CreateTmpInstance(eClass);
                            aInstances.Add(inst1);
                        }

                        // Only the first instance is used, and the caption is fixed text that is
                        // not passed through translation.
                        AlfaRefImage eCategory = new AlfaRefImage(aInstances[0], "Evaluation types");
                        IAlfaExplNode subNode = aNode.CreateNode(eCategory);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = true;
                    }

                    AlfaClass pClass = Cntx.ModelSource.FindClassByName("CntxPrioritizationScheme");
                    if (pClass != null)
                    {
                        AlfaInstArray aVectorInaIioativeInstancesstances = new AlfaInstArray();
                        Cntx.ModelSource.GetClassInstances(pClass, aVectorInaIioativeInstancesstances);
                        if (aVectorInaIioativeInstancesstances.Count == 0)
                        {
                            inst2 = Cntx.ModelSource.CreateTmpInstance(pClass);
                            aVectorInaIioativeInstancesstances.Add(inst2);
                        }

                        AlfaRefImage pCategory = new AlfaRefImage(aVectorInaIioativeInstancesstances[0], "Prioritization schemes");
                        IAlfaExplNode subNode = aNode.CreateNode(pCategory);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = true;
                    }

                    AlfaClass portfolioClass = Cntx.ModelSource.FindClassByName("CntxITPortfolio");
                    if (portfolioClass != null)
                    {
                        AlfaInstArray aVectorInaIioativeInstancesstances = new AlfaInstArray();
                        Cntx.ModelSource.GetClassInstances(portfolioClass, aVectorInaIioativeInstancesstances);
                        if (aVectorInaIioativeInstancesstances.Count == 0)
                        {
                            inst3 = Cntx.ModelSource.CreateTmpInstance(portfolioClass);
                            aVectorInaIioativeInstancesstances.Add(inst3);
                        }

                        AlfaRefImage aCategory = new AlfaRefImage(aVectorInaIioativeInstancesstances[0], "Portfolios");
                        IAlfaExplNode subNode = aNode.CreateNode(aCategory);
                        subNode.Picture = "Category";
                        // Portfolios are not expandable, and the switch below has no case for
                        // their context class.
                        subNode.CanHaveNodes = false;
                    }
                }
                else
                {
                    string className = Cntx.GetClassName(aNode.Reference);

                    // Category nodes reference context instances, so their class name identifies
                    // which list to load.
                    switch (className)
                    {
                        case "CntxEvaluationType":
                            {
                                AlfaSql evaluationTypes = new AlfaSql("EvaluationType", "Name", "Name");
                                AlfaDataSet dataSetEvalTypes = Cntx.GetDataSet(evaluationTypes);
                                for (int i = 0; i < dataSetEvalTypes.Count; i++)
                                {
                                    AlfaRefImage refImage = dataSetEvalTypes.GetRefImage(i, " ");
                                    IAlfaExplNode sExpNode = aNode.CreateNode(refImage, dataSetEvalTypes[i].Stereotype);
                                    sExpNode.CanHaveNodes = false;
                                }
                            }
                            break;

                        case "CntxPrioritizationScheme":
                            {
                                AlfaSql prioritizationSchemes = new AlfaSql("PrioritizationScheme", "Name", "Name");
                                AlfaDataSet dataSetPrioritySchemes = Cntx.GetDataSet(prioritizationSchemes);
                                for (int i = 0; i < dataSetPrioritySchemes.Count; i++)
                                {
                                    // Label parts are joined with ". " here, while evaluation
                                    // types use a single space.
                                    AlfaRefImage refImage = dataSetPrioritySchemes.GetRefImage(i, ". ");
                                    IAlfaExplNode sExpNode = aNode.CreateNode(refImage, dataSetPrioritySchemes[i].Stereotype);
                                    sExpNode.CanHaveNodes = false;
                                }
                            }
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
