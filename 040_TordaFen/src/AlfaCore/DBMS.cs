using System;

namespace AlfaCore
{
    /// <summary>
    /// Контейнер для создания инструкции перестройки объектов (в частности, группы свойств класса)
    /// </summary>
    public class AlfaClassRebuildItem
    {
        private AlfaProperty oldProp;
        private AlfaProperty newProp;
        private AlfaClassRebuildOperation operation;

        /// <summary>
        /// Создает элемент плана перестройки класса со старым свойством, новым свойством и операцией, которую нужно произвести
        /// </summary>
		public AlfaClassRebuildItem(AlfaProperty anOldProp, AlfaProperty aNewProp)
        {
            // Operation keeps the enum's default value until it is set through the property.
            oldProp = anOldProp;
            newProp = aNewProp;
        }

        public AlfaClassRebuildItem(AlfaProperty anOldProp, AlfaProperty aNewProp, AlfaClassRebuildOperation anOperation)
        {
            oldProp = anOldProp;
            newProp = aNewProp;
            operation = anOperation;
        }

		public AlfaProperty OldProp
		{
			get { return oldProp; }
            set { oldProp = value; }
        }

		public AlfaProperty NewProp
		{
			get { return newProp; }
            set { newProp = value; }
        }

		public  AlfaClassRebuildOperation Operation
		{
			get { return operation; }
            set { operation = value; }
        }

    }
    /// <summary>
    /// Инструкция для перестройки класса. Состоит из элементов, в каждом из которых указано
    /// Какое действие нужно выполнить с определенным аттрибутом (связью) класса. Также
    /// Объекты содержат ссылки на класс "до" и класс "после" перестройки - чтобы знать, из какого
    /// класса копировать данные и в какой вставлять (возможно, полностью значения аттрибутов)
    /// будут не копироваться.
    /// </summary>
    public class AlfaClassRebuildPlan : QuanoLix.AlfaObjectArray
    {
        private AlfaClass oldClass;
        private AlfaClass newClass;
        
        /// <summary>
        /// Конструктор инструкции перестройки
        /// </summary>
        /// <param name="anOldClass">Ссылка на класс до начала перестройки</param>
        /// <param name="aNewClass">Ссылка на класс, который будет создан в результате перестройки (вообще должен совпадать с аргументом для GetClass в конце перестройки)</param>
		public AlfaClassRebuildPlan(AlfaClass anOldClass, AlfaClass aNewClass)
        {
            oldClass = anOldClass;
            newClass = aNewClass;
        }

        /// <summary>
        /// Класс до перестройки
        /// </summary>
		public AlfaClass OldClass
        {
            get { return oldClass; }
        }

        /// <summary>
        /// Новый (после перестройки) класс
        /// </summary>
		public AlfaClass NewClass
        {
            get { return newClass; }
        }

        /// <summary>
        /// Шаг перестройки под номером index
        /// </summary>
		public AlfaClassRebuildItem this [int index]
        {
            get {return (AlfaClassRebuildItem)(base [index]);}
            set { base [index] = value;}
        }

        /// <summary>
        /// Returns true only when properties match one-to-one in the same order and every step is a
        /// rename, so no data has to be moved.
        /// </summary>
        public bool IsTrivial()
        {
            // A differing count means a property was added or removed. Both classes must be
            // non-null here.
            if (oldClass.GlobalProperties.Count != newClass.GlobalProperties.Count)
                return false;

            for (int i = 0; i < oldClass.GlobalProperties.Count; i++)
            {
                //  Ищем в новом классе аналог текущего свойства
                AlfaProperty oldClassProp = oldClass.GlobalProperties[i];
                // Lookup goes by name first and then by Guid, so a property whose name changed is
                // still matched to its counterpart.
                AlfaProperty newClassProp = newClass.GetProperty(oldClassProp.Name);
                if (newClassProp == null)
                    newClassProp = newClass.GetPropertyByGuid(oldClassProp.Guid);
                //  Если не нашли - уже чего-то не так
                if (newClassProp == null)
                    return false;
                // Properties must sit at the same position in both classes, so a reordered
                // property makes the rebuild non-trivial even when nothing else changed.
                if (i != newClass.GlobalProperties.IndexOf(newClassProp))
                    return false;
            }


            //  Проверяется, есть ли в операции что-то кроме RenameAttribute и RenameRelation.
            //  Если просто поменялись отображаемые имена аттрибутов и связей, то реконструкция не нужна. Если
            //  Произошли какие-то более глобальные изменения - надо запустить более сложный
            //  код.
            bool renamed = true;
            // An empty plan leaves renamed true, so matching properties with no steps count as
            // trivial.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Operation != AlfaClassRebuildOperation.RenameAttribute && 
                    this[i].Operation != AlfaClassRebuildOperation.RenameRelation)
                {
                    renamed = false;
                    break;
                }
            }
            
            return renamed;
        }
    }
}
