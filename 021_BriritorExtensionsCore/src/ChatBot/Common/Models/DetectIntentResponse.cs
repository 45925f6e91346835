/*
 * Holds the result of intent detection for one user phrase. It can be built from an NLP provider's
 * raw response, from cached system phrases, or as a fallback. The constructor that takes a
 * ProcessedPhrase branches on the phrase's provider. Dialogflow responses are filled in by
 * DetectIntentUnmarshaller; system responses are read back from stored JSON through ReadJson and
 * then merged with the phrase's entity sets. AddParameters and SetSpellCheckedText work on state
 * set earlier in the same constructor, so QueryText has to be assigned before they run. The
 * private Read* methods form a recursive reader over AlfaJsonReader tokens, and each stops at the
 * closing token at the depth it started from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
  //This class is deserialised to or serliased from a Json value
  public class DetectIntentResponse
  {
    public Intent Intent { get; set; }
    public NlpProvider NlpProvider { get; set; }
    public IntentType IntentType { get; set; }

    //For alfabot system nlp, we add a flag that specifies whether it is an exact match. 
    //If it is not an exact match, then it should be considered low-confidence.
    public bool ExactMatch { get; set; } = false;
    public bool DontSave { get; set; } = false;
    
    //Some responses are only generated to prepopulate the Sample questions
    public bool Sample { get; set; } = false;

    public string QueryText { get; set; }
    public string SpellCheckedText { get; set; }
    public string ResponseText { get; set; }

    public string RawResponse { get; set; }


    // Common for both types
    public double Score { get; set; } = 0.0;
    public bool FallbackTriggered { get; set; } = false;



    public Parameters Parameters { get; set; } = new Parameters();


    //Helper collection which holds multiple entities sets for each processed phrase
    public List<EntitySet> EntitySets { get; set; } = new List<EntitySet>();


    public List<ProcessedPhrase> ReferenceProcessedPhrases { get; set; } = new List<ProcessedPhrase>();

    public DetectIntentResponse()
    {

    }

    /// <summary>
    /// Scalar fields, Intent and Parameters are assigned by reference, so both responses share one
    /// Parameters object and a change through either is seen by both. EntitySets and
    /// ReferenceProcessedPhrases are rebuilt as new lists, with each item passed through its own
    /// constructor.
    /// </summary>
    public DetectIntentResponse(DetectIntentResponse response)
    {
      this.Intent = response.Intent;
      this.NlpProvider = response.NlpProvider;
      this.IntentType = response.IntentType;
      ExactMatch = response.ExactMatch;
      DontSave = response.DontSave;
      Sample = response.Sample;
      QueryText = response.QueryText;
      SpellCheckedText = response.SpellCheckedText;
      ResponseText = response.ResponseText;
      RawResponse = response.RawResponse;
      Score = response.Score;
      FallbackTriggered = response.FallbackTriggered;
      this.Parameters = response.Parameters;
      EntitySets =
        response.EntitySets.Select(x =>
          new EntitySet(x)).ToList();
      ReferenceProcessedPhrases =
        response.ReferenceProcessedPhrases.Select(x =>
          new ProcessedPhrase(x)).ToList();
    }
    /// <summary>
    /// Whatever the branch, the phrase is appended to ReferenceProcessedPhrases and ExactMatch is
    /// copied from it. For a provider value with no case, only these trailing assignments run, and
    /// QueryText stays null.
    /// </summary>
    public DetectIntentResponse(string phrase, ProcessedPhrase processedPhrase)
    {
      switch (processedPhrase.NlpProvider)
      {
        case NlpProvider.Dialogflow:
          // The unmarshaller is given this instance and writes the parsed Dialogflow fields
          // straight into it. QueryText is set afterwards, so it ends up as the phrase whatever
          // the unmarshaller wrote.
          DetectIntentUnmarshaller unmarshaller = new DetectIntentUnmarshaller(this);
          unmarshaller.Unmarshall(processedPhrase.NlpResponse);
          QueryText = phrase;
          break;

        case NlpProvider.System:
          //NlpResponse is either an object or list of entities
          //if it is an object, then it means we deserialised this object from our system during CacheSample
          DetectIntentResponse tempDetectIntentResponse = new DetectIntentResponse();
          // The cached JSON is parsed into a temporary instance, and only selected fields are
          // copied over. Reading straight into this object would bring along every field present
          // in the JSON.
          tempDetectIntentResponse.ReadJson(processedPhrase.NlpResponse);
          this.Intent = tempDetectIntentResponse.Intent;
          QueryText = phrase;
          ResponseText = tempDetectIntentResponse.ResponseText;
          Score = tempDetectIntentResponse.Score;
          Sample = processedPhrase.Sample;
          //if it's an exact match, we can just use the parameters from the cached object
          if (processedPhrase.ExactMatch)
          {
            // The cached Parameters object is reused by reference instead of being rebuilt from
            // entities.
            Parameters = tempDetectIntentResponse.Parameters;
          }

          //we have only one entitySet for this processed phrase. we simply copy it here
          else if (processedPhrase.PossibleEntitySets.Count == 1)
          {
            // QueryText was already set a few lines above. SetSpellCheckedText needs it as the
            // base string for its replacements.
            AddParameters(processedPhrase.PossibleEntitySets[0].Entities);
            SetSpellCheckedText(processedPhrase.PossibleEntitySets[0].Entities);
          }



          //otherwise, it's a bit more complicated - we have to formulate parameters for each possible entity set
          else
          {
            // This branch is taken when there are zero entity sets as well as when there are
            // several. Parameters stays empty, and EntitySets now refers to the same list object
            // held by the processed phrase.
            EntitySets = processedPhrase.PossibleEntitySets;

          }

          break;
      }
      // Assigned after the switch, so a Dialogflow-parsed response is also marked System.
      NlpProvider = NlpProvider.System;
      ExactMatch = processedPhrase.ExactMatch;
      ReferenceProcessedPhrases.Add(processedPhrase);
    }

    /// <summary>
    /// Gathers the candidate entity sets of several phrases into one list. For example, phrases
    /// with 2 and 3 possible sets give an EntitySets list of 5. Intent, Parameters and NlpProvider
    /// keep their defaults.
    /// </summary>
    public DetectIntentResponse(string phrase, List<ProcessedPhrase> procPhrases)
    {
      QueryText = phrase;
      ReferenceProcessedPhrases = procPhrases;
      EntitySets = procPhrases.SelectMany(x => x.PossibleEntitySets).ToList();
    }

    /// <summary>
    /// The chained constructor runs first. Its Parameters are then replaced with a fresh object, so
    /// values from an exact match or a single entity set are thrown away in favour of the chosen
    /// set. Score is overwritten with the set's score, but any EntitySets list assigned by the
    /// chained constructor stays in place.
    /// </summary>
    public DetectIntentResponse(string phrase, ProcessedPhrase procPhrase, EntitySet entitySet) : this(phrase, procPhrase)
    {
      this.Parameters = new Parameters();
      AddParameters(entitySet.Entities);
      SetSpellCheckedText(entitySet.Entities);
      Score = entitySet.Score;
    }

    /// <summary>
    /// Starts from QueryText and, for each spell-checked entity, replaces every occurrence of its
    /// original text with the corrected value. For example, "open procss map" with OriginalStr
    /// "procss" and EntityValue "process" becomes "open process map". Entities that are not marked
    /// SpellChecked leave the text unchanged.
    /// </summary>
    private void SetSpellCheckedText(Dictionary<string, ExtractedEntity> entitySet)
    {
      SpellCheckedText = QueryText;
      foreach (var v in entitySet)
      {
        if (v.Value.SpellChecked)
        {
          SpellCheckedText = SpellCheckedText.Replace(v.Value.OriginalStr, v.Value.EntityValue);
        }
      }
    }


    /// <summary>
    /// Looks up fixed lower-case entity names. A name that is absent leaves the matching Parameters
    /// property as it was, so repeated calls merge values and later ones overwrite.
    /// </summary>
    public void AddParameters(Dictionary<string, ExtractedEntity> extractedEntities)
    {

      if (extractedEntities.TryGetValue("classorstereotypecaption", out ExtractedEntity objType))
      {
        Parameters.ClassOrStereotypeCaption = objType.EntityValue;
      }

      if (extractedEntities.TryGetValue("objectcaption", out ExtractedEntity objName))
      {
        Parameters.ObjectCaption = objName.EntityValue;
      }


      if (extractedEntities.TryGetValue("navigationaspect", out ExtractedEntity targetAsp))
      {
        Parameters.NavigationAspect = targetAsp.EntityValue;
      }
      if (extractedEntities.TryGetValue("editaspect", out ExtractedEntity editAsp))
      {
        Parameters.EditAspect = editAsp.EntityValue;
      }


      if (extractedEntities.TryGetValue("keywords", out ExtractedEntity keywords))
      {
        // Splits on commas without trimming, and the new list replaces the existing one. For
        // example, "risk, control" gives "risk" and " control".
        Parameters.Keywords = keywords.EntityValue.Split(',').ToList();
      }

      if (extractedEntities.TryGetValue("reportcaption", out ExtractedEntity reportCaption))
      {
        Parameters.ReportCaption = reportCaption.EntityValue;
      }


      if (extractedEntities.TryGetValue("subjectcaption", out ExtractedEntity subjectCaption))
      {
        Parameters.SubjectCaption = subjectCaption.EntityValue;
      }

      if (extractedEntities.TryGetValue("businessfunctioncaption", out ExtractedEntity bfCaption))
      {
        Parameters.BusinessFunctionCaption = bfCaption.EntityValue;
      }

      if (extractedEntities.TryGetValue("diagramcaption", out ExtractedEntity diagramCaption))
      {
        Parameters.DiagramCaption = diagramCaption.EntityValue;
      }


      if (extractedEntities.TryGetValue("diagramdefcaption", out ExtractedEntity diagramDefCaption))
      {
        Parameters.DiagramDefCaption = diagramDefCaption.EntityValue;
      }

      if (extractedEntities.TryGetValue("workflowtemplatecaption", out ExtractedEntity workflowTemplateCaption))
      {
        Parameters.WorkflowTemplateCaption = workflowTemplateCaption.EntityValue;
      }
  
    }
    /// <summary>
    /// Builds a response with no entities or score, marked as pre-processed and as having triggered
    /// the fallback.
    /// </summary>
    public static DetectIntentResponse CreateFallbackResponse(string phrase)
    {
      DetectIntentResponse fallbackResponse = new DetectIntentResponse();
      fallbackResponse.Intent = Common.Intent.Fallback;
      fallbackResponse.IntentType = IntentType.PreProcessed;
      fallbackResponse.QueryText = phrase;
      fallbackResponse.NlpProvider = NlpProvider.System;
      fallbackResponse.FallbackTriggered = true;
      return fallbackResponse;
    }

    /// <summary>
    /// NlpProvider is set before reading, so an "NlpProvider" property in the JSON overrides this
    /// default.
    /// </summary>
    public void ReadJson(string json)
    {
      NlpProvider = NlpProvider.System;
      using (StringReader sr = new StringReader(json))
      using (QuanoLix.AlfaJsonReader r = new QuanoLix.AlfaJsonReader(sr))
        ReadJson(r);

    }
    /// <summary>
    /// Records the depth on entry and reads until an object end at that same depth. Property names
    /// must match exactly, including case. Names with no case are skipped, so FallbackTriggered,
    /// EntitySets and ReferenceProcessedPhrases keep their defaults. Enum.Parse throws for a name
    /// that is not a member of the target enum.
    /// </summary>
    private void ReadJson(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty)
        {
          switch (reader.Value.ToString())
          {
            case "Intent":
              Intent = (Intent)Enum.Parse(typeof(Intent), reader.ReadAsString());
              break;
            case "NlpProvider":
              NlpProvider = (NlpProvider)Enum.Parse(typeof(NlpProvider), reader.ReadAsString());
              break;
            case "IntentType":
              IntentType = (IntentType)Enum.Parse(typeof(IntentType), reader.ReadAsString());
              break;
            case "ExactMatch":
              // Calling Value on a null result of ReadAsBoolean throws InvalidOperationException.
              ExactMatch = reader.ReadAsBoolean().Value;
              break;
            case "DontSave":
              DontSave = reader.ReadAsBoolean().Value;
              break;
            case "Sample":
              Sample = reader.ReadAsBoolean().Value;
              break;
            case "QueryText":
              QueryText = reader.ReadAsString();
              break;
            case "SpellCheckedText":
              SpellCheckedText = reader.ReadAsString();
              break;
            case "ResponseText":
              ResponseText = reader.ReadAsString();
              break;
            case "RawResponse":
              RawResponse = reader.ReadAsString();
              break;
            case "Score":
              Score = reader.ReadAsDouble().Value;
              break;
            case "Parameters":
              // The reader is still on the "Parameters" property name, so ReadParameters records
              // that depth and consumes the nested object itself.
              ReadParameters(reader);
              break;
            default:
              continue;
          }
        }
      }
    }

    /// <summary>
    /// Writes into the existing Parameters object instead of creating a new one, so values read
    /// here merge with any already present. FacetValue and SelectedReportNumber have no case and
    /// are left untouched.
    /// </summary>
    private void ReadParameters(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty)
        {
          switch (reader.Value.ToString())
          {
            case "ClassOrStereotypeCaption":
              Parameters.ClassOrStereotypeCaption = reader.ReadAsString();
              break;
            case "ObjectCaption":
              Parameters.ObjectCaption = reader.ReadAsString();
              break;
            case "ReportCaption":
              Parameters.ReportCaption = reader.ReadAsString();
              break;
            case "SubjectCaption":
              Parameters.SubjectCaption = reader.ReadAsString();
              break;
            case "BusinessFunctionCaption":
              Parameters.BusinessFunctionCaption = reader.ReadAsString();
              break;
            case "Keywords":
              // The reader is on the "Keywords" property name. ReadKeywords reads the following
              // array up to its matching end.
              ReadKeywords(reader);
              break;
            case "NavigationAspect":
              Parameters.NavigationAspect = reader.ReadAsString();
              break;
            case "EditAspect":
              Parameters.EditAspect = reader.ReadAsString();
              break;
            case "DiagramCaption":
              Parameters.DiagramCaption = reader.ReadAsString();
              break;
            case "DiagramDefCaption":
              Parameters.DiagramDefCaption = reader.ReadAsString();
              break;
            case "WorkflowTemplateCaption":
              Parameters.WorkflowTemplateCaption = reader.ReadAsString();
              break;
            case "SelectedIndex":
              Parameters.SelectedIndex = reader.ReadAsInt32().Value;
              break;
            default:
              continue;
          }
        }
      }
    }
    /// <summary>
    /// Appends to the existing Keywords list, so any keywords already there are kept. Only string
    /// tokens are added, and numbers, booleans or nulls in the array are passed over.
    /// </summary>
    private void ReadKeywords(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
      {
        if (reader.TokenType == JsonToken.String)
        {
          Parameters.Keywords.Add(reader.Value.ToString());
        }
      }
    }
    /// <summary>
    /// Entered on an array token. It builds one ProcessedPhrase for each object start, in order,
    /// and returns an empty list when the array has no objects.
    /// </summary>
    private List<ProcessedPhrase> ReadReferenceProcPhrases(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      List<ProcessedPhrase> procPhrases = new List<ProcessedPhrase>();
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
      {
        if (reader.IsObjectStart)
        {
          ProcessedPhrase procPhrase = ReadReferenceProcPhrase(reader);
          procPhrases.Add(procPhrase);
        }
      }
      return procPhrases;
    }
    /// <summary>
    /// Entered on an object start and reads until that object's end. The reference is parsed from
    /// its string form through the AlfaReference constructor.
    /// </summary>
    private ProcessedPhrase ReadReferenceProcPhrase(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      ProcessedPhrase procPhrase = new ProcessedPhrase();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty)
        {
          switch (reader.Value.ToString())
          {
            case "Reference":
              procPhrase.Reference = new QuanoLix.AlfaReference(reader.ReadAsString());
              break;
            case "Phrase":
              procPhrase.Phrase = reader.ReadAsString();
              break;
            case "Part1":
              procPhrase.Part1 = reader.ReadAsString();
              break;
            case "Entity1":
              procPhrase.Entity1 = reader.ReadAsString();
              break;
            case "Part2":
              procPhrase.Part2 = reader.ReadAsString();
              break;
            case "Entity2":
              procPhrase.Entity2 = reader.ReadAsString();
              break;
            case "Part3":
              procPhrase.Part3 = reader.ReadAsString();
              break;
            case "Entity3":
              procPhrase.Entity3 = reader.ReadAsString();
              break;
            case "Part4":
              procPhrase.Part4 = reader.ReadAsString();
              break;
            case "Entity4":
              procPhrase.Entity4 = reader.ReadAsString();
              break;
            case "Part5":
              procPhrase.Part5 = reader.ReadAsString();
              break;
            case "Entity5":
              procPhrase.Entity5 = reader.ReadAsString();
              break;
            case "Entity1Type":
              procPhrase.Entity1Type = reader.ReadAsString();
              break;
            case "Entity2Type":
              procPhrase.Entity2Type = reader.ReadAsString();
              break;
            case "Entity3Type":
              procPhrase.Entity3Type = reader.ReadAsString();
              break;
            case "Entity4Type":
              procPhrase.Entity4Type = reader.ReadAsString();
              break;
            case "Entity5Type":
              procPhrase.Entity5Type = reader.ReadAsString();
              break;
            case "NlpResponse":
              procPhrase.NlpResponse = reader.ReadAsString();
              break;
            case "NlpProvider":
              procPhrase.NlpProvider = (NlpProvider)Enum.Parse(typeof(NlpProvider), reader.ReadAsString());
              break;
            case "ExactMatch":
              procPhrase.ExactMatch = reader.ReadAsBoolean().Value;
              break;
            case "Sample":
              procPhrase.Sample = reader.ReadAsBoolean().Value;
              break;
            case "PossibleEntitySets":
              // The reader is on the "PossibleEntitySets" property name. The nested reader
              // consumes the whole array before this loop continues.
              procPhrase.PossibleEntitySets = ReadPossibleEntitySets(reader);
              break;
            default:
              continue;
          }
        }
      }
      return procPhrase;
    }
    private List<EntitySet> ReadPossibleEntitySets(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      List<EntitySet> entitySets = new List<EntitySet>();
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == depth))
      {
        if (reader.IsObjectStart)
        {
          EntitySet entitySet = ReadEntitySet(reader);
          entitySets.Add(entitySet);
        }
      }
      return entitySets;
    }
    /// <summary>
    /// Only a property named "Reference" is used, and its object value becomes the set's Entities.
    /// Every other property, including any score for the set, is read past without being stored.
    /// </summary>
    private EntitySet ReadEntitySet(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      EntitySet entitySet = new EntitySet();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty && reader.Value.ToString() == "Reference")
        {
          entitySet.Entities = ReadEntities(reader);
        }
      }
      return entitySet;
    }
    /// <summary>
    /// Each property name is held and the reader is moved one token to its value. Only object
    /// values are turned into entities, and other value types are skipped. Dictionary.Add throws
    /// ArgumentException if the same entity name appears twice.
    /// </summary>
    private Dictionary<string, ExtractedEntity> ReadEntities(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      Dictionary<string, ExtractedEntity> entities = new Dictionary<string, ExtractedEntity>();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty)
        {
          string entityName = reader.Value.ToString();
          reader.Read();
          if (reader.IsObjectStart)
          {
            ExtractedEntity entity = ReadEntity(reader);
            entities.Add(entityName, entity);
          }
        }
      }
      return entities;
    }
    /// <summary>
    /// Entered on the entity's object start, and it stops at that object's end. Unknown properties
    /// are skipped, and fields missing from the JSON keep their defaults.
    /// </summary>
    private ExtractedEntity ReadEntity(QuanoLix.AlfaJsonReader reader)
    {
      int depth = reader.Depth;
      ExtractedEntity entity = new ExtractedEntity();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == depth))
      {
        if (reader.IsProperty)
        {
          switch (reader.Value.ToString())
          {
            case "OriginalStr":
              entity.OriginalStr = reader.ReadAsString();
              break;
            case "EntityValue":
              entity.EntityValue = reader.ReadAsString();
              break;
            case "SpellChecked":
              entity.SpellChecked = reader.ReadAsBoolean().Value;
              break;
            case "Score":
              entity.Score = reader.ReadAsDouble().Value;
              break;
            default:
              continue;
          }
        }
      }
      return entity;
    }

  }
}
