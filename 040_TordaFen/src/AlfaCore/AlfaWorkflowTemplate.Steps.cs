using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaWorkflowTemplate
    {
        private AlfaWorkflowCheckArray checks = new AlfaWorkflowCheckArray();

        /// <summary>The checks of the workflow as a whole (the steps hold their own); kept in the template's XML.</summary>
        public AlfaWorkflowCheckArray Checks
        {
            get { return checks; }
        }

        /// <summary>
        /// Creates a step of this template with the first free name "Step1", "Step2" ..., appends
        /// it and returns it.
        /// </summary>
        public AlfaWorkflowStepTemplate CreateNewStep()
        {
            AlfaWorkflowStepTemplate step = new AlfaWorkflowStepTemplate(this);
            step.Name = GetUniqueStepName("Step", null, true);
            stepTemplates.Add(step);
            bChanged = true;
            return step;
        }

        /// <summary>
        /// Removes the step and every reference of the other steps and of the start settings to
        /// its name.
        /// </summary>
        public void DeleteStepTemplate(AlfaWorkflowStepTemplate aStep)
        {
            stepTemplates.Remove(aStep);
            ReplaceStepName(aStep.Name, "");
            bChanged = true;
        }

        /// <summary>
        /// Follows the renaming of a step (aStep holds the new name, anOldName the one before): a
        /// name another step already has gets a number appended, and the references of the other
        /// steps and of the start settings take the new name.
        /// </summary>
        public void RescanStepName(AlfaWorkflowStepTemplate aStep, string anOldName)
        {
            if (aStep.Name == anOldName)
                return;
            aStep.Name = GetUniqueStepName(aStep.Name, aStep, false);
            ReplaceStepName(anOldName, aStep.Name);
            bChanged = true;
        }

        private string GetUniqueStepName(string aName, AlfaWorkflowStepTemplate aSelf, bool bAlwaysNumber)
        {
            if (!bAlwaysNumber && !IsStepNameUsed(aName, aSelf))
                return aName;
            int i = 1;
            while (IsStepNameUsed(aName + i, aSelf))
                i++;
            return aName + i;
        }

        private bool IsStepNameUsed(string aName, AlfaWorkflowStepTemplate aSelf)
        {
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                if (stepTemplates[i] != aSelf && stepTemplates[i].Name == aName)
                    return true;
            }
            return false;
        }

        /// <summary>Replaces a step name in the next, refuse and expire steps and the start steps; "" removes it.</summary>
        private void ReplaceStepName(string anOldName, string aNewName)
        {
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                AlfaWorkflowStepTemplate step = stepTemplates[i];
                int idx = step.NextStepNames.IndexOf(anOldName);
                if (idx >= 0)
                {
                    if (aNewName == "")
                        step.NextStepNames.RemoveAt(idx);
                    else
                        step.NextStepNames[idx] = aNewName;
                }
                if (step.RefuseStepName == anOldName)
                    step.RefuseStepName = aNewName;
                if (step.ExpireStepName == anOldName)
                    step.ExpireStepName = aNewName;
            }
            if (startStepForNew == anOldName)
                startStepForNew = aNewName;
            if (startStepForExisting == anOldName)
                startStepForExisting = aNewName;
        }
    }
}
