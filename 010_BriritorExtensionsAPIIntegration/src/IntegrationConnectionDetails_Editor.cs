/*
 * Editor handler for an integration connection detail: it loads the stored property on entry and
 * fills the type and group pickers. It edits the value through a single-entry property grid and,
 * when the view is confirmed, writes the value back and links the detail to its owner and parent.
 * The field attribute is shared across calls: it is seeded in OnEnterView, typed and bound to the
 * grid in OnGetPropertyGrid, and saved in OnExitView.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration;

[AlfaClass("EditorHandler")]
public class IntegrationConnectionDetails_Editor : AlfaExecutable
{
    private GenericAttributeManager gam;
    private ICDProperty property;
    private AlfaDataSet valueDS;
    /// <summary>
    /// Created once per handler instance, so the value edited in the grid is the one OnExitView
    /// saves.
    /// </summary>
    private GenericAttribute attribute = new GenericAttribute();

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnEnterView)]
    public void OnEnterView(IAlfaView aView)
    {
        try
        {
            property = IntegrationConnManager.GetICDProperty(Cntx, aView.BaseReference);

            if (property != null)
            {
                // A null stored value becomes an empty string before it seeds the shared
                // attribute.
                string value = property.Value ?? string.Empty;
                attribute.Value = value;
            }
        }
        catch (Exception exc)
        {
            aView.ErrorState.Set(exc, AppError.Ok);
        }
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
    public void OnGetTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            var ds = IntegrationConnManager.CreateTypesDataSet();

            // The type is preselected only if OnEnterView managed to load the property.
            if (property != null)
            {
                ds.Select(property.Type);
            }

            aCtrl.DataSet = ds;

        }
        catch (Exception exc)
        {
            aView.ErrorState.Set(exc, AppError.Ok);
        }
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
    public void OnGetGroups(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            AlfaReference owner = Cntx.GetRefValue(aView.BaseReference, "Owner");
            // Groups are looked up for the detail's "Owner"; the current "Group" string is then
            // set as the control's data.
            AlfaDataSet ds = Helpers.IntegrationConnManager.GetGroupDataSet(Cntx, owner);
            aCtrl.DataSet = ds;
            aCtrl.Data = Cntx.GetStrValue(aView.BaseReference, "Group");
        }
        catch (Exception exc)
        {
            aView.ErrorState.Set(exc, AppError.Ok);
        }
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetPresentationData)]
    public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
    {
        try
        {
            anObject.IsOneValueEditor = true;
            anObject.ViewType = AlfaPresentationPropertyGrid.ViewTypes.Categorized;

            // The dictionary holds the shared attribute instance under the key "Value".
            var dict = new GenericAttributeDictionary
            {
                { "Value", attribute }
            };

            attribute.Name = "Value";
            // String is the fallback type; a non-blank stored "Type" replaces it through ToEnum.
            attribute.Type = AttributeType.String;

            var type = Cntx.GetStrValue(anObject.View.BaseReference, "Type");

            if (!string.IsNullOrWhiteSpace(type))
                attribute.Type = type.ToEnum<AttributeType>();

            GenericAttributeDictionary techDict = dict.CreateTechDictionary();
            // SelectedObject is cleared before the new descriptor is assigned.
            anObject.SelectedObject = null;

            var gm = new GenericAttributeDictionaryDescriptor(anObject, techDict);
            anObject.SelectedObject = gm;
        }
        catch (Exception exc)
        {
            anObject.CaptionBarException = exc;
        }
    }
    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnExitView)]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
        try
        {
            // A cancelled view saves nothing.
            if (!bRes)
                return;

            if (valueDS != null)
            {
                AlfaValue value = valueDS[0][0];
                var ga = new GenericAttribute();
                ga.SetAlfaValue(value);
            }

            Cntx.PutValue(aView.BaseReference, "Value", attribute.Value);

            AlfaClass aClass;

            aClass = Cntx.FindClassByName("GAI_DBConnection");
            // Owner becomes the opening object when that object is a GAI_DBConnection.
            if (aClass.Id == aView.Activator.BaseReference.ClassId)
            {
                Cntx.PutValue(aView.BaseReference, "Owner", aView.Activator.BaseReference);
            }

            // When the view was opened on its own object, the grandparent is checked instead; if
            // both checks match, this later assignment wins.
            if (aView.BaseReference.Equals(aView.Activator.BaseReference) && aClass.Id == aView.Activator.Activator.BaseReference.ClassId)
            {
                Cntx.PutValue(aView.BaseReference, "Owner", aView.Activator.Activator.BaseReference);
            }

            // Parent linking: if the activator shows this same object, the grandparent is used
            // when it has the same class. Otherwise the activator is used directly when it has the
            // same class. Either way "BelongsTo" points to the parent and a "ConsistsOf" relation
            // is added from parent to child.
            if (aView.Activator.BaseReference.Equals(aView.BaseReference))
            {
                if (aView.Activator.Activator.BaseReference.ClassId == aView.BaseReference.ClassId)
                {
                    Cntx.PutValue(aView.BaseReference, "BelongsTo", aView.Activator.Activator.BaseReference);
                    Cntx.ModelSource.AddRelation(aView.Activator.Activator.BaseReference, "ConsistsOf", aView.BaseReference);
                }
            }
            else if (aView.Activator.BaseReference.ClassId == aView.BaseReference.ClassId)
            {
                Cntx.PutValue(aView.BaseReference, "BelongsTo", aView.Activator.BaseReference);
                Cntx.ModelSource.AddRelation(aView.Activator.BaseReference, "ConsistsOf", aView.BaseReference);
            }
        }
        catch (Exception exc)
        {
            aView.ErrorState.Set(exc, AppError.Ok);
        }
    }
}
