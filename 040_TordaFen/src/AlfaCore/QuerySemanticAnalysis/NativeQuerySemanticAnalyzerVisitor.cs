using System;
using System.Collections.Generic;
using System.Linq;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using QuanoLix.Utilities;

namespace AlfaCore.QuerySemanticAnalysis
{
	/// <summary>
	/// Прошивка для поиска объектов метамодели используемых в нативных SQL запросах
	/// </summary>
	internal class NativeQuerySemanticAnalyzerVisitor : TParseTreeVisitor
	{
		/// <summary>
		/// Обертка над вспомогательным объектом для нахождения имен таблиц в аддиктивной БД
		/// для заданного имени класа
		/// </summary>
		readonly TableNamesToClassMappingHelper _mappingHelper;

		/// <summary>
		/// Имя таблицы, соответствующей базовому классу
		/// </summary>
		readonly string _baseClassTableName;

		/// <summary>
		/// Признак того, в рамках запроса есть ожидание, что @BASE может встречаться как значение ссылкового поля
		/// </summary>
		readonly bool _hasBaseClass;

		/// <summary>
		/// Признак того, что анализатор отслеживает потенциальные словарные отношения
		/// </summary>
		bool _examineRelations = false;

		/// <summary>
		/// Признак того, что анализатор отслеживает использование полей историчности,
		/// по которым построены реальные индексы в БД
		/// </summary>
		bool _examineSpecialFields = false;

		/// <summary>
		/// Таблицы и их алиасы используемые в аддиктивной базе данных запроса
		/// </summary>
		readonly Dictionary<string, string> _tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Поля используемые в аддиктивной базе данных запроса. Таблицы имеют алиасы,
		/// неопределенные алиасы помечены как string.Empty
		/// </summary>
		readonly HashSet<Tuple<string, string>> _fields = new HashSet<Tuple<string, string>>(QualifiedFieldNameComparer);

		/// <summary>
		/// Список имен таблиц, которые упоминаются в запросе в виде (REFSTR='0:{ID}:REF00001')
		/// </summary>
		readonly List<Tuple<int, string>> _classIdPropNames = new List<Tuple<int, string>>();

		/// <summary>
		/// Хеш ссылок дочерний-родительский
		/// </summary>
		Dictionary<string, string> _fromRefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Словарь дочерний-класс
		/// </summary>
		Dictionary<string, int> _fromClassIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Хеш ссылок таблица-имя ссылочного свойства
		/// </summary>
		Dictionary<string, string> _propRefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Список таблиц, в которых искомый реквизит выступает в качестве родительского реквизита
		/// </summary>
		HashSet<string> _relTables = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Словарь со специальными полями, по которым выстроены реальные индекса в БД
		/// </summary>
		Dictionary<Tuple<string, string, SpecialUsagePropertyType>, Tuple<bool, List<string>>> _specialUsageFields
			= new Dictionary<Tuple<string, string, SpecialUsagePropertyType>, Tuple<bool, List<string>>>();

		readonly EExpressionType[] _expressionTypesEligibleForSpecialFieldsAnalysis = new EExpressionType[] { EExpressionType.simple_comparison_t,
			EExpressionType.in_t };

		const string StereotypePropertyName = "STEREOTYPE";

		internal NativeQuerySemanticAnalyzerVisitor(TableNamesToClassMappingHelper aMappingHelper, string aBaseClassName)
		{
			_mappingHelper = aMappingHelper;
			_hasBaseClass = false;
			if (aBaseClassName.HasContent())
			{
				string baseClassTableName = aMappingHelper.FindTableName(aBaseClassName);
				if (baseClassTableName.HasContent())
				{
					_hasBaseClass = true;
					_baseClassTableName = baseClassTableName;
				}
			}			
		}

		/// <summary>
		/// Снятие кавычек объекта, если есть
		/// </summary>
		/// <param name="aSource">Имя объекта</param>
		/// <returns></returns>
		internal static string Unquote(string aSource)
		{
			// Null or empty input is returned unchanged. Only one matching pair of [] or "" is
			// stripped. Example: [T1] becomes T1.
			if (string.IsNullOrEmpty(aSource))
				return aSource;

			int intLen = aSource.Length;
			if (( aSource.StartsWith("[") && aSource.EndsWith("]") ) ||
				( aSource.StartsWith("\"") && aSource.EndsWith("\"") ))
			{
				return aSource.Substring(1, intLen - 2);
			}
			else
				return aSource;
		}

		AlfaClass FindClass(string tableName)
		{
			return _mappingHelper.FindClass(tableName);
		}

		AlfaClass FindClass(int classId)
		{
			return _mappingHelper.FindClass(classId);
		}

