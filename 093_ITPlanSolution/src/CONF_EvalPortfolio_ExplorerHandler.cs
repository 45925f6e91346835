using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>Administration, evaluation and prioritization class explorer handler.</summary>
    [TorlafenClass("ExplorerHandler")]
    public class CONF_EvalPortfolio_ExplorerHandler : TorlafenExecutable
    {
        /// <summary>
        /// Temp instances stand in as root references when a context class has no stored instance.
        /// </summary>
        TorlafenInstance inst1;

        TorlafenInstance inst2;

        TorlafenInstance inst3;

        public CONF_EvalPortfolio_ExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    // Each category node appears only if its context class exists in the model.
                    TorlafenClass eClass = Cntx.ModelSource.FindClassByName("CntxEvaluationType");
                    if(eClass != null)
                    {
                        TorlafenInstArray aInstances = new TorlafenInstArray();
                        Cntx.ModelSource.GetClassInstances(eClass, aInstances);
                        // Without a stored instance, a temp one provides the reference the node
                        // needs.
                        if (aInstances.Count == 0)
                        {
                            inst1 = Cntx.ModelSource.CreateTmpInstance(eClass);
                            aInstances.Add(inst1);
                        }

                        // The node's reference is the first instance of the context class;
                        // expansion is routed by that class name below.
                        TorlafenRefImage eCategory = new TorlafenRefImage(aInstances[0], "Evaluation types");
                        ITorlafenExplNode subNode = aNode.CreateNode(eCategory);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = true;
                    }

                    TorlafenClass pClass = Cntx.ModelSource.FindClassByName("CntxPrioritizationScheme");
                    if (pClass != null)
                    {
                        TorlafenInstArray aVectorInaIioativeInstancesstances = new TorlafenInstArray();
                        Cntx.ModelSource.GetClassInstances(pClass, aVectorInaIioativeInstancesstances);
                        if (aVectorInaIioativeInstancesstances.Count == 0)
                        {
                            inst2 = Cntx.ModelSource.CreateTmpInstance(pClass);
                            aVectorInaIioativeInstancesstances.Add(inst2);
                        }

                        TorlafenRefImage pCategory = new TorlafenRefImage(aVectorInaIioativeInstancesstances[0], "Prioritization schemes");
                        ITorlafenExplNode subNode = aNode.CreateNode(pCategory);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = true;
                    }

                    TorlafenClass portfolioClass = Cntx.ModelSource.FindClassByName("CntxITPortfolio");
                    if (portfolioClass != null)
                    {
                        TorlafenInstArray aVectorInaIioativeInstancesstances = new TorlafenInstArray();
                        Cntx.ModelSource.GetClassInstances(portfolioClass, aVectorInaIioativeInstancesstances);
                        if (aVectorInaIioativeInstancesstances.Count == 0)
                        {
                            inst3 = Cntx.ModelSource.CreateTmpInstance(portfolioClass);
                            aVectorInaIioativeInstancesstances.Add(inst3);
                        }

                        TorlafenRefImage aCategory = new TorlafenRefImage(aVectorInaIioativeInstancesstances[0], "Portfolios");
                        ITorlafenExplNode subNode = aNode.CreateNode(aCategory);
                        subNode.Picture = "Category";
                        // Portfolios cannot be expanded, and the switch below has no case for
                        // them.
                        subNode.CanHaveNodes = false;
                    }
                }
                else
                {
                    string className = Cntx.GetClassName(aNode.Reference);

                    switch (className)
                    {
                        case "CntxEvaluationType":
                            {
                                TorlafenSql evaluationTypes = new TorlafenSql("EvaluationType", "Name", "Name");
                                TorlafenDataSet dataSetEvalTypes = Cntx.GetDataSet(evaluationTypes);
                                for (int i = 0; i < dataSetEvalTypes.Count; i++)
                                {
                                    TorlafenRefImage refImage = dataSetEvalTypes.GetRefImage(i, " ");
                                    ITorlafenExplNode sExpNode = aNode.CreateNode(refImage, dataSetEvalTypes[i].Stereotype);
                                    sExpNode.CanHaveNodes = false;
                                }
                            }
                            break;

                        case "CntxPrioritizationScheme":
                            {
                                TorlafenSql prioritizationSchemes = new TorlafenSql("PrioritizationScheme", "Name", "Name");
                                TorlafenDataSet dataSetPrioritySchemes = Cntx.GetDataSet(prioritizationSchemes);
                                for (int i = 0; i < dataSetPrioritySchemes.Count; i++)
                                {
                                    // Prioritization schemes are joined with ". ", while
                                    // evaluation types use " ".
                                    TorlafenRefImage refImage = dataSetPrioritySchemes.GetRefImage(i, ". ");
                                    ITorlafenExplNode sExpNode = aNode.CreateNode(refImage, dataSetPrioritySchemes[i].Stereotype);
                                    sExpNode.CanHaveNodes = false;
                                }
                            }
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.MajorError);
            }
        }
    }
}
