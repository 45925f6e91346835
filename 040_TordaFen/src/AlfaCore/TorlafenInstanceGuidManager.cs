/*
 * Translates between instance guids and references by querying class tables on the INSTGUID and
 * REFSTR columns, caching each answer in one of two hashtables for the lifetime of the instance. A
 * guid can be looked up in one class's table or by scanning every class that has a table, stopping
 * at the first row found. Misses are cached too, as AlfaReference.Empty or an empty string, so
 * rows added later are not seen.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaInstanceGuidManager
	{
		Hashtable guidRefMap = new Hashtable();
		Hashtable refGuidMap = new Hashtable();
		AlfaModelSource ms;

		public AlfaInstanceGuidManager(AlfaModelSource aMS)
		{
			ms = aMS;
		}

		private static string EscapeSqlLiteral(string aValue)
		{
			// Doubles single quotes so the value cannot end the quoted SQL literal; null passes
			// through.
			return aValue == null ? null : aValue.Replace("'", "''");
		}

		public AlfaReference GetReferenceByGuid(AlfaClass aClass, string aGuid)
		{
			// Shares guidRefMap with the scanning overload, so an Empty cached here also answers
			// that overload without a scan.
			AlfaReference resref = (AlfaReference) guidRefMap[ aGuid ];

			if (resref == null)
			{
				string _sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", aClass.DBTableName, EscapeSqlLiteral(aGuid));
				AlfaDataSet ds = ms.GetDataSetSql( _sql );

				if (AlfaDataSet.IsNullOrEmpty(ds))
				{
					resref = AlfaReference.Empty;
				}
				else
				{
					resref = new AlfaReference( ds.GetString(0, "REFSTR") );
				}

				guidRefMap[ aGuid ] = resref;

				return resref;
			}

			return resref;
		}

		public AlfaReference GetReferenceByGuid(string aGuid)
		{
			AlfaReference resref = (AlfaReference) guidRefMap[ aGuid ];

			if (resref == null)
			{
				for (int i=0; i<ms.Classes.Count; i++)
				{
					AlfaClass _aClass = ms.Classes[i];

					if (_aClass.HasTable)
					{
						string _sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", _aClass.DBTableName, EscapeSqlLiteral(aGuid));
						AlfaDataSet ds = ms.GetDataSetSql( _sql );

						if (!AlfaDataSet.IsNullOrEmpty(ds))
						{
							resref = new AlfaReference( ds.GetString(0, "REFSTR") );
							guidRefMap[ aGuid ] = resref;

							return resref;
						}
					}
				}

				resref = AlfaReference.Empty;
				guidRefMap[ aGuid ] = resref;

				return resref;
			}

			return resref;
		}

		public string GetGuidByReference(AlfaReference aRef)
		{
			string resguid = (string) refGuidMap[ aRef ];

			if (resguid == null)
			{
				AlfaClass aClass = ms.FindClassById( aRef.ClassId );

				// Unknown class ids and tableless classes return an empty string without caching
				// it.
				if ((aClass == null) || (aClass.HasTable == false))
				{
					return "";
				}

				string _sql = string.Format( "SELECT INSTGUID FROM {0} WHERE REFSTR = '{1}'", aClass.DBTableName, EscapeSqlLiteral(aRef.ToString()));
				AlfaDataSet ds = ms.GetDataSetSql( _sql );

				if (AlfaDataSet.IsNullOrEmpty(ds))
				{
					resguid = "";
				}
				else
				{
					resguid = ds.GetString(0, "INSTGUID");
				}

				refGuidMap[ aRef ] = resguid;

				return resguid;
			}

			return resguid;
		}
	}
}
