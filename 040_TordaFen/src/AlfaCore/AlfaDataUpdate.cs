/*
 * Applies a batch of instance and relation changes, described in XML, to the model, staging them
 * in an in-memory transaction. Callers are expected to call Init first, then ReadXml, which hands
 * each recognised element to its handler. The handlers share guidRefMap, so later elements can
 * refer by GUID to instances created or found earlier in the same batch. GetTransaction then
 * builds a database transaction from the staged changes and ends the in-memory one, and GetResult
 * reports the five counters as XML. Handlers throw AlfaCoreException when attributes are missing
 * or contradict each other.
 */
using System;
using System.Text;
using QuanoLix;
using System.IO;
using System.Xml;
using System.Collections;

namespace AlfaCore
{
	/// <summary>
	/// Класс выполняет обновление списка инстанций средствами XML-файла
	/// </summary>
	public class AlfaDataUpdate
	{
		
		AlfaModelSource ms;
		/// <summary>
		/// Maps GUID strings to references. It is filled by lookups, including misses, which are
		/// stored as AlfaReference.Empty so the database is not queried again for that GUID. It is
		/// also filled by created and updated instances.
		/// </summary>
		Hashtable guidRefMap = new Hashtable();

		/// <summary>
		/// These counters are reported by GetResult. An UpdateInstance element whose GUID is
		/// unknown creates an instance, and that is counted in instAdd, not instUpdate.
		/// </summary>
		private int instUpdate;
		private int instAdd;
		private int instDelete;
		private int relAdd;
		private int relDelete;

		bool bDebug = false; 

		/// <summary>
		/// Конструктор 
		/// </summary>
		/// <param name="aModelSource"></param>
		public AlfaDataUpdate( AlfaModelSource aModelSource )
		{
			ms = aModelSource;
		}

		/// <summary>
		/// Стартовые действия
		/// </summary>
		public void Init()
		{
			// Must run before ReadXml, because CreateClassInstance records new instances in
			// GetActiveTransaction and GetTransaction later reads that same transaction.
			ms.StartInMemoryTransaction(false);
		}

		public bool Debug
		{
			get { return bDebug; }
			set { bDebug = value; }
		}

		/// <summary>
		/// Searches only the table of the given class. A cache miss is logged and then queried
		/// through the REFSTR column. The result, which is Empty when no row matches, is cached, so
		/// a second call with the same GUID returns it without a query. Single quotes in the GUID
		/// are doubled before it goes into the SQL literal.
		/// </summary>
		private AlfaReference GetReferenceByGuid( AlfaClass aClass, string aGuid )
		{
			AlfaReference r = (AlfaReference)guidRefMap[ aGuid ];

			if( r == null )
			{
				LogHelper.WriteDebug( LogSubjects.Debug, String.Format( "XML Update: Instance with guid {0}.{1} has not been found.", aClass.Name, aGuid ), null );
				string sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", aClass.DBTableName, aGuid.Replace( "'", "''" ) );
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if( AlfaDataSet.IsNullOrEmpty( ds ) )
				{
					r = AlfaReference.Empty;
				}
				else
				{
					r = new AlfaReference( ds.GetString(0, "REFSTR" ) );
				}
				guidRefMap[ aGuid ] = r;
				return r;
			}
			return r;
		}

		/// <summary>
		/// Variant for callers that know only a GUID (delete and relations). It tries every class
		/// that has a table, in the order of ms.Classes, and caches the first match. If no table
		/// holds the GUID, it caches and returns Empty.
		/// </summary>
		private AlfaReference GetReferenceByGuid( string aGuid )
		{
			AlfaReference r = (AlfaReference)guidRefMap[ aGuid ];

			if( r == null )
			{
				for( int i = 0; i < ms.Classes.Count; i++ )
				{
					AlfaClass cl = ms.Classes[i];
					if( cl.HasTable )
					{
						string sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", cl.DBTableName, aGuid.Replace( "'", "''" ) );
						AlfaDataSet ds = ms.GetDataSetSql(sql);
						if( !AlfaDataSet.IsNullOrEmpty( ds ) )
						{
							r = new AlfaReference( ds.GetString(0, "REFSTR" ) );
							guidRefMap[ aGuid ] = r;
							return r;
						}
					}
				}
				r = AlfaReference.Empty;
				guidRefMap[ aGuid ] = r;
				return r;
			}
			return r;
		}

