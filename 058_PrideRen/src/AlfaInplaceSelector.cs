/*
 * Embeds a search view inside a master presentation object and turns what the user selects there
 * into a drop event on that master. Init takes the operation buttons from the master and picks
 * one, either the one named in previously stored settings or the first button. SetOperation then
 * builds a fresh search view from the selector definition that the master produces for that
 * button. GetSelectorSelection gathers the selected references from the view's data sets and
 * explorers, keeping only those that match their drag classes, and CreatePresentationEvent wraps
 * them for the master. Settings are handed in through IPSRunTimeSettings, used once by
 * SetOperation, and captured again by GetSelectorSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using MibeNor;
using Microsoft.Extensions.Primitives;

namespace PrideRen
{
    /// <summary>
    /// Класс инлайн-селектора
    /// </summary>
    public class AlfaInplaceSelector:AlfaPresentationObject
    {
        /// <summary>
        /// The owner of this selector. It supplies the buttons, the base reference and the selector
        /// definitions, and it receives the drop event.
        /// </summary>
        private AlfaPresentationObject masterObject;
        /// <summary>
        /// Stays null until SetOperation finds a button. While it is null, CreatePresentationEvent
        /// returns null.
        /// </summary>
        private AlfaButton curOperation;
        /// <summary>
        /// Replaced every time the operation changes; the previous view is disposed first.
        /// </summary>
        private AlfaView searchView;
        private AlfaButtonArray operations = new AlfaButtonArray();

        /// <summary>
        /// Конструктор
        /// </summary>
        public AlfaInplaceSelector(AlfaPresentationObject aMasterObject)
        {
            masterObject=aMasterObject;
            // ms is taken from the master at construction, so class lookups in this object use the
            // master's model source.
            ms = masterObject.ModelSource;
        }
        
        /// <summary>
        /// Инициализация
        /// </summary>
        public override void Init()
        {
            try
            {
                // If the master offers no buttons, Init returns with no operation set.
                operations = masterObject.GetInplaceSelectorButtons();
                if (operations.Count == 0)
                    return;

                // With stored settings, the operation is looked up by name. If no button has that
                // name, no operation is set and ipsSettings is not cleared, so it is applied by
                // the next SetOperation call.
                if (ipsSettings != null)
                {
                    AlfaButton buttonSelected = operations.FindByName(ipsSettings.Operation);
                    if( buttonSelected != null )
                        SetOperation(buttonSelected.Id);
                }
                else
                    if (operations.Count > 0)
                        SetOperation(operations[0].Id);
            }
            catch (Exception ex)
            {
                // Failures, including the PrideRenException from SetOperation, are only logged.
                // The selector can then be left with no operation or no view.
                LogHelper.WriteDebug( LogSubjects.Exception,ex.Message, ex );
            }
        }
        /// <summary>
        /// Получить установки 
        /// </summary>
        /// <returns></returns>
        public IPSRunTimeSettings GetSelectorSettings()
        {
            // When no operation is set, Operation keeps its default empty string.
            IPSRunTimeSettings settings = new IPSRunTimeSettings();
            if (curOperation != null) 
                settings.Operation = curOperation.Name;

            if (searchView != null)
            {
                AlfaControlArray controls = searchView.GetAllControls();
                for (int cnt = 0; cnt < controls.Count; cnt++)
                {
                    if (controls[cnt].PresentationObject != null)
                    {
                        // Each child is told to save its settings before its RunTimeSettings is
                        // read, so the snapshot reflects its current state.
                        controls[cnt].PresentationObject.SaveRunTimeSettings();
                        settings.ViewSettings.Add(controls[cnt].PresentationObject.RunTimeSettings);
                    }
                }
            }
            return settings;
        }
        /// <summary>
        /// Установка настроек селектора на сервере
        /// </summary>
        public IPSRunTimeSettings IPSRunTimeSettings
        {
            // Write-only. It must be set before Init or SetOperation to affect which operation is
            // chosen and how the view is restored. SetOperation clears it after use.
            set {ipsSettings = value; }
        }
        /// <summary>
        /// Возможные операции
        /// </summary>
        public AlfaButtonArray Operations
        {
            get { return operations; }
            set { operations = value; }
        }
        /// <summary>
        /// Текущая операция
        /// </summary>
        public AlfaButton CurrentOperation
        {
            get { return curOperation; }
        }
        /// <summary>
        /// Представление - хозяин селектора
        /// </summary>
        public AlfaPresentationObject MasterObject
        {
            get { return masterObject; }
        }
        /// <summary>
        /// Возвращает имена опреаций
        /// </summary>
        public ArrayList OperationNames
        {
            get
            {
                // Entries match operations by index, holding each button's translated
                // OperationCaption.
                ArrayList names = new ArrayList();
                for (int i = 0; i < operations.Count; i++)
                {
                    string caption = operations[i].OperationCaption;
                    caption = Tr.TranslateMM(caption);
                    names.Add(caption);
                }
                return names;
            }
        }

        /// <summary>
        /// Перевод названия кнопки в понятный вид - задействует словарь
        /// </summary>
        /// <param name="aBtn"></param>
        /// <returns></returns>
        public string GetBtnOperationName(AlfaButton aBtn)
        {
            return Tr.TranslateMM(aBtn.OperationCaption);
        }

        /// <summary>
        /// Представление содержащее область поиска.
        /// </summary>
        public AlfaView CurrentView 
        {
            get {return searchView; }
        }
        /// <summary>
        /// Устанавливает операцию с кнопкой. На основе установленной операции происходит построение содержимого селектора 
        /// </summary>
        /// <param name="aBtnId">Ид. кнопки.</param>
        public void SetOperation(string aBtnId)
        {
            // A linear search by Id that stops at the first match.
            AlfaButton curBtn = null;
            for (int i = 0; i < operations.Count; i++)
            {            
                if (operations[i].Id == aBtnId)
                {
                    curBtn = operations[i];
                    break;
                }
            }
            if (curBtn == null)
                throw new PrideRenException(String.Format(Tr.Translate("Button with ID {0} does not exist in selector"), aBtnId));
           
            // Choosing the current button again does nothing, so the existing view and its state
            // are kept.
            if (curOperation == curBtn)
                return;

            curOperation = curBtn;
     
            if (searchView != null)
            {
                searchView.Dispose();
                searchView = null;
            }
       
            string selectorName=curBtn.ObjectSelector;

            // ObjectSelector is swapped to the inline selector so that OnGetSelector and
            // CreateObjectSelectorDef build the inline form. The original name is put back once the
            // definition has been requested.
            curBtn.ObjectSelector = curBtn.InplaceSelector;

			// The action is built from the button while ObjectSelector still holds the inline
			// selector name, and it carries the master's base reference.
			AlfaActionInfo action =new AlfaActionInfo(curBtn);
       
            // Установка селектора кнопки
			action.Reference = this.masterObject.BaseReference;
			// OnGetSelector runs before CreateObjectSelectorDef, and ObjectSelector is restored
			// only after both calls.
			this.masterObject.OnGetSelector(action);
			this.masterObject.CreateObjectSelectorDef(action, true);
			curBtn.ObjectSelector = selectorName;

			// With no definition, curOperation has already changed but searchView is null, so
			// GetSelectorSelection returns an empty array.
			if( action.SelectorInfo.SelectorDef == null )
				return;
			
			// Создаем view
            AlfaViewDef viewDef = AlfaSelectorDef.CreateDefaultSelectorViewDef();
			// The view is built from the default selector view definition, and the button's
			// selector information is attached to it.
			AlfaView view = new AlfaView(ms, viewDef, viewDef.RunTimeIdStr);
			view.ViewType=QuanoLix.AlfaViewType.InplaceSelector;
            view.SelectorInfo = action.SelectorInfo;		
		
			// Устанавливаем контекст
			view.SetBaseReference(this.masterObject.BaseReference);
			view.ShowDeveloperInfo = false;

			// Order matters here. The view is initialised without fetching data, then stored
			// settings are applied, then CompleteInit runs with RestoreSettings true for that call
			// only.
			view.InitWithoutGetData();


            // Восстанавливаем настройки отображения 
            if (ipsSettings != null)
            {
                for(int i=0;i<ipsSettings.ViewSettings.Count;i++)
                    view.SetRunTimeSettings(((PORunTimeSettings)ipsSettings.ViewSettings[i]));
                
                // рантайм инфо не пригождается больше
                ipsSettings = null;
            }
            view.RestoreSettings = true;
			view.CompleteInit();	
            view.RestoreSettings = false;
            searchView = view;

			// включение перетаскиваемых классов
			AlfaStrArray dragClasses = view.SelectorInfo.SelectableClasses;
			AlfaStrArray dragAlfClasses = new AlfaStrArray();
			for (int i = 0; i < dragClasses.Count; i++)
			{
                string stereotype="";
                string pureClassName=AlfaClass.ParseClassName(dragClasses[i],ref stereotype);

				AlfaClass alfaClass = ms.FindClassByName(pureClassName);
				if( alfaClass != null )
					dragAlfClasses.Add(dragClasses[i]);
			}
			// If no class matches, drag classes are not assigned on the new view's children.
			if (dragAlfClasses.Count > 0)
				SetDragClasses(searchView, dragAlfClasses);
			
			
        }

		/// <summary>
		/// Устанавливает перетаскиваемые классы для view		
		/// </summary>
		private void SetDragClasses(AlfaView aView, AlfaStrArray aFullClassNames)
		{
            // GetChildObjects collects the view and everything below it. Only data sets and
            // explorers receive the array, and all of them share the same instance.
            PresentationObjectArray pObjects = new PresentationObjectArray();
            aView.GetChildObjects(pObjects);

			for (int i = 0; i < pObjects.Count; i++)
			{
                IPresentationObject pObject = (IPresentationObject)pObjects[i];
				if ( (pObject is AlfaPresentationDataSet) ||  (pObject is AlfaPresentationExplorer))
				{
					((AlfaPresentationObject)pObject).DragClasses = aFullClassNames;
				}
			}
		}

        #region Navigation

        /// <summary>
        /// Collects this object first, then the master's chain of parents.
        /// </summary>
        public override void GetParentObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (masterObject != null)
                masterObject.GetParentObjects(anArray);
        }

        /// <summary>
        /// Collects this object first, then the search view's tree of children.
        /// </summary>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (searchView != null)
                searchView.GetChildObjects(anArray);
        }

        /// <summary>
        /// A lazy version of GetChildObjects that yields the same order.
        /// </summary>
        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
            if (searchView != null)
            {
                foreach (var o in searchView.TraverseChildObjects())
                    yield return o;
            }
        }

        /// <summary>
        /// Возвращает выделенные объекты в селекторе
        /// </summary>
        public AlfaRefArray GetSelectorSelection()
        {
            // From data sets, every row marked IsSelected is taken. From explorers, only the
            // selected node is taken. Each reference is checked against the DragClasses of the
            // object it came from, so an object with an empty DragClasses contributes nothing.
            AlfaRefArray retVal = new AlfaRefArray();

            if (searchView == null) 
                return retVal;

			PresentationObjectArray pObjects = new PresentationObjectArray();
            searchView.GetChildObjects(pObjects);

			for (int cnt = 0; cnt < pObjects.Count; cnt++)
			{
				if (pObjects[cnt] is AlfaPresentationDataSet)
				{
					AlfaPresentationDataSet pds = (AlfaPresentationDataSet)pObjects[cnt];
					if (pds.DataSet == null)
						continue;
					
					
					for (int i = 0; i < pds.DataSet.Count; i++)
					{
                        if (pds.DataSet[i].IsSelected && IsValidSelection(pds.DragClasses, pds.DataSet[i].Reference, pds.DataSet[i].Stereotype))
							retVal.Adjoin(pds.DataSet[i].Reference);
					}
				} 
                if(pObjects[cnt] is AlfaPresentationExplorer)
				{
                    AlfaPresentationExplorer pe = (AlfaPresentationExplorer)pObjects[cnt];
					if (pe.Explorer != null)
					{
                        AlfaExplNode node = pe.Explorer.SelectedNode;
						if (node != null )
                        {
                            if (IsValidSelection(pe.DragClasses, node.Reference,node.Stereotype))
							    retVal.Adjoin(node.Reference);
                        }
					}
				}

			}
            return retVal;
        }
        #endregion

		/// <summary>
		/// Создает событие селектора
		/// </summary>
		public PresentationEvent CreatePresentationEvent(AlfaPresentationManager aMngr)
		{
            // Returns null when no operation is set or nothing valid is selected, so callers must
            // handle null.
            if (curOperation == null)
				return null;

            AlfaRefArray selObjs=GetSelectorSelection();
            
			// Нет выбранных объектов	
            if (selObjs.Count == 0)
				return null;

            AlfaActionInfo info = new AlfaActionInfo(curOperation);

            // The event is addressed to the master's Id. Arg holds the references joined by
            // commas, and ActionInfo is built from the current operation.
            PresentationEvent ev = aMngr.CreateEvent(this.masterObject.Id, PresentationEventType.DropExternalObject);
            ev.Arg = selObjs.ToCommaString();
            ev.ActionInfo = info;

            return ev;
        
        }

		/// <summary>
		/// Перезачитывает настройки из собственно селектора
		/// </summary>
		public void Rescan()
		{		
		}

        /// <summary>
        /// Returns true when some entry names a model class whose Id equals aRef.ClassId, and that
        /// entry either has no stereotype or its stereotype's index equals aStereotypeIndex. An
        /// entry with no stereotype therefore accepts every stereotype of its class. Entries whose
        /// class is not found are skipped.
        /// </summary>
        private bool IsValidSelection(AlfaStrArray aClassNames, AlfaReference aRef, int aStereotypeIndex)
        {
            bool retVal = false;
            for (int i = 0; i < aClassNames.Count; i++)
            {
                string stereotype = "";
                string pureClassName = AlfaClass.ParseClassName(aClassNames[i], ref stereotype);

                AlfaClass alfaClass = ms.FindClassByName(pureClassName);
                if (alfaClass != null)
                {
                    if (alfaClass.Id == aRef.ClassId)
                    {
                        if( string.IsNullOrEmpty(stereotype) == true) // no sterotype
                        { 
                            retVal = true;
                            break;
                        }

                        if( alfaClass.GetStereotypeIndex(stereotype)==aStereotypeIndex)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

    }
}
