/*
 * Draws an object's lifecycle phases and its start-to-end span as items of a Gantt row, and moves
 * an object's start and end dates by an offset in years, months and days. A shift starts with
 * PrepareShiftOperation, which puts the objects the user may edit into a temporary "CntxShiftTime"
 * instance and points the action at the "ShiftTime_Editor" view. ShiftObjectInTime then writes the
 * new dates with a SQL update. It next asks GetTimeShiftInfo which classes depend on the object's
 * class through which properties, finds the dependent rows and shifts each of them recursively by
 * the same offset. The class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    public class ObjectLifeCycleManagerHelper
    {
        /// <summary>
        /// Adds one item for each recorded phase of aSemRef, then one rectangle from aStart to
        /// anEnd, so phases come before the span in aGanttRow.Items. lcHash is keyed by reference
        /// and holds an ObjectPhaseArray. A missing key gives null and an empty array gives
        /// nothing, and in both cases no phase items are added. If bShowPhaseLifeCycle is false,
        /// phases are skipped and only the span can be drawn.
        /// </summary>
        public static void FillGanttRow(IAlfaContext aCntx, AlfaGanttDiagramRow aGanttRow, AlfaReference aSemRef, DateTime aStart, DateTime anEnd,
            Hashtable lcHash, bool bShowPhaseLifeCycle=true)
        {
            if(bShowPhaseLifeCycle)
            {
                // The lifecycle definition is fetched once for the object's class, outside the
                // loop, because all its phases share it; it supplies only the phase colors.
                string lcClassName = aCntx.GetClassName(aSemRef);
                ObjectLifeCycle lc = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, lcClassName);

                ObjectPhaseArray olcHash = (ObjectPhaseArray)lcHash[aSemRef];
                if(olcHash != null && olcHash.Count > 0)
                {
                    for(int i = 0; i < olcHash.Count; i++)
                    {
                        ObjectPhase phase = olcHash[i];
                        // Each phase item is labelled with the translated name, linked to the
                        // phase's own reference, and runs from phase.Start to phase.End.
                        AlfaRefImage ri = new AlfaRefImage(phase.Reference, phase.NameTr);
                        AlfaGanttItem anItem = new AlfaGanttItem(aCntx.ModelSource.GuiScheme, ri, phase.Start, phase.End);
                        // Colors are matched on the untranslated phase.Name. If the class has no
                        // lifecycle, or the name isn't defined in it, the item keeps the color the
                        // AlfaGanttItem constructor gave it.
                        if(lc != null)
                        {
                            ObjectPhase phDef = lc.GetObjectStatusDef(phase.Name);
                            if(phDef != null)
                                anItem.Color = phDef.Color;
                        }
                        aGanttRow.Items.Add(anItem);
                    }
                }
            }
            // DateTime.MinValue marks an unset date. The span is drawn only when both ends are
            // set, so an object missing either date shows only its phases.
            if(aStart != DateTime.MinValue && anEnd != DateTime.MinValue)
            {
                AlfaGanttItem anItem = new AlfaGanttItem(aCntx.ModelSource.GuiScheme, aStart, anEnd);
                anItem.ItemType = AlfaGanttItemType.Rectangle;
                anItem.SetDefaultTimeLineColor(aCntx, aSemRef);
                aGanttRow.Items.Add(anItem);
            }
        }
        
        /// <summary>
        /// Convenience overload that always filters by edit rights.
        /// </summary>
        public static void PrepareShiftOperation(IAlfaContext aCntx, AlfaRefArray refs, AlfaActionInfo anInfo)
        {
            PrepareShiftOperation(aCntx, refs, anInfo, true);
        }
        /// <summary>
        /// Fills anInfo and saves nothing. It throws if the model has no CntxShiftTime class. With
        /// bCheckRights, references the user can't edit are dropped without notice, and it throws
        /// only if none remain. For example, with five selected and two editable, the instance gets
        /// those two. Without the check, refs itself is stored.
        /// </summary>
        public static void PrepareShiftOperation(IAlfaContext aCntx, AlfaRefArray refs, AlfaActionInfo anInfo, bool bCheckRights)
        {
            AlfaClass aClass = aCntx.ModelSource.FindClassByName("CntxShiftTime");
            if(aClass == null)
                throw new AlfaSolutionException(SolTr.Translate("Class <CntxShiftTime> does not exist"));

            AlfaRefArray objects = refs;
            if(bCheckRights == true)
            {
                AlfaRefArray newList = new AlfaRefArray();
                for(int i=0; i < refs.Count; i++)
                {
                    AlfaReference reference = refs[i];
                    if(aCntx.RightsManager.HasEditRights(reference))
                        newList.Add(reference);
                }
                if(newList.Count == 0)
                    throw new AlfaSolutionException(Tr.Translate("You do not have the required access permissions to edit the selected objects."));
                objects = newList;
            }

            // The temporary instance's "Objects" property is how the selected list reaches the
            // editor view.
            AlfaInstance anInstance = aCntx.ModelSource.CreateTmpInstance(aClass);
            anInstance.PutValue("Objects", objects);

            anInfo.NextOperation = ButtonOperation.None;
            anInfo.View = "ShiftTime_Editor";
            anInfo.Instance = anInstance;
        }
        /// <summary>
        /// Returns without writing anything when either date is unset or the class id is unknown.
        /// An offset of int.MinValue means unset and counts as 0. Each recursive call repeats the
        /// whole process for the dependent, including its own dependents. So chains such as
        /// Application, then LocalComponent, then Service are all shifted.
        /// </summary>
        public static void ShiftObjectInTime(IAlfaContext aCntx, AlfaReference anObjRef, DateTime aStart, DateTime anEnd,
            int iYears, int iMonths, int iDays)
        {
            if(aStart == DateTime.MinValue || anEnd == DateTime.MinValue)
                return;

            if(iYears == int.MinValue)    iYears = 0;
            if(iMonths == int.MinValue)   iMonths = 0;
            if(iDays == int.MinValue)     iDays = 0;

            AlfaClass aClass = aCntx.ModelSource.FindClassById(anObjRef.ClassId);
            if(aClass == null)
                return;

            try
            {
                // The order years, months, days matters because AddMonths clamps to the month's
                // last day. Take January 30 of a non-leap year with 1 month and 1 day: AddMonths
                // gives February 28 and AddDays gives March 1. Adding days first would give
                // January 31, then February 28.
                aStart = aStart.AddYears(iYears);
                aStart = aStart.AddMonths(iMonths);
                aStart = aStart.AddDays(iDays);
            }
            catch(Exception)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("The resulting date is less than {0} or more than {1} ({2})"),
                    DateTime.MinValue.ToShortDateString(), DateTime.MaxValue.ToShortDateString(), Tr.TranslateMM("Start Date")));
            }
            try
            {
                anEnd = anEnd.AddYears(iYears);
                anEnd = anEnd.AddMonths(iMonths);
                anEnd = anEnd.AddDays(iDays);
            }
            catch(Exception)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("The resulting date is less than {0} or more than {1} ({2})"),
                    DateTime.MinValue.ToShortDateString(), DateTime.MaxValue.ToShortDateString(), Tr.TranslateMM("End Date")));
            }

            // Writes both columns on anObjRef's row in its class, with each date formatted by
            // GetDateSql for the model's database driver.
            AlfaObjectUpdateSql updSql = new AlfaObjectUpdateSql(aClass.Name, anObjRef);
            updSql.Update = "StartDate = " + AlfaSql.GetDateSql(aStart, aCntx.ModelSource.DatabaseDriver) +
                ", EndDate = " + AlfaSql.GetDateSql(anEnd, aCntx.ModelSource.DatabaseDriver);

            aCntx.ModelSource.ExecuteCommandSql(updSql);

            // Classes with no entry in GetTimeShiftInfo get an empty list, so the work stops here.
            IntegrityInfoArray refNames = GetTimeShiftInfo(aClass.Name);
            if(refNames.Count == 0)
                return;

            for(int k = 0; k < refNames.Count; k++)
            {
                IntegrityInfo info = refNames[k];

                // aClass is reused for the dependent class, since the shifted object's class is no
                // longer needed after the update. Dependent classes missing from the model are
                // skipped.
                aClass = aCntx.ModelSource.FindClassByName(info.ClassName);
                if(aClass == null)
                    continue;

                // One "Contains" condition is appended for each listed property that exists and is
                // a reference array. Missing properties and other types add nothing. j counts the
                // conditions, so zero means the class can't refer to this object and is skipped.
                AlfaSql ssql = new AlfaSql(info.ClassName, "StartDate,EndDate");
                int j = 0;

                for(int i = 0; i < info.PropNames.Count; i++)
                {
                    string name = info.PropNames[i];
                    AlfaProperty prop = aClass.GetProperty(name);
                    if(prop != null && prop.Type == AlfaValueType.ReferenceArray)
                    {
                        ssql.Where += " " + name + " Contains '" + anObjRef + "' ";
                        j++;
                    }
                }
                if(j == 0)
                    continue;
                
                // Two conditions, such as FromOwner and ToOwner, become "(OR cond1 cond2)", so a
                // row matches when the object is in either property. A single condition is left
                // unwrapped.
                if(j > 1)
                    ssql.Where = "(OR " + ssql.Where + ")";

                AlfaDataSet aSet = aCntx.GetDataSet(ssql);
                for(int i = 0; i < aSet.Count; i++)
                {
                    aStart = aSet.GetDate(i, "StartDate");
                    anEnd = aSet.GetDate(i, "EndDate");
                    // A dependent with an unset date is skipped here. The recursive call would
                    // return on it anyway.
                    if(aStart == DateTime.MinValue || anEnd == DateTime.MinValue)
                        continue;

                    // The original offsets, already normalized to 0 where unset, are passed on.
                    // Each dependent moves from its own dates by the same amount as the object.
                    ShiftObjectInTime(aCntx, aSet[i].Reference, aStart, anEnd, iYears, iMonths, iDays);
                }
            }
        }
	    
        /// <summary>
        /// A fixed table of the classes that follow a given class when it is shifted, and the
        /// reference-array properties in them that point back to it. Solution-prefixed classes map
        /// to Solution-prefixed dependents, except that TimeStatus is shared. Any class name not
        /// listed returns an empty array. Each call builds new objects, so callers may change the
        /// result.
        /// </summary>
        public static IntegrityInfoArray GetTimeShiftInfo(string aClassName)
        {
            IntegrityInfoArray infoArray = new IntegrityInfoArray();
            IntegrityInfo info = null;
            switch(aClassName)
            {
                case "Application":
                    info = new IntegrityInfo();
                    info.ClassName = "InformationFlow";
                    // Both flow properties are listed so that a flow is found whether the object
                    // sits in FromOwner or ToOwner; ShiftObjectInTime joins them with OR.
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "BusinessSupport";
                    info.PropNames.Set(new AlfaStrArray("Object"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "LocalComponent";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "SolutionApplication":
                    info = new IntegrityInfo();
                    info.ClassName = "SolutionInformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "SolutionBusinessSupport";
                    info.PropNames.Set(new AlfaStrArray("Object"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "SolutionLocalComponent";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "Peripheral":
                    info = new IntegrityInfo();
                    info.ClassName = "InformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "BusinessSupport":
                case "TacticalBusinessSupport":
                case "SolutionBusinessSupport":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "Component":
                    info = new IntegrityInfo();
                    info.ClassName = "InformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "LocalComponent";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "SolutionComponent":
                    info = new IntegrityInfo();
                    info.ClassName = "SolutionInformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "SolutionLocalComponent";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "SolutionDevice":
                case "SolutionPeripheral":
                    info = new IntegrityInfo();
                    info.ClassName = "SolutionInformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "ICTObject":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                case "SolutionStandardPlatform":
                case "StandardPlatform":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;
                    
                case "Technology":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;

                // Service appears only here. Because Application and Component list
                // LocalComponent, shifting either one reaches Services through two levels of
                // recursion.
                case "LocalComponent":
                    info = new IntegrityInfo();
                    info.ClassName = "Service";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;
                    
                case "Device":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);

                    info = new IntegrityInfo();
                    info.ClassName = "InformationFlow";
                    info.PropNames.Set(new AlfaStrArray("FromOwner,ToOwner"));
                    infoArray.Add(info);
                    break;
                    
                case "Stack":
                    info = new IntegrityInfo();
                    info.ClassName = "TimeStatus";
                    info.PropNames.Set(new AlfaStrArray("Owner"));
                    infoArray.Add(info);
                    break;
            }

            return infoArray;
        }

        /// <summary>
        /// Draws the same span rectangle as FillGanttRow, but with the caller's back color, no
        /// phases and no reference. Nothing is added unless both dates are set.
        /// </summary>
        public static void FillGanttDefaultRow(IAlfaContext aCntx, AlfaGanttDiagramRow aGanttRow, DateTime aStart, DateTime anEnd, Color backColor)
        {
            if(aStart != DateTime.MinValue && anEnd != DateTime.MinValue)
            {
                AlfaGanttItem anItem = new AlfaGanttItem(aCntx.ModelSource.GuiScheme, aStart, anEnd);
                anItem.ItemType = AlfaGanttItemType.Rectangle;
                anItem.BackColor = backColor;
                aGanttRow.Items.Add(anItem);
            }
        }

    }
}
