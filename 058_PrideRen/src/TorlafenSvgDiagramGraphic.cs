/*
 * Renders a diagram into an SVG graphics object and adds the client-side script and markup for
 * selection, hover hints and hyperlinks. RenderToAlfaSvgGraphics points the diagram state at an
 * SVG-backed graphics context, renders every object, and then restores the state. It then walks
 * the semantic elements the render recorded, pre-drawing the outline of the one matching the
 * base-class selection. It also stores each element's outline as a torlafenShape attribute and
 * wires mouse and click handlers on the element's children. GetRawSvgText runs this render and
 * returns the SVG text, or an empty string when no diagram is set.
 */
using QuanoLix;
using System;
using System.Drawing;

namespace PrideRen
{

    /// <summary>
    /// Renders a TorlafenDiagram as SVG, with click selection, hover hints and hyperlink handlers.
    /// </summary>
    public class AlfaSvgDiagramGraphic : AlfaSvgBusinessGraphic
    {
        private AlfaDiagram diagram;
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

        public AlfaSvgDiagramGraphic()
            : base()
        {
        }

        public AlfaDiagram Diagram
        {
            set { diagram = value; }
            get { return diagram; }
        }
        /// <summary>
        /// Uses the diagram's format size when a diagram is set, otherwise the base size; PreRender
        /// copies its width into the style.
        /// </summary>
        protected override System.Drawing.Size GetSize()
        {
            if (diagram != null)
            {
                return diagram.FormatSize;
            }
            else
            {
                return base.GetSize();
            }
        }
        public override void PreRender()
        {
            style.Width = GetSize().Width;
        }

        public override bool UseAlfaSvgGraphicsRendering => true;

