// Stand-in for FlexCel's TDataValidationInfo (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    /// <summary>
    /// This stub's properties are internal and can be set only through the constructor, unlike
    /// FlexCel's class, whose validation settings are public properties that the caller can read
    /// and change.
    /// </summary>
    public class TDataValidationInfo
    {
        public TDataValidationInfo(TDataValidationDataType aValidationType, TDataValidationConditionType aCondition,
            string aFirstFormula, string aSecondFormula, bool anIgnoreEmptyCells, bool anInCellDropDown,
            bool anExplicitList, bool aShowErrorBox, string anErrorBoxCaption, string anErrorBoxText,
            bool aShowInputBox, string anInputBoxCaption, string anInputBoxText, TDataValidationIcon anErrorIcon)
        {
            ValidationType = aValidationType;
            Condition = aCondition;
            FirstFormula = aFirstFormula;
            SecondFormula = aSecondFormula;
            IgnoreEmptyCells = anIgnoreEmptyCells;
            InCellDropDown = anInCellDropDown;
            ExplicitList = anExplicitList;
            ShowErrorBox = aShowErrorBox;
            ErrorBoxCaption = anErrorBoxCaption;
            ErrorBoxText = anErrorBoxText;
            ShowInputBox = aShowInputBox;
            InputBoxCaption = anInputBoxCaption;
            InputBoxText = anInputBoxText;
            ErrorIcon = anErrorIcon;
        }

        internal TDataValidationDataType ValidationType { get; }
        internal TDataValidationConditionType Condition { get; }
        /// <summary>"=Name" or "=Sheet!$A$1:$A$9" for a list from cells, "=\"a,b,c\"" for a list of literals.</summary>
        internal string FirstFormula { get; }
        internal string SecondFormula { get; }
        internal bool IgnoreEmptyCells { get; }
        internal bool InCellDropDown { get; }
        internal bool ExplicitList { get; }
        internal bool ShowErrorBox { get; }
        internal string ErrorBoxCaption { get; }
        internal string ErrorBoxText { get; }
        internal bool ShowInputBox { get; }
        internal string InputBoxCaption { get; }
        internal string InputBoxText { get; }
        internal TDataValidationIcon ErrorIcon { get; }
    }
}
