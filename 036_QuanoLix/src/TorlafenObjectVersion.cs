/*
 * Holds a six-part version number (major, minor, build, revision, customer revision, repository
 * change number) and turns it into dotted text and back. The static helpers parse a string into a
 * fresh instance, change one part and format it again, so callers only handle strings. Parsing
 * sets only the parts that are present and parse as integers; the others keep their earlier
 * values.
 */
using System;
using System.Globalization;

namespace QuanoLix
{
	public class AlfaObjectVersion
	{
		/// <summary>
		/// Initializes a new instance of the TorlafenObjectVersion class.
		/// </summary>
		public AlfaObjectVersion()
		{
		}
		
		public int Major
		{
			get { return _major; }
			set { _major = value; }
		}

		public int Minor
		{
			get { return _minor; }
			set { _minor = value; }
		}

		public int Build
		{
			get { return _build; }
			set { _build = value; }
		}

		public int Revision
		{
			get { return _revision; }
			set { _revision = value; }
		}

		public int CustomerRevision
		{
			get { return _customerRevision; }
			set { _customerRevision = value; }
		}

		public int RepositoryChangeNumber
		{
			get { return _repoChangeNumber; }
			set { _repoChangeNumber = value; }
		}

		public static AlfaObjectVersion Parse(string aVersion)
		{
			AlfaObjectVersion v = new AlfaObjectVersion();
			v.FromString(aVersion);
			return v;
		}

		/// <summary>
		/// New initial customer revision (update product version)
		/// </summary>
		/// <param name="aProductVersion"></param>
		public static string CreateInitVersion(string aProductVersion)
		{
			AlfaObjectVersion v = new AlfaObjectVersion();
			v.FromString(aProductVersion);

			// Keeps the first three parts of the product version and resets the rest, so
			// "3.1.2.0009.0004.7" becomes "3.1.2.0000.0000.0".
			v.Revision = INIT_VERSION;
			v.CustomerRevision = INIT_VERSION;
			v.RepositoryChangeNumber = INIT_VERSION;

			return v.ToString();
		}

		public static string UpdateRevision(string aVersion)
		{
			AlfaObjectVersion v = new AlfaObjectVersion();
			v.FromString(aVersion);
			// Only the fourth part changes, so "1.2.3.0004.0000.5" becomes "1.2.3.0005.0000.5".
			v.Revision++;

			return v.ToString();
		}

		public static string UpdateVersionChangeNumber(string aVersion)
		{
			AlfaObjectVersion v = new AlfaObjectVersion();
			v.FromString(aVersion);
			// Only the sixth part changes, so "1.2.3.0004.0000.5" becomes "1.2.3.0004.0000.6".
			v.RepositoryChangeNumber++;

			return v.ToString();
		}

		public void Clear()
		{
			// Clear sets the major part to 1, while a new instance starts with every part at 0.
			_major = 1;
			_minor = 0;
			_build = 0;
			_revision = 0;
			_customerRevision = 0;
			_repoChangeNumber = 0;
		}

		public override string ToString()
		{
			// D4 pads the revision and customer revision to at least four digits, so 7 is written
			// as "0007". Wider values are written in full.
			string result = string.Format("{0}.{1}.{2}.{3:D4}.{4:D4}.{5}", _major, _minor, _build, _revision, _customerRevision, _repoChangeNumber);

			return result;
		}

		public void FromString(string aVersion)
		{
			var ic = CultureInfo.InvariantCulture;
			// Only the first six dot-separated pieces are read, and any later ones are ignored.
			var arr = new AlfaStrArray(aVersion, '.');

			if (arr.Count > 0)
			{
				try
				{
					// If a piece does not parse, the error is logged and the field keeps its
					// previous value. On a fresh instance that value is 0.
					_major = Int32.Parse(arr[0], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}

			if (arr.Count > 1)
			{
				try
				{
					_minor = Int32.Parse(arr[1], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}

			if (arr.Count > 2)
			{
				try
				{
					_build = Int32.Parse(arr[2], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}

			if (arr.Count > 3)
			{
				try
				{
					_revision = Int32.Parse(arr[3], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}

			if (arr.Count > 4)
			{
				try
				{
					_customerRevision = Int32.Parse(arr[4], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}

			if (arr.Count > 5)
			{
				try
				{
					_repoChangeNumber = Int32.Parse(arr[5], ic);
				}
				catch (System.Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
				}
			}
		}

		public const int INIT_VERSION = 0;
		private int _major;
		private int _minor;
		private int _build;
		private int _revision;
		private int _customerRevision;
		private int _repoChangeNumber;
	}
}
