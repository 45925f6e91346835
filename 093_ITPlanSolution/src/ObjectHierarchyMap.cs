/*
 * Declares ObjectHierarchyMap, an empty class with only a parameterless constructor.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using FlexCel.Core;
using PrideRen;
using MibeNor;
using ObdaLix;

namespace ITPlanSolution
{
    public class ObjectHierarchyMap
    {
        public ObjectHierarchyMap()
        {
        }
    }
}
