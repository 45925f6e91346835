using System;
using System.Collections;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Two-way cache between instance identifiers and references; entries are never removed, so
	/// rows changed later are not picked up.
	/// </summary>
	public class TorlafenInstanceGuidManager
	{
		Hashtable guidRefMap = new Hashtable();
		Hashtable refGuidMap = new Hashtable();
		TorlafenModelSource ms;

		public TorlafenInstanceGuidManager(TorlafenModelSource aMS)
		{
			ms = aMS;
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside the quoted SQL literal.
		/// </summary>
		private static string EscapeSqlLiteral(string aValue)
		{
			return aValue == null ? null : aValue.Replace("'", "''");
		}

		public TorlafenReference GetReferenceByGuid(TorlafenClass aClass, string aGuid)
		{
			TorlafenReference resref = (TorlafenReference) guidRefMap[ aGuid ];

			if (resref == null)
			{
				string _sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", aClass.DBTableName, EscapeSqlLiteral(aGuid));
				TorlafenDataSet ds = ms.GetDataSetSql( _sql );

				if (TorlafenDataSet.IsNullOrEmpty(ds))
				{
					// A miss is cached as Empty too, so the table is not queried again for this
					// identifier.
					resref = TorlafenReference.Empty;
				}
				else
				{
					resref = new TorlafenReference( ds.GetString(0, "REFSTR") );
				}

				guidRefMap[ aGuid ] = resref;

				return resref;
			}

			return resref;
		}

		/// <summary>
		/// Without a class, every table-backed class is queried in order and the first match wins.
		/// </summary>
		public TorlafenReference GetReferenceByGuid(string aGuid)
		{
			TorlafenReference resref = (TorlafenReference) guidRefMap[ aGuid ];

			if (resref == null)
			{
				for (int i=0; i<ms.Classes.Count; i++)
				{
					TorlafenClass _aClass = ms.Classes[i];

					if (_aClass.HasTable)
					{
						string _sql = string.Format( "SELECT REFSTR FROM {0} WHERE INSTGUID = '{1}'", _aClass.DBTableName, EscapeSqlLiteral(aGuid));
						TorlafenDataSet ds = ms.GetDataSetSql( _sql );

						if (!TorlafenDataSet.IsNullOrEmpty(ds))
						{
							resref = new TorlafenReference( ds.GetString(0, "REFSTR") );
							guidRefMap[ aGuid ] = resref;

							return resref;
						}
					}
				}

				resref = TorlafenReference.Empty;
				guidRefMap[ aGuid ] = resref;

				return resref;
			}

			return resref;
		}

		public string GetGuidByReference(TorlafenReference aRef)
		{
			string resguid = (string) refGuidMap[ aRef ];

			if (resguid == null)
			{
				TorlafenClass aClass = ms.FindClassById( aRef.ClassId );

				if ((aClass == null) || (aClass.HasTable == false))
				{
					// Unknown or tableless classes return an empty string without caching, so the
					// lookup repeats next time.
					return "";
				}

				string _sql = string.Format( "SELECT INSTGUID FROM {0} WHERE REFSTR = '{1}'", aClass.DBTableName, EscapeSqlLiteral(aRef.ToString()));
				TorlafenDataSet ds = ms.GetDataSetSql( _sql );

				if (TorlafenDataSet.IsNullOrEmpty(ds))
				{
					resguid = "";
				}
				else
				{
					resguid = ds.GetString(0, "INSTGUID");
				}

				// Empty results are cached too, keyed by the reference object's equality.
				refGuidMap[ aRef ] = resguid;

				return resguid;
			}

			return resguid;
		}
	}
}
