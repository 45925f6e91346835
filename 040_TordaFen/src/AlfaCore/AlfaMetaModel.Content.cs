using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaMetaModel
    {
        /// <summary>
        /// Takes a definition out of the model: out of the container that holds it (the classes,
        /// the view manager's and the managers' containers, the ADIF schemes, event templates,
        /// diagram definitions and data workbenches). An object no container holds is left alone.
        /// </summary>
        public void RemoveObject(object anObj)
        {
            AlfaNameObjectCollection containers = GetAllContainers();
            for (int i = 0; i < containers.Count; i++)
            {
                if (RemoveFrom(containers[i] as IList, anObj))
                    return;
            }
            IList[] others = { this.ms.Classes, this.adifSchemes, this.ms.EventManager.EventTemplates, this.ms.DiagramManager.DiagramDefs, this.ms.DataWorkbenchManager.DataWorkbenches };
            foreach (IList list in others)
            {
                if (RemoveFrom(list, anObj))
                    return;
            }
        }

        private static bool RemoveFrom(IList aList, object anObj)
        {
            if (aList == null || !aList.Contains(anObj))
                return false;
            aList.Remove(anObj);
            return true;
        }

        /// <summary>An info that covers every section of the model (standard and configuration content).</summary>
        public AlfaMetaModelInfo CreateInfoForEntireContent()
        {
            AlfaMetaModelInfo info = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig);
            info.SetFlag(AlfaMetaModelInfo.Contents.All, true);
            return info;
        }
    }
}