		/// <summary>
		/// Возвращает транзакцию для выполнения в БД
		/// </summary>
		/// <returns></returns>
		public AlfaTransaction GetTransaction()
		{
			// The order matters: the database transaction is built from the active in-memory
			// transaction before EndInMemoryTransaction closes it.
			AlfaMemTransaction tr = ms.GetActiveTransaction();
			AlfaTransaction res = new AlfaTransaction();
			tr.CreateDBTransaction( res );
			ms.EndInMemoryTransaction( true, false );
			return res;
		}

		private AlfaInstance CreateClassInstance( AlfaClass aClass )
		{
			// Reserves a single id. The new instance is then added to memory and to the active
			// transaction, so it is saved with the rest of the batch.
			long instId = ms.ReserveInstanceId( aClass, 1 );
			AlfaInstance inst = aClass.CreateInstance( instId );
			if( inst == null )
			{
				throw new AlfaCoreException( Tr.Translate("Cannot create the instance of the class ") + aClass.Name );
			}
			ms.CreateUpdateInfo( inst );
			ms.AddInstanceIntoMemory( inst, false );
			ms.GetActiveTransaction().CreateInstance( inst );
			instAdd++;
			return inst;
		}

		/// <summary>
		/// Выдает результаты выполнения в виде строки 
		/// </summary>
		/// <returns></returns>
		public string GetResult()
		{
			MemoryStream stream = new MemoryStream();
			AlfaXmlWriter writer = new AlfaXmlWriter( stream, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
				
			writer.WriteStartDocument();
			writer.WriteStartElement( "AlfaDataUpdateResult" );
			writer.WriteAttributeString( "InstancesUpdated", instUpdate.ToString() );
			writer.WriteAttributeString( "InstancesAdded", instAdd.ToString() );
			writer.WriteAttributeString( "InstancesDeleted", instDelete.ToString() );
			writer.WriteAttributeString( "RelationsAdded", relAdd.ToString() );
			writer.WriteAttributeString( "RelationsDeleted", relDelete.ToString() );
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			// Rewinds the stream so the reader starts at the beginning of the written XML rather
			// than at its end.
			stream.Position = 0;
			string res = (new StreamReader( stream ) ).ReadToEnd();
			stream.Close();
			return res;
		}

		/// <summary>
		/// Чтение xml 
		/// </summary>
		/// <param name="xmlReader"></param>
		public void ReadXml( XmlTextReader xmlReader )
		{
			// Each element is dispatched by name alone. Elements with other names are passed over
			// as the loop reads on.
			while( xmlReader.Read() )
			{
				if( xmlReader.NodeType == XmlNodeType.Element )
				{
					if( xmlReader.Name == "CreateInstance" )
					{
						CreateInstance( xmlReader );
					}
					if (xmlReader.Name == "UpdateInstance")
					{
						UpdateInstance(xmlReader);
					}
					if (xmlReader.Name == "DeleteInstance")
					{
						DeleteInstance(xmlReader);
					}
					if( xmlReader.Name == "CreateRelation" )
					{
						ProcessRelation(xmlReader, "CreateRelation");
					}
					if( xmlReader.Name == "DeleteRelation" )
					{
						ProcessRelation(xmlReader, "DeleteRelation");
					}
				}
			}
		}

		/// <summary>
		/// With ClassName and Guid and no Query, this works as an upsert: an existing instance is
		/// loaded, registered for save and given the property values, while an unknown GUID creates
		/// a new instance carrying that GUID. With a Query, the values are read once into a
		/// throwaway instance and copied to every instance the query returns.
		/// </summary>
		private void UpdateInstance(XmlTextReader xmlReader)
		{
			string className = null;
			string guid = null;
			string query = null;
				
			//читаем аттрибуты
			for (int i = 0; i < xmlReader.AttributeCount; i++)
			{
				xmlReader.MoveToAttribute(i);

				if (xmlReader.Name == "ClassName")
				{
					className = xmlReader.Value;
				}
				else if (xmlReader.Name == "Guid")
				{
					guid = xmlReader.Value;
				}
				else if (xmlReader.Name == "Query")
				{
					query = xmlReader.Value;
				}
			}
			//если нет query или class - исключение
			if (className == null && query == null)
				throw new AlfaCoreException(Tr.Translate("You must define a class or a query."));

			AlfaClass cls = null;
			//ищем класс
			if (query == null)
			{
				cls = ms.FindClassByName(className);
				if (cls == null)
					throw new AlfaCoreException(Tr.Translate("The class has not been found: ") + className);
				if (guid == null || guid == "")
					throw new AlfaCoreException(Tr.Translate("You must define the GUID."));
			}

			//перемещаем указатель считывания на начало
			xmlReader.MoveToElement();

			// The reader was moved back to the element, because after MoveToAttribute it sits on
			// an attribute, and IsEmptyElement and Read below must start from the element.
			if (query == null)
			{
				AlfaReference rf = GetReferenceByGuid(cls, guid);
				if (rf.IsEmpty)
				{
					AlfaInstance tmpInst = CreateClassInstance(cls);
					tmpInst.Guid = guid;
					// Overwrites the Empty entry cached by the failed lookup, so later elements
					// that use this GUID find the new instance.
					guidRefMap[tmpInst.Guid] = tmpInst.Reference;

					// A self-closing element has no end tag. Without this check, Read would move
					// past it and take in the content of the elements that follow.
					bool bStop = xmlReader.IsEmptyElement;
					while (!bStop && xmlReader.Read())
					{
						switch (xmlReader.NodeType)
						{
							case XmlNodeType.Element:
								if (xmlReader.Name == "AlfaPropertyValue")
								{
									tmpInst.ReadPropertyValueXml(xmlReader);
								}
								break;
							case XmlNodeType.EndElement:
								bStop = true;
								break;
						}
					}
				}
				else
				{
					AlfaInstRef r = new AlfaInstRef(rf);
					ms.RegisterInstanceForSave(r);
					AlfaInstance tmpInst = r.Instance;
					if (tmpInst == null)
						throw new AlfaCoreException(Tr.Translate("Cannot read the instance of the class ") + className);
					guidRefMap[tmpInst.Guid] = tmpInst.Reference;

					bool bStop = xmlReader.IsEmptyElement;
					while (!bStop && xmlReader.Read())
					{
						switch (xmlReader.NodeType)
						{
							case XmlNodeType.Element:
								if (xmlReader.Name == "AlfaPropertyValue")
								{
									tmpInst.ReadPropertyValueXml(xmlReader);
								}
								break;
							case XmlNodeType.EndElement:
								bStop = true;
								break;
						}
					}
					instUpdate++;
				}
					
			}
			else
			{
				string q = "";
				// A query without the BRIRITOR_QUERY marker gets the BRIRITOR_QUERY_400 prefix
				// before it is run.
				if (!query.Contains("BRIRITOR_QUERY"))
				{
					q = "BRIRITOR_QUERY_400 " + query;
				}
				else
				{
					q = query;
				}
				AlfaDataSet ds = ms.GetDataSet(q);
				// When the query returns no rows, no instance is changed.
				if (ds.Count == 0)
					return;
				AlfaInstRefArray refArr = new AlfaInstRefArray(ds.GetRowsReferences());
				cls = ms.FindClassById(refArr[0].ClassId);
				// An instance with id 0 is added neither to memory nor to the transaction. It only
				// collects the values read from the XML, and their changed flags decide what
				// UpdateInstance copies.
				AlfaInstance tmpInst = cls.CreateInstance(0);
				bool bStop = xmlReader.IsEmptyElement;
				while (!bStop && xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element:
							if (xmlReader.Name == "AlfaPropertyValue")
							{
								tmpInst.ReadPropertyValueXml(xmlReader);
							}
							break;
						case XmlNodeType.EndElement:
							bStop = true;
							break;
					}
				}
				// Loads and registers every row for save in a single call. Rows whose instance is
				// null are skipped and not counted.
				ms.RegisterInstancesForSave(refArr);
				for (int i = 0; i < refArr.Count; i++)
				{
					AlfaInstance inst = refArr[i].Instance;
					if (inst != null)
					{
						guidRefMap[inst.Guid] = inst.Reference;
						UpdateInstance(tmpInst, inst);
						instUpdate++;
					}
				}
			}
		}

