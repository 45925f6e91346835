/*
 * Base type supplying the id shared by plane shapes, edges and labels.
 */
using System;

namespace ITPlanSolution.BPMN
{
    public class BPMN_DiagramElement
    {
        public String id { get; set; } = "";
    }
}
