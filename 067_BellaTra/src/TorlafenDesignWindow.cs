namespace BellaTra
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    /// <summary>
    /// Tells a design window's host what to do with documents, menus, toolbars, the status bar and
    /// panels.
    /// </summary>
    public enum AlfaDesignEventType
    {
        None,    
        ClearDocumentContainer,  // Удаление документа не были, просто очистить. 
        DocumentClosed,          // Документ был закрыт.
        DocumentChanged,         // Документ был изменён.
        AddMenu,                 // Нужно добавить специфическое меню
        RemoveMenu,              // Нужно удалить меню
        AddToolBar1,             // Нужно добавить строку инструментов
        AddToolBar2,             // Нужно добавить еще строку инструментов
        RemoveToolBar1,          // Нужно удалить строку инструментов
        RemoveToolBar2,          // Нужно удалить еще строку инструментов
        /// <summary>
        /// StatusString1 to StatusString4 map in order to the four parts of the status bar.
        /// </summary>
        StatusString1,           // Показать строку в первой части страки состояния
        StatusString2,           // Показать строку во второй части страки состояния
        StatusString3,           // Показать строку в первой третьей части страки состояния
        StatusString4,           // Показать строку в первой четвертой части страки состояния
        GridCaption,             // Добавить деревья в окно, содержащее таблицу
        AddDocument,
        SelectDocument,
        RemoveDocument,
        RescanDocument,          // Перестроить окно документа.
        RescanDesignExplorers,   // Перестроить панели навигаторов.
        FindDesignObject,        // Найти объект на дизайн-панелях.
        ObjectDeleted,           // Был удален элемент - теперь нужно перерисовать документ после обновления БД и обновить список их на Explorers
        Rescan,                  // Обновить документ после перезакачки данных в схему с сервера
        ShowPropertyGrid,
        HidePropertyGrid,
        GenerateCustomEditor,
        ShowInfo,
        ShowWarning,
        ShowError,
        RescanDocuments,
        SaveChanges,
        RemoveAllDocuments,
        MetaModelSynchronized,   // Обновить документ после перезакачки данных в схему с сервера
        OpenWebAppDesignPage,
        HandleSaveChangesError,
        OpenWebExpandPage,
        ReopenDatabase,
        MetaModelChanged
    };

    /// <summary>
    /// Single event signature used for every TorlafenDesignEventType.
    /// </summary>
    public delegate void AlfaDesignEventHandler(AlfaDesignEvent e);

    /// <summary>
    /// Contract that each document window in the designer implements.
    /// </summary>
    public interface IDesignWindow
    {
        void Activate();
        void Deactivate();
        void Rescan(object anObj);
        void Close();

        string GetDocumentCaption();

        DesignObjectInfo BaseObject { get; set; }
    }

    /// <summary>
    /// Editor plugged into the property grid through the Windows Forms editor service.
    /// </summary>
    public interface AlfaIDEditor
    {
        System.Windows.Forms.Design.IWindowsFormsEditorService Service { get; set; }

        AlfaModelSource ModelSource   { get; }
        AlfaObjDescriptor Descriptor   { get; set; }
        AlfaObjPropDescriptor Property { get; set; }
        
        object EditValue { get; set; }
        bool ReadOnly  { get; set; }
    }

    public interface IAlfaCollectionObjDescriptorEx : IAlfaCollectionObjDescriptor
    {
        /// <summary>
        /// The index of the selected item in the collection is passed in along with the collection.
        /// </summary>
        object CreatePropertyInstance(AlfaObjPropDescriptor aProperty, System.Collections.ArrayList aCollection, int aSelIndex);
    }
}
