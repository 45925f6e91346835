// Stand-in for FlexCel's TSheetProtectionOptions (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TSheetProtectionOptions
    {
        /// <param name="allOptions">The value every option starts with.</param>
        public TSheetProtectionOptions(bool allOptions)
        {
            Contents = allOptions;
            Scenarios = allOptions;
            SelectUnlockedCells = allOptions;
            ColumnFormatting = allOptions;
        }

        /// <summary>True: the contents of locked cells are protected.</summary>
        public bool Contents { get; set; }

        /// <summary>True: the scenarios are protected.</summary>
        public bool Scenarios { get; set; }

        /// <summary>True: users may still select unlocked cells.</summary>
        public bool SelectUnlockedCells { get; set; }

        /// <summary>True: users may still format (resize, hide) columns.</summary>
        public bool ColumnFormatting { get; set; }
    }
}
