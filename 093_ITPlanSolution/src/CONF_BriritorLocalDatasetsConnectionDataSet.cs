/*
 * Adds a stereotype-based Type column and readable connection captions to the list of local
 * dataset connections shown by the integration connections page. GetShowProperties adds the
 * Stereotype property to the base columns, and CustomizeDataAppearance then rewrites each row's
 * values for display.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CONF_BriritorLocalDatasetsConnectionDataSet : CONF_IntegrationConnectionsDataSet
    {
        public CONF_BriritorLocalDatasetsConnectionDataSet()
        {
        }

        protected override IEnumerable<string> GetShowProperties(string aClassName)
        {
            foreach (string property in base.GetShowProperties(aClassName))
            {
                yield return property;
            }
            // Added after the base properties, so the column index is found by name later rather
            // than by position.
            yield return aClassName + ".Stereotype";
        }

        protected override void CustomizeDataAppearance(string aClassName, AlfaDataSet aDs)
        {
            base.CustomizeDataAppearance(aClassName, aDs);
            // Maps each stereotype name of the class to its translated caption, to be used for the
            // Type cells below.
            Dictionary<string, string> stereotypeCaptions = new Dictionary<string, string>();
            foreach (AlfaStereotype stereotype in Cntx.FindClassByName(aClassName).Stereotypes)
            {
                stereotypeCaptions[stereotype.Name] = Tr.TranslateMM(stereotype.Caption);
            }

            int typeIndex = aDs.GetColIndex(aClassName + ".Stereotype");
            AlfaDataSetColInfo typeColInfo = new AlfaDataSetColInfo(SolTr.Translate("Type"), typeIndex);
            // The Type column info is put at display position 2, between the base columns.
            aDs.Info.Columns.Insert(2, typeColInfo);

            int connectionIndex = aDs.GetColIndex(aClassName + ".Connection");
            // If Connection is not a string array, the method returns here, and the Type cells
            // keep the raw stereotype names.
            if (aDs.ValueTypes[connectionIndex] != AlfaValueType.StringArray)
            {
                return;
            }

            LocalDataSetConnectionSourceFactory sourceFactory = new LocalDataSetConnectionSourceFactory(Cntx);
            foreach (AlfaDataSetRow row in aDs.Rows.Enumerate())
            {
                string stereotypeName = row[typeIndex].ToString();
                // A stereotype name that is not among the class's stereotypes makes the Dictionary
                // indexer throw KeyNotFoundException.
                row[typeIndex].Set(stereotypeCaptions[stereotypeName]);
                AlfaStrArray sourceCaptions = new AlfaStrArray();
                // The source that the factory picks for the row's stereotype lists the included
                // items of that connection instance. Their captions are sorted and replace the
                // Connection cell.
                foreach (LocalDataSetConnectionSource.NameCaptionRef sourceItem in sourceFactory.GetSource(stereotypeName).GetIncludedSourceItems(Cntx.GetInstance(row.Reference)))
                {
                    sourceCaptions.Add(sourceItem.Caption);
                }
                sourceCaptions.Sort();
                row[connectionIndex].Set(sourceCaptions);
            }
        }
    }
}