		private void CreateInstance( XmlTextReader xmlReader )
		{
			string className = null;
				
			//читаем аттрибуты
			for( int i = 0; i < xmlReader.AttributeCount; i++ )
			{
				xmlReader.MoveToAttribute( i );
					
				if( xmlReader.Name == "ClassName" )
				{
					className = xmlReader.Value;
				}
			}
			//если нет class - исключение
			if( className == null )
				throw new AlfaCoreException( Tr.Translate("You must define a class or a query.") );

			AlfaClass cls = null;
			//ищем класс
			cls = ms.FindClassByName( className );
			if( cls == null )
				throw new AlfaCoreException( Tr.Translate("The class has not been found: ") + className );

			//перемещаем указатель считывания на начало
			xmlReader.MoveToElement();

			AlfaInstance inst = CreateClassInstance( cls );
			guidRefMap[ inst.Guid ] = inst.Reference;
			if( xmlReader.IsEmptyElement )
			{
				return;
			}
			bool bStop = false;
			while( !bStop && xmlReader.Read() )
			{
				switch( xmlReader.NodeType )
				{
					case XmlNodeType.Element:
						if( xmlReader.Name == "AlfaPropertyValue" )
						{
							inst.ReadPropertyValueXml( xmlReader );
						}
						break;
					case XmlNodeType.EndElement:
						bStop = true;
						break;
				}
			}
		}

