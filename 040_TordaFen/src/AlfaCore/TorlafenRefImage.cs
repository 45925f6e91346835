/*
 * Pairs an AlfaReference with display text: ToString returns that text, and Reference gives back
 * the bare reference. The Ex subclass also carries a class name, a stereotype and an icon, filling
 * the first two from an instance's class and its "Stereotype" string value when one is at hand.
 * The two comparers are IComparer implementations for sorting non-generic lists, one by display
 * text and one by AlfaReference.CompareTo.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore;

public class AlfaRefImage: AlfaReference
{
    /// <summary>
    /// Defaults to an empty string, so Image and ToString never return null unless null is
    /// assigned.
    /// </summary>
    protected string image = "";
        
    #region Constructors

    public AlfaRefImage() : base() { }
    public AlfaRefImage(int aClassId, int anInstId, int aCompId) : 
        base(aClassId, anInstId, aCompId)
    { }
    public AlfaRefImage(int aClassId, int anInstId, int aCompId, string aStr):
        base(aClassId, anInstId, aCompId)
    { 
        image = aStr;
    }

    /// <summary>
    /// Sets only the text; the inherited ids keep their default values.
    /// </summary>
    public AlfaRefImage(string aStr)
    {
        image = aStr;
    }
    public AlfaRefImage(AlfaRefImage aRefImage): base(aRefImage)
    {
        image = aRefImage.image;
    }

    /// <summary>
    /// Overloads are chosen at compile time, so passing an AlfaRefImage typed as AlfaReference
    /// lands here and its image text is not copied.
    /// </summary>
    public AlfaRefImage(AlfaReference aRef): base(aRef) { }

    public AlfaRefImage(AlfaReference aRef, string anImage): base(aRef)
    {
        image = anImage;
    }

    public AlfaRefImage(AlfaInstance anInst): base(anInst.Reference) { }

    public AlfaRefImage(AlfaInstance anInst, string anImage) : base(anInst.Reference)
    {
        image = anImage;
    }

    public AlfaRefImage(AlfaInstRef iRef) : base((AlfaReference)iRef) { }

    public AlfaRefImage(AlfaInstRef iRef, string anImage) : base((AlfaReference)iRef)
    {
        image = anImage;
    }
    #endregion //Constructors

    #region Properties

    public string Image
    {
        get { return image; }
        set { image = value; }
    }

    public AlfaReference Reference
    {
        // Builds a new AlfaReference from the inherited ids, dropping the image text.
        get { return new AlfaReference(classId, instanceId, companyId); }
    }
    #endregion //Properties

    #region Serialization methods
    /// <summary>
    /// The image is written after the base fields, so GetFromBuffer must read them in the same
    /// order.
    /// </summary>
    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
        base.PutIntoBuffer(aBuffer);
        aBuffer.Put(image);
    }

    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
        base.GetFromBuffer(aBuffer);
        image = aBuffer.GetString();
    }
    #endregion //Serialization methods

    /// <summary>
    /// Returns the display text, not the reference form, so text built from these objects shows the
    /// image.
    /// </summary>
    public override string ToString()
    {
        return image;
    }
}

/// <summary>
/// Its extra fields are not written by any serialization method here; a buffer round trip keeps
/// only the base fields and the image.
/// </summary>
public class AlfaRefImageEx : AlfaRefImage
{
    protected string className = "";
    protected string stereotype = "";
    protected string icon = "";
        
    #region Constructors

    public AlfaRefImageEx() : base() { }
    public AlfaRefImageEx(int aClassId, int anInstId, int aCompId) : 
        base(aClassId, anInstId, aCompId)
    { }
    public AlfaRefImageEx(int aClassId, int anInstId, int aCompId, string aStr):
        base(aClassId, anInstId, aCompId, aStr)
    { }

    public AlfaRefImageEx(string aStr) : base(aStr) { }
    /// <summary>
    /// Copies only the reference and image text; the class name, stereotype and icon start empty
    /// even if the source is an AlfaRefImageEx.
    /// </summary>
    public AlfaRefImageEx(AlfaRefImage aRefImage): base(aRefImage) { }

    public AlfaRefImageEx(AlfaReference aRef): base(aRef) { }

    public AlfaRefImageEx(AlfaReference aRef, string anImage): base(aRef, anImage) { }

    /// <summary>
    /// The class name is set whenever the instance has a class. The stereotype is set only when
    /// that class declares "Stereotype" and its value is not null or empty, otherwise it stays "".
    /// </summary>
    public AlfaRefImageEx(AlfaInstance anInst): base(anInst)
    {
        if (anInst.Class != null)
        {
            className = anInst.Class.Name;
            if (anInst.Class.HasProperty("Stereotype"))
            {
                AlfaStrValue strVal = anInst.GetStrValue("Stereotype");
                if (!AlfaValue.IsNullOrEmpty(strVal))
                {
                    stereotype = strVal.Datum;
                }
            }
        }
    }

    public AlfaRefImageEx(AlfaInstance anInst, string anImage) : base(anInst, anImage)
    {
        if (anInst.Class != null)
        {
            className = anInst.Class.Name;
            if (anInst.Class.HasProperty("Stereotype"))
            {
                AlfaStrValue strVal = anInst.GetStrValue("Stereotype");
                if (!AlfaValue.IsNullOrEmpty(strVal))
                {
                    stereotype = strVal.Datum;
                }
            }
        }
    }

    /// <summary>
    /// Same filling as the instance constructor, reached through iRef.Instance. If that is null,
    /// the class name and stereotype stay empty.
    /// </summary>
    public AlfaRefImageEx(AlfaInstRef iRef) : base(iRef) 
    {
        if (iRef.Instance != null)
        {
            if (iRef.Instance.Class != null)
            {
                className = iRef.Instance.Class.Name;
                if (iRef.Instance.Class.HasProperty("Stereotype"))
                {
                    AlfaStrValue strVal = iRef.Instance.GetStrValue("Stereotype");
                    if (!AlfaValue.IsNullOrEmpty(strVal))
                    {
                        stereotype = strVal.Datum;
                    }
                }
            }
        }
    }

    public AlfaRefImageEx(AlfaInstRef iRef, string anImage) : base(iRef, anImage)
    {
        if (iRef.Instance != null)
        {
            if (iRef.Instance.Class != null)
            {
                className = iRef.Instance.Class.Name;
                if (iRef.Instance.Class.HasProperty("Stereotype"))
                {
                    AlfaStrValue strVal = iRef.Instance.GetStrValue("Stereotype");
                    if (!AlfaValue.IsNullOrEmpty(strVal))
                    {
                        stereotype = strVal.Datum;
                    }
                }
            }
        }
    }
    #endregion //Constructors

    #region Properties


    public string ClassName
    {
        get { return className; }
        set { className = value; }
    }

    public string Stereotype
    {
        get { return stereotype; }
        set { stereotype = value; }
    }

    /// <summary>
    /// No constructor sets the icon; it is filled only through this setter.
    /// </summary>
    public string Icon
    {
        get { return icon; }
        set { icon = value; }
    }
    #endregion //Properties
}

/// <summary>
/// Orders by display text; throws if either item is not a TorlafenRefImage.
/// </summary>
public class AlfaRefImageComparer : IComparer
{
    /// <summary>
    /// string.CompareTo compares using the current culture, and a null Image on the left side
    /// throws.
    /// </summary>
    public int Compare(object obj1, object obj2)
    {
        AlfaRefImage lhs = (AlfaRefImage)obj1;
        AlfaRefImage rhs = (AlfaRefImage)obj2;
        return lhs.Image.CompareTo(rhs.Image);
    }
}

/// <summary>
/// Used by AlfaRefArray.SortByIds to order references through AlfaReference.CompareTo.
/// </summary>
public class AlfaReferenceComparer : IComparer
{
    public int Compare(object obj1, object obj2)
    {
        // With "as", an item that is not a TorlafenReference becomes null, and a null left side
        // throws.
        AlfaReference lhs = obj1 as AlfaReference;
        AlfaReference rhs = obj2 as AlfaReference;
        return lhs.CompareTo(rhs);
    }
}
