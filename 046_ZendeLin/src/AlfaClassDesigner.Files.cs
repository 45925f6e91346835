using System;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// The class-model file import of the web class designer (the uploaded XML file), as the
    /// desktop class tree reads and merges class-model files.
    /// </summary>
    public partial class AlfaClassDesigner
    {
        /// <summary>
        /// Replaces the classes of the model by those of the uploaded class-model file. Outside
        /// design mode the file's configuration is removed first and then merged.
        /// </summary>
        public void CmReadFromFile(PresentationEvent ev, Stream aStream)
        {
            ImportClassModel(aStream, true);
        }

        /// <summary>
        /// Merges the classes of the uploaded class-model file into the model.
        /// </summary>
        public void CmMergeFromFile(PresentationEvent ev, Stream aStream)
        {
            ImportClassModel(aStream, false);
        }

        /// <summary>
        /// The file is read into a model source of its own first, so a file that does not parse
        /// changes nothing; the error goes to the state.
        /// </summary>
        private void ImportClassModel(Stream aStream, bool bReplace)
        {
            state.Clear();
            try
            {
                AlfaModelSource fileMS = new AlfaModelSource(true);
                new AlfaMetaModel(fileMS).ReadXml(aStream);
                if (IsDesignMode)
                {
                    if (bReplace)
                        MMManager.SubstituteMetaModel(fileMS);
                    else
                        MMManager.MergeMetaModel(fileMS);
                }
                else
                {
                    if (bReplace)
                        MMManager.RemoveConfiguration(fileMS);
                    new AlfaMMDesignManager(ms).MergeConfigClassModel(fileMS, true, null, false);
                }
                ms.ExpandManager.Changed = true;
                RescanTree(null);
                state.TreeChanged = true;
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
    }
}
