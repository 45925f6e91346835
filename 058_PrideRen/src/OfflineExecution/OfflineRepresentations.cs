using System;
using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using AlfaCore;
using static AlfaCore.AlfaMappingInfo;

namespace PrideRen.OfflineExecution;

// Dane potrzebne do ponownego wyświetlenia offline obiektu, na który się załapaliśmy w widoku.
public class OfflineObjectPublicationData
{
    /// <summary>
    /// Do zbudowania UK
    /// </summary>
    public AlfaReference UserRef { get; set; }

    /// <summary>
    /// Do zbudowania UK
    /// </summary>
    public string ProfileName { get; set; }

    /// <summary>
    /// Do zbudowania UK
    /// </summary>
    public int MMCulture { get; set; }

    /// <summary>
    /// Do zbudowania UK
    /// </summary>
    public int DataCulture { get; set; }

    /// <summary>
    /// Referencja do obiektu
    /// </summary>
    public AlfaReference BaseRef { get; set; }

    /// <summary>
    /// Ścieżka widoku
    /// </summary>
    public string ViewPath { get; set; }

    /// <summary>
    /// Czy widok jest w trybie wyświetlania?
    /// </summary>
    public bool IsShowMode { get; set; }

    /// <summary>
    /// Zawartość pliku PublicationDocumentInfo.xml które wygenerowało dany widok.
    /// </summary>
    public string XmlPublicationDocumentInfo { get; set; }

    /// <summary>
    /// Dla ObjectView z comboboxem z chacheable zakładkami wyrzut, może być null jak sie nie uda.
    /// </summary>
    public AlfaViewScheme ViewScheme { get; set; }

    /// <summary>
    /// Id przycisku aktywnego dla ObjectView. Dla innych viewów null.
    /// </summary>
    public string ObjectViewSelectedButtonId { get; set; }

    /// <summary>
    /// Serializacja do bufora.
    /// </summary>
    private void PutIntoBuffer(AlfaBuffer aBuffer)
    {
        // Field order here is the wire format: GetFromBuffer reads in exactly this sequence with
        // no field tags, so reordering, inserting or removing a field breaks every previously
        // stored byte array.
        UserRef.PutIntoBuffer(aBuffer);
        aBuffer.Put(ProfileName);
        aBuffer.Put(MMCulture);
        aBuffer.Put(DataCulture);
        BaseRef.PutIntoBuffer(aBuffer);
        aBuffer.Put(ViewPath);
        aBuffer.Put(IsShowMode);
        aBuffer.Put(XmlPublicationDocumentInfo);
        // A presence flag precedes the scheme so the reader knows whether an XML string follows;
        // without it the reader would consume the next field as scheme XML.
        if (ViewScheme != null)
        {
            aBuffer.Put(true);
            aBuffer.Put(XmlSerializableUtils.WriteXml(ViewScheme));
        }
        else
            aBuffer.Put(false);

        // An empty string is written when there is no button id, so the field is always present;
        // GetFromBuffer maps an empty or contentless value back to null, meaning a null id and an
        // empty id cannot be told apart after a round trip.
        aBuffer.Put(ObjectViewSelectedButtonId ?? string.Empty);
    }

    /// <summary>
    /// Serializacja do tablicy bajtów
    /// </summary>
    internal byte[] Serialize()
    {
        using (var buf = new AlfaBuffer())
        {
            PutIntoBuffer(buf);
            return buf.ToArray();
        }
    }

    /// <summary>
    /// Deserializacja z bufora.
    /// </summary>
    private void GetFromBuffer(AlfaBuffer aBuffer)
    {
        // Reads must stay in the same order and types as PutIntoBuffer writes them.
        UserRef = new AlfaReference();
        UserRef.GetFromBuffer(aBuffer);
        ProfileName = aBuffer.GetString();
        MMCulture = aBuffer.GetInt();
        DataCulture = aBuffer.GetInt();
        BaseRef = new AlfaReference();
        BaseRef.GetFromBuffer(aBuffer);
        ViewPath = aBuffer.GetString();
        IsShowMode = aBuffer.GetBoolean();
        XmlPublicationDocumentInfo = aBuffer.GetString();
        // Must mirror the flag written in PutIntoBuffer; the scheme is rebuilt from its XML text
        // only when the flag is true.
        if (aBuffer.GetBoolean())
        {
            ViewScheme = new AlfaViewScheme();
            XmlSerializableUtils.ReadXml(ViewScheme, aBuffer.GetString());
        }
        else 
            ViewScheme = null;

        var selectedButtonFromBuffer = aBuffer.GetString();
        ObjectViewSelectedButtonId = StringExtensions.HasContent(selectedButtonFromBuffer) ? selectedButtonFromBuffer : null;
    }

