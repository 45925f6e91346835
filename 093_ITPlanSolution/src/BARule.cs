/*
 * Computes a score for an evaluated element from two of its indicator values, chosen by the
 * indicator type's name. GetValue loads every Indicator row whose Object contains the element and
 * indexes the rows by indicator type name. It then reads the values it needs through
 * GetIndicatorValue. double.MinValue is returned when the type is not handled or a needed
 * indicator is missing.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("EvaluationHandler")]
    public class BARule : AlfaExecutable
    {
        public double GetValue(EvaluationManager aManager, AlfaReference aSemRef, IndicatorType anIndType, IndicatorTypeComputationRule aRule)
        {
            AlfaSql sql = new AlfaSql("Indicator", "IndicatorType.Name,Indicator.IndicatorType,Indicator.Object,Indicator.Value");
            sql.Join = "INNERJOIN IndicatorType ON IndicatorType.RefStr = Indicator.IndicatorType";
            sql.Where = "Indicator.Object Contains " + aSemRef.ToSqlString();

            AlfaDataSet ds = Cntx.GetDataSet(sql); // reads all the indicators values for the element with reference aSemRef.
            Hashtable indHash = ds.CreateHashTableForColumn("IndicatorType.Name"); // for fast access to the value of each indicator.
            // double.MinValue is the no-result marker; it is kept when no case applies or an input
            // is missing.
            double v = double.MinValue;

            //The names will remain in english because this business rule is particular for this model.
            switch (anIndType.Name)
            {
                case "AS-IS State":
                    double asistval = GetIndicatorValue("AS-IS IT support", ds, indHash);
                    double weight = GetIndicatorValue("Weight", ds, indHash);
                    if (asistval != double.MinValue && weight != double.MinValue)
                    {
                        // Example: weight 3 with AS-IS support 1.5 gives 1, with 3 gives 2, and
                        // with 4 gives 3. Only a weight of exactly 2 uses the lower thresholds;
                        // any other weight below 3, such as 1 or 2.5, gives 3.
                        if (weight >= 3)
                        {
                            if (asistval < 2)
                            {
                                v = 1;
                            }
                            else if (asistval >= 4)
                            {
                                v = 3;
                            }
                            else
                            {
                                v = 2;
                            }
                        }
                        else if (weight == 2)
                        {
                            if (asistval < 1)
                            {
                                v = 1;
                            }
                            else if (asistval < 2)
                            {
                                v = 2;
                            }
                            else
                            {
                                v = 3;
                            }
                        }
                        else
                        {
                            v = 3;
                        }
                    }
                    break;

                case "Gap":
                    double asIsVal = GetIndicatorValue("AS-IS IT support", ds, indHash);
                    double toBeVal = GetIndicatorValue("TO-BE IT support", ds, indHash);
                    if (asIsVal != double.MinValue && toBeVal != double.MinValue)
                    {
                        // Example: TO-BE 5 and AS-IS 1 give dif 4 and a score of 1; AS-IS 4 and
                        // TO-BE 3 give dif -1 and a score of 3; a dif from 0 up to just under 3
                        // gives 2.
                        double dif = toBeVal - asIsVal;
                        if (dif >= 3)
                        {
                            v = 1;
                        }
                        else if (dif < 0)
                        {
                            v = 3;
                        }
                        else
                        {
                            v = 2;
                        }
                    }
                    break;
                default:
                    break;
            }
            return v;
        }

        private double GetIndicatorValue(string aName, AlfaDataSet ds, Hashtable indHash)
        {
            // The hashtable maps a type name to the indexes of the rows that carry it; when
            // several rows share a name, only the first is used.
            AlfaIntArray index = (AlfaIntArray)indHash[aName];
            if (index == null || index.Count == 0)
            {
                // Uses the same marker as GetValue, so a missing indicator leaves the score unset.
                return double.MinValue;
            }
            int i = index[0];
            return ds.GetReal(i, "Indicator.Value");
        }
    }
}
