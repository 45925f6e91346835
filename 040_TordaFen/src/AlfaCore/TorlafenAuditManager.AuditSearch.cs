/*
 * Searches one model class for objects whose image properties match a LIKE pattern, first in live
 * data (Source "DB") and then in every audit table (Source "AUDIT"), merging the matches into one
 * four-column data set. GetObjectHistory collects every audit row in which a reference appears as
 * the instance or in any of four context columns, turns each row into readable text, and lays the
 * rows out for display. GetObjectImage resolves references to display text, using a live lookup
 * first and the newest stored audit image as a fallback. The search criteria are plain fields that
 * PutIntoBuffer and GetFromBuffer write and read in the same order. EvleVia loads a job type
 * through the assembly manager, creates an instance, hands it the model context and invokes its
 * Start method, returning 0 when the job ran and 1 otherwise.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using QuanoLix;
using System.Net.Mail;


namespace AlfaCore
{
	/// <summary>
	/// Summary description for TorlafenAuditSearch.
	/// </summary>
	public class AlfaAuditSearch
	{

		/// <summary>
		/// Model source used for the live queries, the audit table names and raw SQL; the
		/// constructor dereferences it, so it must not be null.
		/// </summary>
		private	AlfaModelSource	ms;
		/// <summary>
		/// DoSearch rejects an empty class name and an empty pattern; userName and the two dates
		/// are only carried through serialization here.
		/// </summary>
		private	string	className="";
		private	string	image="";
		private	string	userName="";
		/// <summary>
		/// DateTime.MinValue stands for an unset date; GetFromBuffer overwrites it only when the
		/// buffered value is defined.
		/// </summary>
		private	DateTime	startDate=DateTime.MinValue;
		private	DateTime	endDate=DateTime.MinValue;

		/// <summary>
		/// Row cap for each audit-table query in the private DoSearch; the constructor replaces it
		/// with the audit manager's value when one exists, and the live-data query uses its own cap
		/// of 100 instead.
		/// </summary>
		private	int	maxSearchCount=1000;

		public AlfaAuditSearch(AlfaModelSource aMS)
		{
			ms=aMS;
			if ( ms.AuditManager!=null )
				maxSearchCount =ms.AuditManager.MaxSearhCount;
		}

		public AlfaModelSource ModelSource
		{
			get	{ return ms; }
			set	{ ms=value; }
		}

		public	string	ClassName
		{
			get { return className; }
			set	{ className=value; }
		}

		public	string	Image
		{
			get { return image; }
			set	{ image=value; }
		}

		public	string	UserName
		{
			get { return userName; }
			set	{ userName=value; }
		}

		public	DateTime	StartDate
		{
			get { return startDate; }
			set	{ startDate=value; }
		}

		public	DateTime	EndDate
		{
			get { return endDate; }
			set	{ endDate=value; }
		}

		public	int	MaxSearhCount
		{
			get { return maxSearchCount; }
			set	{ maxSearchCount=value; }
		}

		/// <summary>
		/// Checks run in this order: audit tables exist, a pattern is set, a class name is set, an
		/// audit definition with image properties exists, and the model class exists; the first
		/// failed check throws AlfaCoreException. Result rows list the live matches first and then
		/// each audit table's matches, in the order of the table names.
		/// </summary>
		public AlfaDataSet DoSearch()
		{
			//in case of empty audit job, there is no tables to search from.
			//To avoid runtime error, an investigation of the tables is performed.

			AlfaStrArray names	=	ms.AuditManager.GetAuditTableNames();
			if ( names.Count==0 )
			{
				throw new AlfaCoreException( Tr.Translate("The audit trail is empty.") );
			}

			if (image=="")
			{
				throw new AlfaCoreException( Tr.Translate("The search pattern must be defined.") );
			}

			if (className=="")
			{
				throw new AlfaCoreException( Tr.Translate("You have to define the class name.") );
			}

			ClassAudit auditClass = ms.AuditManager.GetClassDef( className );
			if ( auditClass==null )
			{
				throw new AlfaCoreException( string.Format( Tr.Translate("Cannot find the audit definition for the class {0}"), className ) );
			}
			if ( auditClass.ImageProperties.Count==0 )
			{
				throw new AlfaCoreException( string.Format( Tr.Translate("The class Audit Definition {0} has no image properties."), className ) );
			}

			AlfaClass asmClass = ms.AuditManager.ModelSource.FindClassByName( className );
			if ( asmClass==null )
			{
				throw new AlfaCoreException( string.Format( Tr.Translate("The class {0} does not exist."), className ) );
			}

			AlfaDataSet resDs = CreateObjectDataSet();
			// The comma-joined image property names are reused below as the column list for
			// building each row's combined Image text.
			string imageProp = auditClass.ImageProperties.ToCommaString();
			AlfaSql sql = new AlfaSql( className, imageProp, imageProp );
			// The live-data part is capped at 100 rows regardless of maxSearchCount.
			sql.MaxRecCount = 100;

			// Adds one LIKE clause per image property, each followed by a space; for properties
			// Name and Code and pattern P the text becomes "Name like 'P' Code like 'P' ".
			for( int i=0; i<auditClass.ImageProperties.Count; i++ )
			{
				sql.Where += (string)auditClass.ImageProperties[i] + " like '" + AlfaSql.GetSqlString(image) + "' ";
			}

			// With two or more properties the clauses are wrapped in the "(OR ...)" form so that a
			// match on any property counts; a single clause is used as is.
			if ( auditClass.ImageProperties.Count>1 )
			{
				sql.Where = "(OR " + sql.Where + ")";
			}

			AlfaDataSet ds = ms.AuditManager.ModelSource.GetDataSet( sql );
			// Each live row carries the object's reference, the searched class name, its image
			// values joined by spaces, the reference text as ID, and Source "DB".
			for( int i=0; i<ds.Count; i++ )
			{
				resDs.AddEmptyRow( ds[i].Reference );
				resDs.SetValue( resDs.Count-1, "Class", className );
				resDs.SetValue( resDs.Count-1, "Image", ds.GetCombinedString( i, imageProp, " ", true ) );
				resDs.SetValue( resDs.Count-1, "ID", ds[i].Reference.ToString() );
				resDs.SetValue( resDs.Count-1, "Source", "DB" );
			}

			for( int k=0; k<names.Count; k++ )
			{
				ds = DoSearch( (string)names[k], asmClass );
				resDs.AddDataSet( ds, false );
			}

			return resDs;
		}

		/// <summary>
		/// Builds the empty four-column result set shared by both search paths; only Image is
		/// created with the true flag.
		/// </summary>
		private AlfaDataSet CreateObjectDataSet()
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.ModelSource = this.ModelSource;
			ds.AddColumn( "Class", AlfaValueType.String, false );
			ds.AddColumn( "Image", AlfaValueType.String, true );
			ds.AddColumn( "ID", AlfaValueType.String, false );
			ds.AddColumn( "Source", AlfaValueType.String, false );

			return ds;
		}

		/// <summary>
		/// Queries one audit table for rows whose ALFA_INST starts with the class id followed by
		/// two dash-separated parts and whose stored image matches the pattern, returning at most
		/// maxSearchCount rows; for class id 12 the pattern '12-%-%' matches "12-5-1" but not
		/// "123-5-1".
		/// </summary>
		private AlfaDataSet DoSearch( string aTableName, AlfaClass aClass )
		{
			string sql = "SELECT * FROM " + aTableName + " WHERE ";
			sql +=	"ALFA_INST LIKE '" + aClass.Id.ToString() + "-%-%' AND ";
			sql += "ALFA_IMAGE LIKE '" + AlfaSql.GetSqlString(image) + "'";


			AlfaDataSet resDs = this.CreateObjectDataSet();
			AlfaDataSet ds = ms.GetDataSetSql( sql, maxSearchCount );
			for( int i=0; i<ds.Count; i++ )
			{
				// The stored instance text is parsed back into a reference, which becomes both the
				// row reference and the ID text; the Class column takes the searched class name,
				// not a class derived from the row.
				AlfaReference aRef = new AlfaReference( ds.GetString( i, "ALFA_INST" ) );

				resDs.AddEmptyRow( aRef );
				resDs.SetValue( resDs.Count-1, "Class", className );
				resDs.SetValue( resDs.Count-1, "Image", ds.GetString( i, "ALFA_IMAGE" ) );
				resDs.SetValue( resDs.Count-1, "ID", aRef.ToString() );
				resDs.SetValue( resDs.Count-1, "Source", "AUDIT" );
			}

			return resDs;
		}

		/// <summary>
		/// The first table's set becomes the result and later tables are appended to it; because an
		/// empty table list throws first, resDs is always assigned before the layout is set.
		/// </summary>
		public AlfaDataSet GetObjectHistory( AlfaReference aRef )
		{
			AlfaStrArray names	=	ms.AuditManager.GetAuditTableNames();
			if ( names.Count==0 )
			{
				throw new AlfaCoreException( Tr.Translate("Audit trail is empty") );
			}

			AlfaDataSet resDs = null;
			for( int k=0; k<names.Count; k++ )
			{
				AlfaDataSet ds = GetObjectHistory( (string)names[k], aRef );
				if ( resDs==null )
				{
					resDs	=	ds;
				}
				else
				{
					resDs.AddDataSet( ds, false );
				}
			}

			// Replaces any existing Info with a display layout in which the captions map to
			// columns by index, for example "Object" shows Image and "Affected Objects" shows
			// Context, each with the width given.
			resDs.Info							=	new AlfaDataSetInfo();
			resDs.Info.Layout					=	AlfaDataSetLayout.Resizable;
			resDs.Info.RowHeight				=	44;
			resDs.Info.ShowRowNumbers			=	false;
			resDs.Info.CreateColInfo( "Class", resDs.Columns.IndexOf( "Class" ) , 10 );
			resDs.Info.CreateColInfo( "ID", resDs.Columns.IndexOf( "ID" ), 10 );
			resDs.Info.CreateColInfo( "Object", resDs.Columns.IndexOf( "Image" ), 20 );
			resDs.Info.CreateColInfo( "Operation", resDs.Columns.IndexOf( "Operation" ), 5 );
			resDs.Info.CreateColInfo( "Affected Objects", resDs.Columns.IndexOf( "Context" ), 25 );
			resDs.Info.CreateColInfo( "User", resDs.Columns.IndexOf( "User" ), 5 );
			resDs.Info.CreateColInfo( "Date", resDs.Columns.IndexOf( "Date" ), 5 );
			resDs.Info.CreateColInfo( "Comments", resDs.Columns.IndexOf( "Comments" ), 20 );

			return resDs;
		}

		/// <summary>
		/// Selects the audit rows where the reference is the instance itself or appears in any of
		/// the four context columns, ordered by ALFA_DATE, and converts each row into an
		/// eight-column display row.
		/// </summary>
		private AlfaDataSet GetObjectHistory( string aTableName, AlfaReference aRef )
		{
			string sql = "SELECT * FROM " + aTableName + " WHERE (";
			sql += "ALFA_INST = '" + aRef.ToString() + "' OR ";
			sql += "ALFA_CNTX1 = '" + aRef.ToString() + "' OR ";
			sql += "ALFA_CNTX2 = '" + aRef.ToString() + "' OR ";
			sql += "ALFA_CNTX3 = '" + aRef.ToString() + "' OR ";
			sql += "ALFA_CNTX4 = '" + aRef.ToString() + "')";
			sql += "ORDER BY ALFA_DATE";

			AlfaDataSet tempDs	=	ms.GetDataSetSql( sql );
			AlfaDataSet retDs	=	new AlfaDataSet();
			retDs.ModelSource = ms;
			retDs.AddColumn( "Class", AlfaValueType.String, false );
			retDs.AddColumn( "ID", AlfaValueType.String, false );
			retDs.AddColumn( "Image", AlfaValueType.String, true );
			retDs.AddColumn( "Operation", AlfaValueType.String, false );
			retDs.AddColumn( "Context", AlfaValueType.Text, false );
			retDs.AddColumn( "User", AlfaValueType.String, false );
			retDs.AddColumn( "Date", AlfaValueType.String, false );
			retDs.AddColumn( "Comments", AlfaValueType.Text, false );

			for( int i=0; i<tempDs.Count; i++ )
			{
				retDs.AddEmptyRow();
				AlfaReference recRef = new AlfaReference( tempDs.GetString( i, "ALFA_INST" ) );
				// The Class column stays unset when the model has no class for the stored class
				// id.
				AlfaClass recordClass = ms.FindClassById( recRef.ClassId ); 
				if ( recordClass != null )
					retDs.SetValue( retDs.Count-1, "Class", recordClass.Name );
				string recordClassProps = tempDs.GetString( i, "ALFA_IMAGE" );
				retDs.SetValue( retDs.Count-1, "Image", recordClassProps );
				retDs.SetValue( retDs.Count-1, "ID", recRef.ToString() );

				// The stored integer is cast to AuditOperation; Enum.GetName returns null for a
				// value with no named member, so Operation then gets no name.
				AuditOperation auditOpeCode= 	(AuditOperation)tempDs.GetInt( i, "ALFA_OPERATION" );
				retDs.SetValue( retDs.Count-1, "Operation", System.Enum.GetName(typeof(AuditOperation),auditOpeCode) );

				string rec= tempDs.GetString( i, "ALFA_USER" );
				retDs.SetValue( retDs.Count-1, "User", rec );

				DateTime recDate = tempDs.GetDate( i, "ALFA_DATE" );
				// The Date column is declared as a String column but receives the DateTime value.
				retDs.SetValue( retDs.Count-1, "Date", recDate );







				// For relation changes the message reads "<image of the ALFA_CNTX1 object> is
				// added to/removed from <class of the ALFA_INST object>.<ALFA_BODY>"; Image is
				// then replaced with the resolved image of the ALFA_INST object, and Comments
				// holds only ALFA_COMMENTS.
				if ( auditOpeCode==AuditOperation.CreateRelation || auditOpeCode==AuditOperation.DeleteRelation )
				{
					string	propName	=	tempDs.GetString( i, "ALFA_BODY" );
					AlfaReference aRefTo		=	recRef;
					AlfaReference	hostRef	=	new AlfaReference( tempDs.GetString( i, "ALFA_CNTX1" ) );
					AlfaClass	aClassTo	=	ms.FindClassById( aRefTo.ClassId);

					string	className	=	"<unknown>";
					if ( aClassTo!=null )
					{
						className	=		aClassTo.Name;
					}

					string	refImage	=	GetObjectImage ( hostRef );

					string contextInfo="";

					if ( auditOpeCode==AuditOperation.CreateRelation )
					{
						contextInfo	=	string.Format(Tr.Translate("{0} is added to {1}.{2}."), refImage,className,propName );
					}
					else
					{
						contextInfo	=	string.Format(Tr.Translate("{0} is removed from {1}.{2}."), refImage,className,propName );
					}

					retDs.SetValue( retDs.Count-1, "Context", contextInfo );
					retDs.SetValue( retDs.Count-1, "Image", GetObjectImage(aRefTo) ); 

					contextInfo	=		tempDs.GetString( i, "ALFA_COMMENTS" );
					retDs.SetValue( retDs.Count-1, "Comments", contextInfo );
				}
				else
				{
					// For all other operations Context lists the image of each distinct, non-empty
					// context reference, one per CRLF-separated line, and Comments holds
					// ALFA_BODY, a line break, then ALFA_COMMENTS.
					AlfaRefArray refs		=	GetContextRefs( tempDs, i );
					string contextInfo="";
					for ( int j=0 ; j<refs.Count ; j++ )
					{
						if ( j>0 )
						{
							contextInfo	+=	"\r\n";
						}
						contextInfo	+=	GetObjectImage(refs[j]);
					}

					retDs.SetValue( retDs.Count-1, "Context", contextInfo );

					contextInfo	=		tempDs.GetString( i, "ALFA_BODY" );
					contextInfo	+=		"\r\n";
					contextInfo	+=		tempDs.GetString( i, "ALFA_COMMENTS" );
					retDs.SetValue( retDs.Count-1, "Comments", contextInfo );
				}
			}

			return retDs;
		}

		/// <summary>
		/// Reads ALFA_CNTX1 to ALFA_CNTX4 in column order and skips empty references before
		/// removing duplicates; if CNTX1 and CNTX3 both hold r and the others are empty, the result
		/// is just [r].
		/// </summary>
		private AlfaRefArray GetContextRefs( AlfaDataSet ds, int index )
		{
			AlfaRefArray refs = new AlfaRefArray();
			AlfaReference aRef = new AlfaReference( ds.GetString( index, "ALFA_CNTX1" ) );
			if ( !aRef.IsEmpty )
			{
				refs.Add( aRef );
			}
			aRef = new AlfaReference( ds.GetString( index, "ALFA_CNTX2" ) );
			if ( !aRef.IsEmpty )
			{
				refs.Add( aRef );
			}
			aRef = new AlfaReference( ds.GetString( index, "ALFA_CNTX3" ) );
			if ( !aRef.IsEmpty )
			{
				refs.Add( aRef );
			}
			aRef = new AlfaReference( ds.GetString( index, "ALFA_CNTX4" ) );
			if ( !aRef.IsEmpty )
			{
				refs.Add( aRef );
			}

			refs.RemoveDuplications();

			return refs;
		}

		/// <summary>
		/// Resolves text in stages: an unknown class returns the bare reference text; a class
		/// without audit image properties returns "Class: ref"; otherwise the live object's image
		/// values are returned, joined by spaces and prefixed with the class name. If the object is
		/// not found or the lookup throws (the exception is only logged), the audit tables are
		/// scanned instead.
		/// </summary>
		private string	GetObjectImage( AlfaReference aRef )
		{
			try
			{
				AlfaClass aClass = ms.FindClassById( aRef.ClassId );
				if ( aClass==null )
				{
					return aRef.ToString();
                }

				ClassAudit cd = ms.AuditManager.GetClassDef( aClass.Name );
				if( cd==null || cd.ImageProperties.Count==0 )
				{
					return aClass.Name + ": " + aRef.ToString();
				}
				string imageProp = cd.ImageProperties.ToCommaString();
				AlfaSelectSql sql = new AlfaSelectSql( aClass.Name, aRef, imageProp );
				AlfaDataSet ds = ms.GetDataSet( sql );
				if ( ds.Count!=0 )
				{
					return aClass.Name + ": " + ds.GetRefImage( 0, " " ).Image;
				}
			}
			catch ( Exception e )
			{
				LogHelper.WriteDebug( LogSubjects.System, e.Message, e );
			}

			// Takes the last stored image in date order from the first audit table that has any
			// image for this instance; the bare reference text is the final fallback.
			AlfaStrArray names	=	ms.AuditManager.GetAuditTableNames();
			for( int k=0; k<names.Count; k++ )
			{
				string sql = "SELECT ALFA_INST,ALFA_IMAGE FROM " + (string)names[k] + " WHERE (";
				sql += "ALFA_INST = '" + aRef.ToString() + "' AND ALFA_IMAGE IS NOT NULL) ";
				sql += "ORDER BY ALFA_DATE";

				AlfaDataSet tempDs	=	ms.GetDataSetSql( sql );

				if ( tempDs.Count>0 )
				{
					AlfaClass recordClass = ms.FindClassById( aRef.ClassId); 
					if ( recordClass != null )
					{
						return recordClass.Name + ": " + tempDs.GetString( tempDs.Count-1, "ALFA_IMAGE" );
					}
				}
			}

			return aRef.ToString();
		}

		/// <summary>
		/// Serialize this object into the buffer.
		/// </summary>
		public void PutIntoBuffer( AlfaBuffer aBuffer )
		{
			// Write order is className, image, userName, startDate, endDate, and GetFromBuffer
			// reads in the same order, so the two methods must change together; maxSearchCount and
			// the model source are not written.
			aBuffer.Put( className );
			aBuffer.Put( image );
			aBuffer.Put( userName );
			AlfaDateTimeValue aDate	=	new AlfaDateTimeValue( startDate );
			aDate.PutIntoBuffer( aBuffer );
			aDate	=	new AlfaDateTimeValue( endDate );
			aDate.PutIntoBuffer( aBuffer );
		}

		/// <summary>
		/// Deserialize this object from the buffer.
		/// </summary>
		/// <param name="aBuffer">Buffer.</param>
		internal void GetFromBuffer( AlfaBuffer aBuffer )
		{
			className	=	aBuffer.GetString();
			image		=	aBuffer.GetString();
			userName	=	aBuffer.GetString();
			// One AlfaDateTimeValue is reused for both reads; an undefined value leaves the
			// corresponding field unchanged.
			AlfaDateTimeValue aDate	=	new AlfaDateTimeValue();
			aDate.GetFromBuffer( aBuffer );
			if ( aDate.Defined() )
				startDate	=	aDate.Datum;
			aDate.GetFromBuffer( aBuffer );
			if ( aDate.Defined() )
				endDate		=	aDate.Datum;
		}
	}

	/// <summary>
	/// Summary description for EvleVia.
	/// </summary>
	public class EvleVia
	{
		private	AlfaModelSource	ms;
		/// <summary>
		/// Model class that describes the job; its AssemblyName and AssemblyClass locate the
		/// executable type, and its name labels the log and selects the job instances.
		/// </summary>
		private	AlfaClass	jobClass;

		private bool bWaitForEmailsSent = true;

		public EvleVia( AlfaModelSource aMS, AlfaClass aJobClass )
		{
			ms	=	aMS;
			jobClass	=	aJobClass;
		}

		public AlfaClass JobClass
		{
			get { return jobClass; }
			set	{ jobClass=value; }
		}

		public bool WaitForEmailsSent
		{
			set { bWaitForEmailsSent = value; }
		}

		/// <summary>
		/// Create a log file name with time stamp
		/// </summary>
		protected string	GetLogFileName( string aFileName )
		{
			// The suffix follows the pattern _yyyyMMdd_hhmmss and uses the current local time.
			DateTime dt = DateTime.Now;
			string	dtPart	=	dt.ToString("_yyyyMMdd_hhmmss");
			return aFileName + dtPart;
		}

		protected void	SetExecutableContext( AlfaExecutable executable, object aCntx)
		{
			// Finds a SetContext instance method, public or not, through reflection and calls it
			// with the one context argument; if the type has no such method, nothing happens.
			MethodInfo method		=	executable.GetType().GetMethod( "SetContext", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic );
			if ( method!=null )
			{
				object[] args	=	new object[1];
				args[0]			=	aCntx;
				method.Invoke( executable, args );
			}
		}

		protected object	CreateExecutable( Type asmClass, object[] args )
		{
			try 
			{
				// Creates an instance through any matching constructor, public or not; null args
				// selects the parameterless one, and a failure is written to the console and
				// yields null.
				return asmClass.InvokeMember("", BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, args );

			}
			catch (Exception e)
			{
				Console.WriteLine( e.Message);
			}
			return null;
		}

		/// <summary>
		/// Returns 0 once the job body has run and 1 when the job class, type, Start method or
		/// instance is missing, or when an exception occurs first. A log writer opened here is also
		/// closed here, while one taken from the context is left open.
		/// </summary>
		public int Run(	string[] optionalArgs )
		{
			
			IAlfaLogWriter	log	=	ms.Context.LogWriter;
			bool	bCreatedLogWriter	=	false;

			if ( jobClass==null )
			{
				if ( log!=null )
					log.WriteInfo( Tr.Translate("The batch job class cannot be found/defined. The action has not been executed.") );
				return 1;
			}

			bool bExecuted =	false;
			try
			{
				// Without a context log writer, a log named after the job class is opened, and it
				// is later installed into the context as well.
				if ( log==null )
				{
					log			=	new AlfaLogWriter();
					((AlfaLogWriter)log).Open( jobClass.Name, true ); 
					bCreatedLogWriter	=	true;
				}
				log.WriteInfo( Tr.Translate("Start execution...")  );

				string asmName				=	jobClass.AssemblyName;
				string asmTypeName			=	jobClass.AssemblyClass;
				Type asmClass				=	ms.AssemblyManager.GetClass( asmName, asmTypeName );
				if ( asmClass==null )
				{
					log.WriteInfo( Tr.Translate("class/type ") + asmTypeName + Tr.Translate(" in ") + asmName + Tr.Translate("not found.") );
					return 1;
				}

				MethodInfo	mi			=	asmClass.GetMethod( "Start" );
				if ( mi==null )
				{
					log.WriteInfo( Tr.Translate("method 'Start' by ") + asmTypeName + Tr.Translate(" in ") + asmName + Tr.Translate(" not found") );
					return 1;
				}

				// The direct cast throws when the instance is not an AlfaExecutable; that
				// exception is caught below, so Run returns 1.
				AlfaExecutable executable	   = (AlfaExecutable)CreateExecutable( asmClass, null );
				if ( executable==null )
				{
					log.WriteInfo( Tr.Translate("create instance of class/type ") + asmTypeName + Tr.Translate(" in ") + asmName + Tr.Translate(" fails.") );
					return 1;
				}

				// The log is placed in the context before SetContext so that the executable
				// receives it with the context.
				ms.Context.LogWriter	=	log;
				SetExecutableContext( executable, ms.Context );
				object[] mi_args		=	new object[2];

				// A job class that has a ClassJob property runs Start once with an empty
				// reference; otherwise Start runs once per instance of the job class whose Status
				// matches 'Active', receiving that instance's reference.
				if ( jobClass.GetProperty( "ClassJob" ) != null )
				{
					mi_args[0]			=	AlfaReference.Empty;
					mi_args[1]			=	optionalArgs;
					mi.Invoke( executable, mi_args);
	
					bExecuted = true;
					log.WriteInfo( "'" + jobClass.Name + Tr.Translate("' execution has been completed.") );
					LogHelper.WriteDebug( LogSubjects.Database, "'" + jobClass.Name + Tr.Translate("' execution has been completed.") );
				}
				else
				{
					AlfaSql sql			=	new AlfaSql( jobClass.Name, "ExecutionMode" );
					sql.Where			=	"Status like 'Active'";
					AlfaDataSet job		=	ms.GetDataSet( sql );

					AlfaRefArray	deleteJobs	=	new AlfaRefArray();
					if ( job != null )
					{
						for( int j = 0; j < job.Count; j++ )
						{
							mi_args[0]			=	job[j].Reference;
							mi_args[1]			=	optionalArgs;
							mi.Invoke( executable, mi_args);
							// Jobs whose ExecutionMode is "once" are marked Inactive right after
							// they run, each in its own in-memory transaction; bTran becomes true
							// only when every step succeeded and is passed to
							// EndInMemoryTransaction. deleteJobs only feeds the count in the log.
							if ( job.GetString( j, "ExecutionMode" ) == "once" )
							{
								//one time jobs are set to inactive in a separated transaction.
								bool bTran	=	false;
								try
								{
									ms.StartInMemoryTransaction(true);
									deleteJobs.Add( job[j].Reference );
									ms.GetInstanceForUpdate( new AlfaInstRef(job[j].Reference) );
									ms.PutValue( job[j].Reference, "Status", "Inactive" );
									bTran	=	true;
								}
								finally
								{
									ms.EndInMemoryTransaction( bTran, false );
								}
							}
						}
					}

					bExecuted	=	true;
					log.WriteInfo( string.Format( Tr.Translate("{0} batch job(s) of type '{1}' have been found and executed."),job.Count, jobClass.Name) );
					log.WriteInfo( string.Format( Tr.Translate("{0} batch job(s) of type '{1}' will be executed and then set to inactive."),deleteJobs.Count, jobClass.Name ));
				}
			}
			catch ( Exception e )
			{
				// Unwraps to the innermost exception, such as the one inside a reflection
				// invocation wrapper, and logs its message and stack trace only if the log is
				// open; the exception is not rethrown.
				if ( log.IsOpen )
				{
					while (e.InnerException!=null)
						e	=	e.InnerException;
					log.WriteError(e.Message+e.StackTrace);
				}
			}
			finally
			{
				// Only an AlfaLogWriter receives the closing "End Execution" or "Execution
				// aborted" line.
				AlfaLogWriter	alfaLog			=	log as AlfaLogWriter;
				if ( alfaLog!=null && alfaLog.IsOpen )
				{
					if ( bExecuted )
					{
						alfaLog.WriteInfo( Tr.Translate("End Execution") );
					}
					else
					{
						alfaLog.WriteInfo( Tr.Translate("Execution aborted") );
					}
					if ( bCreatedLogWriter )
						alfaLog.Close();
				}
			}

			return bExecuted ? 0 : 1;
		}
	}
}
