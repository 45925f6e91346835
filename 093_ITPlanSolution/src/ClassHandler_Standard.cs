using System;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Default class handler. It builds the runtime editor, enables every operation and, in
    /// StartClassOperation, adds or clears the relations named by the operation's RelationClass and
    /// RelationProp. Subclasses call the base method to keep this.
    /// </summary>
    public class ClassHandler_Standard : AlfaExecutable, IClassHandler
    {
        //? base.Cntx 代表 AlfaContext，是執行時的 CIM 資料存取物件

        public virtual string AssemblyName
        {
            get { return "PrideRen"; }
        }

        public virtual string AssemblyClass
        {
            get { return "PrideRen.RuntimeEditorHandler"; }
        }

        /// <summary>
        /// 產生執行時元件的視景定義。
        /// </summary>
        /// <param name="clsOper">類別 Operation 物件。</param>
        /// <param name="anInst">實例物件。</param>
        /// <returns>執行時元件視景定義。</returns>
        public virtual AlfaViewDef GenerateRuntimeEditor(ClassOperation clsOper, AlfaInstance anInst)
        {
            return RuntimeObjectCreationViewHelper.CreateRuntimeViewDef(
                Cntx, this, anInst, false);
        }

        /// <summary>
        /// 檢查 Class Operation 是否可被啟動。
        /// </summary>
        /// <param name="clsOper">Class Operation 物件。</param>
        /// <param name="aClass">類別。</param>
        /// <returns>回傳 true 表示可以被啟動</returns>
        public virtual bool IsClassOperationEnabled(ClassOperation clsOper, AlfaClass aClass)
        {
            return true;
        }

        /// <summary>
        /// 檢查 Class Operation 是否可被啟動。
        /// </summary>
        /// <param name="clsOper">Class Operation 物件。</param>
        /// <param name="aClass">類別 aClass 不為 null，當物件參考為空的時候，也可使用此實作</param>
        /// <returns>Sample: return (AlfaViewType.Runtime, Cntx.ModelSource.GetThirdKey(aClass.Name, "_Create")), or (AlfaViewType.TextMessage, "Hello!") </returns>
        public virtual (QuanoLix.AlfaViewType viewType, string viewName) GetClassOperationView(ClassOperation clsOper, AlfaClass aClass)
        {
            return (AlfaViewType.ScriptRuntime, string.Empty);
        }

        public virtual string GetDefaultStereotype(ClassOperation clsOper, AlfaClass aClass)
        {
            return string.Empty;
        }

        /// <summary>
        /// 啟動類別操作按鈕 <see cref="QuanoLix.ClassOperButtonInfo"/>。
        /// </summary>
        /// <param name="startInfo">內含啟動類別按鈕所需之欄位。</param>
        public virtual void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            ClassOperation aClassOperation = startInfo.Operation;
            AlfaInstance anInst = startInfo.Instance;
            AlfaRefArray relations = startInfo.Sources;
            AlfaRefArray selection = startInfo.Selection; //the selected row, empty if none    

            // Without a RelationClass no relation work is done.
            if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aClassOperation.RelationClass))
                return;

            // Clear: a selected row of the relation class drops the relation it holds through
            // RelationProp. Any other row, when a base exists in ifExists mode, is removed from
            // the base's RelationProp instead.
            if (aClassOperation.Type == ButtonOperation.ObjectClear)
            {
                foreach (AlfaReference auxRef in selection)
                {
                    if (aClassOperation.RelationClass == Cntx.GetClassName(auxRef.ClassId))
                    {
                        AlfaReference relatedRef = Cntx.GetRefValue(auxRef, aClassOperation.RelationProp);
                        if (relatedRef != null && !AlfaReference.IsNullOrEmpty(relatedRef))
                        {
                            Cntx.RemoveRelation(auxRef, aClassOperation.RelationProp, relatedRef);
                            // A row already cleared through its own property is not also removed
                            // from the base.
                            continue;
                        }
                    }

                    if (startInfo.Base.IsEmpty == false && aClassOperation.ObjectBasedMode == ClassOperObjectBasedModes.ifExists)
                    {
                        Cntx.RemoveRelation(startInfo.Base, aClassOperation.RelationProp, auxRef);
                    }
                }
            }
            else
            {
                #region Create Relations

                //If there are not selected related objects, relate with all sources
                if (anInst != null && AlfaRefArray.IsNullOrEmpty(relations) == false)
                {
                    foreach (AlfaReference anInstRef in relations)
                    {
                        // The relation is stored on whichever side belongs to RelationClass.
                        if (aClassOperation.RelationClass == anInst.Class.Name)
                        {
                            Cntx.AddRelation(anInst.Reference, aClassOperation.RelationProp, anInstRef);
                        }
                        else
                        {
                            Cntx.AddRelation(anInstRef, aClassOperation.RelationProp, anInst.Reference);
                        }
                    }
                }
                else if (selection != null && AlfaRefArray.IsNullOrEmpty(relations) == false && selection.Count > 0)
                {
                    //There are selected aClassOperation.RelationClass, relate those with sources
                    foreach (AlfaReference auxRef in selection)
                    {
                        foreach (AlfaReference anInstRef in relations)
                        {
                            if (aClassOperation.RelationClass == Cntx.GetClassName(auxRef.ClassId))
                            {
                                Cntx.AddRelation(auxRef, aClassOperation.RelationProp, anInstRef);
                            }
                            else
                            {
                                Cntx.AddRelation(anInstRef, aClassOperation.RelationProp, auxRef);
                            }
                        }
                    }
                }
                else if (startInfo.Base.IsEmpty == false && aClassOperation.ObjectBasedMode == ClassOperObjectBasedModes.ifExists)
                {
                    string sourceClass = AlfaClass.ParseClassName(aClassOperation.SourceClass).ClassName;
                    string targetClass = AlfaClass.ParseClassName(aClassOperation.TargetClass).ClassName;
                    var selectedClass = string.IsNullOrWhiteSpace(sourceClass) ? targetClass : sourceClass;
                    if (anInst != null && selectedClass == Cntx.GetClassName(startInfo.Base))
                    {
                        Cntx.AddRelation(anInst.Reference, aClassOperation.RelationProp, startInfo.Base);
                    }
                }

                #endregion
            }

        }

        /// <summary>
        /// Runs after the class operation has ran.
        /// </summary>
        /// <param name="endInfo">The info to aid in interacting with the executed context.</param>
        public virtual void EndClassOperation(ClassOperationEndInfo endInfo)
        {
            //this implementation has to be here in the base class
            //because the other actual has inheritance issues
            Cntx.ModelSource.DataActionManager.ExecuteDataActionRules(endInfo.Class, endInfo.Operation, endInfo.Instance.Reference);
        }

        /// <summary>
        /// 評估該類別操作按鈕是否需要以確認訊息窗來取得使用者確認。
        /// </summary>
        /// <param name="startInfo">使用者所選定的物件實例。</param>
        /// <returns>若需以確認訊息窗來取得使用者確認，則回傳真值以及確認訊息。若不需確認，則回傳 false 及空字串 (string.Empty)，可用於操作初始情境：如驗證物件。</returns>
        public virtual (bool withConfirm, string messageText) EvaluateClassOperationConfirmMessage(ClassOperationStartInfo startInfo)
        {
            return (false, string.Empty);
        }
    }
}
