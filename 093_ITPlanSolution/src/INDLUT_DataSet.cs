/*
 * Presentation dataset handler that relies entirely on inherited ObjectRelationDataSet behavior.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class INDLUT_DataSet : ObjectRelationDataSet {
    public INDLUT_DataSet() { }
}
