/*
 * Builds a matrix for one domain, with the domain as the corner item, its functional modules
 * beside it and each module's business functions next to that module, and lets the user edit the
 * module–function links. OnGetData fills the matrix and stores the shown modules, in order, in
 * modules. OnAddInstance, OnDetachInstance and OnMoveItem turn a matrix column back into a module
 * through that list, so they rely on the latest OnGetData. OnExecuteAction toggles three layout
 * flags, which SetButtons shows on the buttons and OnGetData applies through MatrixUtil on the
 * next fill.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>     Обработчик отрисовки матрицы модуля
/// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_ModulesMatrix : AlfaExecutable
    {
        // список модулей, которые сейчас отображаются
        AlfaRefArray modules = new AlfaRefArray();

        /// <summary>
        /// Only OnExecuteAction changes these flags, and it keeps Squeeze implying Join and Join
        /// implying Align; the flags last between data loads of this handler instance.
        /// </summary>
        bool bAlign = false;
        bool bJoin = false;
        bool bSqueeze = false;

        /// <summary>     Конструктор
/// </summary>
        public DOM_ModulesMatrix()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaMatrix anObject)
        {
            try
            {
                // Buttons are synced before any query, so their states show even when the domain
                // has no modules and the method returns early.
                SetButtons(anObject);

                // заголовок матрицы = домен
                AlfaSql asql = new AlfaSql("Domain", "Name");
                asql.Where = "REFSTR = '" + anObject.BaseReference + "'";
                AlfaDataSet aDomainDataSet = Cntx.GetDataSet(asql);

                // cписок модулей, связанных с данным
                asql = new AlfaSql("FunctionalModule", "Name,BusinessFunctions", "Name");
                asql.Where = "Domain Contains '" + anObject.BaseReference + "'";
                AlfaDataSet aModuleDataSet = Cntx.GetDataSet(asql);
                // With no modules the method returns before the matrix is sized or any item is
                // created.
                if (aModuleDataSet.Count == 0)
                    return;

                // The module in result row r is modules[r] and is placed at index r + 1, which is
                // the mapping the edit handlers undo.
                modules = aModuleDataSet.GetRowsReferences();

                // cсписок бизнес-функций со связями к модулям - столбцы
                AlfaRefArray arr = aModuleDataSet.GetColumnRefArray("BusinessFunctions");
                // Several modules can reference the same function, so duplicates are dropped and
                // each function is fetched once.
                arr.RemoveDuplications();
                AlfaDataSet aFuncDataSet = Cntx.GetDataSet(arr, "Name", "Name");

                // размеры матрицы по сущностям и их связям 
                anObject.MatrixSize = new Size(aModuleDataSet.Count + 1, 2);

                // The corner item (0, 0) shows the domain name read from row 0 of the domain
                // query. With three modules the matrix was sized as Size(4, 2): one slot for the
                // corner plus one per module, and two slots for the module and its functions.
                string asProcName = aDomainDataSet.GetString(0, "Name");
                PrideRen.AlfaMatrixItem anItem =
                    anObject.CreateItem(0, 0, new AlfaRefImage(anObject.BaseReference, asProcName));
                anItem.Stereotype = aDomainDataSet[0].Stereotype;

                // заполнить матрицу
                for (int row = 0; row < aModuleDataSet.Count; row++)
                {
                    // Each module goes at (0, row + 1), shifted by one because index 0 holds the
                    // domain.
                    AlfaRefImage aPImg = aModuleDataSet.GetRefImage(row, "Name", "");
                    anObject.CreateItem(0, row + 1, aPImg);     // modules

                    arr = aModuleDataSet.GetRefArray(row, "BusinessFunctions");
                    if (arr.Count != 0)
                    {
                        // Functions are checked in aFuncDataSet order, and each match creates an
                        // item at (1, row + 1), so a module with several functions creates several
                        // items there.
                        for (int col = 0; col < aFuncDataSet.Count; col++)
                            if (arr.Contains(aFuncDataSet[col].Reference))
                            {
                                aPImg = aFuncDataSet.GetRefImage(col, "Name", "");
                                // made it draggable
                                anItem = anObject.CreateItem(1, row + 1, aPImg);
                                // Only function items can be dragged, which is how OnMoveItem
                                // receives a function to relink.
                                anItem.CanDrag = true;
                            }
                    }
                }
                anObject.FixedColCount = 0;

                // выравнивание
                MatrixUtil util = new MatrixUtil();
                // Join is applied only inside Align, following the flag rules in OnExecuteAction.
                if (bAlign)
                {
                    util.OptimizeLayoutHor(anObject, "Image");
                    if (bJoin)
                        util.JoinItemsHor(anObject, bSqueeze);
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddBusinessFunction")
                {
                    // связать экземпляры
                    AlfaReference aRowObj = modules[anInfo.Column - 1];
                    // Column minus one undoes the +1 offset from OnGetData, so column 1 gives
                    // modules[0].
                    Cntx.AddRelation(aRowObj, "BusinessFunctions", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference aRowObj = modules[anInfo.Column - 1];
                Cntx.RemoveRelation(aRowObj, "BusinessFunctions", anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaActionDropInfo aDropInfo = (AlfaActionDropInfo)anInfo.Argument;
                // Stops when anInfo.Row is 0, when either column is 0 (the domain, which maps to
                // no module), or when both columns are the same.
                if (anInfo.Row == 0 || aDropInfo.Column == 0 || anInfo.Column == 0 || aDropInfo.Column == anInfo.Column)
                    return;
                int anRowObjInd = anInfo.Column - 1;
                int anRowObjIndFrom = aDropInfo.Column - 1;
                // Example: anInfo.Column 2 and aDropInfo.Column 3 give modules[1] and modules[2].
                AlfaReference aRowObj = modules[anRowObjInd];
                AlfaReference aRowObjFrom = modules[anRowObjIndFrom];
                // A copy only adds the function to the module at aDropInfo.Column. Otherwise the
                // function is also removed from the module at anInfo.Column, after the add.
                if (aDropInfo.Copy)
                {
                    // связать экземпляры
                    Cntx.AddRelation(aRowObjFrom, "BusinessFunctions", anInfo.Reference);
                }
                else
                {
                    Cntx.AddRelation(aRowObjFrom, "BusinessFunctions", anInfo.Reference);
                    Cntx.RemoveRelation(aRowObj, "BusinessFunctions", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Unknown names leave the flags unchanged. Example: from all off, Squeeze turns
                // all three on, and Align then turns all three off.
                switch (anInfo.Name)
                {
                    case "Align":
                        bAlign = !bAlign;
                        if(!bAlign)
                        {
                            bJoin = false;
                            bSqueeze = false;
                        }
                        break;
                    case "Join":
                        bJoin = !bJoin;
                        if(bJoin)
                        {
                            bAlign = true;
                        }
                        else
                            bSqueeze = false;
                        break;
                    case "Squeeze":
                        bSqueeze = !bSqueeze;
                        if (bSqueeze)
                        {
                            bAlign = true;
                            bJoin = true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// The button names match the action names handled in OnExecuteAction.
        /// </summary>
        protected void SetButtons(AlfaPresentationObject anObject)
        {
            anObject.SetButtonCheckState("Align", bAlign);
            anObject.SetButtonCheckState("Join", bJoin);
            anObject.SetButtonCheckState("Squeeze", bSqueeze);
        }
    }
}
