/*
 * Serves a masthead search box: for a typed operand it builds one SQL UNION over every requested
 * searchable class and runs it through the model source. CreateNewContent produces up to nine
 * autocomplete suggestions with images and class icons. BuildSearchAllQueryDS produces a full
 * dataset whose columns are the preview properties shared most often among the classes. Both
 * follow the same per-class route: parse the class and stereotype, let ConsolidateProperties
 * narrow the searchable properties in place and collect image properties, then let CreateCondition
 * turn them into a LIKE filter. AlfaClassInfo carries this per-class state, and
 * CreateRefImageCellInfo uses a list of them to attach pictures and navigation links to reference
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using QuanoLix;
using AlfaCore;
using MibeNor;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;

namespace PrideRen;

public class MastheadSearchList : AutoSuggestList
{
	private AlfaModelSource ms;
	
	/// <summary>
	/// Set only when no class is available to search; other runs leave it as it was.
	/// </summary>
	public EventMessage Message { get; set; }
    /// <summary>
    /// Turns a class picture name into the virtual path of its gallery icon for suggestion items.
    /// </summary>
    private readonly AlfaCore.Infrastructure.IRuntimePathManager _pathManager;

    public MastheadSearchList(AlfaModelSource aMS, AlfaCore.Infrastructure.IRuntimePathManager pathManager) : base()
    {
        ms = aMS;
        BriritorPresentationSessionServiceOptions sessionOptions = new BriritorPresentationSessionServiceOptions();
        _pathManager = pathManager;
    }

    public override void CreateNewContent(Dictionary<string, string> inputParams)
	{
		
		// Every suggestion item carries this toolbar button's Id.
		var searchButton = (ms.PresentationApp as AlfaPresentationApp).MainToolBar.FindButtonByName("SearchItem");
		// Both keys are read with the indexer, so each must be present in inputParams or a
		// KeyNotFoundException is thrown.
		string operand = inputParams["Operand"];
		string bs = inputParams["SearchCategory1"];
		AlfaStrArray category = AlfaStrArray.FromCommaString(bs);
		// An empty or blank category string means every class the solution marks as searchable is
		// searched.
		if(string.IsNullOrWhiteSpace(bs))
			foreach (AlfaValue item in (System.Collections.ArrayList)ms.Solution.GetAllSearchableClasses())
				category.Add(item.Datum.ToString());
		// With no class to search, the suggestion list is left unchanged and only a translated
		// info message is set.
		if(category.Count == 0)
		{
			Message = new EventMessage(Tr.Translate(AlfaInfo.ДляПоискаНетДоступныхИсточниковДанных.GetDescription())) { MessageType = MessageType.Info };
			return;	
		}

        List<string> UnionSQLs = new List<string>();
        foreach (string classWithStereotype in category)
        {
            string Sql = "";

            string stereotype = "";
            string className = AlfaClass.ParseClassName(classWithStereotype, ref stereotype);

            AlfaClass alfaClass = ms.FindClassByName(className);
            // A stereotype given for a class without stereotypes is dropped, so CreateCondition
            // adds no STEREOTYPE filter.
            stereotype = alfaClass.HasStereotypes ? stereotype : null;
            AlfaPropertyArray searchableProps = ms.Solution.GetSearchableProperties(alfaClass);
            if (searchableProps.Count == 0)
                continue;

            AlfaClassSettings classSettings = ms.Solution.GetClassSettings(classWithStereotype, false);

            AlfaClassInfo alfaClassInfo = new AlfaClassInfo()
            {
                AlfaClass = alfaClass,
                ClassSettings = classSettings,
                ClassWithStereotype = classWithStereotype,
                ClassName = className,
                Stereotype = stereotype,
                SearchableProps = searchableProps
            };
            // Mutates searchableProps in place, so the condition below sees the list after
            // filtering by settings and by type.
            ConsolidateProperties(alfaClassInfo, searchableProps);
            List<string> imageProperties = alfaClassInfo.ImageProperties;

            string conditionPart = CreateCondition(alfaClass.TechName, searchableProps, operand, imageProperties, stereotype);

            if (!string.IsNullOrWhiteSpace(conditionPart))
            {
                // Each class contributes at most nine rows, tagged with its class-with-stereotype
                // string as CLASSNAME, with quotes doubled for the literal. The outer TOP 9 then
                // caps the whole union at nine, so which classes fill those nine rows is left to
                // the database.
                Sql = " SELECT TOP 9 REFSTR,'" + classWithStereotype.Replace("'", "''") + "' CLASSNAME "
                + $" FROM {alfaClass.TechName}" 
                + $" WHERE {conditionPart} ";
                UnionSQLs.Add(Sql);
            }
        }

		var searchResultSql = "SELECT TOP 9 REFSTR,CLASSNAME FROM (" + string.Join(" UNION All ", UnionSQLs) + ") AS RESULT";

		AlfaDataSet resultSet = ms.GetDataSetSql(searchResultSql);
		// Rows are keyed by the REFSTR reference so that instance references can be read from them
		// below.
		resultSet.SetRowReferenceFromColumn("REFSTR");

		AutocompleteItem[] arItems = null;
		if (!AlfaDataSet.IsNullOrEmpty(resultSet))
		{
			int maxCount = Math.Min(resultSet.Count, 9);
			arItems = new AutocompleteItem[maxCount];

			AlfaInstRefArray instSet = new AlfaInstRefArray();
            Dictionary<string, string> classPicMap = new Dictionary<string, string>();

			// создаем кэш для информации о картинках классов
			instSet.Add(resultSet.GetRowsReferences());
			// Loads all result instances in one call; instSet is filled in row order, so
			// instSet[i] matches result row i.
			ms.GetInstances(instSet);

			for (int i = 0; i < maxCount; i++)
			{
				var imageURI = "";
				AlfaInstance ai = instSet[i].Instance;
				if (ai != null)
					imageURI = ms.GetRefImage(ai).Image;
				
				string className = resultSet.GetString(i, "CLASSNAME");
				
				string classPic = null;
				// Picture names are cached per CLASSNAME value, so a repeated class queries the
				// solution only once.
				if (!classPicMap.TryGetValue(className, out classPic))
				{
					classPic = ms.Solution.GetClassPic(className);
					classPicMap.Add(className, classPic);
				}
				string iconPath = null;
				if (!string.IsNullOrWhiteSpace(classPic))
				{
					
					iconPath = _pathManager.GetGalleryIconVirtualPath(classPic, ms.IconManager.GetIconType(classPic));
				}

                // Category shows the instance's stereotype name when it has one, and otherwise its
                // class name.
                AutocompleteItem autocompleteItem = new AutocompleteItem()
				{
					Key = resultSet[i].Reference.ToString(),
					Value = imageURI,
					Id = searchButton.Id,
					Icon = iconPath,
					Category = string.IsNullOrWhiteSpace(ai.StereotypeName) ? ai.Class.Name : ai.StereotypeName };

                arItems[i] = autocompleteItem;
			}
		}
		this.listSource = arItems;
		
	}

    /// <summary>
    /// Builds an OR of LIKE tests, one per property, with the operand escaped by
    /// AlfaSql.GetSqlString and wrapped in % wildcards. Example: properties NAME and CODE with
    /// operand ab give NAME LIKE N'%ab%' OR CODE LIKE N'%ab%'.
    /// </summary>
    private static string CreateCondition(string className, AlfaPropertyArray props, string operand, List<string> imageProperties, string aStereotype)
    {
        List<string> equations = new List<string>();
        foreach (AlfaProperty p in props)
        {
            equations.Add($"{p.TechName} LIKE N'%{AlfaSql.GetSqlString(operand)}%'");
        }
        // The combined image-property test is added only when every image property is also
        // searchable. For example, FIRST and LAST add (FIRST+' '+LAST) LIKE N'%ab%', which matches
        // text spanning both values.
        bool allImagePropsSearchable = true;
        foreach (var iProp in imageProperties)
        {
            if (!props.Any(p => p.TechName.Equals(iProp)))
            {
                allImagePropsSearchable = false;
                break;
            }
        }

        if (imageProperties.Count > 0 & allImagePropsSearchable)
        {
            equations.Add($"({string.Join("+' '+", imageProperties)}) LIKE N'%{AlfaSql.GetSqlString(operand)}%'");
        }
        string expression = string.Join(" OR ", equations);
        // A stereotype and the PROJECT table each narrow rows with an AND wrapped around the whole
        // OR; className here holds the table's technical name.
        if (!string.IsNullOrWhiteSpace(aStereotype))
            expression = $" STEREOTYPE='{aStereotype.Replace("'", "''")}' AND ({expression})";

        if (className.Equals("PROJECT"))
            expression = $" A_TYPE='Project' AND ({expression})";
        return expression;

    }

    /// <summary>
    /// Works in two passes. The first collects class info and counts preview properties across
    /// classes; the second builds one SELECT per class with the same column list, so the UNION ALL
    /// lines up. Unlike the autocomplete query, there is no row limit.
    /// </summary>
    public static AlfaDataSet BuildSearchAllQueryDS(AlfaModelSource ms, string operand, string category)
	{
		AlfaStrArray arClassesWithStereotypes = AlfaStrArray.FromCommaString(category);
		if(string.IsNullOrWhiteSpace(category))
			foreach (AlfaValue item in (System.Collections.ArrayList)ms.Solution.GetAllSearchableClasses())
                arClassesWithStereotypes.Add(item.Datum.ToString());

        List<AlfaClassInfo> alfaClassInfos = new List<AlfaClassInfo>();
        Dictionary<string, int> PropertyFrequency = new Dictionary<string, int>();
        foreach (string classWithStereotype in arClassesWithStereotypes)
        {
            string stereotype = "";
            string className = AlfaClass.ParseClassName(classWithStereotype, ref stereotype);

            AlfaClass alfaClass = ms.FindClassByName(className);
			
			AlfaClassSettings classSettings = ms.Solution.GetClassSettings(classWithStereotype, false);
            // Classes without settings are skipped here, unlike in CreateNewContent.
            if (classSettings is null)
                continue;
            
            AlfaPropertyArray searchableProps = ms.Solution.GetSearchableProperties(alfaClass);
            if (searchableProps.Count == 0)
                continue;

            AlfaClassInfo alfaClassInfo = new AlfaClassInfo();
            alfaClassInfo.ClassWithStereotype = classWithStereotype;
            alfaClassInfo.ClassName = className;
            alfaClassInfo.Stereotype = stereotype;
            alfaClassInfo.SearchableProps = searchableProps;
            alfaClassInfo.AlfaClass = alfaClass;
            alfaClassInfo.ClassSettings = classSettings;
            alfaClassInfos.Add(alfaClassInfo);

            // Counts how many class settings list each preview property name; for example, Name
            // listed in three classes and Owner in one give Name 3 and Owner 1.
            IEnumerable<string> classPropertiesToModify = AlfaStrArray.FromCommaString(classSettings.PreviewProperties);
            foreach (string previewProperty in classPropertiesToModify)
            {
                if (!PropertyFrequency.TryAdd(previewProperty, 1))
                {
                    PropertyFrequency[previewProperty] += 1;
                }
            }
        }

        // Keeps the ten most-listed names; a name matching ID, compared case-insensitively, is
        // moved to the first column.
        var mostFrequentProperties = PropertyFrequency.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value).Keys.Take(10).ToList();
        string id = mostFrequentProperties.FirstOrDefault(x => x.Equals("ID", StringComparison.OrdinalIgnoreCase));
        if (id is not null)
        {
            mostFrequentProperties.Remove(id);
            mostFrequentProperties.Insert(0, id);
        }

        List<string> unionSQLsOfAllClasses = new List<string>();

        Dictionary<string, string> propNameToCaption = new Dictionary<string, string>();
        List<string> imagePropsInSearchResults = new List<string>();


        foreach (AlfaClassInfo classInfo in alfaClassInfos)
        {
            string SqlOfAnAlfaClass = "";
            string classWithStereotype = classInfo.ClassWithStereotype;
            string stereotype = classInfo.Stereotype;
            string className = classInfo.ClassName;
            AlfaClass alfaClass = classInfo.AlfaClass;
            AlfaPropertyArray searchableProps = classInfo.SearchableProps;
            AlfaClassSettings classSettings = classInfo.ClassSettings;
            ConsolidateProperties(classInfo, searchableProps);
            var list = new List<string>();

            // Columns are aliased by property name. A class lacking a property yields NULL under
            // that name, so every SELECT has the same columns in the same order.
            foreach (string prop in mostFrequentProperties)
            {
                AlfaProperty propertyDef = alfaClass.GetProperty(prop);
                if (propertyDef is null)
                { 
                    // property doesn't exist for the class being checked for.
                    list.Add("NULL '" + prop + "'");
                    continue;
                }
                if (propertyDef.Type == AlfaValueType.Reference)
                {
                    // Reference-typed columns are remembered so their cells can be replaced by
                    // images after the query.
                    imagePropsInSearchResults.Add(propertyDef.Name);
                }
                list.Add($"{propertyDef.TechName} '{propertyDef.Name}'");
                // The first class that defines a property supplies its caption.
                propNameToCaption.TryAdd(propertyDef.Name, Tr.TranslateMM(propertyDef.Caption));
            }
            string propDefs = string.Join(",", list);

            string conditionPart = CreateCondition(alfaClass.TechName, searchableProps, operand, classInfo.ImageProperties, stereotype);

            if (!string.IsNullOrWhiteSpace(conditionPart))
            {
                SqlOfAnAlfaClass = " SELECT REFSTR" + "," + propDefs + $" FROM {alfaClass.TechName}" + $" WHERE {conditionPart}";
                unionSQLsOfAllClasses.Add(SqlOfAnAlfaClass);
            }
		}

		string fullSearchSql = "SELECT * FROM (" + string.Join(" UNION All ", unionSQLsOfAllClasses) + ") AS RESULT";

		AlfaDataSet resultSet = ms.GetDataSetSql(fullSearchSql);
		// Row references come from REFSTR before that column is dropped, so the returned columns
		// are only the preview properties.
		resultSet.SetRowReferenceFromColumn("REFSTR");
		// remove REFSTR column
		resultSet.RemoveColumn("REFSTR");

		if (imagePropsInSearchResults.Count > 0)
			foreach (AlfaDataSetRow row in resultSet.Rows)
				foreach (string p in imagePropsInSearchResults)
				{
					// Each non-empty reference cell is overwritten with its referenced image
					// string.
					int iProp = resultSet.GetColIndex(p);
					AlfaReference r = row.GetReference(iProp);
					if (!AlfaReference.IsNullOrEmpty(r))
						row[iProp].Set(ms.GetRefImage(r).Image);
				}

		// Reference columns are retyped as text because their cells now hold image strings.
		for (int i = 0; i < resultSet.ValueTypes.Length; i++)
			if (resultSet.ValueTypes[i] == AlfaValueType.Reference)
				resultSet.ValueTypes[i] = AlfaValueType.Text;

        resultSet.Info = new AlfaDataSetInfo();

        foreach (string propName in resultSet.Columns)
        {
            // Column captions are looked up by the column names that the property aliases
            // produced.
            resultSet.Info.CreateColInfo(propNameToCaption[propName], resultSet.GetColIndex(propName));
        }

        return resultSet;
	}

    /// <summary>
    /// Narrows searchProperties in place to what the class settings ask for, records image
    /// properties on classInfo, and finally keeps only String, Text and Reference types.
    /// </summary>
    private static void ConsolidateProperties(AlfaClassInfo classInfo, AlfaPropertyArray searchProperties)
    {
        AlfaClass alfaClass = classInfo.AlfaClass;
        AlfaClassSettings classSettings = classInfo.ClassSettings;

        //*get the search set of properties from class settings
        //*if there's none, then search all searchable properties
        if (classSettings is not null && !string.IsNullOrWhiteSpace(classSettings.SearchProperties))
        {
            AlfaStrArray searchableCSProps = AlfaStrArray.FromCommaString(classSettings.SearchProperties);

            // Example: searchable Name, Code and Note with settings Name,Owner leave only Name.
            // The counts 2 and 1 differ, so Name is removed from the settings list, and Owner is
            // fetched from the class and added, giving Name, Owner.
            searchProperties.RemoveAll(p => !searchableCSProps.Contains(p.Name));

            if (searchableCSProps.Count != searchProperties.Count)
            {
                searchableCSProps.RemoveAll(pName => searchProperties.Exists(p => p.Name.Equals(pName)));
                foreach (string pName in searchableCSProps)
                {
                    AlfaProperty iProp = alfaClass.GetProperty(pName);
                    searchProperties.Add(iProp);
                }
            }
        }
        if (classSettings is not null)
        {
            // Image properties are stored by technical name, and only when found among the class's
            // global properties with a searchable type.
            AlfaStrArray imageProperties = AlfaStrArray.FromCommaString(classSettings.ImageProperties);
            foreach (string p in imageProperties)
            {
                AlfaProperty ip = alfaClass.GlobalProperties.Find(p);
                if (ip is not null)
                    if (_searchablePropTypes.Contains(ip.Type))
                        classInfo.ImageProperties.Add(ip.TechName);
            }
        }

        //*filter by property type
        searchProperties?.RemoveAll(p => !_searchablePropTypes.Contains(p.Type));
    }

    /// <summary>
    /// Returns null when no settings are found. Otherwise it reuses or creates the cell info, sets
    /// a picture subtype when the settings name a picture, and points the cell's link at the
    /// class's navigation view for aRef.
    /// </summary>
    public static AlfaDataSetCellInfo CreateRefImageCellInfo(AlfaModelSource ms, List<AlfaClassInfo> alfaClassInfos, AlfaDataSetRow aRow, AlfaReference aRef, int iCol)
    {
        AlfaDataSetCellInfo cellInfo = null;
        // A reference whose class is not among torlafenClassInfos makes FirstOrDefault return null
        // and this line throws.
        AlfaClassSettings classSettings = alfaClassInfos.Where(c => c.AlfaClass.Id == aRef.ClassId).FirstOrDefault().ClassSettings;
        if (classSettings is not null)
        {
            cellInfo = aRow.GetCellInfo(iCol);
            if (cellInfo is null)
                cellInfo = aRow.CreateCellInfo(iCol, true);

            if (!string.IsNullOrEmpty(classSettings.Picture))
            {
                cellInfo.SubType = AlfaDataSetColSubType.Picture;
                cellInfo.Data = classSettings.Picture;
            }

            (AlfaViewType viewType, string viewName) = ms.Solution.GetClassNavigationView(classSettings);
            cellInfo.LinkFilter = new AlfaDsFilter("link");
            cellInfo.LinkFilter.LinkType = viewType;
            cellInfo.Reference = aRef;
            cellInfo.LinkFilter.Arg = AlfaObjectDef.CreateViewLink(viewType, viewName);
        }
        return cellInfo;
    }

    #region SearchInAllObjects
    /// <summary>
    /// String, Text and Reference are the only property types searched or used as image properties.
    /// </summary>
    private static readonly List<AlfaValueType> _searchablePropTypes = new List<AlfaValueType> { AlfaValueType.String, AlfaValueType.Text, AlfaValueType.Reference };

	/// <summary>
	/// Holds per-class state shared by the search steps; ImageProperties starts empty and is filled
	/// with technical names by ConsolidateProperties.
	/// </summary>
	public class AlfaClassInfo
	{
		public AlfaClass AlfaClass;
        public string ClassWithStereotype;
        public string ClassName;
        public string Stereotype;
		public AlfaPropertyArray SearchableProps;
        public AlfaClassSettings ClassSettings;
        public List<string> ImageProperties = new List<string>();

        internal AlfaClassInfo()
        {
        }
	}
	#endregion
}
