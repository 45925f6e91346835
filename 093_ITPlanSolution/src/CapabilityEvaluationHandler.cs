/*
 * Computes a capability indicator as a rescaled sum of the sub-indicator values named by a
 * computation rule, taken from the manager's calculation data set. Without that data set it reads
 * the stored value for the object and indicator type instead.
 */
using System;

using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
  [AlfaClass("EvaluationHandler")]
  public class CapabilityEvaluationHandler : AlfaExecutable
  {
    public CapabilityEvaluationHandler ()
    {
    }

    public double ComputeIndicator (CapabilityEvaluationManager mngr, AlfaReference aSemRef, IndicatorType anIndType,
      IndicatorTypeComputationRule aRule)
    {
      try
      {
        AlfaRefArray indRefs = aRule.GetIndicatorTypeRefs();
        // double.MinValue marks "no value" throughout, and a rule with no sub-indicators yields
        // it.
        if (indRefs.Count == 0)
          return double.MinValue;

        AlfaDataSet dscalc = mngr.DataSetForCalculate;
        if (dscalc is null)
        {
          AlfaDataSet ds = mngr.GetObjectIndicatorsDataSet(aSemRef, anIndType.Reference);
          if (ds.Count > 0)
            return ds.GetReal(0, "Value");

          return double.MinValue;
        }

        double maxtotal = 0;
        double total = 0;
        for (int i = 0; i < indRefs.Count; i++)
        {
          if (mngr.GetIndicatorType(indRefs[i]) is IndicatorType indtype)
          {
            for (int j = 0; j < dscalc.Count; j++)
            {
              // Only rows for this indicator type, object, aspect, evaluator and flag count. Each
              // matching row adds its value and, when the type defines one, the type's maximum.
              if (dscalc.GetReference(j, "IndicatorType").Equals(indRefs[i]) &&
                dscalc.GetReference(j, "Object").Equals(aSemRef) &&
                dscalc.GetReference(j, "Aspect").Equals(mngr.Aspect) &&
                dscalc.GetReference(j, "Evaluator").Equals(mngr.Evaluator) &&
                dscalc.GetInt(j, "Flag") == (int)mngr.IndicatorFlag)
              {
                double d = dscalc.GetReal(j, "Value");
                // A missing value counts as 0 in the sum, but the row still adds the type's
                // maximum.
                if (d == double.MinValue)
                  d = 0;
                if (indtype.MaxValue != double.MinValue)
                  maxtotal += indtype.MaxValue;
                total += d;
              }
            }
          }
        }

        double maxvalue = 5;
        if ((anIndType.MaxValue != double.MinValue) && (anIndType.MaxValue != 0))
          maxvalue = anIndType.MaxValue;

        if (maxtotal == 0)
          return 0;

        // Example: total 6, maxtotal 10 and maxvalue 5 (the default when the type has no usable
        // maximum) give round(6×5/10, 2) = 3. A result rounding to 0 is raised to 1, while
        // maxtotal 0 returns 0 above.
        double res = Math.Round((total * maxvalue) / maxtotal, 2);
        if (res == 0)
          res = 1;
        return res;
      }
      catch
      {
        throw;
      }

      return double.MinValue;
    }
  }
}