		AlfaProperty FindProperty(AlfaClass aClass, string aTableColumnName)
		{
			return _mappingHelper.FindProperty(aClass, aTableColumnName);
		}

		/// <summary>
		/// Fields with an empty alias are resolved against defaultTableName. The lookup is lazy, so
		/// FindClass runs at most once and only if such a field exists. Fields whose alias is not
		/// in _tables are skipped.
		/// </summary>
		IEnumerable<Tuple<string, string>> GetAllSimpleClassProperties(string defaultTableName)
		{
			Lazy<AlfaClass> defaultClass = new Lazy<AlfaClass>(
				() =>
					{
						if (defaultTableName.HasContent())
							return FindClass(defaultTableName);
						return null;
					});

			foreach (var field in _fields)
			{
				if (String.IsNullOrEmpty(field.Item1) && defaultClass.Value != null)
				{
					var theClass = defaultClass.Value;
					var prop = FindProperty(theClass, field.Item2);
					if (prop != null)
						yield return Tuple.Create(theClass.Name, prop.Name);
				}
				else
				{
					string tableName;
					if (_tables.TryGetValue(field.Item1, out tableName))
					{
						var theClass = FindClass(tableName);
						if (theClass != null)
						{
							var prop = FindProperty(theClass, field.Item2);
							if (prop != null)
								yield return Tuple.Create(theClass.Name, prop.Name);
						}
					}
				}
			}

			foreach (var field in _classIdPropNames)
			{
				var aClass = FindClass(field.Item1);
				if (aClass != null)
				{
					var prop = FindProperty(aClass, field.Item2);
					if (prop != null)
						yield return Tuple.Create(aClass.Name, prop.Name);
				}
			}			
		}

		/// <summary>
		/// The result is lazily evaluated and reads the current state, so it should be enumerated
		/// after visiting and flushing. A property can appear both with a special usage type and
		/// again with None.
		/// </summary>
		internal IEnumerable<QueryPropertyUsedActionArgs> GetAllClassProperties(string defaultTableName)
		{
			//Попробуем сначала извлечь информацию из конструкций IN (а равно и по скалярным сравнениям) для 
			//свойств имеющих специальные типы использования
			var specialUsageProperties = from kvp in _specialUsageFields
																	 select new { key = kvp.Key, value = kvp.Value } into s
																	 select new QueryPropertyUsedActionArgs()
																	 {
																		 ClassName = s.key.Item1,
																		 PropertyName = s.key.Item2,
																		 UsageType = s.key.Item3,
																		 UsedValues = s.value.Item2,
																		 UsedAsExceptOf = s.value.Item1
																	 };

			//Для остальных свойств - просто список свойств
			var allProps = from classProp in GetAllSimpleClassProperties(defaultTableName)
										 select new QueryPropertyUsedActionArgs()
										 {
											 ClassName = classProp.Item1,
											 PropertyName = classProp.Item2,
											 UsageType = SpecialUsagePropertyType.None,
											 UsedAsExceptOf = false
										 };

			return specialUsageProperties.Concat(allProps);
		}

		internal void StartWatchingRelations()
		{
			_examineRelations = true;
		}

		internal void StartWatchingSpecialFields()
		{
			_examineSpecialFields = true;
		}

		/// <summary>
		/// This turns the collected FROMREF and PROPERTY pairs into fields. A FROMREF link produces
		/// fields only when the same child alias also has a PROPERTY constant. The temporary
		/// relation state is then cleared, so relations do not leak between watch windows.
		/// </summary>
		internal void FlushRelations()
		{
			foreach (string aRelName in _relTables)
			{
				// The parent table maps to itself, so _fromRefs values that hold a table name
				// resolve as aliases.
				_tables[aRelName] = aRelName; //Объект, который является родительским - тоже участвует в аддиктивной базе данных
			}
			foreach (KeyValuePair<string, string> refPair in _fromRefs)
			{
				string aChildAlias = refPair.Key;
				string aPropSynonim;
				if (_propRefs.TryGetValue(aChildAlias, out aPropSynonim)) //Ссылка выступает в качестве реквизита
				{
					string aQualifiedTableName = refPair.Value;
					_fields.Add(new Tuple<string, string>(aQualifiedTableName, aPropSynonim));
					//Если ссылка выступает в качестве реквизита, то словарное отношение устанавливается только если объект выполняет функцию реквизита
					_fields.Add(new Tuple<string, string>(aQualifiedTableName, "REFSTR"));
				}
			}

			// Class ids come from LIKE patterns. Their property names are resolved later by id in
			// GetAllSimpleClassProperties.
			foreach (KeyValuePair<string, int> refPair in _fromClassIds)
			{
				string aChildAlias = refPair.Key;
				string aPropSynonim;
				if (_propRefs.TryGetValue(aChildAlias, out aPropSynonim)) //Ссылка выступает в качестве реквизита
				{
					int aClassId = refPair.Value;
					_classIdPropNames.Add(new Tuple<int, string>(aClassId, aPropSynonim));
				}
			}

			_propRefs.Clear();
			_fromRefs.Clear();
			_relTables.Clear();
			_fromClassIds.Clear();
			_examineRelations = false;
		}

