using Newtonsoft.Json;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Інформація для ReportDesigner про перелік функцій
/// та оформлення звіту
/// </summary>
public class AlfaReportDesignerOptions
{
    /// <summary>
    /// Тип оформлення звіту
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Звіт
        /// </summary>
        Report = 0,

        /// <summary>
        /// Публікація
        /// </summary>
        Publication = 1,
    }

    /// <summary>
    /// Вигляд фільтра, який користувач може вибрати
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Простий
        /// </summary>
        Simple = 0,

        /// <summary>
        /// Складний
        /// </summary>
        Complex = 1,
    }

    /// <summary>
    /// Вигляд оформлення сторінки
    /// </summary>
    public enum PageLayoutType
    {
        /// <summary>
        /// Одна сотрінка на лист А4
        /// </summary>
        Single = 0,

        /// <summary>
        /// Дві сторінки на лист А4
        /// </summary>
        Double = 1,
    }

    /// <summary>
    /// Default - тип вивода данных на экран 
    /// </summary>
    public enum ResultPOType
    {
        /// <summary>
        /// DataSet из базы данных
        /// </summary>
        Dataset = 0,
                
        /// <summary>
        /// Таблица типа "Матрица" - 2-words table
        /// </summary>
        Matrix = 1,

        /// <summary>
        /// Graphic - графічне зображення з датами
        /// </summary>
        Gantt = 2,

        /// <summary>
        /// Diagram - графічне зображення, в якому великий об'єм інформації
        /// </summary>
        Diagram = 3,

        /// <summary>
        /// Business graphic - графічне зображення бізнес-аналітики
        /// </summary>
        BusinessGraphic = 4
    }

    /// <summary>
    /// Тип оформлення звіту
    /// </summary>
    private Type reportType = Type.Report;

    /// <summary>
    /// Вигляд фільтра, який користувач може вибрати
    /// </summary>
    private FilterType filter = FilterType.Simple;

    /// <summary>
    /// Вигляд оформлення сторінки
    /// </summary>
    private PageLayoutType pageLayout = PageLayoutType.Single;

    /// <summary>
    /// Default - тип вивода данных на экран 
    /// </summary>
    private ResultPOType resultPresentationType = ResultPOType.Dataset;

    /// <summary>
    /// Перелік імен функцій, які можуть бути викликані 
    /// </summary>
    private AlfaStrArray controlGroupsNames = new AlfaStrArray();

    /// <summary>
    /// Constructor
    /// </summary>
    public AlfaReportDesignerOptions()
    {
    }

    /// <summary>
    /// Тип оформлення звіту
    /// </summary>
    public Type ReportType
    {
        // The setter does no validation, so an integer cast to Type outside Report and Publication
        // is stored as given.
        set { reportType = value; }
        get { return reportType; }
    }

    /// <summary>
    /// Вигляд фільтра, який користувач може вибрати
    /// </summary>
    public FilterType Filter
    {
        // Stored without a range check; defaults to Simple.
        set { filter = value; }
        get { return filter; }
    }

    /// <summary>
    /// Вигляд оформлення сторінки
    /// </summary>
    public PageLayoutType PageLayout
    {
        // Stored without a range check; defaults to Single.
        set { pageLayout = value; }
        get { return pageLayout; }
    }

    /// <summary>
    /// Default - тип вивода данных на экран 
    /// </summary>
    public ResultPOType ResultPresentationType
    {
        // Stored without a range check; defaults to Dataset, the value 0.
        set { resultPresentationType = value; }
        get { return resultPresentationType; }
    }

    /// <summary>
    /// Перелік імен функцій, які можуть бути викликані 
    /// </summary>
    public AlfaStrArray ControlGroupsNames
    {
        // The assigned array is kept by reference, so later changes by the caller show up here;
        // null is accepted and then returned by the getter.
        set { controlGroupsNames = value; }
        get { return controlGroupsNames; }
    }
}
