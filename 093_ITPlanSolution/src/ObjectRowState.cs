/*
 * Row display states: Normal, four colours, and category or object group rows.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.ComponentModel;

namespace ITPlanSolution
{
    public enum ObjectRowState
    {
        Normal = 0,
        Red = 1,
        Blue = 2,
        Green = 3,
        Yellow = 4,
        Category = 5,
        ObjectGroup = 6
    }
}