		/// <summary>
		/// ClassName is only checked here. The deletion itself finds the GUID in any class. If a
		/// Guid is given, it takes precedence over Query. Deletion cascades. An unknown GUID
		/// throws, while a query with no rows does nothing.
		/// </summary>
		private void DeleteInstance( XmlTextReader xmlReader )
		{
			string className = null;
			string guid = null;
			string query = null;

			//читаем аттрибуты
			for( int i = 0; i < xmlReader.AttributeCount; i++ )
			{
				xmlReader.MoveToAttribute( i );

				if( xmlReader.Name == "ClassName" )
				{
					className = xmlReader.Value;
				}
				else if( xmlReader.Name == "Guid" )
				{
					guid = xmlReader.Value;
				}
				else if( xmlReader.Name == "Query" )
				{
					query = xmlReader.Value;
				}
			}
			//если нет query или class - исключение
			if( className == null && query == null )
				throw new AlfaCoreException( Tr.Translate("You must define a class or a query.") );

			//ищем класс
			if( query == null )
			{
				AlfaClass cls = ms.FindClassByName( className );
				if( cls == null )
					throw new AlfaCoreException( Tr.Translate("The class has not been found: ") + className );
				if( guid == null || guid == "" )
					throw new AlfaCoreException( Tr.Translate("You must define the GUID.") );
			}

			//перемещаем указатель считывания на начало
			xmlReader.MoveToElement();

			if( guid != null && guid != "" )
			{
				AlfaReference rf = GetReferenceByGuid( guid );
				if( rf.IsEmpty )
				{
					throw new AlfaCoreException( Tr.Translate("Cannot delete the instance. The instance has not been found ") + guid );
				}
				ms.DeleteInstanceCascade( rf );
				instDelete++;
			}
			else
			{
				string q = ""; 
				if( !query.Contains("BRIRITOR_QUERY") )
				{
					q = "BRIRITOR_QUERY_400 " + query;
				}
				else
				{
					q = query;
				}
				AlfaDataSet ds = ms.GetDataSet( q );
				if( ds.Count == 0 )
					return;
				AlfaInstRefArray refArr = new AlfaInstRefArray( ds.GetRowsReferences() );
				ms.GetInstances( refArr );
				for( int i = 0; i < refArr.Count; i++ )
				{
					if( refArr[i].Instance != null )
					{
						ms.DeleteInstanceCascade( refArr[i].Instance.Reference );
						instDelete++;
					}
				}
			}
		}
		
