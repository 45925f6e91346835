using Newtonsoft.Json;
using System.Xml;

namespace AlfaCore;

/// <summary>
/// Опис елементи управління, які активізують певну функцію,
/// наприклад, відкриття формуляра.
/// Приклад використання- кнопкове управління.
/// </summary>
public class AlfaReportControl
{
    /// <summary>
    /// Ім'я класу, наприклад, AlfaVocC "AlfaVOCV"
    /// </summary>
    private string className = "";

    /// <summary>
    /// Властивість, яка повертає потрібний об'єкт,
    /// наприклад,- AlfaVocV "Zoom"
    /// </summary>
    private string propertyName = "";

    /// <summary>
    /// Метод
    /// </summary>
    private string methodName = "";

    /// <summary>
    /// Повний запит
    /// </summary>
    private string query = "";

    /// <summary>
    /// Constructor
    /// </summary>
    public AlfaReportControl()
    {
    }

    /// <summary>
    /// Ім'я класу, наприклад, AlfaVocC "AlfaVOCV"
    /// </summary>
    public string ClassName
    {
        set { className = value; }
        get { return className; }
    }

    /// <summary>
    /// Властивість, яка повертає потрібний об'єкт,
    /// наприклад,- AlfaVocV "Zoom"
    /// </summary>
    public string PropertyName
    {
        set { propertyName = value; }
        get { return propertyName; }
    }

    /// <summary>
    /// Метод
    /// </summary>
    public string MethodName
    {
        set { methodName = value; }
        get { return methodName; }
    }

    /// <summary>
    /// Повний запит
    /// </summary>
    public string Query
    {
        set { query = value; }
        get { return query; }
    }

    /// <summary>
    /// Зчитує із XML-файла
    /// </summary>
    /// <param name="reader"></param>
    internal void ReadXml(XmlReader reader)
    {
        // Attributes are read by index; any attribute name other than the four below is ignored,
        // and missing ones keep their previous values.
        for (int i = 0; i < reader.AttributeCount; i++)
        {
            // Moves the reader onto the attribute node so Name and Value refer to it.
            reader.MoveToAttribute(i);
            switch (reader.Name)
            {
                case "Class":
                    className = reader.Value;
                    break;
                case "Property":
                    propertyName = reader.Value;
                    break;
                case "Method":
                    methodName = reader.Value;
                    break;
                case "Query":
                    query = reader.Value;
                    break;
            }
        }
        // Returns the reader to the element before IsEmptyElement is checked, since that check
        // applies to the element and not to an attribute.
        reader.MoveToElement();
        // A self-closing element has no end tag, so reading on would consume nodes that belong to
        // the caller.
        if (reader.IsEmptyElement)
            return;
        // Skips any child content up to the matching QueryControl end tag, leaving the reader on
        // it; nested QueryControl elements would stop this early.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "QueryControl")
                break;
        }
    }
}