		internal void FlushSpecialFields()
		{
			_examineSpecialFields = false;
		}

		void OnUnknown(TObjectName aField)
		{
			string aColumnName = aField.ColumnNameOnly;
			// Unqualified names starting with @ or : are treated as parameters, not columns.
			if ((string.IsNullOrEmpty(aField.TableString)) && ( (aColumnName.StartsWith("@")) || (aColumnName.StartsWith(":")) ))
				return;

			OnField(aField);
		}

		void OnField(TObjectName aField)
		{
			string aColumnName = Unquote(aField.ColumnNameOnly);
			string aTableName;

			TTable aTable = aField.SourceTable;
			if (aTable != null)
			{
				// The alias is preferred so that field keys match the keys used in _tables.
				aTableName = Unquote((String.IsNullOrEmpty(aTable.AliasName)) ? aTable.Name : aTable.AliasName);
				OnTable(aTable);
			}
			else
			{
				aTableName = Unquote(aField.TableString);
			}

			// A null table is stored as an empty string, which marks an unresolved alias for
			// GetAllSimpleClassProperties.
			_fields.Add(new Tuple<string, string>((aTableName ?? string.Empty), aColumnName));
		}

		static TExpression RemovePossibleParehtheses(TExpression anExpr)
		{

			// This assumes parentheses wrap the left operand. Nested parentheses are all removed.
			while (anExpr.ExpressionType == EExpressionType.parenthesis_t)
				anExpr = anExpr.LeftOperand;

			return anExpr;
		}

		/// <summary>
		/// Single-quoted literals have their quotes removed and doubled quotes collapsed. Example:
		/// 'O''K' becomes O'K, and N'X' becomes X. Other text is returned trimmed but otherwise
		/// unchanged.
		/// </summary>
		static string GetConstStringOperandContent(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return aStr;

			aStr = aStr.Trim();
			int intLen = aStr.Length;
			// Убираем одинарные кавычки из литерального выражения (OR a.FIELD = 'value')
			if ((intLen >= 2) &&  (aStr.StartsWith("'")) &&  (aStr.EndsWith("'")) )
			{				
				return aStr.Substring(1, intLen - 2).Replace("''", "'");
			}
			// Литеральное выражение с префиксом N'
			else if ((intLen >= 3) && (aStr.StartsWith("N'")) && (aStr.EndsWith("'")))
			{
				return aStr.Substring(2, intLen - 3).Replace("''", "'");
			}
			else
				return aStr;
		}

