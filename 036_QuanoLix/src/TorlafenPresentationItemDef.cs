/*
 * Holds the display settings for one class in a presentation: class name, picture, view names,
 * colors and a set of permission flags. It round-trips them as attributes of a single Item
 * element. ReadXml and WriteXml match attributes by name, so their order is free; colors go
 * through ColorTranslator's HTML form and booleans through XmlConvert. Identity rests on the class
 * name alone: Equals, GetHashCode and CompareTo look only at className, so two items with
 * different settings but the same class name count as equal.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Text.Json.Serialization;
using QuanoLix.Utilities;

namespace QuanoLix {
	public class AlfaPresentationItemDef : IComparable, IAlfaXmlSerializable
	{
        [JsonIgnore]
        public string XmlElementTag { get { return "Item"; } }

		string className			  = "";
		string picture			      = "";
		string imageProps		      = "";
		string previewProps	      = "";
		string editView		        = "";
		string navigatorView       = "";
		string preview             = "";
		/// <summary>
		/// Defaults: every permission flag starts true except bShowUsage and bCopy, which start
		/// false. Background and border start transparent.
		/// </summary>
		bool   bHasBorder			      = true;
		Color  bkgColor		          = Color.Transparent;
		/// <summary>
		/// Taken from whichever GUI scheme is current when the instance is constructed; a later
		/// scheme change does not alter items that already exist.
		/// </summary>
		Color  textColor		        = AlfaGuiScheme.CurrentScheme.AppFontColor;
		Color  borderColor	        = Color.Transparent;
		bool   bEdit		            = true;
		bool   bNavigate		        = true;
		bool   bShow		            = true;
		bool   bShowUsage           = false;
		bool   bDelete 	            = true;
		bool   bDetach		          = true;
		bool   bDrag		            = true;
        bool   bCopy                = false;
		/// <summary>
		/// Neither XML method reads or writes helpFile, and JSON ignores it through HelpFile, so it
		/// lives only in memory.
		/// </summary>
		string helpFile             = "";
		string wizardView           = "";
		//---------------------------------------------------

        public AlfaPresentationItemDef() {}
        //----------------------------------------------------------------------

        public AlfaPresentationItemDef(AlfaPresentationItemDef anItem) {
             // Hands the source, this type's XmlElementTag and the new instance to
             // XmlSerializableUtils.Copy. The fields hold their initializer values before that
             // call.
             XmlSerializableUtils.Copy(anItem, XmlElementTag, this);
           }

        //----------------------------------------------------------------------

        public AlfaPresentationItemDef(string aClassName) {
			className = aClassName;
			}
		//----------------------------------------------------------------------

		public string ClassName {
			get {
				return className;
				}
		set {
			className = value;
			}
		}
		//----------------------------------------------------------------------

		public string ImageProperties {
			get {
				return imageProps;
				}
		set {
			imageProps = value;
			}
		}
		//----------------------------------------------------------------------

		public string PreviewProperties {
			get {
				return previewProps;
				}
		set {
			previewProps = value;
			}
		}
		//----------------------------------------------------------------------

		public string EditView {
			get {
				return editView;
				}
		set {
			editView = value;
			}
		}
		//----------------------------------------------------------------------

		public string NavigatorView {
			get {
				return navigatorView;
				}
		set {
			navigatorView = value;
			}
		}
		//-------------------------------------------------------------------

		public string Preview {
			get {
				return preview;
				}
		set {
			preview = value;
			}
		}
		//----------------------------------------------------------------------

		public string WizardView {
			get {
				return wizardView;
				}
		set {
			wizardView = value;
			}
		}
		//----------------------------------------------------------------------

		public string Picture {
			get {
				return picture;
				}
		set {
			picture = value;
			}
		}
		//----------------------------------------------------------------------

		public bool HasBorder {
			get {
				return bHasBorder;
				}
		set {
			bHasBorder = value;
			}
		}
		//----------------------------------------------------------------------

		public Color  BColor {
			get {
				return bkgColor;
				}
		set {
			bkgColor = value;
			}
		}
		//----------------------------------------------------------------------

		public Color  TextColor {
			get {
				return textColor;
				}
		set {
			textColor = value;
			}
		}
		//----------------------------------------------------------------------

		public Color  BorderColor {
			get {
				return borderColor;
				}
		set {
			borderColor = value;
			}
		}
		//-------------------------------------------------------------------------------

        public bool CanEdit {
			get {
				return bEdit;
				}
		set {
			bEdit= value;
			}
		}
		//----------------------------------------------------------------------

		public bool CanShowUsage {
			get {
				return bShowUsage;
				}
		set {
			bShowUsage= value;
			}
		}
		//----------------------------------------------------------------------

		public bool CanNavigate {
			get {
				return bNavigate;
				}
		set {
			bNavigate = value;
			}
		}
		//----------------------------------------------------------------------

		public bool CanShow {
			get {
				return bShow;
				}
		set {
			bShow = value;
			}
		}
		//----------------------------------------------------------------------

		public bool CanDelete {
			get {
				return bDelete;
				}
		set {
			bDelete = value;
			}
		}
		//----------------------------------------------------------------------

		public bool CanDetach {
			get {
				return bDetach;
				}
		set {
			bDetach = value;
			}
		}
		//-------------------------------------------------------------------

		public bool CanDrag {
			get {
				return bDrag;
				}
		set {
			bDrag= value;
			}
		}
        //-------------------------------------------------------------------

        public bool CanCopy {
            get {
                return bCopy;
            }
            set {
                bCopy = value;
            }
        }
        //-------------------------------------------------------------------
        [JsonIgnore]
        public string HelpFile {
			get {
				return helpFile;
				}
		set {
			helpFile = value;
			}
		}
		//----------------------------------------------------------------------

        public int CompareTo(object anObj) {
            // Orders items by className using the culture-sensitive string.CompareTo. The direct
            // cast throws InvalidCastException for any other type, and a null argument throws when
            // its className is read.
            AlfaPresentationItemDef anItem = (AlfaPresentationItemDef)anObj;
            return className.CompareTo(anItem.className);
        }
        //--------------------------------------------------------

        public void ReadXml(XmlReader reader) {
            // Copies each recognized attribute into its field and ignores unrecognized ones.
            // Fields whose attribute is missing keep their current values.
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute( i);
                // "Preview" and "DetailsView" both fill preview, and if both appear the later
                // attribute wins. Booleans go through XmlConvert.ToBoolean, which accepts true,
                // false, 1 and 0 and throws on anything else; that exception is not caught here.
                if (reader.Name == "ClassName")
                    className = reader.Value;
                else if (reader.Name == "Picture")
                    picture = reader.Value;
                else if (reader.Name == "ImageProperties")
                    imageProps = reader.Value;
                else if (reader.Name == "PreviewProperties")
                    previewProps = reader.Value;
                else if (reader.Name == "EditView")
                    editView = reader.Value;
                else if (reader.Name == "NavigatorView")
                    navigatorView = reader.Value;
                else if (reader.Name == "Preview" || reader.Name == "DetailsView")
                    preview = reader.Value;
                else if (reader.Name == "WizardView")
                    wizardView = reader.Value;
                else if (reader.Name == "HasBorder")
                    bHasBorder = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanEdit")
                    bEdit = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanNavigate")
                    bNavigate = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanShowUsage")
                    bShowUsage = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanShow")
                    bShow = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanDelete")
                    bDelete = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanDetach")
                    bDetach = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanDrag")
                    bDrag = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "CanCopy")
                    bCopy = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "BackColor") {
					 // A value that ColorTranslator.FromHtml cannot parse is logged at debug
					 // level. The field keeps its previous color and the read continues with the
					 // next attribute.
					 try{  
                        bkgColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception e) {
        					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                    }
                    }
                else if (reader.Name == "TextColor") {
					 try{   
                        textColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        // A parsed color equal to Color.Transparent is stored as black instead.
                        if (textColor == System.Drawing.Color.Transparent)
                            textColor = System.Drawing.Color.Black;
                    }
                    catch (Exception e) {
        					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                    }
                    }
                else if (reader.Name == "BorderColor")
					 try{  
                        // Goes through the BorderColor property rather than the field; that setter
                        // only assigns, so the effect is the same.
                        BorderColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception e) {
        					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                    }
                }

            // Moves the reader from the last attribute back to the element node without advancing
            // past the element; the caller moves on from there.
            reader.MoveToElement();
        }
        //--------------------------------------------------------

        public void WriteXml(AlfaXmlWriter xmlWriter) {
            // Writes one empty Item element. ImageProperties is skipped only when null,
            // PreviewProperties when empty, and WizardView when IsEmptyOrNull holds; every other
            // attribute is always written. preview always goes out under "Preview", never under
            // "DetailsView".
            xmlWriter.WriteStartElement("Item");
            xmlWriter.WriteAttributeString("ClassName", className);
            xmlWriter.WriteAttributeString("Picture", picture);
            xmlWriter.WriteAttributeString("HasBorder", XmlConvert.ToString(bHasBorder));
            if (imageProps != null)
                xmlWriter.WriteAttributeString("ImageProperties", imageProps);
            if (previewProps != "")
                xmlWriter.WriteAttributeString("PreviewProperties", previewProps);
            xmlWriter.WriteAttributeString("EditView", editView);
            xmlWriter.WriteAttributeString("NavigatorView", navigatorView);
            xmlWriter.WriteAttributeString("Preview", preview);
            if (!wizardView.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("WizardView", wizardView);
             // Colors are written in ColorTranslator's HTML form, which is the form FromHtml
             // parses in ReadXml.
             xmlWriter.WriteAttributeString("BackColor", System.Drawing.ColorTranslator.ToHtml(bkgColor));
            xmlWriter.WriteAttributeString("TextColor", System.Drawing.ColorTranslator.ToHtml(textColor));
            xmlWriter.WriteAttributeString("BorderColor", System.Drawing.ColorTranslator.ToHtml(borderColor));
            xmlWriter.WriteAttributeString("CanEdit", XmlConvert.ToString(bEdit));
            xmlWriter.WriteAttributeString("CanNavigate", XmlConvert.ToString(bNavigate));
            xmlWriter.WriteAttributeString("CanShowUsage", XmlConvert.ToString(bShowUsage));
            xmlWriter.WriteAttributeString("CanShow", XmlConvert.ToString(bShow));
            xmlWriter.WriteAttributeString("CanDelete", XmlConvert.ToString(bDelete));
            xmlWriter.WriteAttributeString("CanDetach", XmlConvert.ToString(bDetach));
            xmlWriter.WriteAttributeString("CanDrag", XmlConvert.ToString(bDrag));
            xmlWriter.WriteAttributeString("CanCopy", XmlConvert.ToString(bCopy));
            xmlWriter.WriteEndElement();
        }


        //--------------------------------------------------------

        public override bool Equals(object obj) {
            // A string argument is compared to className with case-sensitive equality, and another
            // item is compared by its className. Anything else, including null, is unequal.
            if (obj is string) {
                return className.Equals((string)obj);
                }
            else if (obj is AlfaPresentationItemDef) {
                return ((AlfaPresentationItemDef)obj).className.Equals(className);
                }
            return false;
            }
        //--------------------------------------------------------

        public override int GetHashCode() {
			  // Hashes className only, which keeps it consistent with Equals.
			  return className.GetHashCode();
         }

		}

}
