using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    /// <summary>
    /// Отвечает за построение рабочего стола Администратора для произвольного владельца с произвольными отношениями.
    /// </summary>
    public class AdminDesktopManager
    {
        #region Custom Relations
        //-------------------------------------------------------------
        /// <summary>
        /// Определяет произвольные отношения, которые могут добавится к элементам, которые 
        /// редактирует Администратор (пакетам на АС рисунке, организациями, подразделениями, должностями)
        /// </summary>
        public static AlfaDataSet CR_GetDimensionsDataSet(IAlfaContext aCntx, string aClassName)
        {
            AlfaCustomRelationArray customRelations = null;
            try
            {
                customRelations = AlfaCustomRelationsManager.GetClassRelations(aCntx.ModelSource, aClassName);
            }
            catch { }

            AlfaDataSet dsObjs = null;
            if (customRelations != null)
            {
                dsObjs = aCntx.CreateDataSet();
                dsObjs.AddColumn("Name", AlfaValueType.String, false);

                for (int i = 0; i < customRelations.Count; i++)
                {
                    dsObjs.AddEmptyRow();
                    // The "CustomRelation:" prefix keeps these names apart from ordinary dimension
                    // names. Callers can strip it to get the relation name.
                    dsObjs.PutValue(dsObjs.Count - 1, "Name", "CustomRelation:" + customRelations[i].Name);
                    // Only the displayed text is translated. The stored Name keeps the raw
                    // relation name.
                    dsObjs[dsObjs.Count - 1][0].TranslatedDatum = string.Format(SolTr.Translate("Custom Relation: {0}"), customRelations[i].Caption);
                }
            }

            return dsObjs;
        }        

        /// <summary>
        /// Returns the objects linked to aGroup through the named relation, reduced to a single
        /// "Name" column plus an "Icon" column. It returns null when the relation is unknown, no
        /// data is found, or anything throws.
        /// </summary>
        public static AlfaDataSet CR_GetDesktopElements(IAlfaContext aCntx, AlfaReference aGroup, string aRelName)
        {
            try
            {
                string sClassName = aCntx.GetClassName(aGroup);
                AlfaCustomRelation relation = AlfaCustomRelationsManager.GetClassRelations(aCntx.ModelSource, sClassName).FindByName(aRelName);

                if (relation != null)
                {
                    AlfaDataSet dsObjs = AlfaCustomRelationsManager.GetCustomRelationDataSet(aCntx.ModelSource, aGroup, relation);
                    if (!AlfaDataSet.IsNullOrEmpty(dsObjs))
                    {
                        AlfaStrArray columns = new AlfaStrArray(dsObjs.Columns);
                        // A dataset with rows but no columns is returned as is, without Name or
                        // Icon columns.
                        if (columns.Count == 0)//ничего не показываем, ведь данных не нашли
                            return dsObjs;
                        
                        if (dsObjs.Columns.Count == 1)
                            dsObjs.RenameColumn(columns[0], "Name");//просто переименуем в Name
                        else
                        {
                            // All columns are joined into the first one with spaces, then renamed,
                            // so several fields show as one "Name" text.
                            dsObjs.JoinColumns(columns.ToCommaString(), columns[0], " ");//объединяем то, что получили, как было до этого!!!                              
                            dsObjs.RenameColumn(columns[0], "Name");//и переименуем объединенный столбец со всеми данными в Name.
                        }

                        //добавили иконки обязательно
                        string sIconClassName = aCntx.GetClassName(dsObjs[0].Reference);
                        dsObjs.AddColumn("Icon", AlfaValueType.String, false);
                        dsObjs.SetColumnValue("Icon", sIconClassName);//устанавливаем имя класса для иконки.
                        
                        return dsObjs;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Moves objects of the named relation from aSrcGroup to aTargetGroup. An empty anObjRef
        /// moves every related object. Errors are passed to the caller; a failure partway can leave some
        /// objects moved and others not.
        /// </summary>
        public static void CR_MoveObject(IAlfaContext aCntx, string aRelName, AlfaReference aSrcGroup, AlfaReference aTargetGroup, AlfaReference anObjRef)
        {
            try
            {
                string sSrcGroupClassName = aCntx.GetClassName(aSrcGroup);
                AlfaCustomRelation relation = AlfaCustomRelationsManager.GetClassRelations(aCntx.ModelSource, sSrcGroupClassName).FindByName(aRelName);
                if (relation == null)
                    return;

                if (!anObjRef.IsEmpty)//если уже явно передали обязуемый объект (одного конкретного возьмем)
                {
                    if (relation.Property != "")//если есть поле R-relation-а
                    {
                        // Remove comes before add for each side. If the add throws, the object is
                        // left detached from both groups.
                        aCntx.RemoveRelation(aSrcGroup, relation.Property, anObjRef);
                        aCntx.AddRelation(aTargetGroup, relation.Property, anObjRef);
                    }

                    // The back side is updated separately so that relations stored on the object
                    // itself also point to the new group. Both sides may run for one relation.
                    if (relation.BackProperty != "")//если есть поле R-relation-а в объекте-цели!!!
                    {
                        aCntx.RemoveRelation(anObjRef, relation.BackProperty, aSrcGroup);
                        aCntx.AddRelation(anObjRef, relation.BackProperty, aTargetGroup);
                    }
                }
                else
                {
                    // The list is read once before the loop, so changes made during the moves do
                    // not alter which objects get moved.
                    AlfaDataSet dsObjs = AlfaCustomRelationsManager.GetCustomRelationDataSet(aCntx.ModelSource, aSrcGroup, relation);
                    if (AlfaDataSet.IsNullOrEmpty(dsObjs))
                        return;

                    for (int i = 0; i < dsObjs.Count; i++)
                    {
                        anObjRef = dsObjs[i].Reference;
                        if (relation.Property != "")//если есть поле R-relation-а
                        {
                            aCntx.RemoveRelation(aSrcGroup, relation.Property, anObjRef);
                            aCntx.AddRelation(aTargetGroup, relation.Property, anObjRef);
                        }

                        if (relation.BackProperty != "")//если есть поле R-relation-а в объекте-цели!!!
                        {
                            aCntx.RemoveRelation(anObjRef, relation.BackProperty, aSrcGroup);
                            aCntx.AddRelation(anObjRef, relation.BackProperty, aTargetGroup);
                        }
                    }   
                } 
            }
            catch { throw; }
        }
        #endregion
    }
}
