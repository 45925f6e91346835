namespace AlfaCore.UIThemes.Models
{
    /// <summary>
    /// A style setting as it applies in the current theme: which style it sets, the kind of its
    /// value and the value itself (the theme's own value where it has one, else the default).
    /// </summary>
    public class EffectiveUIStyleAttribute
    {
        public EffectiveUIStyleAttribute(UIStyleType styleType, UIStyleAttributeValueType type, string value)
        {
            StyleType = styleType;
            Type = type;
            Value = value ?? string.Empty;
        }

        public UIStyleType StyleType { get; }

        public UIStyleAttributeValueType Type { get; }

        public string Value { get; }

        public override string ToString()
        {
            return StyleType + "=" + Value;
        }
    }
}
