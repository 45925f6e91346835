/*
 * Holds a name, background and border colour strings, a group number and an optional second
 * SvgColor for hover, all as mutable properties with no validation.
 */
namespace SolnoLor.Common
{
    public class SvgColor
    {

        /// <summary>
        /// The only constructor overwrites these defaults, so the initial values of group, name and
        /// the colour strings are never seen from outside.
        /// </summary>
        private int group = 1;
        private string name = "";
        private string backColor = "";
        private string borderColor = "";
        /// <summary>
        /// The constructor leaves this null; it stays null until HoverColor is assigned.
        /// </summary>
        private SvgColor hoverColor = null;

        public SvgColor(string aName, string aBackColor, string aBorderColor, int aGroup)
        {
            name = aName;
            backColor = aBackColor;
            borderColor = aBorderColor;
            group = aGroup;

        }

        public string Name
        {

            get
            {
                return name;
            }
            set
            {
                name = value;
            }

        }

        public int Group
        {

            get
            {
                return group;
            }
            set
            {
                group = value;
            }

        }
        
        public string BackColor
        {

            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
            }

        }

        public string BorderColor
        {

            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
            }

        }

        /// <summary>
        /// SvgColor is a class, so this stores a reference, and changes to the hover object show
        /// through every SvgColor that shares it.
        /// </summary>
        public SvgColor HoverColor
        {

            get
            {
                return hoverColor;
            }
            set
            {
                hoverColor = value;
            }

        }

    }
}
