namespace PrideRen.PresentationEventHandlers
{
    using QuanoLix;
    using AlfaCore;

    // Вспомогательный класс для хранения состояния для действий с группами объектов, когда нужно подтверждение
    internal class DiagramDesignerEventState
    {
        // Факт последовательного подтверждения действия в подтверждающих диалогах 
        //  для операций с объектами диаграммы
        public bool Confirmed { get; set; } = true;
        // Признак необходимости удаления объектов из группы
        public bool RemoveFromGroup { get; set; }
        // Объект диаграммы, с которым имеет смысл связывать выполняемые операции
        public object ContextObject { get; set; }
        // Действующий объект диаграммы
        public AlfaDiagramObject ActionObject { get; set; }
        // Сведения о дополнительных объектах, которые необходимо добавить к диаграмме в результате выполнения
        //  операции над объектами диаграммы
        public AlfaRefArray Refs { get; set; } = new AlfaRefArray();
        // Признак выполнения действия для объекта диаграммы
        public bool ActionExecuted { get; set; }
        // Исключение, возникшее во время выполнения действия для объекта диаграммы
        public bool Exception { get; set; }
        // Признак выполнения операции создания объекта диаграммы
        public ButtonOperation CreateOperation = ButtonOperation.InsertNewType;
        // Текущая причина запроса подтверждающего диалога 
        public string Current { get; set; } = "";
    }
}