    /// <summary>
    /// Deserializacja z tablicy bajtów
    /// </summary>
    /// <returns>Nowy obiekt klasy OfflineObjectPublicationData</returns>
    internal static OfflineObjectPublicationData Deserialize(byte[] aContent)
    {
        // The returned object holds only values read from the buffer, so disposing the buffer on
        // return does not affect it.
        using (AlfaBuffer buf = new AlfaBuffer(aContent))
        {
            var result = new OfflineObjectPublicationData();
            result.GetFromBuffer(buf);
            return result;
        }
    }

    /// <summary>
    /// Tworzy obiekt klasy OfflineObjectPublicationData na podstawie widoku AlfaView i pliku PublicationDocument.xml (jego zawartość)
    /// </summary>
    internal static OfflineObjectPublicationData CreateFromView(AlfaView aView, string aXmlPublicationDocInfo)
    {
        var viewCreationInfo = aView.CreationInfo;
        var alfaModelSource = aView.ModelSource;

        string selectedButtonId = null;
        if (aView.ViewType == AlfaViewType.ObjectView)
        {
            // An ObjectView-typed view without its ObjectView is treated as an inconsistent state
            // and fails here rather than storing a null button id that would look like a normal
            // non-ObjectView case.
            if (aView.ObjectView == null)
                throw new AlfaSystemException(Tr.Translate("Object view is null for view type ObjectView: ") + aView.Name);
                
            selectedButtonId = aView.ObjectView.GetSelectedTabButton()?.Id;
        }

        return new OfflineObjectPublicationData
               {
                   UserRef = alfaModelSource.User.Reference,
                   ProfileName = alfaModelSource.User.CurrentProfile?.Name ?? string.Empty,
                   MMCulture = alfaModelSource.MMCulture,
                   DataCulture = alfaModelSource.DataCulture,
                   BaseRef = viewCreationInfo.BaseReference,
                   ViewPath = viewCreationInfo.ViewName,
                   IsShowMode = viewCreationInfo.ShowMode,
                   ViewScheme = viewCreationInfo.ViewScheme,
                   XmlPublicationDocumentInfo = aXmlPublicationDocInfo,
                   ObjectViewSelectedButtonId = selectedButtonId
               };
    }
}

// Dane potrzebne do ponownego uruchomienia publikacji dokumentu czyli MappnigScreen
public class OfflinePublicationData
{
    public AlfaReference ParentBaseRef { get; set; }
    public MappingSourceType SourceType { get; set; }
    public string SourceValue { get; set; }
    public AlfaReference UserID { get; set; }
    public int MMCulture { get; set; }
    public int DataCulture { get; set; }

    private void PutIntoBuffer(AlfaBuffer aBuffer)
    {
        // Same rule as the object record: this write order is the only layout information, and
        // GetFromBuffer must read the same fields in the same sequence.
        ParentBaseRef.PutIntoBuffer(aBuffer);
        // The source type travels as a single byte, so GetFromBuffer only restores values that fit
        // in a byte; a larger enum value would be truncated on write.
        aBuffer.Put((byte)SourceType);
        aBuffer.Put(SourceValue);
        UserID.PutIntoBuffer(aBuffer);
        aBuffer.Put(MMCulture);
        aBuffer.Put(DataCulture);
    }

    private void GetFromBuffer(AlfaBuffer aBuffer)
    {
        ParentBaseRef = new AlfaReference();
        ParentBaseRef.GetFromBuffer(aBuffer);
        SourceType = (MappingSourceType)aBuffer.GetByte();
        SourceValue = aBuffer.GetString();
        UserID = new AlfaReference();
        UserID.GetFromBuffer(aBuffer);
        MMCulture = aBuffer.GetInt();
        DataCulture = aBuffer.GetInt();
    }

    internal byte[] Serialize()
    {
        using (var buf = new AlfaBuffer())
        {
            PutIntoBuffer(buf);
            return buf.ToArray();
        }
    }

    internal static OfflinePublicationData Deserialize(byte[] aContent)
    {
        using (AlfaBuffer buf = new AlfaBuffer(aContent))
        {
            var result = new OfflinePublicationData();
            result.GetFromBuffer(buf);
            return result;
        }
    }
}
