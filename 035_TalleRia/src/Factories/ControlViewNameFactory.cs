/*
 * Maps each control model type to the app-relative path of the Razor view that draws it, and gives
 * one shared path for rendering any control as an update. The table is built once in the
 * constructor and only read after that. Lookups match the exact runtime type, so inheritance
 * between model types plays no part in choosing a view.
 */
using MibeNor.Model.Response;
using System;
using System.Collections.Generic;

namespace TalleRia.Factories
{
    public class ControlViewNameFactory
    {
        /// <summary>
        /// Keyed by the concrete model type; several keys may share one path, as the two
        /// button-with-icon entries do.
        /// </summary>
        private readonly Dictionary<Type, string> _viewPaths;
        /// <summary>
        /// Path returned for every update render, whatever the control type.
        /// </summary>
        private readonly string _defaultUpdateViewPath;

        public ControlViewNameFactory()
        {
            // The collection initializer calls Add for each entry, so listing the same type twice
            // would throw ArgumentException when the factory is constructed.
            _viewPaths = new Dictionary<Type, string>
            {
                { typeof(AlfaTradeButtonModel),        "~/Views/TradeButtonView.cshtml    "       },
                { typeof(AlfaStatusBarItemModel),      "~/Views/StatusBarItemView.cshtml  "       },
                { typeof(AlfaStatusBarModel),          "~/Views/StatusBarView.cshtml      "       },
                { typeof(AlfaLabelModel),              "~/Views/LabelView.cshtml          "       },
                { typeof(AlfaTextBoxModel),            "~/Views/TextBoxView.cshtml        "       },
                { typeof(AlfaMemoModel),               "~/Views/MemoView.cshtml           "       },
                { typeof(AlfaCheckBoxModel),           "~/Views/CheckBoxView.cshtml       "       },
                { typeof(AlfaControlWithIconsModel),   "~/Views/ButtonWithIconView.cshtml "    },
                { typeof(AlfaControlButtonModel),      "~/Views/ButtonWithIconView.cshtml"     },
                { typeof(AlfaComboBoxModel),           "~/Views/ComboBoxView.cshtml  "            },
                { typeof(AlfaContentAreaModel),        "~/Views/ContentAreaView.cshtml  "         },
                { typeof(AlfaDropDownButtonModel),     "~/Views/DropDownButtonView.cshtml  "      },
                { typeof(AlfaEditboxModel),            "~/Views/EditboxView.cshtml "              },
                { typeof(AlfaImageModel),              "~/Views/ImageView.cshtml   "              },
                { typeof(AlfaInputNumberModel),        "~/Views/InputNumberView.cshtml "          },
                { typeof(AlfaInputTextModel),          "~/Views/InputTextView.cshtml "            },
                { typeof(AlfaTabsModel),               "~/Views/TabsView.cshtml  "                },
                { typeof(AlfaTabModel),                "~/Views/TabView.cshtml  "                 },
                { typeof(AlfaTableColumnModel),              "~/Views/TableColumnView.cshtml "         },
                { typeof(AlfaTableModel),              "~/Views/TableView.cshtml "                },
                { typeof(AlfaTableRowModel),           "~/Views/TableRowView.cshtml "             },
                { typeof(AlfaTableCellModel),          "~/Views/TableCellView.cshtml "            },
                { typeof(AlfaTextBlockModel),          "~/Views/TextBlockView.cshtml "            },
                { typeof(AlfaTreeControlModel),        "~/Views/TreeControlView.cshtml "          },
                { typeof(AlfaTreeItemModel),           "~/Views/TreeItemView.cshtml "             },
                { typeof(AlfaVideoModel),              "~/Views/VideoView.cshtml "                },
                { typeof(AlfaWindowControlModel),      "~/Views/WindowControlView.cshtml "        },
                { typeof(AlfaCustomWebControlModel),   "~/Views/CustomWebControlView.cshtml "     },
                { typeof(AlfaCustomContentHostingWebControlModel),   "~/Views/CustomContentHostingWebControlView.cshtml " },
                { typeof(AlfaSimpleStepModel),         "~/Views/SimpleStepView.cshtml"            },
                { typeof(AlfaStepperControlModel),     "~/Views/StepperControlView.cshtml"        },
                { typeof(AlfaMenuItemModel),           "~/Views/MenuItemView.cshtml"              },
                { typeof(AlfaPopUpMenuModel),          "~/Views/PopUpMenuView.cshtml"             },
                { typeof(AlfaCalendarModel),           "~/Views/CalendarView.cshtml"              },
                { typeof(AlfaSplitterModel),           "~/Views/SplitterView.cshtml"              },
                { typeof(AlfaSplitterPaneModel),       "~/Views/SplitterPaneView.cshtml"          },
                { typeof(AlfaRadioButtonModel),       "~/Views/RadioButtonView.cshtml"          },
                { typeof(AlfaRadioButtonsGroupModel), "~/Views/RadioButtonsGroupView.cshtml"          },
                { typeof(AlfaECIControl),       "~/Views/ECIControlView.cshtml"          }
            };
            _defaultUpdateViewPath = "~/Views/UpdateView.cshtml";
        }

        /// <summary>
        /// Resolves the view for a control by its runtime type, so a subclass of a listed model
        /// gets no view of its own.
        /// </summary>
        public string GetControlViewName(AlfaControlModelBase alfaControl)
        {
            // The indexer throws KeyNotFoundException for a type missing from the table, and a
            // null control fails on GetType before any lookup is made.
            return _viewPaths[alfaControl.GetType()];
        }

        /// <summary>
        /// The argument and its type parameter are ignored. ViewUpdateModelConverter calls this for
        /// each updated control, so every control update is rendered through the same view.
        /// </summary>
        public string GetControlUpdateViewName<T>(T alfaControl)
        {
            return _defaultUpdateViewPath;
        }
    }
}
