/*
 * Declares the contracts the core works through. They cover instance and class-entry shapes and
 * design-info holders. They also include the wide IAlfaContext facade for class lookup, typed
 * value reads and writes, data sets, relations, transactions and locks, and handlers for cursors,
 * scripts, class operations and assistants. Most value methods come in pairs, one taking an
 * AlfaReference and one taking an IAlfaInstance, so a caller holding either can read or write the
 * same property by name. Class handlers receive their context through SetContext and return tuples
 * for the view choice and the confirmation text.
 */
namespace AlfaCore
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Diagnostics.CodeAnalysis;

    using AlfaCore.ModelSource.ModelSourceServices;

    using QuanoLix;

    //
    // IAlfaInstance interface
    //

    public partial interface IAlfaInstance
    {
        /// <summary>
        /// IAlfaInstance is partial, so other declarations can add members that implementers must
        /// also supply. Reference, ClassName and IsTemp are read-only here.
        /// </summary>
        AlfaReference Reference { get; }
        string ClassName { get; }
        bool IsTemp { get; }
    }

    //
    // IAlfaClassEntry interface
    //

    public interface IAlfaClassEntry
    {
        string ClassName { get; set; }
        string ParamName { get; set; }
        string ImageProps { get; set; }
        string ShowProps { get; set; }
        string ExportProps { get; set; }
        string SortProps { get; set; }
    }

    public interface IDesignInfoObject
    {
        /// <summary>
        /// Both the reference and the design info have setters, so a holder can be given new values
        /// after it is created.
        /// </summary>
        AlfaReference Reference { get; set; }
        ObjectDesignInfo DesignInfo { get; set; }
    }

    //
    // IAlfaContext interface
    //

    public interface IAlfaContext : IClassTraitsService, IClassInstanceValuesService, IAlfaDataSetFactory
    {
        /// <summary>
        /// The managers and ModelSource are get-only, while callers can replace LogWriter.
        /// </summary>
        AlfaRightsManager RightsManager { get; }
        AlfaReleaseStatusManager ReleaseStatusManager { get; }
        AlfaCustomUnitManager CustomUnitManager { get; }
        IAlfaLogWriter LogWriter { get; set; }

        AlfaModelSource ModelSource { get; }

        /// <summary>
        /// The second overload adds an int stereotype index to the reference.
        /// </summary>
        string GetClassAndStereotypeName(AlfaReference aRef);
        string GetClassAndStereotypeName(AlfaReference aRef, int iStereotype);

        /// <summary>
        /// Each GetClassSettings overload is marked MaybeNull, so callers must test the result for
        /// null before using it.
        /// </summary>
        [return: MaybeNull]
        AlfaClassSettings GetClassSettings(string aClassName);
        [return: MaybeNull]
        AlfaClassSettings GetClassSettings(AlfaReference aRef);
        [return: MaybeNull]
        AlfaClassSettings GetClassSettings(AlfaReference aRef, string aStereotype);

        string GetClassIcon(string aClassName);
        string GetClassIcon(AlfaReference aRef);
        string GetClassIcon(AlfaReference aRef, string aStereotype);

        /// <summary>
        /// IsA takes either a reference or a concrete AlfaInstance, not IAlfaInstance as the value
        /// accessors below do.
        /// </summary>
        bool IsA(AlfaReference aRef, string aClassName);
        bool IsA(AlfaInstance anInst, string aClassName);

        AlfaInstArray GetAllInstances(string aClassName);

        AlfaDataSet ExecuteQuery(AlfaSql anSql);

        AlfaDataSet GetRelationsDataSet(AlfaRefArray refs, string props);
        AlfaDataSet GetRelationsDataSet(AlfaReference aRef, string props);

        void FillDataSet(AlfaDataSet ds, AlfaRefArray refs);

        AlfaDataSet GetDataSet(AlfaSql anSql);
        AlfaDataSet GetDataSet(AlfaRefArray refs, string showProps, string sortProps);
        AlfaDataSet GetDataSet(AlfaReference aRef, string showProps, string sortProps);

        /// <summary>
        /// The transactional variants mirror GetDataSet's reference and array overloads, with the
        /// same showProps and sortProps.
        /// </summary>
        AlfaDataSet GetTransactionalDataSet(AlfaReference aRef, string showProps, string sortProps);
        AlfaDataSet GetTransactionalDataSet(AlfaRefArray refs, string showProps, string sortProps);

        AlfaDataSet GetDataSetEx(AlfaRefArray refs, string showProps, string sortProps);

        AlfaDataSetArray GetDataSets(AlfaDataSetArray dataSets);

        AlfaDataSet CreateDataSet(string showProps, string sortProps);
        AlfaDataSet CreateDataSet();

        /// <summary>
        /// bSort and bEmptyLine are required here. The IEnumerable overload of CreateStringDataSet
        /// adds an optional bTranslate that defaults to false.
        /// </summary>
        AlfaDataSet CreateEnumDataSet(string anEnum, bool bSort, bool bEmptyLine);
        AlfaDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort, bool bEmptyLine, bool bTranslate = false);
        AlfaDataSet CreateStringDataSet(AlfaStrArray anArray, AlfaStrArray translations, bool bSort, bool bEmptyLine);

        /// <summary>
        /// GetDataTree takes an existing AlfaDataTree as an argument and also returns one.
        /// </summary>
        AlfaDataTree GetDataTree(AlfaReference aRef, AlfaDataTree aDataTree);
        AlfaDataTree GetDataTree(AlfaRefArray refs, AlfaDataTree aDataTree);

        string GetInstanceImage(AlfaReference aRef, string aShowProps, string aSep);
        string GetInstanceImage(AlfaInstance anInst, string aShowProps, string aSep);

        string GetInstanceImage(AlfaReference aRef);

        /// <summary>
        /// Each typed getter comes for a reference and for an IAlfaInstance, and it selects the
        /// property by its name in aPropName.
        /// </summary>
        AlfaValue GetValue(AlfaReference aRef, string aPropName);
        AlfaValue GetValue(IAlfaInstance anInst, string aPropName);

        string GetStrValue(AlfaReference aRef, string aPropName);
        string GetStrValue(IAlfaInstance anInst, string aPropName);

        /// <summary>
        /// The bTranslated argument of GetStrValue has no default, unlike bTranslated on
        /// GetPropertyCaption and GetPropertyHint.
        /// </summary>
        string GetStrValue(AlfaReference aRef, string aPropName, bool bTranslated);
        string GetStrValue(IAlfaInstance anInst, string aPropName, bool bTranslated);
        AlfaStrArray GetStrArrayValue(AlfaReference aRef, string aPropName);
        AlfaStrArray GetStrArrayValue(IAlfaInstance anInst, string aPropName);

        bool GetBoolValue(AlfaReference aRef, string aPropName);
        bool GetBoolValue(IAlfaInstance anInst, string aPropName);

        int GetIntValue(AlfaReference aRef, string aPropName);
        int GetIntValue(IAlfaInstance anInst, string aPropName);

        double GetRealValue(AlfaReference aRef, string aPropName);
        double GetRealValue(IAlfaInstance anInst, string aPropName);

        System.DateTime GetDateTimeValue(AlfaReference aRef, string aPropName);
        System.DateTime GetDateTimeValue(IAlfaInstance anInst, string aPropName);

        AlfaReference GetRefValue(AlfaReference aRef, string aPropName);
        AlfaReference GetRefValue(IAlfaInstance anInst, string aPropName);
        AlfaRefArray GetRefArrayValue(AlfaReference aRef, string aPropName);
        AlfaRefArray GetRefArrayValue(IAlfaInstance anInst, string aPropName);

        AlfaIntArray GetIntArrayValue(AlfaReference aRef, string aPropName);
        AlfaIntArray GetIntArrayValue(IAlfaInstance anInst, string aPropName);
        AlfaRealArray GetRealArrayValue(AlfaReference aRef, string aPropName);
        AlfaRealArray GetRealArrayValue(IAlfaInstance anInst, string aPropName);

        byte[] GetByteArrayValue(IAlfaInstance anInst, string aPropName);
        byte[] GetByteArrayValue(AlfaReference aRef, string aPropName);

        /// <summary>
        /// PutValue is overloaded on the value's type, so the compile-time type of aVal picks the
        /// overload. For example, PutValue(r, "p", 3) binds to the int version, not the double one.
        /// </summary>
        void PutValue(AlfaReference aRef, string aPropName, string aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, string aVal);

        void PutValue(AlfaReference aRef, string aPropName, int aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, int aVal);

        void PutValue(AlfaReference aRef, string aPropName, double aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, double aVal);

        void PutValue(AlfaReference aRef, string aPropName, System.DateTime aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, System.DateTime aVal);

        void PutValue(AlfaReference aRef, string aPropName, bool aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, bool aVal);

        void PutValue(AlfaReference aRef, string aPropName, AlfaReference aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, AlfaReference aVal);

        void PutValue(AlfaReference aRef, string aPropName, AlfaRefArray aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, AlfaRefArray aVal);

        void PutValue(AlfaReference aRef, string aPropName, AlfaIntArray aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, AlfaIntArray aVal);

        void PutValue(AlfaReference aRef, string aPropName, AlfaRealArray aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, AlfaRealArray aVal);

        void PutValue(AlfaReference aRef, string aPropName, AlfaStrArray aVal);
        void PutValue(IAlfaInstance anInst, string aPropName, AlfaStrArray aVal);

        void SetStereotypeAndID(AlfaReference aRef, string aStereotype);
        void SetStereotypeAndID(IAlfaInstance anInst, string aStereotype);

        void ClearValue(AlfaReference aRef, string aPropName);
        void ClearValue(IAlfaInstance anInst, string aPropName);

        /// <summary>
        /// The second AddRelation overload takes concrete AlfaInstance objects. AddRelations and
        /// RemoveRelations take one source and an AlfaRefArray of targets.
        /// </summary>
        void AddRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef);
        void AddRelation(AlfaInstance fromInst, string aPropName, AlfaInstance toInst);

        void AddRelations(AlfaReference fromRef, string aPropName, AlfaRefArray toRefs);

        void RemoveRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef);

        void RemoveRelations(AlfaReference fromRef, string aPropName, AlfaRefArray toRefs);

        /// <summary>
        /// StartTransaction is void, and an AlfaTransactionResult comes only from EndTransaction.
        /// The one-argument EndTransaction omits bUpdateOnlyChangedProperties.
        /// </summary>
        void StartTransaction();
        AlfaTransactionResult EndTransaction(bool bCommit, bool bUpdateOnlyChangedProperties);
        AlfaTransactionResult EndTransaction(bool bCommit);

        /// <summary>
        /// One CreateTmpInstance overload also takes the instance id as an int, and
        /// GetOrCreateTmpInstance takes only the class name.
        /// </summary>
        AlfaInstance GetInstanceForUpdate(AlfaReference aRef);
        AlfaInstance GetInstance(AlfaReference aRef);
        AlfaInstance CreateInstance(string aClassName);
        AlfaInstance CreateTmpInstance(string aClassName);
        AlfaInstance CreateTmpInstance(string aClassName, int anInstId);
        AlfaInstance GetOrCreateTmpInstance(string aClassName);
        void DeleteInstance(AlfaReference aRef);

        void CopyInstance(AlfaReference aSourceRef, AlfaReference aTargetRef, string aPropNames);
        void CopyInstancePublicProperties(AlfaReference aSourceRef, AlfaReference aTargetRef);

        /// <summary>
        /// Class lookups go both ways: GetClassId maps a name to an int, and GetClassName maps an
        /// int or a reference back to a name.
        /// </summary>
        int GetClassId(string aClassName);
        string GetClassName(int aClassId);
        string GetClassName(AlfaReference aRef);

        string GetClassCaption(int aClassId);
        string GetClassCaption(string aClassName);
        string GetClassCaption(AlfaReference aRef);

        /// <summary>
        /// The Find methods return nullable types, so a class or property that is not found can
        /// come back as null, and callers must check for it.
        /// </summary>
        AlfaClass? FindClassByName(string aClassName);
        AlfaClass? FindClassById(int anId);
        AlfaProperty? FindProperty(string aClassName, string aPropName);
        string GetPropertyByAlias(string aClassName, string anAliasName);
        bool HasClassDesignInfo(string aClassName);
        AlfaStrArray GetPropertyInfo(string aClassName, string aPropName);
        /// <summary>
        /// bTranslated defaults to false for captions and hints, while GetClassAndStereotypeCaption
        /// at the end defaults it to true.
        /// </summary>
        string GetPropertyCaption(string aClassName, string aPropName, bool bTranslated = false);
        string GetPropertyCaption(string aClassName, AlfaProperty aProp, bool bTranslated = false);
        string GetPropertyCaption(AlfaClass aClass, string aPropName, bool bTranslated = false);
        string GetPropertyCaption(AlfaClass aClass, AlfaProperty aProp, bool bTranslated = false);

        string GetPropertyHint(string aClassName, string aPropName, bool bTranslated = false);
        string GetPropertyHint(string aClassName, AlfaProperty aProp, bool bTranslated = false);
        string GetPropertyHint(AlfaClass aClass, string aPropName, bool bTranslated = false);
        string GetPropertyHint(AlfaClass aClass, AlfaProperty aProp, bool bTranslated = false);

        /// <summary>
        /// The second overload also takes an AlfaValueType beside the property name.
        /// </summary>
        bool HasProperty(string aClassName, string aPropName);
        bool HasProperty(string aClassName, string aPropName, AlfaValueType aPropType);
        bool HasProperty(AlfaReference aRef, string aPropName);

        string GetInstanceUrl(AlfaReference aRef);

        string GetHtmlRportFileName();

        /// <summary>
        /// UserMandateMask is a read-only int. GetCurrentUser returns a nullable AlfaUser, while
        /// the name and profile getters return strings or a reference.
        /// </summary>
        int UserMandateMask { get; }
        AlfaUser? GetCurrentUser();
        string GetCurrentUserName();
        AlfaReference GetCurrentUserProfile();
        string GetCurrentUserProfileName();

        /// <summary>
        /// Recursive and RecursiveBack come in the same four shapes: a single reference or an
        /// AlfaRefArray, each with or without an int aLevel.
        /// </summary>
        AlfaRefArray GetAllObjectsRecursive(AlfaReference aRef, string aPropName);
        AlfaRefArray GetAllObjectsRecursive(AlfaReference aRef, string aPropName, int aLevel);
        AlfaRefArray GetAllObjectsRecursive(AlfaRefArray aRefs, string aPropName);
        AlfaRefArray GetAllObjectsRecursive(AlfaRefArray aRefs, string aPropName, int aLevel);
        AlfaRefArray GetAllObjectsRecursiveBack(AlfaReference aRef, string aPropName);
        AlfaRefArray GetAllObjectsRecursiveBack(AlfaReference aRef, string aPropName, int aLevel);
        AlfaRefArray GetAllObjectsRecursiveBack(AlfaRefArray aRefs, string aPropName);
        AlfaRefArray GetAllObjectsRecursiveBack(AlfaRefArray aRefs, string aPropName, int aLevel);

        string GetDateSqlString(System.DateTime aDate);

        /// <summary>
        /// CreateTreeSelector takes, as strings, the class name, the show and sort properties, one
        /// parent property and the child properties.
        /// </summary>
        AlfaDataTree
        CreateTreeSelector(string aClassName, string aShowProps, string aSortProps, string aParentProp, string aChildProps);

        void CheckLoop(AlfaReference aRef, string aPropName);

        string GetSystemIcon(string aName);

        bool IsInstanceNew(AlfaReference aRef);

        /// <summary>
        /// All eight arguments are required. CC and BCC are plain strings like aTo, and isHtml is a
        /// bool passed beside aBody.
        /// </summary>
        void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody,
                        string aCC, string aBCC, bool isHtml);

        /// <summary>
        /// Locks are keyed by a string, and SetLock, SetTrLock and ReleaseLock all take that key.
        /// </summary>
        void SetLock(string aStr);
        void SetTrLock(string aStr);
        void ReleaseLock(string aStr);

        /// <summary>
        /// A call with only the class name passes bTranslated as true and bAppendStereotype as
        /// false.
        /// </summary>
        string GetClassAndStereotypeCaption(string fullClassName, bool bTranslated = true, bool bAppendStereotype = false);
    }

    public interface IAlfaDbRestrictedObject
    {
        string DbRestrictedUser { get; set; }
    }

    //
    // IAlfaDbCursor interface
    //

    public interface IAlfaDbCursor : IDisposable
    {
        /// <summary>
        /// IAlfaDbCursor extends IDisposable, so a using block calls Dispose on exit even when code
        /// inside it throws.
        /// </summary>
        void Open(string aTable);
        void Close();
        void Init();
        void Clear();
        void ReadTableSchema();
        /// <summary>
        /// The field methods address a field by its int index, and GetFieldIndex turns a field name
        /// into that index.
        /// </summary>
        string GetFieldName(int iField);
        int GetFieldIndex(string fldName);
        int GetFieldsCount();
        Type GetFieldType(int iField);
        int GetFieldNumericScale(int iField);
        int GetProviderType(int iField);
        int GetFieldSize(int iField);
        bool IsNullAllowed(int iField);
        /// <summary>
        /// OpenBlob and FreeBlob take the same int field index as the schema methods.
        /// </summary>
        void OpenBlob(int iField);
        void FreeBlob(int iField);
    }

    //
    // IAlfaScriptCodeHandler interface
    //

    public interface IAlfaScriptCodeHandler
    {
        /// <summary>
        /// All three strings have setters, so the assembly path, name and class can be assigned
        /// after construction.
        /// </summary>
        string AssemblyPath { get; set; }
        string AssemblyName { get; set; }
        string AssemblyClass { get; set; }
    }

    //
    // IClassHandler interface
    //

    public interface IClassHandler
    {
        /// <summary>
        /// SetContext is the only member here that receives an IAlfaContext.
        /// </summary>
        void SetContext(IAlfaContext aCntx);

        /// <summary>
        /// The enable check and the view lookup both take the ClassOperation and the AlfaClass, and
        /// the view comes back as a named tuple of view type and view name.
        /// </summary>
        bool IsClassOperationEnabled(ClassOperation clsOper, AlfaClass aClass);

        (AlfaViewType viewType, string viewName) GetClassOperationView(ClassOperation clsOper, AlfaClass aClass);

        /// <summary>
        /// StartClassOperation receives the end info together with the start info, while
        /// EndClassOperation takes an end info alone.
        /// </summary>
        void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo);

        void EndClassOperation(ClassOperationEndInfo anInfo);

        AlfaViewDef GenerateRuntimeEditor(ClassOperation clsOper, AlfaInstance anInst);

        string GetDefaultStereotype(ClassOperation clsOper, AlfaClass aClass);

        /// <summary>
        /// AssemblyName and AssemblyClass are get-only here, unlike the settable ones on
        /// IAlfaScriptCodeHandler.
        /// </summary>
        string AssemblyName { get; }
        string AssemblyClass { get; }

        (bool withConfirm, string messageText) EvaluateClassOperationConfirmMessage(ClassOperationStartInfo startInfo);
    }

    // ADIF interfaces and classes

    //
    // IAlfaAssistantHandler interface
    //

    public interface IAlfaAssistantHandler
    {
        /// <summary>
        /// Takes an ADIF_Scheme and reports the outcome as an ErrorState.
        /// </summary>
        ErrorState PreprocessStartAssistant(ADIF_Scheme scheme);
    }
}