        /// <summary>
        /// Returns null when no diagram is set. SetGraphics must come before the object renders so
        /// they draw into g, and RestoreGraphics puts the previous graphics back; the semantic
        /// elements are read only after rendering has produced them.
        /// </summary>
        public override AlfaSvgGraphics RenderToAlfaSvgGraphics()
        {
            if (diagram == null) return null;
            // The canvas size is the diagram's format size converted to device units by its state.
            Size ps = diagram.State.ToDevSize(diagram.FormatSize);
            AlfaSvgGraphics g = new AlfaSvgGraphics(ps.Width, ps.Height);
            AlfaGraphics ag = new AlfaGraphics(g);

            diagram.State.SetGraphics(ag);
            for (int i = 0; i < diagram.Objects.Count; i++)
                diagram.Objects[i].Render();
            diagram.State.RestoreGraphics();

            //javaScript setzen
            g.AddJavaScript(GetBasicScripts());
            g.AddJavaScript(GetTooltipScripts());
            g.AddJavaScript(GetHyperlinkScripts());

            AlfaSvgSemElementArray semElements = g.GetSemElements();
            // highlight selection
            string curSel = "null", selPath = "";
            // Finds the first semantic element whose reference equals the selection. curSel then
            // takes its id and selPath its outline path; otherwise curSel stays the text 'null'
            // and selPath stays empty.
            if (!selection.IsEmpty) {
                for (int i = 0; i < semElements.Count; i++)
                {
                    AlfaSvgSemElement se = semElements[i];
                    if (se.Reference.Equals(selection))
                    {
                        curSel = se.Id;
                        selPath = g.CreatePathData(se.Shape);
                        break;
                    }
                }
            }

            // A single overlay path with id selPath serves as the selection highlight;
            // setSelection below moves it by rewriting its d attribute and style.
            AlfaSvgElement selPathPath = new AlfaSvgElement("path");
            g.Elements.Add(selPathPath);
            selPathPath.AddAttribute("id", "selPath");
            selPathPath.AddAttribute("stroke", "black");
            selPathPath.AddAttribute("fill", "none");
            selPathPath.AddAttribute("stroke-width", "3");
            selPathPath.AddAttribute("d", selPath);
            if (selPath != "null") selPathPath.AddAttribute("style", "visibility:visible");
            else selPathPath.AddAttribute("style", "visibility:hidden");

            // add hint
            AlfaSvgElement hint = new AlfaSvgElement("g");
            g.Elements.Add(hint);
            hint.AddAttribute("id", "torlafenHint");

            AlfaSvgElement eM = new AlfaSvgElement("rect");
            hint.Children.Add(eM);
            eM.AddAttribute("id", "ttr");
            eM.AddAttribute("x", "0");
            eM.AddAttribute("y", "0");
            eM.AddAttribute("width", "100");
            eM.AddAttribute("height", "16");
            eM.AddAttribute("style", "visibility:hidden");

            eM = new AlfaSvgElement("text");
            hint.Children.Add(eM);
            eM.AddAttribute("id", "ttt");
            eM.AddAttribute("x", "0");
            eM.AddAttribute("y", "0");
            eM.AddAttribute("style", "visibility:hidden");
            eM.Text = "dynamic text";

            // add javascript text
            String js = "selection = '" + curSel + "';\r\n";
            js += "\r\n";
            // setSelection clears the variable, hides the highlight and copies the clicked shape's
            // outline into it; it returns early when there is no selPath element, and any script
            // error is swallowed by the empty catch.
            js += "function setSelection(evt)\r\n";
            js += "{\r\n";
            js += "  try {\r\n";
            js += "    selection = null;\r\n";
            js += "    var sel = document.getElementById('selPath');\r\n";
            js += "    if ( sel == null ) return;\r\n";
            js += "    sel.setAttribute('style', 'visibility: hidden');\r\n";
            js += "    var semElem = evt.target;\r\n";
            js += "    var shape = semElem.getAttribute('torlafenShape');\r\n";
            // Clicks on child elements walk up to the nearest ancestor that carries a
            // torlafenShape outline. The loop continues while getAttribute returns '' or null.
            js += "    while(shape == null || shape == '') {\r\n";
            js += "      semElem = semElem.parentNode;\r\n";
            js += "      if(semElem == null) return;\r\n";
            js += "      shape = semElem.getAttribute('torlafenShape');\r\n";
            js += "    }\r\n";
            js += "    sel.setAttribute('d', shape);\r\n";
            js += "    sel.setAttribute('style','visibility: visible');\r\n";
            js += "  } catch(err) {}\r\n";
            js += "}\r\n";
            g.AddJavaScript(js);

            // name objects and add handlers
            for (int i = 0; i < semElements.Count; ++i)
            {
                AlfaSvgSemElement se = semElements[i];
                String shape = g.CreatePathData(se.Shape);
                // Only elements with a non-empty outline get torlafenShape, so selection can find
                // a shape on an ancestor.
                if (shape != "")
                    se.AddAttribute("torlafenShape", shape);
            }

            // Handlers go on each child of a semantic element, not on the element itself, so an
            // element without children gets none. Hover handlers are added only when there is a
            // hint, and a click handler only when the reference is not empty.
            for (int i = 0; i < semElements.Count; ++i)
            {
                AlfaSvgSemElement se = semElements[i];
                for (int j = 0; j < se.Children.Count; ++j)
                {
                    AlfaSvgElement se2 = se.Children[j];

                    if (se.Hint != "")
                    {
                        se2.AddAttribute("torlafenHint", se.Hint);
                        se2.AddHandler("onmouseover", "showHint(evt);");
                        se2.AddHandler("onmouseout", "hideHint(evt);");
                    }

                    if (!se.Reference.IsEmpty)
                    {
                        // The click first updates the highlight, then calls goToHyperlink with the
                        // reference's string form and its ClassId, each wrapped in single quotes.
                        string cmd = "setSelection(evt); goToHyperlink(evt, '" + se.Reference + "','" + se.Reference.ClassId + "');";
                        se2.AddHandler("onclick", cmd);
                    }
                }
            }

            return g;
        }

        /// <summary>
        /// Renders afresh on every call.
        /// </summary>
        public override String GetRawSvgText()
        {
            AlfaSvgGraphics g = RenderToAlfaSvgGraphics();
            if (g == null) return "";
            return g.GetSvgText();
        }
    }
}
