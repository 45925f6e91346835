/*
 * Gathers caption strings from the JIRA export manager's data type definitions into a
 * TranslatableStringArray. Each caption is tagged "XmlObject", "JIRAExportManager" and public
 * accessibility.
 */
namespace Briritor.Extensions.JIRAIntegration;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

public class JIRAExportTranslations : AlfaExecutable, IAlfaTranslationScanner
{
    public TranslatableStringArray GetTranslatableStrings()
    {
        var exportManager = new ExportManager(this.Cntx);
        JIRAExportManager jiraExportManager = exportManager.GetJIRAExportManager();
        var translatableStrings = new TranslatableStringArray();
        // Every definition of every data type adds its own caption, then the captions of its
        // required properties. Repeated captions are added each time they occur, with no filtering
        // here.
        foreach (var definedDataType in jiraExportManager.DataTypes)
            foreach (var dataTypeDefinition in definedDataType.Definitions)
            {
                translatableStrings.Add(dataTypeDefinition.Caption, "XmlObject", "JIRAExportManager", AlfaAccessibility.Public);
                foreach (var requiredProperty in dataTypeDefinition.RequiredProperties)
                    translatableStrings.Add(requiredProperty.Caption, "XmlObject", "JIRAExportManager", AlfaAccessibility.Public);
            }
        return translatableStrings;
    }
}