		//Отслеживание запросов вида AL_LEFT.REF00001 = TAB.REFSTR
		void AnalyzePotentialRelations(TExpression node)
		{
			if (!_examineRelations)
				return;

			if (!_relationSuspectibleExpressionTypes.Contains(node.ExpressionType))
				return;

			//Работаем только с равенствами!
			if (node.ExpressionType == EExpressionType.simple_comparison_t && node.ComparisonType != EComparisonType.equals)
				return;

			//Операнды не null. Оба операнда - объекты
			if ( (node.RightOperand == null) || (node.LeftOperand == null) )
				return;

			//NOT LIKE - отсекаем
			if (node.ExpressionType == EExpressionType.pattern_matching_t && node.NotOperator)
				return;

			bool isPatternMatchingExpr = node.ExpressionType == EExpressionType.pattern_matching_t;
			bool isInExpr = node.ExpressionType == EExpressionType.in_t;

			Func<TExpression, TExpression, bool> registerRelation = (operandOne, operandTwo) =>
			{
				//Если левый операнд - идентификатор или составное имя
				if (operandOne.ExpressionType != EExpressionType.simple_object_name_t)//OR T.REFOBJ = @BASE
					return false;

				BaseObjectsFinder boFinder = new BaseObjectsFinder();
				var baseOperands = boFinder.SearchForBaseObjects(operandOne.ObjectOperand);
				// Only an operand that resolves to exactly one base column is handled. Ambiguous
				// or unresolved names are ignored.
				if (baseOperands.Count != 1)
					return false;

				TObjectName theOperand = baseOperands.First();
				if (isObjRelationFromRefProperty(theOperand))
				{
					//В случае, когда значение параметра данного запроса - константа - имя объекта-предка
					if (isPatternMatchingExpr)
					{
						//Разбираем случай с конструкцией LIKE
						if (operandTwo.ExpressionType != EExpressionType.simple_constant_t ||
							operandTwo.ConstantOperand.LiteralType != ELiteralType.literal_string)
						{
							return false;
						}
						string refpath = GetConstStringOperandContent(operandTwo.ConstantOperand.String);
						if (refpath.IsEmptyOrNull())
							return false;

						// The split is limited to 2 parts, so only the text before the first ':'
						// is parsed as the class id. Example: '12:ABC:REF1%' gives class id 12.
						string[] parts = refpath.Split(_alfaRefSplitChar, 2);
						if (parts.Length < 2)
							return false;

						int classId;
						if (!int.TryParse(parts.First(), out classId))
							return false;

						//Добавляем классId и FROMREF
						_fromClassIds[getAliasName(operandOne.ObjectOperand)] = classId;
						return true;
					}
					else if (isInExpr)
					{
						//Разбираем случай с конструкцией IN (select X from ...)
						if (operandTwo.ExpressionType != EExpressionType.subquery_t ||
							operandTwo.SubQuery == null)
						{
							return false;
						}

						TResultColumnList allColumns = operandTwo.SubQuery.ResultColumnList;
						//Рассматриваем случай только для одного селектимого столбца
						if (allColumns.Count != 1)
						{
							return false;
						}
						TExpression columnExpression = allColumns.getResultColumn(0).Expr;
						if (columnExpression == null)
						{
							return false;
						}
						//Прасим круглые скобки, если они есть
						columnExpression = RemovePossibleParehtheses(columnExpression);
						//Рассматриваем случай только когда мы селектим простое поле
						if (columnExpression.ExpressionType != EExpressionType.simple_object_name_t)
						{
							return false;
						}

						var objectBaseOperands = boFinder.SearchForBaseObjects(columnExpression.ObjectOperand);
						if (objectBaseOperands.Count != 1)
						{
							return false;
						}
						TObjectName selectedColumn = objectBaseOperands.First();
						//В случае с конструкцией IN (select ALIAS.REFSTR from ...) для debug-классификатора тоже рассматриваем
						//только когда мы селектим REFSTR для ссылки
						if (!"REFSTR".Equals(selectedColumn.ColumnNameOnly, StringComparison.OrdinalIgnoreCase))
						{
							return false;
						}

						//Добавляем FROMREF
						var refFieldAlias = getAliasName(operandOne.ObjectOperand);
						var linkedFieldAlias = getAliasName(selectedColumn);
						_fromRefs[refFieldAlias] = linkedFieldAlias;
						return true;
					}
					else
					{
						//Разбираем случай с предком, заданным значением @BASE или в виде T2.FID
						if (operandTwo.ExpressionType != EExpressionType.simple_object_name_t)
						{
							return false;
						}
						var refTargetName = operandTwo.ObjectOperand;
						if (refTargetName == null)
						{
							return false;
						}
						string aOwnerReferenceFieldName = getAliasName(operandOne.ObjectOperand);
						if (refTargetName.SourceTable == null)
						{
							// @BASE counts only when the constructor resolved a base-class table.
							// Its table is also added to _relTables so that FlushRelations
							// registers it in _tables.
							if (_hasBaseClass &&
								"@BASE".Equals(refTargetName.ColumnNameOnly, StringComparison.InvariantCultureIgnoreCase))
							{
								//Все ссылки на @BASE для данного запроса связаны ~>> Для таких случаев
								//в рамках кэширования запроса с бизнес-пакетами мы будем считать, что
								//таким запросам подходят только бизнес-пакеты на Базовый класс
								//т.е. не нужно пытаться искать процессы по аддиктивной структуре таблиц, тогда мы будем
								//сразу же выходить из получения списка необходимых бизнес-пакетов 
								_fromRefs[aOwnerReferenceFieldName] = _baseClassTableName;
								_relTables.Add(_baseClassTableName);
							}
							else
								return false;
						}
						else
						{
							string aParentAlias = getAliasName(refTargetName);
							_fromRefs[aOwnerReferenceFieldName] = aParentAlias;
						}
					}
					return true;
				}
				else if (isObjRelationProperty(theOperand))
				{
					//В случае, когда значение параметра данного запроса - константа - имя свойства
					TExpression propNameOperand = operandTwo;
					if (propNameOperand.ExpressionType != EExpressionType.simple_constant_t ||
						propNameOperand.ConstantOperand.LiteralType != ELiteralType.literal_string)
					{
						return false;
					}

					string constValue = GetConstStringOperandContent(propNameOperand.ConstantOperand.String);
					//Добавляем PROPREF
					_propRefs[getAliasName(operandOne.ObjectOperand)] = constValue;
					return true;
				}
				return false;
			};

			TExpression lefOperand = RemovePossibleParehtheses(node.LeftOperand);
			TExpression rightOperand = RemovePossibleParehtheses(node.RightOperand);
			
			//Ищем в обоих операндах
			if (registerRelation(lefOperand, rightOperand))
				return;
			if (!isPatternMatchingExpr && !isInExpr)
			{
				registerRelation(rightOperand, lefOperand);
			}
		}

