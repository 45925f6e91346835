/*
 * Turns the event type and subtype strings of a BrowserRequestEvent into enum values, falling back
 * to None or the enum's default when a string does not parse.
 */
using QuanoLix;
using ObdaLix;
using MibeNor.Model;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using System;

namespace PrideRen
{
    /// <summary>
    /// Общие рассширения для работы с классами из MibeNor.Model.Request
    /// </summary>
    public static class MibeNorExtentions
    {
        /// <summary>
        /// Получить тип события
        /// </summary>
        public static PresentationEventType GetPresentationEventType(this BrowserRequestEvent anEvent)
        {
            PresentationEventType aRet = PresentationEventType.None;
            // Parsing is case-sensitive; a numeric string such as "7" also succeeds, even when no
            // member has that value, and a null string just fails.
            if (Enum.TryParse(typeof(PresentationEventType), anEvent.GetEventType(), out object cast))
                aRet = cast == null ? PresentationEventType.None : (PresentationEventType)cast;
            return aRet;
        }

        /// <summary>
        /// Получить подтип события
        /// </summary>
        public static QuanoLix.ButtonOperation GetPresentationEventSubType(this BrowserRequestEvent anEvent)
        {
            QuanoLix.ButtonOperation aRet = default(QuanoLix.ButtonOperation);
            // Same parsing as the event type: case-sensitive, numeric text accepted, and any
            // failure returns the default ButtonOperation.
            if (Enum.TryParse(typeof(QuanoLix.ButtonOperation), anEvent.GetEventSubType(), out object cast))
                aRet = cast == null ? default(QuanoLix.ButtonOperation) : (QuanoLix.ButtonOperation)cast;
            return aRet;
        }
    }
}