		/// <summary>
		/// Resolves each side to a list of references, from either one GUID or the rows of a query,
		/// and then pairs every From with every To. For example, 2 From rows and 3 To rows give 6
		/// AddRelation calls and raise relAdd by 6. Each side needs exactly one of GUID or query.
		/// If either query returns no rows, the method returns with nothing changed.
		/// </summary>
		private void ProcessRelation( XmlTextReader xmlReader, string anOper )
		{
			string from = null;
			string queryFrom = null;
			string to = null;
			string queryTo = null;
			string propName = null;
				
			//читаем аттрибуты
			for( int i = 0; i < xmlReader.AttributeCount; i++ )
			{
				xmlReader.MoveToAttribute( i );

				if( xmlReader.Name == "From" )
				{
					from = xmlReader.Value;
				}
				else if( xmlReader.Name == "QueryFrom" )
				{
					queryFrom = xmlReader.Value;
				}
				else if( xmlReader.Name == "To" )
				{
					to = xmlReader.Value;
				}
				else if( xmlReader.Name == "QueryTo" )
				{
					queryTo = xmlReader.Value;
				}
				else if( xmlReader.Name == "Property" )
				{
					propName = xmlReader.Value;
				}
			}
			if( propName == null || propName == "" )
			{
				throw new AlfaCoreException( Tr.Translate("Define a property name.") );
			}
			//если нет query - исключение
			if( (queryFrom == null || queryFrom == "")  && (from == null || from == "") )
			{
				throw new AlfaCoreException( Tr.Translate("The FromGUID or FromSQL attribute must be defined.") );
			}
			if( queryFrom != null && queryFrom != "" && from != null && from != "" )
			{
				throw new AlfaCoreException( Tr.Translate("The GUID and SQL cannot be defined simultaneously.") );
			}
			if( (queryTo == null || queryTo == "")  && (to == null || to == "") )
			{
				throw new AlfaCoreException( Tr.Translate("ToGUID or ToSQL attributes must be defined.") );
			}
			if( queryTo != null && queryTo != "" && to != null && to != "" )
			{
				throw new AlfaCoreException( Tr.Translate("The GUID and SQL cannot be defined simultaneously.") );
			}

			//перемещаем указатель считывания на начало
			xmlReader.MoveToElement();

			AlfaRefArray refsFrom = new AlfaRefArray();
			AlfaRefArray refsTo = new AlfaRefArray();

			if( from != null && from != "" )
			{
				AlfaReference rf = GetReferenceByGuid( from );
				if( rf.IsEmpty )
				{
					throw new AlfaCoreException( Tr.Translate("The instance has not been found ") + from );
				}
				refsFrom.Add( rf );
			}
			else
			{
				string q = ""; 
				if( !queryFrom.Contains("BRIRITOR_QUERY") )
				{
					q = "BRIRITOR_QUERY_400 " + queryFrom;
				}
				else
				{
					q = queryFrom;
				}
				AlfaDataSet ds = ms.GetDataSet( q );
				if( ds.Count == 0 )
					return;
				refsFrom = ds.GetRowsReferences();
			}
			if( to != null && to != "" )
			{
				AlfaReference rf = GetReferenceByGuid( to );
				if( rf.IsEmpty )
				{
					throw new AlfaCoreException( Tr.Translate("The instance has not been found ") + to );
				}
				refsTo.Add( rf );
			}
			else
			{
				string q = ""; 
				if( !queryTo.Contains("BRIRITOR_QUERY") )
				{
					q = "BRIRITOR_QUERY_400 " + queryTo;
				}
				else
				{
					q = queryTo;
				}
				AlfaDataSet ds = ms.GetDataSet( q );
				if( ds.Count == 0 )
					return;
				refsTo = ds.GetRowsReferences();
			}

			for( int i = 0; i < refsFrom.Count; i++ )
			{
				for( int j = 0; j < refsTo.Count; j++ )
				{
					// ReadXml passes only these two names. Any other value would change nothing.
					switch( anOper )
					{
						case "CreateRelation":
							ms.AddRelation( refsFrom[i], propName, refsTo[j] );
							relAdd++;
							break;
						case "DeleteRelation":
							ms.RemoveRelation( refsFrom[i], propName, refsTo[j] );
							relDelete++;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Обновление одной записи на основе данных из временной записи
		/// </summary>
		/// <param name="tmpInst"></param>
		/// <param name="aRealInst"></param>
		private void UpdateInstance( AlfaInstance tmpInst, AlfaInstance aRealInst )
		{
			//проходим по свойствам
			for( int i = 0; i < tmpInst.Properties.Count; i++ )
			{
				// Properties are matched by index. Only values marked changed and not holding
				// references are copied, so relations are left alone and properties missing from
				// the XML keep their stored values.
				AlfaValue val = tmpInst.Properties[i];
				if( val.IsChanged() && !val.IsRefValue() )
				{
					aRealInst.Properties[i].Set( val );
				}
			}
		}
	}
}
