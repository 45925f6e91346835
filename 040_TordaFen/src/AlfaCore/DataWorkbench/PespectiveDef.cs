/*
 * Describes a perspective by its kind and its mode, both int-backed enums numbered from zero.
 */
using System;
using QuanoLix;
using HtmlAgilityPack;
using static AlfaCore.DataWorkbench.PespectiveDef;
namespace AlfaCore.DataWorkbench
{
    public class PespectiveDef
    {
        public Types Type { get; set; }
        public Modes Mode { get; set; }
        public enum Modes : int
        {
            Disabled,
            Default,
            Custom
        }
        public enum Types : int
        {
            DataSet,
            BusinessGraphic,
            Gantt,
            Diagram
        }
    }
}
