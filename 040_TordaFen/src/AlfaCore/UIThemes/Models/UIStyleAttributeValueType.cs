/*
 * Value kinds a style attribute holds, with fixed numbers from 0 to 4.
 */
using System;
using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
    public enum UIStyleAttributeValueType
    {
        Int = 0,
        Color = 1,
        String = 2,
        Image = 3,
        File = 4,
    }
}
