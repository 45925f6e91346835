using System;

namespace TalleRia.Models.ClientContentModels
{
    // Hat ein String-Property leftOrRight (Anzeige links oder rechts in der Masthead)
    // und ein Property element für den Inhalt (Bsp: Menu, Image, Badgecounter, etc.)
    public class MastheadElementClientModel
    {
        /// <summary>
        /// Per the class notes, selects display on the left or the right of the masthead.
        /// </summary>
        public string? leftOrRight { get; set; }
        /// <summary>
        /// Holds any element derived from the base type, such as a menu or an image.
        /// </summary>
        public MastheadElementBaseClientModel? element { get; set; }
    }
}
