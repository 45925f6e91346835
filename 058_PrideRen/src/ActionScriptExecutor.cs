/*
 * Runs a small statement script that edits objects held by a model source. Each statement is
 * normalised, its action name is read from before the opening bracket, and its arguments are
 * resolved to target references and a value. SET, ADDRELATIONS and REMOVERELATIONS take a target
 * path and a value, CLEAR takes a target path, and CREATE makes a new instance that later
 * statements reach through the NEW keyword. GetSourceRefs turns a target path into the instances
 * and property to change, GetValue turns the second argument into a literal, keyword value or path
 * value, and the four writer methods apply it. When no transaction is active, the whole script
 * runs inside one in-memory transaction that is started and ended here.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class ActionScriptExecutor
    {
        /// <summary>
        /// All reads, writes, relation changes and the transaction go through this model source.
        /// </summary>
        AlfaModelSource ms;
        /// <summary>
        /// Set by CREATE and read wherever a path or value starts with NEW. It is not reset when
        /// Execute starts, so in a later script NEW still points at the instance created by an
        /// earlier call until another CREATE runs; before any CREATE it is null.
        /// </summary>
        AlfaInstance newInst;

        public ActionScriptExecutor(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// aWizardBaseRef and aStepBaseRef are what the WIZARDBASE and BASE keywords resolve to in
        /// every statement. Statements run in order, so a CREATE must come before any statement
        /// that uses NEW, and an invalid statement throws and stops the rest of the script.
        /// </summary>
        public void Execute(string aScript, AlfaReference aWizardBaseRef, AlfaReference aStepBaseRef)
        {
            AlfaStrArray stmts = new AlfaStrArray();
            // An empty statement list returns before any transaction is started.
            stmts.Set(aScript);
            if (stmts.Count == 0)
                return;

            bool isLocalTransaction = false;
            // A transaction opened by the caller is reused and left for the caller to end; only a
            // transaction started here is ended in the finally block.
            if (ms.GetActiveTransaction() == null)
            {
                ms.StartInMemoryTransaction(true);
                isLocalTransaction = true;
            }
            // Stays false unless the loop finishes, so an exception from any statement reaches the
            // finally block with success false.
            bool success = false;
            try
            {
                for (int i = 0; i < stmts.Count; i++)
                {
                    string st = stmts[i].Trim();
                    // Entries that are blank after trimming are skipped.
                    if (st == "")
                        continue;

                    // strip the ':' and '@' prefixes of the keywords
                    st = st.Replace(":WIZARDBASE", "@WIZARDBASE");
                    st = st.Replace(":BASE", "@BASE");
                    st = st.Replace(":CURRENT_USER", "@CURRENT_USER");
                    st = st.Replace(":CURRENT_PROFILE", "@CURRENT_PROFILE");
                    st = st.Replace(":CURRENT_MANDATE", "@CURRENT_MANDATE");
                    st = st.Replace(":TODAY", "@TODAY");
                    st = st.Replace(":CURRENT_CULTURE", "@CURRENT_CULTURE");
                    // The colon forms were turned into at-sign forms above, so these lines strip
                    // the at sign from both spellings, leaving bare keywords such as BASE and
                    // TODAY that GetSourceRefs and GetValue compare against. The replacement is
                    // plain text anywhere in the statement, including inside quoted strings.
                    st = st.Replace("@WIZARDBASE", "WIZARDBASE");
                    st = st.Replace("@BASE", "BASE");
                    st = st.Replace("@CURRENT_USER", "CURRENT_USER");
                    st = st.Replace("@CURRENT_PROFILE", "CURRENT_PROFILE");
                    st = st.Replace("@CURRENT_MANDATE", "CURRENT_MANDATE");
                    st = st.Replace("@TODAY", "TODAY");
                    st = st.Replace("@CURRENT_CULTURE", "CURRENT_CULTURE");
                    // NEW is handled only with the at-sign prefix or bare; no colon form of it is
                    // rewritten.
                    st = st.Replace("@NEW", "NEW");

                    // The first opening bracket splits the action name from its arguments, so an
                    // action name cannot contain a bracket.
                    int leftBracet = st.IndexOf('(');
                    if (leftBracet == -1)
                    {
                        throw new PrideRenException(
                            String.Format(
                                Tr.Translate("Left bracket expected in extended statement {0}"),
                                st));
                    }
                    if (!st.EndsWith(");"))
                    {
                        throw new PrideRenException(
                            String.Format(
                                Tr.Translate("Invalid end for the statement {0}. Expected end is ');'"),
                                st));
                    }
                    // len is the index of the closing bracket, so argument text runs from
                    // leftBracet + 1 up to but not including len. A non-positive len returns from
                    // the whole method, not just this statement.
                    int len = st.Length - 2;
                    if (len <= 0)
                        return;

                    string action = st.Substring(0, leftBracet).Trim();
                    string actUC = action.ToUpperInvariant();
                    // Names match in any letter case; an action not listed here falls out of the
                    // switch and is ignored without an error.
                    switch (actUC)
                    {
                        case "SET":
                        case "ADDRELATIONS":
                        case "REMOVERELATIONS":
                            // Only the first comma splits the arguments, so the target cannot
                            // contain a comma while the value can. Example: for SET(BASE.Name,
                            // "x"); leftBracet is 3, comma is 13 and len is 18, giving arg1
                            // BASE.Name and arg2 "x".
                            int comma = st.IndexOf(',');
                            if (comma == -1)
                                throw new AlfaSolutionException(
                                    String.Format(
                                        Tr.Translate("Comma expected in statement {0}"),
                                        st));
                            string arg1 = st.Substring(leftBracet + 1, comma - leftBracet - 1).Trim();
                            string arg2 = st.Substring(comma + 1, len - comma - 1).Trim();
                            string target = "";
                            // arg1 - instance(s) + property name to set
                            AlfaRefArray refs = GetSourceRefs(action, arg1, aWizardBaseRef, aStepBaseRef, ref target);
                            // An unresolved target skips the statement without error, for example
                            // when the root instance is not found or a NEW path is used before any
                            // CREATE.
                            if (refs.Count == 0 || string.IsNullOrEmpty(target))
                                continue;
                            // arg2 - value to set
                            object val = GetValue(action, arg2, aWizardBaseRef, aStepBaseRef);
                            // The value is resolved once and applied to every target instance; a
                            // null value makes each of the three writers return without changes.
                            if (action.ToUpperInvariant().Equals("SET"))
                                SetValue(refs, target, val);
                            if (action.ToUpperInvariant().Equals("ADDRELATIONS"))
                                AddRelation(refs, target, val); 
                            if (action.ToUpperInvariant().Equals("REMOVERELATIONS"))
                                RemoveRelation(refs, target, val);
                            break;
                        case "CLEAR":
                            // CLEAR takes a single argument, the whole text between the brackets.
                            string currentArg = st.Substring(leftBracet + 1, len - leftBracet - 1).Trim();
                            string targetName = "";
                            // arg1 - instance(s) + property name to clear
                            AlfaRefArray refs1 = GetSourceRefs(action, currentArg, aWizardBaseRef, aStepBaseRef, ref targetName);
                            if (refs1.Count == 0 || string.IsNullOrEmpty(targetName))
                                continue;
                            ClearValue(refs1, targetName);
                            break;
                        case "CREATE":
                            string classArg = st.Substring(leftBracet + 1, len - leftBracet - 1).Trim();
                            // The new instance replaces any earlier one in newInst, so NEW refers
                            // to the most recent CREATE.
                            newInst = ms.Context.CreateInstance(classArg);
                            if (newInst == null)
                                throw new AlfaSolutionException(
                                    String.Format(
                                        Tr.Translate("Cannot create new object of class {0}"),
                                        classArg));
                            break;
                    }
                }
                success = true;
            }
            finally
            {
                // Ends only the transaction started in this call, passing whether all statements
                // completed.
                if (isLocalTransaction)
                    ms.EndInMemoryTransaction(success, false);
            }
        }

        /// <summary>
        /// Splits a target path on dots: the first segment is the root keyword, the last is the
        /// property name returned through aPropName, and any segments between them form a path
        /// evaluated from the root instance. Example: BASE.Order.Lines.Status gives property Status
        /// and returns the references held by Order.Lines on the BASE instance, while
        /// WIZARDBASE.Title gives property Title and returns just aWizardBaseRef.
        /// </summary>
        private AlfaRefArray GetSourceRefs(string aCommand, string anExpr, AlfaReference aWizardBaseRef, AlfaReference aBaseRef, ref string aPropName)
        {
            // Keywords arrive here without their prefix because Execute has already stripped it.
            if (!anExpr.StartsWith("BASE")
                && !anExpr.StartsWith("WIZARDBASE")
                && !anExpr.StartsWith("NEW"))
                throw new PrideRenException(
                    String.Format(Tr.Translate("First argument must be @BASE or @WIZARDBASE in statement {0}"),
                        aCommand));
            
            AlfaStrArray args = new AlfaStrArray(anExpr, '.');
            string root = args[0];
            args.RemoveAt(0);
            // A bare root such as BASE has no property name and is rejected.
            if (args.Count < 1)
                throw new PrideRenException(
                    String.Format(Tr.Translate("Invalid argument {0} in statement {1}."),
                        anExpr, aCommand));
            aPropName = args[args.Count - 1];
            args.RemoveAt(args.Count - 1);
            // Middle segments mean the targets are reached through a reference property of the
            // root instance.
            if (args.Count > 0)
            {
                AlfaInstance curInst = null;
                if (root.Equals("NEW"))
                    curInst = newInst;
                else if (root.Equals("WIZARDBASE"))
                    curInst = ms.GetInstance(aWizardBaseRef);
                else
                    curInst = ms.GetInstance(aBaseRef);
                // A missing root instance yields an empty list, which makes Execute skip the
                // statement.
                if (curInst == null)
                    return new AlfaRefArray();

                AlfaValue val = ms.GetValue(curInst, args.ToString("."));
                // The path must end on a reference or reference array; any other value type
                // throws.
                if (!val.IsRefValue())
                    throw new PrideRenException(
                        String.Format(Tr.Translate("Expression '{0}' must return reference or reference array."),
                            anExpr));
                return val.GetReferences();
            }
            // With no middle segments the root reference itself is the only target; for NEW that
            // needs a prior CREATE, otherwise the list is empty.
            if (anExpr.StartsWith("NEW"))
                return newInst != null ? new AlfaRefArray(newInst.Reference) : new AlfaRefArray();
            if (anExpr.StartsWith("WIZARDBASE"))
                return new AlfaRefArray(aWizardBaseRef);
            return new AlfaRefArray(aBaseRef);
        }

        /// <summary>
        /// Resolves the value argument in this order: empty text gives null, a double-quoted string
        /// gives its text, a bare keyword gives the matching reference or value, and a dotted path
        /// gives the model value found from a root instance. The result may be a string, DateTime,
        /// reference or AlfaValue, and each writer method decides how to use each type.
        /// </summary>
        private object GetValue(string aCommand, string anExpr, AlfaReference aWizardBaseRef, AlfaReference aBaseRef)
        {
            anExpr = anExpr.Trim();
            if (string.IsNullOrEmpty(anExpr))
                return null;
            if (anExpr.StartsWith("\"") && anExpr.EndsWith("\""))
                return anExpr.Replace("\"", "");
            if (anExpr.Equals("CURRENT_USER"))
                return ms.User.Reference;
            if (anExpr.Equals("CURRENT_PROFILE"))
                return ms.Context.GetCurrentUserProfile();
            if (anExpr.Equals("CURRENT_MANDATE"))
                return ms.User.CurrentMandate;
            // TODAY is the current local date with its time part at midnight.
            if (anExpr.Equals("TODAY"))
                return DateTime.Today;
            if (anExpr.Equals("WIZARDBASE"))
                return aWizardBaseRef;
            if (anExpr.Equals("BASE"))
                return aBaseRef;
            if (anExpr.Equals("NEW"))
                return newInst.Reference;

            // Anything else must be a dotted path; an unquoted single word or number gives null,
            // so SET(BASE.Count, 5); changes nothing.
            AlfaStrArray args = new AlfaStrArray(anExpr, '.');
            if (args.Count <= 1)
                return null;
            anExpr = args[0];
            args.RemoveAt(0);
            AlfaInstance curInst = null;
            // Only these four roots can start a value path; NEW, TODAY or any other root gives
            // null. Example: 3.5 splits into 3 and 5, root 3 matches no case and the result is
            // null.
            switch (anExpr)
            {
                case "WIZARDBASE":
                    curInst = ms.GetActualInstance(aWizardBaseRef);
                    break;
                case "BASE":
                    curInst = ms.GetActualInstance(aBaseRef);
                    break;
                case "CURRENT_USER":
                    curInst = ms.GetActualInstance(ms.User.Reference);
                    break;
                case "CURRENT_PROFILE":
                    curInst = ms.GetActualInstance(ms.Context.GetCurrentUserProfile());
                    break;
            }
            if (curInst == null)
                return null;
            // Returns the model value at the remaining path, such as Name for BASE.Name.
            return ms.GetValue(curInst, args.ToString("."));
        }

        /// <summary>
        /// Clears the named property on every target that can be loaded for update; values that are
        /// already null or empty are left alone.
        /// </summary>
        private void ClearValue(AlfaRefArray refs, string aPropName)
        {
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaInstance inst = ms.GetInstanceForUpdate(refs[i]);
                if (inst != null)
                {
                    AlfaValue val = inst.GetValue(aPropName);
                    if (!AlfaValue.IsNullOrEmpty(val))
                    {
                        // Reference arrays are emptied one relation at a time through the model
                        // source rather than by clearing the value object; every other type,
                        // including a single reference, is cleared in place.
                        if (val.Type == AlfaValueType.ReferenceArray)
                        {
                            AlfaRefArray targetRefs = val.GetReferences();
                            for (int j = 0; j < targetRefs.Count; j++)
                                ms.RemoveRelation(inst.Reference, aPropName, targetRefs[j]);
                        }
                        else
                            val.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the property value on every target that can be loaded for update; targets for
        /// which the property returns no value object are skipped.
        /// </summary>
        private void SetValue(AlfaRefArray refs, string aPropName, object aVal)
        {
            if (aVal == null)
                return;
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaInstance inst = ms.GetInstanceForUpdate(refs[i]);
                if (inst != null)
                {
                    AlfaValue val = inst.GetValue(aPropName);
                    if (val != null)
                    {
                        if (val.Type == AlfaValueType.ReferenceArray)
                        {
                            // A path value from GetValue arrives wrapped in an AlfaValue, so its
                            // datum is taken out before the type checks below.
                            if (aVal is AlfaValue && ((AlfaValue)aVal).Defined())
                                aVal = ((AlfaValue)aVal).Datum;
                            // remove all
                            AlfaRefArray refVals = val.GetReferences();
                            // Every current relation is removed first, so the array ends holding
                            // only the new value; a value that is neither a reference nor a
                            // reference array leaves the array empty.
                            for (int j = 0; j < refVals.Count; j++)
                                ms.RemoveRelation(inst.Reference, aPropName, refVals[j]);
                            // add new values
                            if (aVal is AlfaReference)
                                ms.AddRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                            // add new values
                            if (aVal is AlfaRefArray)
                            {
                                AlfaRefArray aRefs = (AlfaRefArray)aVal;
                                for (int j = 0; j < aRefs.Count; j++)
                                    ms.AddRelation(inst.Reference, aPropName, aRefs[j]);
                            }
                        }
                        else if (val.Type == AlfaValueType.Reference)
                        {
                            // A single-reference property is set by adding a relation to the new
                            // target; values of other types are ignored for it.
                            if (aVal is AlfaValue && ((AlfaValue)aVal).Defined())
                                aVal = ((AlfaValue)aVal).Datum;
                            if (aVal is AlfaReference)
                                ms.AddRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                        }
                        else
                            val.Set(aVal);
                    }
                }
            }
        }

        /// <summary>
        /// Adds relations without removing existing ones. A reference array gains the given
        /// reference or every reference in the given array; a single-reference property is filled
        /// only while it is still undefined, so an existing target is kept. Values of any other
        /// type are ignored.
        /// </summary>
        private void AddRelation(AlfaRefArray refs, string aPropName, object aVal)
        {
            if (aVal == null)
                return;
            // The value is unwrapped once before the loop because it is the same for every target.
            if (aVal is AlfaValue && ((AlfaValue)aVal).Defined())
                aVal = ((AlfaValue)aVal).Datum;
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaInstance inst = ms.GetInstanceForUpdate(refs[i]);
                if (inst != null)
                {
                    AlfaValue val = inst.GetValue(aPropName);
                    if (val != null)
                    {
                        if (val.Type == AlfaValueType.ReferenceArray)
                        {
                            // add new values
                            if (aVal is AlfaReference)
                                ms.AddRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                            // add new values
                            if (aVal is AlfaRefArray)
                            {
                                AlfaRefArray aRefs = (AlfaRefArray)aVal;
                                for (int j = 0; j < aRefs.Count; j++)
                                    ms.AddRelation(inst.Reference, aPropName, aRefs[j]);
                            }
                        }
                        else if (val.Type == AlfaValueType.Reference && aVal is AlfaReference && !val.Defined())
                        {
                            ms.AddRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only relations that are currently present: array entries are checked with
        /// Contains and a single reference must equal the given value, so absent targets cause no
        /// call to ms.RemoveRelation.
        /// </summary>
        private void RemoveRelation(AlfaRefArray refs, string aPropName, object aVal)
        {
            if (aVal == null)
                return;
            if (aVal is AlfaValue && ((AlfaValue)aVal).Defined())
                aVal = ((AlfaValue)aVal).Datum;
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaInstance inst = ms.GetInstanceForUpdate(refs[i]);
                if (inst != null)
                {
                    AlfaValue val = inst.GetValue(aPropName);
                    if (val != null)
                    {
                        if (val.Type == AlfaValueType.ReferenceArray)
                        {
                            AlfaRefArray refVals = val.GetReferences();
                            // remove existing values
                            if (aVal is AlfaReference && refVals.Contains((AlfaReference)aVal))
                                ms.RemoveRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                            if (aVal is AlfaRefArray)
                            {
                                AlfaRefArray aRefs = (AlfaRefArray)aVal;
                                for (int j = 0; j < aRefs.Count; j++)
                                {
                                    if (refVals.Contains(aRefs[j]))
                                        ms.RemoveRelation(inst.Reference, aPropName, aRefs[j]);
                                }
                            }
                        }
                        else if (val.Type == AlfaValueType.Reference && val.Defined())
                        {
                            // The cast to AlfaRefValue relies on the Reference type checked above
                            // and gives the current target directly.
                            AlfaReference refVal = ((AlfaRefValue)val).Datum;
                            // remove existing value
                            if (aVal is AlfaReference && refVal.Equals((AlfaReference)aVal))
                                ms.RemoveRelation(inst.Reference, aPropName, (AlfaReference)aVal);
                            if (aVal is AlfaRefArray)
                            {
                                AlfaRefArray aRefs = (AlfaRefArray)aVal;
                                for (int j = 0; j < aRefs.Count; j++)
                                {
                                    if (refVal.Equals(aRefs[j]))
                                        ms.RemoveRelation(inst.Reference, aPropName, aRefs[j]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
