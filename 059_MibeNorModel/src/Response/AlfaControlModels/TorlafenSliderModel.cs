/*
 * Slider control model, where AlfaSliderModel is tagged "Slider". It holds slider items together
 * with a mode, lock icons, display limits and flags for ranges and locking. Each item has a name,
 * a unit, a color, a lock flag, a value and a range. A value is either a single number or a
 * from-to pair, and both kinds derive from an empty abstract base. The range carries numeric
 * bounds and a step, optional date bounds, and labels.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class AlfaSliderItemModel
    {
        public const string Prefix = "Slider";
        public string Id { get; set; }
        /// <summary>
        /// Derived from Id on each read. For example, Id "s1" gives "s1_Button" and "s1_Parent",
        /// and a null Id gives "_Button".
        /// </summary>
        public string ButtonId => $"{Id}_Button";
        public string ParentId => $"{Id}_Parent";
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Color { get; set; }
        public SliderItemValueBase Value { get; set; }
        public SliderItemRange Range { get; set; }
        
        public bool IsLocked { get; set; }    
    }

    public class AlfaSliderModel: AlfaControlModelBase
    {
        public AlfaSliderModel()
        {
            controlModelType = "Slider";
        }

        public const string DefaultLockIcon = "lock";
        public const string DefaultUnLockIcon = "unlock";

        public IList<AlfaSliderItemModel> Items { get; set; }

        public string SliderMode { get; set; }

        public IconModel SliderOpenIcon { get; set; }

        public IconModel SliderLockedIcon { get; set; }

        public int MaxUnitNameLength { get; set; }

        public int ValueTextLength { get; set; }

        public bool IsRange { get; set; }

        public bool IsLockable { get; set; }

        public double CompareValue { get; set; }
        public string DateFormat { get; set; }

        /// <summary>
        /// Nested mode names, where each constant's value equals its name.
        /// </summary>
        public static class SliderModeType
        {
            public const string None = "None";
            public const string SumLessEqual = "SumLessEqual";
            public const string SumEqual = "SumEqual";
            public const string Date = "Date";
        }
    }


    public class SliderItemRange
    {
        public double MinVal { get; set; }
        public double MaxVal { get; set; }
        public double Step { get; set; }
        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }
        public string MinLabel { get; set; }
        public string MaxLabel { get; set; }
        public string ValueLabel { get; set; }
    }

    public class SliderItemRangeValue:SliderItemValueBase
    {
        public double From { get; set; }
        public double To { get; set; }
    }

    public class SliderItemSingleValue : SliderItemValueBase
    {
        public double Value { get; set; }
    }


    /// <summary>
    /// Empty abstract base that lets Value hold either value kind, so code must check the runtime
    /// type before reading a number.
    /// </summary>
    public abstract class SliderItemValueBase
    {
    }
}
