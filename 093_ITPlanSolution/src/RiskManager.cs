/*
 * RiskManager reads and writes risk-management data through an AlfaCore context: templates reached
 * from a RiskGroup, RiskClassSetting rows that name classes and indicator tables, RiskObject
 * entries, Risk rows, Indicator values and AffectedArch links. Instance methods use the context
 * passed to the constructor, and static helpers take one as a parameter. Queries are built as
 * AlfaSql joins that lead from RiskGroup or RiskObject to RiskManagementTemplate, and most methods
 * return early when the resulting dataset IsNullOrEmpty. Class names may carry a stereotype after
 * a colon, as in "Class:Stereotype", and GetClassCaption and GetRiskGroupObjects both read and
 * produce that form. CreateRiskObjectResultIndicators gets its indicator types from
 * GetRiskIndicatorTypesForObject and writes its results in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    public class RiskManager
    {
        /// <summary>
        /// Context set once by the constructor; every instance method queries and creates model
        /// data through it.
        /// </summary>
        AlfaCore.IAlfaContext cntx;

        public RiskManager(AlfaCore.IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public AlfaCore.IAlfaContext Cntx
        {
            get { return cntx; }
        }

        /// <summary>
        /// Adds one row per entry of classes, duplicates included, with the caption from
        /// GetClassCaption in a helper column. It sorts by that caption, stores the caption as
        /// TranslatedDatum of the Name value and drops the helper, so the returned dataset has only
        /// a Name column, ordered and shown by caption.
        /// </summary>
        public AlfaCore.AlfaDataSet CreateClassCaptionsDataSet(QuanoLix.AlfaStrArray classes)
        {
            // create class: caption dataset
            AlfaCore.AlfaDataSet DS = cntx.CreateDataSet("", "");
            DS.AddColumn("Name", QuanoLix.AlfaValueType.String, false);
            DS.AddColumn("TrCaption", QuanoLix.AlfaValueType.String, false);
            for (int i = 0; i < classes.Count; i++)
            {
                string className = classes[i];
                string caption = GetClassCaption(className);

                AlfaCore.AlfaDataSetRow row = DS.AddEmptyRow();
                row[0].Set(className);
                row[1].Set(caption);
            }
            // Sorting has to happen while TrCaption still exists; after the column is removed, the
            // row order and TranslatedDatum are the only traces of the captions.
            DS.SortByColumn("TrCaption");

            for (int i = 0; i < DS.Count; i++)
            {
                // Row i is read after sorting, so the caption copied below belongs to the same row
                // as the Name value it is attached to.
                AlfaCore.AlfaStrValue val = DS[i][0] as AlfaCore.AlfaStrValue;
                // Only defined Name values receive a translated datum; undefined ones keep their
                // plain value.
                if (val.Defined())
                {
                    val.TranslatedDatum = DS.GetString(i, "TrCaption");
                }
            }
            DS.RemoveColumn("TrCaption");
            return DS;
        }

        /// <summary>
        /// Splits the name on ':' and builds the caption from the model. The first part is looked
        /// up as a class and uses its Caption, or the part itself when no class is found. A
        /// non-empty stereotype caption from the second part then replaces it. Example:
        /// "Server:Virtual" with both known yields the caption of the Virtual stereotype, while
        /// plain "Server" yields the class caption.
        /// </summary>
        public string GetClassCaption(string aClassName)
        {
            // This value survives only when the split yields no parts.
            string caption = AlfaCore.Tr.TranslateMM(aClassName);
            AlfaCore.AlfaClass cls = null;
            QuanoLix.AlfaStrArray parts = new QuanoLix.AlfaStrArray(aClassName, ":");
            if (parts.Count > 0)
            {
                // Uses ModelSource for the lookup, while GetRiskGroupObjects uses
                // cntx.FindClassByName.
                cls = cntx.ModelSource.FindClassByName(parts[0]);
                if (cls != null)
                    caption = AlfaCore.Tr.TranslateMM(cls.Caption);
                else
                    caption = AlfaCore.Tr.TranslateMM(parts[0]);
            }

            if (parts.Count > 1)
            {
                // Starts from the raw stereotype name through TranslateMM and switches to the
                // model stereotype's Caption only when both the class and the stereotype resolve.
                string stereoCaption = AlfaCore.Tr.TranslateMM(parts[1]);
                if (cls != null)
                {
                    AlfaCore.AlfaStereotype stereo = cls.Stereotypes.Find(parts[1]);
                    if (stereo != null)
                        stereoCaption = AlfaCore.Tr.TranslateMM(stereo.Caption);
                }

                // The stereotype caption wins over the class caption only when it is non-empty.
                if (stereoCaption != "")
                    caption = stereoCaption;
            }
            return caption;
        }

        /// <summary>
        /// Makes two queries: the template referenced by the group, then the ClassName of every
        /// RiskClassSetting whose Template contains it. Returns an empty array when the group has
        /// no template. Entries can be plain class names or "Class:Stereotype".
        /// </summary>
        public QuanoLix.AlfaStrArray GetRiskObjectClasses(QuanoLix.AlfaReference aRiskGroup)
        {
            // get template reference via group
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskManagementTemplate", "", "");
            // The join restricts templates to the one named by the group's RiskTemplate field, and
            // the Where clause selects the group itself.
            sql.Join = "INNERJOIN RiskGroup ON RiskGroup.RiskTemplate = RiskManagementTemplate.REFSTR";
            sql.Where = "RiskGroup.REFSTR = '" + aRiskGroup + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return new QuanoLix.AlfaStrArray();

            // get primary classes from setting
            sql = new AlfaCore.AlfaSql("RiskClassSetting", "ClassName", "ClassName");
            // Only the first template row is used.
            sql.Where = "Template CONTAINS '" + DS[0].Reference + "'";
            DS = cntx.GetDataSet(sql);
            // The same class can appear in several settings, so RemoveDuplications leaves one
            // entry per name.
            QuanoLix.AlfaStrArray classes = DS.GetColumnStrArray("ClassName", false);
            classes.RemoveDuplications();

            return classes;
        }

        /// <summary>
        /// Runs one query per configured class over RiskObject joined to that class's table and
        /// appends rows class by class. Each output row's Reference is the RiskObject row, while
        /// the Object column holds the joined target object. Name is shown as "LevelID Name
        /// v.Version" when those properties exist.
        /// </summary>
        public AlfaCore.AlfaDataSet GetRiskGroupObjects(QuanoLix.AlfaReference aGroupRef)
        {
            AlfaCore.AlfaDataSet DS = cntx.CreateDataSet();
            DS.AddColumn("ClassName", QuanoLix.AlfaValueType.String, true);
            DS.AddColumn("Name", QuanoLix.AlfaValueType.String, true);
            DS.AddColumn("Position", QuanoLix.AlfaValueType.Integer, true);
            DS.AddColumn("Object", QuanoLix.AlfaValueType.Reference, false);
            QuanoLix.AlfaStrArray clsNames = GetRiskObjectClasses(aGroupRef);
            for (int i = 0; i < clsNames.Count; i++)
            {
                // Splits a "Class:Stereotype" entry: cls[0] is the class and the optional cls[1]
                // becomes a stereotype filter in the Where clause.
                QuanoLix.AlfaStrArray cls = new QuanoLix.AlfaStrArray(clsNames[i], ':');
                AlfaCore.AlfaClass c = cntx.FindClassByName(cls[0]);
                // Classes unknown to the model contribute no rows and raise no error.
                if (c == null)
                    continue;

                // query objects
                QuanoLix.AlfaStrArray cols = new QuanoLix.AlfaStrArray("Name");
                QuanoLix.AlfaStrArray orderCols = new QuanoLix.AlfaStrArray("Name");
                // Version goes into both the select list and the ordering, so versions of one name
                // sort next to each other.
                if (c.HasProperty("Version"))
                {
                    cols.Add("Version");
                    orderCols.Add("Version");
                }

                // The inserts put the level columns first, for example
                // "LevelIDNum,LevelID,Name,Version,REFSTR"; the ordering starts with the numeric
                // level rather than the display LevelID.
                if (c.HasProperty("LevelIDNum"))
                {
                    cols.Insert(0, "LevelID");
                    cols.Insert(0, "LevelIDNum");
                    orderCols.Insert(0, "LevelIDNum");
                }

                // REFSTR is selected so each row's target reference can be read later for the
                // Object column.
                cols.Add("REFSTR");

                if (c.HasStereotypes)
                    cols.Add("Stereotype");

                // Prefixes are needed because the query mixes RiskObject and class columns, so
                // "Name" becomes "Server.Name" for a class named Server.
                cols.AddPrefix(c.Name + ".");
                orderCols.AddPrefix(c.Name + ".");
                // Inserted after prefixing so it keeps its RiskObject prefix; the final order is
                // Position, then level, Name and Version.
                orderCols.Insert(0, "RiskObject.Position");

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskObject", cols.ToCommaString() + ",RiskObject.Position", orderCols.ToCommaString());
                sql.Join = "INNERJOIN " + c.Name + " ON RiskObject.Object = " + c.Name + ".REFSTR";
                // The Where clause uses the prefix form "(AND a b)"; the opening parenthesis here
                // is closed by the ")" added below, after the optional stereotype condition.
                sql.Where = "(AND RiskObject.Group CONTAINS '" + aGroupRef + "' ";
                if (cls.Count > 1)
                    sql.Where += (c.Name + ".Stereotype = '" + cls[1]) + "'";
                sql.Where += ")";
                sql.SortOrder = AlfaCore.SqlSortOrder.Ascending;
                AlfaCore.AlfaDataSet objsDS = cntx.GetDataSet(sql);
                // LevelIDNum exists only for sorting, so it is dropped; then LevelID and Name
                // merge into Name with a space, for example "3.2" and "Web" become "3.2 Web".
                if (objsDS.Columns.Contains(c.Name + ".LevelIDNum"))
                {
                    objsDS.RemoveColumn(c.Name + ".LevelIDNum");
                    objsDS.JoinColumns(c.Name + ".LevelID," + c.Name + ".Name", c.Name + ".Name", " ");
                }

                // Runs after the level merge, so "3.2 Web" with Version "2" becomes "3.2 Web v.2".
                if (objsDS.Columns.Contains(c.Name + ".Version"))
                {
                    objsDS.JoinColumns(c.Name + ".Name," + c.Name + ".Version", c.Name + ".Name", " v.");
                }

                for (int j = 0; j < objsDS.Count; j++)
                {
                    // The row reference is the RiskObject row, not the target object; the target
                    // goes into the Object column below.
                    DS.AddEmptyRow().Reference = objsDS[j].Reference;
                    QuanoLix.AlfaReference r = objsDS.GetReference(j, c.Name + ".REFSTR");
                    // The class name comes from the actual object, and its stereotype is appended
                    // when the class has stereotypes, giving the "Class:Stereotype" form that
                    // GetClassCaption reads.
                    string clsN = cntx.GetClassName(r);
                    if (objsDS.Columns.Contains((c.Name + ".Stereotype")))
                        clsN += ":" + objsDS.GetString(j, c.Name + ".Stereotype");

                    // DS.Count - 1 addresses the row just added by AddEmptyRow.
                    DS.PutValue(DS.Count - 1, "ClassName", clsN);
                    DS.PutValue(DS.Count - 1, "Name", objsDS.GetString(j, c.Name + ".Name"));
                    DS.PutValue(DS.Count - 1, "Position", objsDS.GetString(j, "RiskObject.Position"));
                    DS.PutValue(DS.Count - 1, "Object", r);
                }
            }
            return DS;
        }

        /// <summary>
        /// Follows the chain from the risk object to its Group, from there to RiskTemplate, and
        /// from the risk object to its Object and that object's class-and-stereotype name. It then
        /// finds the RiskClassSetting for that template and name, and returns Empty as soon as any
        /// link is missing.
        /// </summary>
        public QuanoLix.AlfaReference GetRiskObjectIndicatorTable(AlfaCore.AlfaInstance aRiskObj)
        {
            // get group
            QuanoLix.AlfaReference gr = cntx.GetRefValue(aRiskObj, "Group");
            if (gr.IsEmpty)
                return QuanoLix.AlfaReference.Empty;

            // get template
            QuanoLix.AlfaReference template = cntx.GetRefValue(gr, "RiskTemplate");
            if (template.IsEmpty)
                return QuanoLix.AlfaReference.Empty;

            // get object
            QuanoLix.AlfaReference obj = cntx.GetRefValue(aRiskObj, "Object");
            if (obj.IsEmpty)
                return QuanoLix.AlfaReference.Empty;

            string clsName = cntx.GetClassAndStereotypeName(obj);
            // An empty name means the object's class could not be resolved, so no setting can
            // match.
            if (clsName == "")
                return QuanoLix.AlfaReference.Empty;

            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskClassSetting", "IndicatorTable");
            // ClassName has to equal the string from GetClassAndStereotypeName exactly, within the
            // template found above.
            sql.Where = "(AND Template CONTAINS '" + template + "' ClassName = '" + clsName + "')";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return QuanoLix.AlfaReference.Empty;

            // When several settings match, the first row's table is used.
            return DS.GetReference(0, "IndicatorTable");
        }

        /// <summary>
        /// Rebuilds the risk object's damage and probability indicators from its risks. The
        /// unmitigated pair comes from the risk with the highest Damage×Probability. The mitigated
        /// pair uses Damage_M×Probability_M where both are set and falls back to a risk's own pair
        /// otherwise. The old indicators of both types are deleted first.
        /// </summary>
        public void CreateRiskObjectResultIndicators(QuanoLix.AlfaReference aRiskObj)
        {
            QuanoLix.AlfaReference damageRef = QuanoLix.AlfaReference.Empty;
            QuanoLix.AlfaReference probabilityRef = QuanoLix.AlfaReference.Empty;
            GetRiskIndicatorTypesForObject(aRiskObj, ref damageRef, ref probabilityRef);
            // Without both indicator types from the template, nothing is changed, not even the
            // delete.
            if (damageRef.IsEmpty || probabilityRef.IsEmpty)
                return;

            AlfaCore.AlfaRefArray refs = new AlfaCore.AlfaRefArray(damageRef);
            refs.Add(probabilityRef);

            AlfaCore.AlfaDeleteSql del = new AlfaCore.AlfaDeleteSql("Indicator");
            // Runs before the indicator types and risks are checked, so an early return below
            // leaves the object with no indicators of these two types.
            del.Where = "(AND Object CONTAINS '" + aRiskObj + "' IndicatorType CONTAINSOR '" + refs.ToCommaString() + "')";
            // This delete runs directly, before the transaction below is started.
            cntx.ModelSource.ExecuteCommandSqlDirect(del, true);

            // get indicator types
            AlfaCore.EvaluationManager manager = new AlfaCore.EvaluationManager(cntx);
            AlfaCore.IndicatorType damage = manager.GetIndicatorType(damageRef);
            AlfaCore.IndicatorType probability = manager.GetIndicatorType(probabilityRef);
            if (damage == null || probability == null)
                return;

            // query risks
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Risk", "Damage,Probability,Damage_M,Probability_M");
            sql.Where = "RiskObject CONTAINS '" + aRiskObj + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            // double.MinValue serves both as "no maximum yet" and as the marker for missing reals
            // read from the dataset.
            double maxExposure = double.MinValue;
            double maxDamage = double.MinValue;
            double maxProbability = double.MinValue;

            double maxMitExposure = double.MinValue;
            double maxMitDamage = double.MinValue;
            double maxMitPrbability = double.MinValue;

            for (int i = 0; i < DS.Count; i++)
            {
                double dm = DS.GetReal(i, "Damage");
                // Risks missing damage or probability are skipped completely, for the mitigated
                // maximum as well.
                if (dm == double.MinValue)
                    continue;

                double pb = DS.GetReal(i, "Probability");
                if (pb == double.MinValue)
                    continue;

                // Example: risks (D=4, P=0.5) and (D=3, P=0.9) give exposures 2 and 2.7, so the
                // second risk supplies maxDamage 3 and maxProbability 0.9; because the comparison
                // is strict, ties keep the earlier row.
                double exposure = dm * pb;
                if (exposure > maxExposure)
                {
                    maxExposure = exposure;
                    maxDamage = dm;
                    maxProbability = pb;
                }

                double dmg_m = DS.GetReal(i, "Damage_M");
                double pb_m = DS.GetReal(i, "Probability_M");
                // Example: risk A has D=4, P=0.9, D_M=2 and P_M=0.5, giving a mitigated exposure
                // of 1, and risk B has D=3, P=0.5 and no mitigated values, giving 1.5 from its own
                // pair; B wins, so the mitigated indicators get 3 and 0.5.
                if (dmg_m != double.MinValue && pb_m != double.MinValue)
                {
                    double exposureM = dmg_m * pb_m;
                    if (exposureM > maxMitExposure)
                    {
                        maxMitExposure = exposureM;
                        maxMitDamage = dmg_m;
                        maxMitPrbability = pb_m;
                    }
                }
                else if (exposure > maxMitExposure)
                {
                    maxMitExposure = exposure;
                    maxMitDamage = dm;
                    maxMitPrbability = pb;
                }
            }

            // transactionCommited becomes true only after all updates succeed; the finally block
            // ends the transaction with that flag, so an exception ends it with false and still
            // propagates.
            cntx.StartTransaction();
            bool transactionCommited = false;
            try
            {
                // The lock string joins EvaluationManager.LockString with the risk object
                // reference and is set inside the transaction before any indicator is written.
                cntx.SetTrLock(AlfaCore.EvaluationManager.LockString + " " + aRiskObj);
                if (maxExposure != double.MinValue)
                {
                    // Each indicator stores both the numeric value and the semantic text that its
                    // IndicatorType gives for that value.
                    string tmpStr = damage.GetSemanticValue(maxDamage);
                    manager.UpdateIndicator(damage, aRiskObj, QuanoLix.AlfaReference.Empty, tmpStr, maxDamage, "", false);
                    tmpStr = probability.GetSemanticValue(maxProbability);
                    manager.UpdateIndicator(probability, aRiskObj, QuanoLix.AlfaReference.Empty, tmpStr, maxProbability, "", false);
                }
                if (maxMitExposure != double.MinValue)
                {
                    string tmpStr = damage.GetSemanticValue(maxMitDamage);
                    // The mitigated values pass aRiskObj as the third argument, where the
                    // unmitigated ones above pass Empty; that argument alone tells the two sets
                    // apart.
                    manager.UpdateIndicator(damage, aRiskObj, aRiskObj, tmpStr, maxMitDamage, "", false);
                    tmpStr = probability.GetSemanticValue(maxMitPrbability);
                    manager.UpdateIndicator(probability, aRiskObj, aRiskObj, tmpStr, maxMitPrbability, "", false);
                }
                transactionCommited = true;
            }
            catch
            {
                throw;
            }
            finally { cntx.EndTransaction(transactionCommited); }
        }

        /// <summary>
        /// Copies every Risk of a risk set, ordered by Position and Name, into new Risk instances
        /// linked to aRiskObj and anArtifact, all within one transaction. Nothing happens when the
        /// set has no risks.
        /// </summary>
        public void CreateObjectRisksFromRiskSet(QuanoLix.AlfaReference aRiskObj, QuanoLix.AlfaReference anArtifact, QuanoLix.AlfaReference aRiskSet)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Risk", "Position,Name,Description,Damage,Probability,Mitigation,Damage_M,Probability_M", "Position,Name");
            sql.Where = "RiskSet CONTAINS '" + aRiskSet + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;


            bool trSucc = false;
            cntx.StartTransaction();
            try
            {
                AlfaCore.AlfaClass cls = cntx.FindClassByName("Risk");
                // A block of instance ids is reserved once and consumed in sequence through
                // instId++, so each created Risk gets its own id.
                int instId = cntx.ModelSource.ReserveInstanceId(cls, DS.Count + 1);
                for (int i = 0; i < DS.Count; i++)
                {
                    AlfaCore.AlfaInstance r = cntx.ModelSource.CreateInstance(cls, instId++);
                    r.PutValue("RiskObject", aRiskObj);
                    r.PutValue("Object", anArtifact);
                    r.PutValue("Position", DS.GetInt(i, "Position"));
                    r.PutValue("Name", DS.GetString(i, "Name"));
                    r.PutValue("Description", DS.GetString(i, "Description"));
                    r.PutValue("Damage", DS.GetReal(i, "Damage"));
                    r.PutValue("Probability", DS.GetReal(i, "Probability"));
                    r.PutValue("Mitigation", DS.GetString(i, "Mitigation"));
                    r.PutValue("Damage_M", DS.GetReal(i, "Damage_M"));
                    r.PutValue("Probability_M", DS.GetReal(i, "Probability_M"));
                }
                // Set only after every row is created; an exception ends the transaction with
                // false and propagates, since there is no catch.
                trSucc = true;
            }
            finally
            {
                cntx.EndTransaction(trSucc);
            }
        }

        /// <summary>
        /// Same copy as CreateObjectRisksFromRiskSet, but the source risks belong to another risk
        /// object; the copied field lists match, so a change to one method usually needs the same
        /// change in the other.
        /// </summary>
        public void CreateObjectRisksFromObject(QuanoLix.AlfaReference aRiskObj, QuanoLix.AlfaReference anArtifact, QuanoLix.AlfaReference aFromRiskObj)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Risk", "Position,Name,Description,Damage,Probability,Mitigation,Damage_M,Probability_M", "Position,Name");
            sql.Where = "RiskObject CONTAINS '" + aFromRiskObj + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;


            bool trSucc = false;
            cntx.StartTransaction();
            try
            {
                AlfaCore.AlfaClass cls = cntx.FindClassByName("Risk");
                int instId = cntx.ModelSource.ReserveInstanceId(cls, DS.Count + 1);
                for (int i = 0; i < DS.Count; i++)
                {
                    AlfaCore.AlfaInstance r = cntx.ModelSource.CreateInstance(cls, instId++);
                    r.PutValue("RiskObject", aRiskObj);
                    r.PutValue("Object", anArtifact);
                    r.PutValue("Position", DS.GetInt(i, "Position"));
                    r.PutValue("Name", DS.GetString(i, "Name"));
                    r.PutValue("Description", DS.GetString(i, "Description"));
                    r.PutValue("Damage", DS.GetReal(i, "Damage"));
                    r.PutValue("Probability", DS.GetReal(i, "Probability"));
                    r.PutValue("Mitigation", DS.GetString(i, "Mitigation"));
                    r.PutValue("Damage_M", DS.GetReal(i, "Damage_M"));
                    r.PutValue("Probability_M", DS.GetReal(i, "Probability_M"));
                }
                trSucc = true;
            }
            finally
            {
                cntx.EndTransaction(trSucc);
            }
        }

        /// <summary>
        /// Reads the damage and probability indicator types and the portfolio of the group's
        /// template into the ref arguments. When the group has no template they keep whatever the
        /// caller put in, so callers should start them at Empty.
        /// </summary>
        public void GetGroupRiskIndicatorTypesAndPortfolio(QuanoLix.AlfaReference aRiskGroup, ref QuanoLix.AlfaReference aDamage, ref QuanoLix.AlfaReference aPropbability, ref QuanoLix.AlfaReference aPrtfolio)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskManagementTemplate", "RiskManagementTemplate.DamageIndicatorType,RiskManagementTemplate.ProbabilityIndicatorType,RiskManagementTemplate.RiskPortfolio");
            sql.Join = "INNERJOIN RiskGroup ON RiskGroup.RiskTemplate = RiskManagementTemplate.REFSTR";
            sql.Where = "RiskGroup.REFSTR = '" + aRiskGroup + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            aDamage = DS.GetReference(0, "RiskManagementTemplate.DamageIndicatorType");
            aPropbability = DS.GetReference(0, "RiskManagementTemplate.ProbabilityIndicatorType");
            aPrtfolio = DS.GetReference(0, "RiskManagementTemplate.RiskPortfolio");
        }

        /// <summary>
        /// Same lookup as above without the portfolio, with the same rule that the ref arguments
        /// stay unchanged when no template exists.
        /// </summary>
        public void GetGroupRiskIndicatorTypes(QuanoLix.AlfaReference aRiskGroup, ref QuanoLix.AlfaReference aDamage, ref QuanoLix.AlfaReference aPropbability)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskManagementTemplate", "RiskManagementTemplate.DamageIndicatorType,RiskManagementTemplate.ProbabilityIndicatorType");
            sql.Join = "INNERJOIN RiskGroup ON RiskGroup.RiskTemplate = RiskManagementTemplate.REFSTR";
            sql.Where = "RiskGroup.REFSTR = '" + aRiskGroup + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            aDamage = DS.GetReference(0, "RiskManagementTemplate.DamageIndicatorType");
            aPropbability = DS.GetReference(0, "RiskManagementTemplate.ProbabilityIndicatorType");
        }

        /// <summary>
        /// Reaches the template one join further, from RiskObject to RiskGroup to
        /// RiskManagementTemplate; the two INNERJOIN clauses are separated by a line break.
        /// </summary>
        public void GetRiskIndicatorTypesForObject(QuanoLix.AlfaReference aRiskObj, ref QuanoLix.AlfaReference aDamage, ref QuanoLix.AlfaReference aPropbability)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskManagementTemplate", "RiskManagementTemplate.DamageIndicatorType,RiskManagementTemplate.ProbabilityIndicatorType");
            sql.Join = "INNERJOIN RiskGroup ON RiskGroup.RiskTemplate = RiskManagementTemplate.REFSTR\r\nINNERJOIN RiskObject ON RiskObject.Group = RiskGroup.REFSTR";
            sql.Where = "RiskObject.REFSTR = '" + aRiskObj + "'";
            AlfaCore.AlfaDataSet DS = cntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            aDamage = DS.GetReference(0, "RiskManagementTemplate.DamageIndicatorType");
            aPropbability = DS.GetReference(0, "RiskManagementTemplate.ProbabilityIndicatorType");
        }

        /// <summary>
        /// Creates an "Input" AffectedArch link from aBaseRef to each reference that is not linked
        /// yet. usedRefs grows as links are added, so duplicates within refs are linked once: refs
        /// [A,B,A] with B already linked creates only A.
        /// </summary>
        public static void AssignAffectedArchitecture(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aBaseRef, AlfaCore.AlfaRefArray refs)
        {
            // get used archs
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("AffectedArch", "Object");
            sql.Where = "(AND Type = 'Input' Owner CONTAINS '" + aBaseRef + "')";
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            AlfaCore.AlfaRefArray usedRefs = DS.GetColumnRefArray("Object");

            // add new
            for (int i = 0; i < refs.Count; i++)
            {
                if (!usedRefs.Contains(refs[i]))
                {
                    AlfaCore.AlfaInstance inst = aCntx.CreateInstance("AffectedArch");
                    inst.PutValue("Owner", aBaseRef);
                    inst.PutValue("Object", refs[i]);
                    inst.PutValue("Type", "Input");
                    usedRefs.Add(refs[i]);
                }
            }
        }

        /// <summary>
        /// Variant that takes the used list from the caller and so skips the query; used is
        /// extended in place, so one list can be reused across several calls.
        /// </summary>
        public static void AssignAffectedArchitecture(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aBaseRef, AlfaCore.AlfaRefArray refs, AlfaCore.AlfaRefArray used)
        {
            for (int i = 0; i < refs.Count; i++)
            {
                if (!used.Contains(refs[i]))
                {
                    AlfaCore.AlfaInstance inst = aCntx.CreateInstance("AffectedArch");
                    inst.PutValue("Owner", aBaseRef);
                    inst.PutValue("Object", refs[i]);
                    inst.PutValue("Type", "Input");
                    used.Add(refs[i]);
                }
            }
        }

        /// <summary>
        /// Deletes only "Input" links owned by aBaseRef; links of other types stay.
        /// </summary>
        public static void RemoveAffectedArchitecture(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aBaseRef)
        {
            AlfaCore.AlfaDeleteSql del = new AlfaCore.AlfaDeleteSql("AffectedArch");
            del.Where = "(AND Type = 'Input' Owner CONTAINS '" + aBaseRef + "')";
            aCntx.ModelSource.ExecuteCommandSql(del);
        }

        /// <summary>
        /// Copies each "Input" link of the source, Comments included, to the target without
        /// checking the target's existing links. It returns the copied object references, which can
        /// serve as the used list for the four-argument AssignAffectedArchitecture.
        /// </summary>
        public static AlfaCore.AlfaRefArray CopyAffectedArchitecture(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aSourceRef, QuanoLix.AlfaReference aTargetRef)
        {
            AlfaCore.AlfaRefArray result = new AlfaCore.AlfaRefArray();
            // get used archs
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("AffectedArch", "Object,Comments");
            sql.Where = "(AND Type = 'Input' Owner CONTAINS '" + aSourceRef + "')";
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return result;

            for (int i = 0; i < DS.Count; i++)
            {
                QuanoLix.AlfaReference r = DS.GetReference(i, "Object");
                string comment = DS.GetString(i, "Comments");

                AlfaCore.AlfaInstance inst = aCntx.CreateInstance("AffectedArch");
                inst.PutValue("Owner", aTargetRef);
                inst.PutValue("Object", r);
                inst.PutValue("Type", "Input");
                inst.PutValue("Comments", comment);
                result.Add(r);
            }
            return result;
        }

        /// <summary>
        /// Copies roles only when their RoleType is among the role types that RoleManager reports
        /// for the target; other roles are dropped without notice.
        /// </summary>
        public static void CopyRoles(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aSourceRef, QuanoLix.AlfaReference aTargetRef)
        {
            // get roles
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Role", "RoleType,Name,Description,Responsible");
            sql.Where = "Object CONTAINS '" + aSourceRef + "'";
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            // get role types for target
            AlfaCore.AlfaRefArray roleRefs = RoleManager.GetRoleTypesInfo(aCntx, aTargetRef).GetRowsReferences();
            for (int i = 0; i < DS.Count; i++)
            {
                QuanoLix.AlfaReference roleTypeRef = DS.GetReference(i, "RoleType");
                if (roleRefs.Contains(roleTypeRef))
                {
                    string name = DS.GetString(i, "Name");
                    string descr = DS.GetString(i, "Description");
                    QuanoLix.AlfaReference respRef = DS.GetReference(i, "Responsible");
                    AlfaCore.AlfaInstance inst = aCntx.CreateInstance("Role");
                    inst.PutValue("Object", aTargetRef);
                    inst.PutValue("RoleType", roleTypeRef);
                    inst.PutValue("Name", name);
                    inst.PutValue("Description", descr);
                    inst.PutValue("Responsible", respRef);
                }
            }
        }

        /// <summary>
        /// Adds each "Input" architecture link of the mitigation to the demand as a DemandArch,
        /// unless DemandManager already lists the element for that demand. archRefs grows as links
        /// are created, so a repeated element is added once.
        /// </summary>
        public static void UpdateDemandArchitecture(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aMitigationRef, QuanoLix.AlfaReference aDemandRef)
        {
            // get used archs
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("AffectedArch", "Object,Comments");
            sql.Where = "(AND Type = 'Input' Owner CONTAINS '" + aMitigationRef + "')";
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            AlfaCore.AlfaRefArray archRefs = DemandManager.GetArchitectureElements(aCntx, aDemandRef);
            for (int i = 0; i < DS.Count; i++)
            {
                QuanoLix.AlfaReference r = DS.GetReference(i, "Object");
                if (!archRefs.Contains(r))
                {
                    string comment = DS.GetString(i, "Comments");
                    AlfaCore.AlfaInstance inst = aCntx.CreateInstance("DemandArch");
                    inst.PutValue("Demand", aDemandRef);
                    inst.PutValue("Object", r);
                    inst.PutValue("Comments", comment);
                    archRefs.Add(r);
                }
            }
        }

        /// <summary>
        /// Returns true when some RiskObject's group uses a template whose class settings point at
        /// the given indicator lookup table.
        /// </summary>
        public static bool ExistsRiskObjectForIndiatorTable(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aTableRef)
        {
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskObject", "", "");
            sql.Join = "INNERJOIN RiskGroup ON RiskObject.Group = RiskGroup.REFSTR\r\n"
                + " INNERJOIN RiskManagementTemplate ON RiskGroup.RiskTemplate = RiskManagementTemplate.REFSTR\r\n"
                + " INNERJOIN RiskClassSetting ON RiskClassSetting.Template = RiskManagementTemplate.REFSTR\r\n"
                + " INNERJOIN IndicatorLookupTable ON RiskClassSetting.IndicatorTable = IndicatorLookupTable.REFSTR";
            sql.Where = "IndicatorLookupTable.REFSTR = " + aTableRef.ToSqlString();
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            return !AlfaCore.AlfaDataSet.IsNullOrEmpty(DS);
        }

        /// <summary>
        /// Copies the template fields, appends " Copy" to its Name and copies its public
        /// properties. It then duplicates the class settings onto the new template, copies each
        /// distinct indicator table once and points every new setting that used the old table at
        /// the copy. Example: two settings sharing table T end with one copy, "T Copy", referenced
        /// by both.
        /// </summary>
        public static void CopyRiskManagementTemplate(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaInstance aFromInst, AlfaCore.AlfaInstance aToInst)
        {
            aCntx.ModelSource.CopyInstance(aFromInst, aToInst, "Description,RiskPortfolio,DamageIndicatorType,ProbabilityIndicatorType");
            string nameCopy = aCntx.GetStrValue(aFromInst, "Name");
            nameCopy = nameCopy + " Copy";
            aToInst.PutValue("Name", nameCopy);
            aCntx.CopyInstancePublicProperties(aFromInst.Reference, aToInst.Reference);

            // class settings
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("RiskClassSetting", "ClassName,IndicatorTable,Description", "");
            sql.Where = "Template = " + aFromInst.Reference.ToSqlString();
            AlfaCore.AlfaDataSet DS = aCntx.GetDataSet(sql);
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(DS))
                return;

            // create class settings and collect indicator tables
            Dictionary<QuanoLix.AlfaReference, AlfaCore.AlfaInstArray> indTables = new Dictionary<QuanoLix.AlfaReference, AlfaCore.AlfaInstArray>();
            for (int i = 0; i < DS.Count; i++)
            {
                QuanoLix.AlfaReference tableRef = DS.GetReference(i, "IndicatorTable");
                string descr = DS.GetString(i, "Description");
                string className = DS.GetString(i, "ClassName");
                AlfaCore.AlfaInstance inst = aCntx.CreateInstance("RiskClassSetting");
                inst.PutValue("ClassName", className);
                inst.PutValue("Description", descr);
                inst.PutValue("Template", aToInst.Reference);

                // Settings without an indicator table are created without one and are not tracked.
                if (!tableRef.IsEmpty)
                {
                    AlfaCore.AlfaInstArray instArr;
                    if (!indTables.TryGetValue(tableRef, out instArr))
                    {
                        instArr = new AlfaCore.AlfaInstArray();
                        indTables.Add(tableRef, instArr);
                    }
                    instArr.Add(inst);
                }
            }

            AlfaCore.AlfaInstRefArray instRefArr = new AlfaCore.AlfaInstRefArray();
            foreach (QuanoLix.AlfaReference r in indTables.Keys)
                instRefArr.Add(new AlfaCore.AlfaInstRef(r));

            // With no tables to copy, the work ends after the settings are created.
            if (instRefArr.Count == 0)
                return;

            // get indicator tables
            aCntx.ModelSource.GetInstances(instRefArr);

            // copy indicator tables
            foreach (AlfaCore.AlfaInstRef ir in instRefArr)
            {
                // A table that fails to load is not copied, and its new settings stay without an
                // IndicatorTable, since that value is set only below.
                if (ir.Instance == null)
                    continue;

                AlfaCore.AlfaInstance inst = aCntx.CreateInstance("IndicatorLookupTable");
                aCntx.ModelSource.CopyInstance(ir.Instance, inst, "Description,Definition");
                string name = aCntx.GetStrValue(ir.Instance, "Name");
                name = name + " Copy";
                inst.PutValue("Name", name);
                AlfaCore.AlfaInstArray instArr;
                // The instance reference is cast back to AlfaReference so it can key the
                // dictionary that was filled with the original table references.
                if (indTables.TryGetValue((QuanoLix.AlfaReference)ir, out instArr))
                {
                    foreach (AlfaCore.AlfaInstance rcSetInst in instArr)
                        rcSetInst.PutValue("IndicatorTable", inst.Reference);
                }
            }
        }
    }
}