		/// <summary>
		/// Анализ ситуации не в рамках конструкции IN, а со скалярными сравнениями - body_t.StereotypeProperty = 'AL_BIZ'
		/// на предмет того, что данный реквизит является реквизитом специального типа (стереотип или булевский реквизит), для которых на уровне 
		/// установщика создаются специальные простые индексы по значение. Тогда мы сможем использовать IN для выбора бизнес-процессов только тех стереотипов
		/// которые упоминаются в запросе. Если мы будем делать IN только по такому реквизиту, то индекс DBMS реальный использует, что может радикально
		/// ускорить работу на больших объемах БД провайдеров
		/// </summary>
		/// <param name="node"></param>
		void AnalyzePotentialSpecialFields(TExpression node)
		{
			if (!_examineSpecialFields)
				return;

			//Значения при сравнении со значениями специального реквизита
			IEnumerable<string> values = null;
			TExpression valueExpression;
			bool bExclude = false;

			// This runs lazily, after the operands have been chosen, because it reads
			// valueExpression. A false result means the comparison operator cannot be turned into
			// an IN or NOT IN, for example < or >=.
			bool parseSpecialFieldValues()
			{
				//Для относительных сравнений в левом операнде может быть типа дат, а в правом - значение поля STEREOTYPE
				if (node.ExpressionType == EExpressionType.simple_comparison_t)
				{
					values = new[] { valueExpression.String };
					//Если сравнение равенства то данный реквизит можно ставить в скобках IN
					if (node.ComparisonType == EComparisonType.equals)
					{
						bExclude = false;
					}
					//Если сравнение неравенства, то можно заменить на отрицание скобках IN
					else if (_notEqualToVariants.Contains(node.ComparisonType))
					{
						bExclude = true;
					}
					else //Остальные типы сравнения не обрабатываем
					{
						bExclude = false;
						return false;
					}
				}
				//Случай выражения IN
				else
				{
					//Эл-ты должны быть литералами или возможно именованными параметрами
					values = (from p in valueExpression.ExprList.Cast<TExpression>() select p.String).ToList();
					// values stays lazy here only for a simple comparison. For IN, the list is
					// materialized so it is not re-read from the parse tree later.
					bExclude = node.NotOperator; //Может быть отрицательное IN
				}

				return true;
			}

			if (!_expressionTypesEligibleForSpecialFieldsAnalysis.Contains(node.ExpressionType))
				return;

			//Операнды не null
			if ((node.RightOperand == null) || (node.LeftOperand == null))
				return;

			TObjectName objectOperand;
			TExpression objectExpression;
			bool asFunctionCall = false;
			if (node.ExpressionType == EExpressionType.in_t)
			{
				//Левый операнд - имя объекта
				objectExpression = node.LeftOperand;

				//Правый операнд - список значений
				valueExpression = node.RightOperand;
				if (valueExpression.ExpressionType != EExpressionType.list_t)
				{
					return;
				}
			}
			else
			{
				if (node.ExpressionType != EExpressionType.simple_comparison_t)
					return;

				//Убрав круглые скобки ищем результат U_0.FSTEREOTYPE,
				objectExpression = RemovePossibleParehtheses(node.LeftOperand);
				//Т.е. клиент скриптов передает поле STEREOTYPE в завернутое в функцию SCF_GetObjectStereotype,
				//чтобы получить правильно значение
				if (objectExpression.ExpressionType == EExpressionType.simple_object_name_t ||
                    objectExpression.ExpressionType == EExpressionType.function_t)
				{
					 valueExpression = RemovePossibleParehtheses(node.RightOperand);
					if (valueExpression.ExpressionType != EExpressionType.simple_constant_t)
					{
						return;
					}
				}
				else //Если убирание скобок ничего не дало - то ищем выражение в правом операнде
				{
					objectExpression = RemovePossibleParehtheses(node.RightOperand);
					if (objectExpression.ExpressionType == EExpressionType.simple_object_name_t ||
						objectExpression.ExpressionType == EExpressionType.function_t)
					{
						valueExpression = RemovePossibleParehtheses(node.LeftOperand);
						if (valueExpression.ExpressionType != EExpressionType.simple_constant_t)
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}

			//Пытаемся определить специальные поля в двух вариантах: операнд - собственно имя, операнд - функция SCF_GetObjectStereotype
			ICollection<TObjectName> baseOperands;
			if (objectExpression.ExpressionType == EExpressionType.function_t)
			{
				TFunctionCall aFunctionCall = objectExpression.FunctionCall;
				if (aFunctionCall == null ||
					!"SCF_GetObjectStereotype".Equals(aFunctionCall?.FunctionName?.ObjectString, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				if (aFunctionCall.Args == null || aFunctionCall.Args.Count == 0)
					return;
				var firstArg = aFunctionCall.Args[0];
				if (firstArg.ExpressionType != EExpressionType.simple_object_name_t)
					return;
				objectOperand = firstArg.ObjectOperand;
				asFunctionCall = true;
				// With no resolved source table, the column is matched against fields already
				// collected in _fields. This only works if postVisit for the object name ran
				// earlier on this node.
				if (objectOperand.SourceTable == null)
				{
					//Тогда пытаемся определить имя - учитывая, что не определен алиас таблицы
					string tableName = Unquote(objectOperand.ObjectString);
					string columnName = Unquote(objectOperand.PartString);
					if (tableName.IsEmptyOrNull() && columnName.IsEmptyOrNull())
						return;

					var theField = _fields.FirstOrDefault(f => tableName.Equals(f.Item1, StringComparison.OrdinalIgnoreCase)
						&& columnName.Equals(f.Item2, StringComparison.OrdinalIgnoreCase));

					if (theField == null)
						return;

					string aClassName;
					// _tables maps an alias to the table name, so aClassName here actually holds a
					// table name, which AddIndirectlyUsedStereotype resolves through FindClass.
					if (!_tables.TryGetValue(theField.Item1, out aClassName))
						return;

					//В случае с функцией также проверяем все ли хорошо в контексте правой части выражения
					if (!parseSpecialFieldValues())
						return;

					AddIndirectlyUsedStereotype(aClassName, theField.Item2, values, bExclude);
					return;
				}
			}
			else
			{
				objectOperand = objectExpression.ObjectOperand;
			}
			if (objectOperand == null || valueExpression == null)
				return;

			BaseObjectsFinder boFinder = new BaseObjectsFinder();
			baseOperands = boFinder.SearchForBaseObjects(objectOperand);
			if (baseOperands.Count == 0)
				return;

			foreach (var objOp in baseOperands)
			{
				//В случае с функциями - мы должны только добавить специальный реквизит
				if (asFunctionCall)
				{
					if (!parseSpecialFieldValues())
						return;
					// This passes bExclude, so a <> comparison wrapped in the function is
					// recorded here as excluding.
					AddIndirectlyUsedStereotype(objOp.SourceTable.Name, objOp.ColumnNameOnly, values, bExclude);
				}
				else
				{
					SpecialUsagePropertyType aUsageType = SpecialUsagePropertyType.None;
					//Если выражение содержит STEREOTYPE - а вторым элементом - строковый литерал или список
					//из строковых литералов
					if (StereotypePropertyName.Equals(objOp.ColumnNameOnly, StringComparison.InvariantCultureIgnoreCase))
					{
						aUsageType = SpecialUsagePropertyType.Stereotype;
					}
					else if ("NAME".Equals(objOp.ColumnNameOnly, StringComparison.OrdinalIgnoreCase))
					{
						//Проверим специальный тип реквизита - хоть это поле и не побуждает создавать специальные инекстики,
						//оно должно отслеживаться при разборе запросов на предмет того, что прикладной код пытается работать на уровне
						//бизнес-процессов по полям объектов
						aUsageType = SpecialUsagePropertyType.ObjectName;
					}
					else
					{
						aUsageType = SpecialUsagePropertyType.None;
					}
					if (!parseSpecialFieldValues())
						return;
					AddSpecialField(objOp, aUsageType, values, bExclude);
				}
			}
		}

		/// <summary>
		/// Добавление поля-идентификатора типа объекта в неявном сравнении
		/// </summary>
		/// <param name="tableName">Синоним таблицы объекта</param>
		/// <param name="fieldName">Имя реквизита со значением ссылки</param>
		/// <param name="aQuotedValues">Перечень дискриминаторов</param>
		/// <param name="bAsExceptOf">При отрицательное ли использование (NOT).</param>
		void AddIndirectlyUsedStereotype(string tableName, string fieldName, IEnumerable<string> aQuotedValues, bool bAsExceptOf)
		{
			//tableName и fieldName - имя реквизита ссылки
			AlfaClass aClass = FindClass(tableName);
			if (aClass == null)
				return;
			AlfaProperty aProp = FindProperty(aClass, fieldName);

			//В случае если реквизит не найден, просто более не логируем
			if (aProp == null)
				return;

			if (aProp.Type != QuanoLix.AlfaValueType.Reference)
				return;

			QuanoLix.AlfaStrArray aRefClasses = aProp.TypeInfo;
			//Если список классов, на которые разрешается ссылка не задан
			if (aRefClasses == null)
				return;
			//Далее если ссылка имеет дискриминатор
			foreach (AlfaClass aRefClass in aRefClasses.Select(FindClass).Where(c => c != null))
			{
				AlfaProperty aRefProp = FindProperty(aRefClass, StereotypePropertyName);
				//Если для данного конкретного класса есть доп. реквизит
				if (aRefProp != null)
				{
					//логируем, что есть значения
					AddVerifiedSpecialField(aRefClass.Name, aRefProp.Name, SpecialUsagePropertyType.Stereotype, aQuotedValues, bAsExceptOf);
				}
			}
		}

		void AddSpecialField(TObjectName anSqlObject, SpecialUsagePropertyType aUsageType, IEnumerable<string> aQuotedValues, bool bAsExceptOf)
		{
			AlfaClass aClass = FindClass(anSqlObject.SourceTable.Name);
			if (aClass == null)
				return;
			AlfaProperty aProp = FindProperty(aClass, anSqlObject.ColumnNameOnly);

			//В случае если реквизит не найден, просто более не логируем
			if (aProp == null)
				return;

			string aPropName = aProp.Name;

			// A column that is neither STEREOTYPE nor NAME is tracked only if it is Boolean or has
			// enum info. Otherwise it is ignored.
			if (aUsageType == SpecialUsagePropertyType.None)
			{
				if (aProp.Type == QuanoLix.AlfaValueType.Boolean)
					aUsageType = SpecialUsagePropertyType.Boolean;
				else if (aProp.EnumInfo.HasContent())
					aUsageType = SpecialUsagePropertyType.Enumeration;
				else
					return;
			}

			AddVerifiedSpecialField(aClass.Name, aPropName, aUsageType, aQuotedValues, bAsExceptOf);
		}

		void AddVerifiedSpecialField(string className, string propName, SpecialUsagePropertyType aUsageType,
			IEnumerable<string> aQuotedValues, bool bAsExceptOf)
		{
			List<string> unquotedValues;
			// Boolean values are normalized to "True" or "False". A quoted value is tried first as
			// a bool, then as an int. An unquoted value is tried only as an int, where 0 maps to
			// False and any other number maps to True. Values that fail to parse are dropped, so
			// the list may end up empty.
			if (aUsageType == SpecialUsagePropertyType.Boolean)
			{
				unquotedValues = new List<string>();
				foreach (var val in aQuotedValues)
				{
					//Если значение квотированное - оно приходит при IN в случае обращения к полю PERSISTENT
					if (val.Trim().StartsWith("'"))
					{
						bool checkBoolValue;
						if (bool.TryParse(GetConstStringOperandContent(val), out checkBoolValue))
						{
							// Example: '1' and 'true' both map to "True", and 0 maps to "False".
							unquotedValues.Add(checkBoolValue ? "True" : "False");
						}
						else
						{
							int boolOrNot;
							if (int.TryParse(GetConstStringOperandContent(val), out boolOrNot))
							{
								unquotedValues.Add(boolOrNot != 0 ? "True" : "False");
							}
						}
					}
					//Иначе если ненквотированное - оно приходит при скалярных значениях поля (aXXXXXX.Persistent = 1)
					else
					{
						int boolOrNot;
						if (int.TryParse(val, out boolOrNot))
						{
							unquotedValues.Add(boolOrNot != 0 ? "True" : "False");
						}
					}
				}
			}
			else
			{
				unquotedValues = (from val in aQuotedValues select GetConstStringOperandContent(val)).ToList();
			}

			var aKey = Tuple.Create(className, propName, aUsageType);
			Tuple<bool, List<string>> aValue;
			//Если значение не найдено
			if (!_specialUsageFields.TryGetValue(aKey, out aValue))
			{
				_specialUsageFields.Add(aKey,
					Tuple.Create(bAsExceptOf, unquotedValues.Distinct().ToList()));
			}
			else
			{
				//Простые случаи - либо в качестве булевского или исключающего - просто расширяем список
				if (!bAsExceptOf && !aValue.Item1)
					_specialUsageFields[aKey] = Tuple.Create(false, aValue.Item2.Concat(unquotedValues).Distinct().ToList());
				//Значение =>true и использование попрежнему исключительное - расширяем список, т.к. для комбинирования
				//не можем делать вывод, что NOT IN всегда дает результат онлайн или всегда исторический - может составное условие
				else if (bAsExceptOf && !aValue.Item1)
					_specialUsageFields[aKey] = Tuple.Create(true, unquotedValues.Except(aValue.Item2).Distinct().ToList());
				//Когда что-то было исключительным, а теперь нет - выбираем только общее множество исключительного, т.к. NOT IN (x, y, z) AND IN (x) дает всегда =>x
				else if (!bAsExceptOf && aValue.Item1)
					_specialUsageFields[aKey] = Tuple.Create(true, aValue.Item2.Except(unquotedValues).Distinct().ToList());
				//В случае, когда исключительное и не исключительное будем хранить только исключительные значения
				//по приницпу NOT IN (...) <=> =>IN, но в случае NOT IN (x) AND IN (x) не можем сделать вывод, что у условия нет результата, т.е. нет -> IN
				else
					_specialUsageFields[aKey] = Tuple.Create(true, aValue.Item2.Concat(unquotedValues).Distinct().ToList());
			}
		}

		void OnTable(TTable aTable)
		{
			var aTableName = Unquote(aTable.AliasName);
			var tableName = Unquote(aTable.Name);
			//Важно только для базовых таблиц
			if (aTable.BaseTable)
			{
				_tables[string.IsNullOrEmpty(aTableName) ? tableName : aTableName] = tableName;
			}
		}		

		#region Overrides of TParseTreeVisitor

		/// <summary>
		/// Columns and unknown objects are recorded as fields. Unknown objects are filtered out
		/// first if they look like parameters.
		/// </summary>
		public override void postVisit(TObjectName aPossibleField)
		{
			if (aPossibleField.DbObjectType == EDbObjectType.column)
			{
				OnField(aPossibleField);
			}
			else if (aPossibleField.DbObjectType == EDbObjectType.unknown)
			{
				OnUnknown(aPossibleField);
			}
		}

		public override void postVisit(TTable aTable)
		{
			OnTable(aTable);
		}

		/// <summary>
		/// Relations are checked before special fields. Each analysis checks its own watch flag.
		/// </summary>
		public override void postVisit(TExpression node)
		{
			AnalyzePotentialRelations(node);
			AnalyzePotentialSpecialFields(node);
		}

		#endregion

		#region Helper classes

		static bool isObjFromRelationsTable(TObjectName objName)
		{
			return "RELATIONS".Equals(objName?.SourceTable?.Name, StringComparison.InvariantCultureIgnoreCase);
		}

		static bool isObjRelationProperty(TObjectName objName)
		{
			return isObjFromRelationsTable(objName) &&
					"PROPERTY".Equals(objName.ColumnNameOnly, StringComparison.InvariantCultureIgnoreCase);
		}

		static bool isObjRelationFromRefProperty(TObjectName objName)
		{
			return isObjFromRelationsTable(objName) &&
					"FROMREF".Equals(objName.ColumnNameOnly, StringComparison.InvariantCultureIgnoreCase);
		}

		static string getAliasName(TObjectName tn)
		{
			TTable tab = tn.SourceTable;
			string aliasName = Unquote(tab.AliasName);
			if (aliasName.IsEmptyOrNull())
				aliasName = Unquote(tab.Name);			
			return aliasName;
		}

		static readonly IEqualityComparer<Tuple<string, string>> QualifiedFieldNameComparer = new FieldNameComparer();
		private class FieldNameComparer : IEqualityComparer<Tuple<string, string>>
		{
			public bool Equals(Tuple<string, string> x, Tuple<string, string> y)
			{
				return String.Equals(x.Item1, y.Item1, StringComparison.OrdinalIgnoreCase) && String.Equals(x.Item2, y.Item2, StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			/// The hash lowercases with the invariant culture and treats null as empty, so it stays
			/// consistent with the case-insensitive Equals. Equals itself treats null and empty as
			/// different.
			/// </summary>
			public int GetHashCode(Tuple<string, string> obj)
			{
				return new[] { (obj.Item1 ?? string.Empty).ToLowerInvariant().GetHashCode(), (obj.Item2 ?? string.Empty).ToLowerInvariant().GetHashCode() }.GetCombinedHashCode();
			}
		}

		/// <summary>
		/// This is the separator between the class id and the rest of a reference string.
		/// </summary>
		static readonly char[] _alfaRefSplitChar = new char[] { ':' };

		static readonly EExpressionType[] _relationSuspectibleExpressionTypes = { EExpressionType.simple_comparison_t, EExpressionType.pattern_matching_t, EExpressionType.in_t };

		/// <summary>
		/// These are the operators treated as "not equal" and therefore mapped to NOT IN.
		/// </summary>
		static readonly EComparisonType[] _notEqualToVariants = { EComparisonType.less_gt_t, EComparisonType.excl_gt_t, EComparisonType.greater_less_t, EComparisonType.lesser_less_t };

		#endregion
	}
}
