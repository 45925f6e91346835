/*
 * Tags a vocabulary entry with where its text comes from. Unspecified, source code, platform, plan
 * and extensions take zero to four, and metamodel takes ten. The rest cover captions,
 * descriptions, hints and messages of metamodel objects, views, editors, wizards, buttons, fields,
 * design templates and GP items. Every member has an explicit number, and the numbers do not
 * follow declaration order; for example, ObjectClassCaption is 100 while ObjectPropertyCaption is
 * 99. A new member must therefore take a number that no other member uses.
 */
namespace AlfaCore
{
    public enum VocEntryTechInfo : long
    {
        Unspecified = 0,

        SourceCode = 1,
        Platform = 2,
        ITPlan = 3,
        Extensions = 4,

        // MetaModel 
        MetaModel = 10,
        /// <summary>
        /// From PropertyGroupCaption down to WizardStepCaption, the numbers count down from 103 to
        /// 91 without gaps.
        /// </summary>
        PropertyGroupCaption = 103,  //mmMirror.Caption PropertyGroup, ObjectClass         RefKey.4 until RefKey.6
        ObjectClassOperation = 102,  //mmOperation.Caption                                 RefKey.3-1 until RefKey.6 for ModelLRO's
        ObjectPropertyValidatorMessage = 101, //mmObjectPropertyValidator.Message                 RefKey.5 until RefKey.6
        ObjectClassCaption = 100,  //mmMirror.Caption ObjectClass                        RefKey.4    until RefKey.6
        ObjectPropertyCaption = 99,  //mmObjectProperty.Captions                           RefKey.5 until RefKey.6
        EnumerationValue = 98,  //mmEnumEntry.Name                                    RefKey.8 until RefKey.6

        // Views
        ExplorerCaption = 97,//Explorer + Nodes                                   RefKey.3-x  until RefKey.6
        WorkspaceCaption = 96,//Workspace.Name                                      RefKey.6
        ViewCaption = 95,//View.Name                                           RefKey.9,10 until RefKey.6
        EditorCaption = 94,//Editor.Name                                         RefKey.11 until RefKey.6
        FunctionalityCaption = 93,//Functionality.Name                                  RefKey.13
        WizardCaption = 92,//Wizard.Name                                           RefKey.14 until RefKey.6
        WizardStepCaption = 91,//WizardStep.Name,                                       RefKey.15 until RefKey.6

        // Metamodel
        ObjectClassComment = 90,
        ObjectPropertyDescription = 89,

        EnumerationHint = 88,
        SecondaryViewCaption = 86,

        WizardStepCaptionSuffix = 85,
        WizardStepExitButtonHint = 83,
        /// <summary>
        /// The numbers drop here to 50 and run down to ButtonHint at 42; ButtonOperationCaption
        /// then resumes at 51, and the numbering climbs from there.
        /// </summary>
        WizardStepDescription = 50,

        ViewDescription = 49,
        ButtonCaption = 48,
        FilterFieldCaption = 47,
        EditorFieldCaption = 46,
        EditorTabCaption = 45,
        EditorOrFilterFieldDescription = 44,
        ButtonConfirmMessage = 43,
        ButtonHint = 42,
        ButtonOperationCaption = 51,

        ControlPlaceHolder = 52,
        EditorOrFilterFieldValidatorMessage = 53,

        DesignTemplates = 54,

        // GuidedProcess:
        GPPersonalInfoTopicHeader = 55,
        GPPersonalInfoTopicText = 56,
        GPPersonalInfoTopicAssignments = 57,
        GPPersonalInfoTopicCollaborations = 58,
        GPPersonalInfoTopicMSTeamMeeting = 59,
        GPPersonalInfoTopicWorkflows = 60,

        GPNavItemOpenedAlt = 61,
        GPNavItemClosedAlt = 62,
        GPNavItemLeafAlt = 63,
        GPSearchButton = 64,
        GPSearchText = 65,
        GPSearchTooltip = 66,

        GPWelcomePaneName = 67,
        GPWelcomePaneDescription = 68,
        GPWelcomePaneToolTip = 69,
        GPWelcomePaneLogoAlt = 70,
        GPWelcomePaneNamePictureAlt = 71,
        GPLinkText = 72,
        GPLinkTooltip = 73,
        GPTopicHeader = 74,
        GPTopicText = 75,
        GPTopicPictureAlt = 76,
        GPNavigatorItemHeader = 77,
        GPNavigatorItemText = 78,
    }
}
