using System;
using System.Collections;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Внутренний селектор. 
    /// Данный класс предназначен для работы с селектором представления.
    /// </summary>
    public class AlfaInternalSelector: IPresentationObject, IDisposable
	{
        private string id = "";
        private AlfaModelSource ms; // источник данных              
        private AlfaSelectorInfo selectorInfo;

		// Набор данных, в котором находист результат поиска
		private AlfaDataSet dataSet;
        private AlfaDataTree dataTree;
        
        // Глобальные переменные
        private AlfaGlobalVars globals;
        private IPresentationObject activator;
        private string curClassName=""; // текушей имя класса
        private AlfaReference baseRef = AlfaReference.Empty;

		/// <summary>
		/// This caps only the property-based queries. The ReferenceID branches return before any
		/// cap is set.
		/// </summary>
		private int maxRecCount=1000; // список отображаемых объектов 

		/// <summary>
		/// This starts at the invariant culture. SetDataCulture passes the value through
		/// CheckDataCulture, but the DataCulture setter stores it as given.
		/// </summary>
		private int dataCulture = AlfaMultiCultureManager.Invariant;
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public AlfaInternalSelector(AlfaModelSource aMS, AlfaSelectorInfo aSelInfo, AlfaGlobalVars aGlobals)
		{
			// aSelInfo must not be null. dataSet starts as the selector info's data set and is
			// replaced by each search.
			ms = aMS;  
            selectorInfo = aSelInfo;
            baseRef=aSelInfo.BaseReference;
            globals=aGlobals;           
            dataSet=selectorInfo.DataSet;
            dataTree=selectorInfo.DataTree;
			

			// The current class defaults to the first class in the definition. Without a
			// definition or classes it stays empty, and searches then need CurrentClassName set to
			// a class the model source knows.
			if (selectorInfo.SelectorDef != null && selectorInfo.SelectorDef.ClassNames.Count>0)
				curClassName = selectorInfo.SelectorDef.ClassNames[0];
		}
		/// <summary>
		/// Освобождения дочерних ресурсов
		/// </summary>
		public void Dispose()
        {
        }

        #region IPresentationObject
        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Включенное представление
        /// </summary>
        public bool IsIncludedView
        {
            // These members have fixed values and ignore assignment. There is no parent, no
            // context and no restore, and the view mode is always Edit.
            get { return false; }
            set {}
        }
        /// <summary>
        /// Вторичное представление
        /// </summary>
        public bool IsSecondaryView
        {
            get { return false; }
            set { }
        }
        /// <summary>
        /// Востановить сеттинги
        /// </summary>
        public bool RestoreSettings
        {
            get { return false; }
            set { }
        }
        /// <summary>
        /// Родительское представление
        /// </summary>
        public IPresentationObject Parent
        {
            get { return null; }
            set { }
        }
        /// <summary>
        /// Контекст
        /// </summary>
        public AlfaReference ContextReference
        {
            get { return AlfaReference.Empty; }
            set { }
        }
        /// <summary>
        /// Режим просмотра
        /// </summary>
        public AppViewMode ViewMode
        {
            get { return AppViewMode.Edit; }
            set { }
        }
        /// <summary>
        /// Выполнить событие представления "навигации"
        /// </summary>
        public void ExecuteNavigationEvent(PresentationEvent e) { }
        /// <summary>
        /// Выполнить событие представления "дерева"
        /// </summary>
        public virtual void ExecuteTreeEvent(PresentationEvent e) { }
        /// <summary>
        /// Выполнить событие представления после редактирования
        /// </summary>
        public virtual void ExecuteAfterEditEvent(PresentationEvent e, bool bRes) { }
        /// <summary>
        /// Активатор представления
        /// </summary>
        public IPresentationObject Activator
        {
            get { return activator; }
            set { activator = value; }
        }
        /// <summary>
        /// Действие активатора
        /// </summary>
        AlfaActionInfo IPresentationObject.ActivatorAction { get; set; }
        /// <summary>
        /// Язык данных
        /// </summary>
        public int DataCulture
        {
            get { return dataCulture; }
            set { dataCulture = value; }
        }
        /// <summary>
        /// Установить язык данных
        /// </summary>
        public void SetDataCulture(int newCulture)
        {
            dataCulture = ms.MultiCultureManager.CheckDataCulture(newCulture);
        }

        /// <summary>
        /// Платформенный тест
        /// </summary>
        /// <param name="anArray"></param>
        public void GetParentObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
        }
        /// <summary>
        /// Платформенный тест
        /// </summary>
        /// <param name="anArray"></param>
        public void GetChildObjects(PresentationObjectArray anArray)
        {
        }

        public IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield break;
        }

        /// <summary>
        /// Равны ли объекты
        /// </summary>
		/// <param name="anObj">Объект для сравнения</param>
        public bool IsEqual(object anObj)
		{
			// This returns false even when compared with itself.
			return false;
		}
        /// <summary>
        /// Установить ID
        /// </summary>
        public void SetId(string anId)
        {
            id = anId;
        }
        /// <summary>
        /// Перечитать объект
        /// </summary>
        public void RescanObject()
        {
        }

		/// <summary>
		/// Переконвертация
		/// </summary>
		public string WriteId(string aStr, int level)
		{
			return aStr;
		}

		public void PreprocessEvent(PresentationEvent e)
		{
			// Any existing action info is replaced by an Open action named "Selector".
			e.ActionInfo = new AlfaActionInfo("Selector", ButtonOperation.Open);
		}
		
		public void ExecuteEvent(PresentationEvent e)
		{			
		}

		/// <summary>
		/// Ограничение по размеру DataSet при поиске на сервере 
		/// </summary>
		public int MaxRecCount
		{
			get{ return maxRecCount;}
			set{ maxRecCount = value;}
		}
        #endregion

        #region IAlfaSelector

        /// <summary>
        /// True-селектор предназначен для стандартного алгоритма поиска
        /// </summary>
        public bool IsStandardSelector
        {
            get { return true;}
        }
		/// <summary>
        /// Источник данных
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

		/// <summary>
		/// Заголовок
		/// </summary>
		public string Caption
		{
			get { return selectorInfo.Caption; }
		}

        /// <summary>
        /// Внутренний объект типа #AlfaSelectorDef, который содержит описание селектора.
        /// </summary>
		public AlfaSelectorInfo SelectorInfo
		{
			get { return selectorInfo; }
		}

        /// <summary>
        /// Глобальные переменные.
        /// </summary>
        public AlfaGlobalVars Globals
        {
            get { return globals; }
        }

        /// <summary>
        /// Ссылка на базовый объект, который соответствует выделенному элементу дерева реестра.
        ///  Этот объект может указывать на обычный объект, на группу или на кластер. Если ни один элемент
        /// дерева не выделен - то в качестве сслыки выдается ссылка на пустой объект
        /// </summary>
        public AlfaReference BaseReference
        {
            get { return baseRef; }
            set { baseRef=value; }

        }

		/// <summary>
		/// Набор данных, в котором находист результат поиска выделенного элемента дерева реестра.
		/// </summary>
		public AlfaDataSet DataSet
		{
			get { return dataSet; }
		}

		/// <summary>
		/// Набор данных, в котором находист результат поиска выделенного элемента дерева реестра.
		/// </summary>
        public AlfaDataTree DataTree
		{
            get { return dataTree; }
		}

		/// <summary>
		/// Тип селектора.
		/// </summary>
		public AlfaSelectorType SelectorType
		{
			get { return this.selectorInfo.SelectorType; }
		}

		/// <summary>
		/// Имя класса, по которому производится поиск 
		/// </summary>
		public string CurrentClassName
		{
			get { return curClassName; }
			set 
			{ 
			  curClassName = value;
			}
		}

		/// <summary>
		/// True- Производить поиск без учета регистра символов
		/// </summary>
		public bool CaseInsensitive
		{
			get { return selectorInfo.CaseInsensitive; }
		}

		/// <summary>
		/// True-селектор может поддерживает множественное выделение элементов
		/// </summary>
		public bool MultiSelect
		{
			get { return selectorInfo.MultiSelect; }
		}

		/// <summary>
		/// Вернуть набор классов, которые могут быть отображены в селекторе.
		/// </summary>
		/// <returns></returns>
		public AlfaStrArray GetClasses()
		{
			if (this.selectorInfo.SelectorDef != null)
				return this.selectorInfo.SelectorDef.ClassNames;
			return new AlfaStrArray();
		}

		/// <summary>
		/// Вернуть имя свойства, пр которому ведется поиск. 
		/// </summary>
		/// <returns></returns>
		public string GetStandardSearchProperty()
		{
			// The fallback order is as follows. An unknown class gives ReferenceID. No settings or
			// an empty SearchProperties gives Name if the class has it, otherwise ReferenceID.
			// Otherwise the first entry is used, so "Code,Name" gives Code. That entry is not
			// checked against the class here, and the search throws if it is missing.
			AlfaClass alfClass = ms.FindClassByName(curClassName);
			if (alfClass == null)
				return "ReferenceID";

			AlfaClassSettings settings = ms.ViewManager.GetDefaultClassSettings(curClassName);
			if (settings == null)
			{
				// Если в описании не выставлен метод поиска, определяем сами

				// Ищем приоритетное свойство Name
				if (alfClass.GetProperty("Name") != null)
					return "Name";

				// Ничего не нашли - ищем по ReferenceID
				return "ReferenceID";
			}

			// В описании класса определено св-во для поиска
			AlfaStrArray props = new AlfaStrArray(settings.SearchProperties, ',');
			if (props.Count == 0)
			{
				// Ищем приоритетное свойство Name
				if (alfClass.GetProperty("Name") != null)
					return "Name";
				// Ничего не нашли - ищем по ReferenceID
				return "ReferenceID";
			}
			return props[0];
		}
        /// <summary>
        /// Вернуть свойства сортировки
        /// </summary>
        /// <returns></returns>
        private string GetClassSortProperties()
        {
            AlfaClass alfClass = ms.FindClassByName(curClassName);
            if (alfClass == null)
                return "";

            AlfaClassSettings settings = ms.ViewManager.GetDefaultClassSettings(curClassName);

            string sortProps = "";
            if (settings != null)
                sortProps = settings.SortProperties;

            // A setting other than "" or "Name" is returned unchecked. "Name" is returned only if
            // the class has that property. An empty setting yields "" either way.
            if (sortProps!="" && sortProps != "Name")
                return sortProps;

            AlfaProperty propDef=null;

            if ( (propDef=alfClass.GetProperty(sortProps))!=null)
                return sortProps;
            return "";
        }
        /// <summary>
        /// Вернуть свойства для картинок объекта
        /// </summary>
        /// <returns></returns>
        private string GetClassImageProperties()
        {
            AlfaClass alfClass = ms.FindClassByName(curClassName);
            if (alfClass == null)
                return "";

            string imageProps = ms.Solution.GetClassImageProperties(alfClass.Name);        
            // This uses the same rule as the sort properties: any value other than "" or "Name" is
            // returned unchecked.
            if (imageProps != "" && imageProps != "Name")
                return imageProps;


            AlfaProperty propDef = null;

            if ((propDef = alfClass.GetProperty(imageProps)) != null)
                return imageProps;

            // Найдем первое же, которое похоже на картинку
            imageProps = "";
            for (int i = 0; i < alfClass.GlobalProperties.Count; i++)
            {
                AlfaProperty prop = alfClass.GlobalProperties[i];
                if (prop.Type == AlfaValueType.Text ||
                    prop.Type == AlfaValueType.Date ||
                    prop.Type == AlfaValueType.Integer ||
                    prop.Type == AlfaValueType.Real)
                {
                    if (imageProps != "")
                        imageProps += ",";
                    imageProps += prop.Name;
                }
            }
            return imageProps;
        }
		#region Поиск

        public AlfaDataSet OnSearch(string aSearchStr, bool bCaseInsensitive)
        {
            return OnStandardSearch(aSearchStr, bCaseInsensitive);
        }

		/// <summary>
		/// Поиск объектов
		/// </summary>
		private AlfaDataSet OnStandardSearch(string aSearchStr, bool bCaseInsensitive)
		{
			// This is cleared first, so if the lookup throws, DataSet is null and OnClose does
			// nothing.
			dataSet = null;
			AlfaClass alfClass=ms.FindClassByName(curClassName);
			if (alfClass == null)
				throw new PrideRenException(string.Format(Tr.Translate("Class {0} has not been found."), curClassName));

			AlfaSql sql = null;
			string searchPropName = GetStandardSearchProperty();

			// В этом случае мы производим поиск по всем объектам
			if (searchPropName == "ReferenceID")
			{
				sql = new AlfaSql(curClassName, "", "", false);
				return dataSet = ms.GetDataSet(sql);
			}

			AlfaProperty alfProp=alfClass.GetProperty(searchPropName);
			if (alfProp == null) 
				throw new PrideRenException(string.Format(Tr.Translate("Property {0} has not been found."), searchPropName));
            
            string imageProps=GetClassImageProperties();
            string sortProps = GetClassSortProperties();


            // Sort columns are added to the query so it can sort on them. Image "Name,Start" plus
            // sort "Priority" loads Name, Start and Priority, and Priority is removed from the
            // result afterwards.
            AlfaStrArray imageArr=new AlfaStrArray(imageProps, ',');
            AlfaStrArray sortArr=new AlfaStrArray(sortProps, ',');
            
            // объединяем аттрибуты, нужно чтобы все аттрибуты сортировки подгружались в датасет
            imageArr.Adjoin(sortArr);


            sql = new AlfaSql(curClassName, imageArr.ToCommaString(), sortProps, false);
            sql.MaxRecCount = maxRecCount;

            string whereStr="";

            if (alfProp != null)
            {
                // Only text, integer, float and date properties produce a condition. Any other
                // type leaves Where empty, so only the class condition applies.
                switch (alfProp.Type)
                {
                    case AlfaValueType.Text:
                        whereStr=sql.CreateSearchItem(alfProp.Name, aSearchStr, typeof(string), false);
                        break;
                    case AlfaValueType.Integer:
                        whereStr=sql.CreateSearchItem(alfProp.Name, aSearchStr, typeof(int), false);
                        break;
                    case AlfaValueType.Real:
                        whereStr=sql.CreateSearchItem(alfProp.Name, aSearchStr, typeof(double), false);
                        break;
                    case AlfaValueType.Date:
                        whereStr=sql.CreateSearchItem(alfProp.Name, aSearchStr, typeof(DateTime), false);
                        break;
                    case AlfaValueType.EnumSet:
                        break;
                    case AlfaValueType.StructureType:
                        break;
                }
                sql.Where = whereStr;
            }

			// добавим условие 
			string clsStr=selectorInfo.GetClassSql(curClassName);
			// Conditions are combined in prefix form, for example "(AND <class condition> <search
			// condition>)".
			if (clsStr!="")
			{
				if (sql.Where != "")
					sql.Where = "(AND " + clsStr + " " + sql.Where + ")";
				else
					sql.Where = clsStr;
			}
			
			// регистр символов
			sql.MatchCase = !bCaseInsensitive;

			dataSet = ms.GetDataSet(sql);
            
            // This is rebuilt from the original string because Adjoin added the sort columns to
            // imageArr. Sort columns that are also image columns stay in the result.
            imageArr = new AlfaStrArray(imageProps, ',');
            for (int i2=0; i2 < sortArr.Count; i2++)
            {
                if (imageArr.IndexOf(sortArr[i2]) == -1)
                    dataSet.RemoveColumn(dataSet.Columns.IndexOf(sortArr[i2]));
            }
			return dataSet;
		}
		/// <summary>
		/// Поиск объектов
		/// </summary>
		public AlfaDataSet OnCharSearch(string aChar)
        {
            dataSet = null;
			AlfaClass alfClass = ms.FindClassByName(curClassName);
			if (alfClass == null)
				throw new PrideRenException(string.Format(Tr.Translate("Class {0} has not been found."), curClassName));

			string nameProp = GetStandardSearchProperty();
            AlfaSql sql = null;
            if (nameProp == "ReferenceID")
			{
				sql = new AlfaSql(curClassName, "", "", false);
                return dataSet = ms.GetDataSet(sql);
			}

			AlfaProperty alfProp=alfClass.GetProperty(nameProp);
			if (alfProp == null) 
				throw new PrideRenException(string.Format(Tr.Translate("Property {0} has not been found."), nameProp));
            string imageProps = GetClassImageProperties();
            string sortProps = GetClassSortProperties();


            AlfaStrArray imageArr = new AlfaStrArray(imageProps, ',');
            AlfaStrArray sortArr = new AlfaStrArray(sortProps, ',');

            // объединяем аттрибуты, нужно чтобы все аттрибуты сортировки подгружались в датасет
            imageArr.Adjoin(sortArr);

            // aChar is a comma list of prefixes, and single quotes are doubled. For Name, "A,B"
            // gives "(OR Name like 'A%' Name like 'B%' )", while "A" alone gives "Name like 'A%' "
            // with no OR.
            AlfaStrArray charArr = new AlfaStrArray(aChar, ',');
			// "ShowAll" skips the prefixes and applies only the class condition.
			if (aChar == "ShowAll" )
			{
                sql = new AlfaSql(curClassName, imageArr.ToCommaString(), sortProps, false);
				// добавим условие выбора класса
				string clsStr=selectorInfo.GetClassSql(curClassName);
				if (clsStr!="")					
					sql.Where = clsStr;
			}
			else
			{
                sql = new AlfaSql(curClassName, imageArr.ToCommaString(), sortProps, false);

				if (alfProp != null)
				{					
					string searchItems = "";
					for (int ctr = 0; ctr < charArr.Count; ctr++)
					{
						searchItems += nameProp + " like '" + charArr[ctr].Replace("'", "''") + "%' ";
					}
					if (charArr.Count > 1)
						searchItems = "(OR " + searchItems + ")";

					sql.Where = searchItems;
				}

				// добавим условие 
				string clsStr=selectorInfo.GetClassSql(curClassName);
				if (clsStr!="")
				{
					if (sql.Where != "")
						sql.Where = "(AND " + clsStr + " " + sql.Where + ")";
					else
						sql.Where = clsStr;
				}
			}
            // Here the cap applies to both the ShowAll and the prefix queries.
            sql.MaxRecCount = maxRecCount;
			dataSet = ms.GetDataSet(sql);
            imageArr = new AlfaStrArray(imageProps, ',');
            for (int i2 = 0; i2 < sortArr.Count; i2++)
            {
                if (imageArr.IndexOf(sortArr[i2]) == -1)
                    dataSet.RemoveColumn(dataSet.Columns.IndexOf(sortArr[i2]));
            }
            return dataSet;
		}

		#endregion Поиск

        /// <summary>
        /// Завершить работу с селектором
        /// </summary>
        /// <param name="aSelection"></param>
        public void OnClose(AlfaRefArray aSelection)
        {
			// With an empty selection or no stored result, nothing happens. Otherwise the previous
			// marks are cleared and exactly the given references are marked.
			if (aSelection.Count == 0 || dataSet == null)
                return;

            dataSet.ClearSelect(); 
            for (int i = 0; i < aSelection.Count; i++ )
                dataSet.Select(aSelection[i], true);

			// The class is checked only after the selection has been applied, so a failure here
			// leaves the new marks in place.
			AlfaClass alfClass = ms.FindClassByName(curClassName);
			if (alfClass==null)
				throw new PrideRenException(Tr.Translate("The class has not been found ") + curClassName);
		}

        public string GetDefaultPicture(string aClassName)
        {
            AlfaClassSettings settings = ms.ViewManager.GetDefaultClassSettings(aClassName);
            // Returns "" when the class has no default settings.
            if( settings == null )
                return "";
            return settings.Picture;            
        }

        public AutoSuggestList GetSuggestor(PresentationEvent ev)
        {
            // No auto-suggest list is ever offered.
            return null;
        }

        #endregion

    }
}
