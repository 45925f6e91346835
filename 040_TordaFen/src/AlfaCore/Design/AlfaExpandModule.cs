namespace AlfaCore.Design
{
    /// <summary>
    /// One module of the Expand desktop: the licensable module type with the name, caption, hint
    /// and picture its link shows.
    /// </summary>
    public class AlfaExpandModule
    {
        public AlfaExpandModule(ExpandModule.Types aType)
        {
            Type = aType;
            Name = aType.ToString();
            Caption = ExpandModule.GetCaption(aType);
            Hint = Caption;
            Picture = Name + ".png";
        }

        public ExpandModule.Types Type { get; }

        /// <summary>The module type's name; the link's id, by which the desktop opens the module's designer.</summary>
        public string Name { get; }

        public string Caption { get; }

        public string Hint { get; }

        /// <summary>The file name of the module's system icon.</summary>
        public string Picture { get; }
    }
}
