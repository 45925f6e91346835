/*
 * Captures one database event, either a command text or an exception, together with its time, the
 * calling method chain, the connection state and, where available, a transaction id. Write appends
 * these as one binary record, and Read restores the fields in the same order. A file holding
 * several records can therefore be read back with repeated Read calls on an object built with the
 * parameterless constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using QuanoLix;
using System.Data;
using System.Reflection;

namespace AlfaCore
{
	public class DbConnectionLogObject
	{
		DateTime	timeStamp = DateTime.MinValue;
		string		command = "";
		string		exception = "";
		string		exceptionStack = "";
		string		callStack = "";
		string		trID = "";
		string		conState = "";

		public DbConnectionLogObject()
		{
		}

		public DbConnectionLogObject(AlfaDatabase aDB,string aStr)
		{
			timeStamp = DateTime.Now;
			callStack = GetCallStack();
			command = aStr;
			conState = aDB.Connection.State.ToString();
		}

		/// <summary>
		/// A null transaction is recorded as "NULL", while the command constructor below records an
		/// empty string, so the two cases stay distinguishable in the log.
		/// </summary>
		public DbConnectionLogObject(AlfaDatabase aDB,string aStr, IDbTransaction aTrans)
		{
			timeStamp = DateTime.Now;
			callStack = GetCallStack();
			command = aStr;
			if (aTrans != null)
			{
				trID = GetTransactionId(aTrans);
			}
			else
			{
				trID = "NULL";
			}
			conState = aDB.Connection.State.ToString();
		}

		public DbConnectionLogObject(AlfaDatabase aDB,System.Exception ex)
		{
			timeStamp = DateTime.Now;
			callStack = GetCallStack();
			exception = ex.Message;
			exceptionStack = ex.StackTrace;
			conState = aDB.Connection.State.ToString();
		}

		public DbConnectionLogObject(IDbCommand cmd)
		{
			timeStamp = DateTime.Now;
			callStack = GetCallStack();
			command = cmd.CommandText;
			if (cmd.Transaction != null)
			{
				trID = GetTransactionId(cmd.Transaction);
			}
			else
			{
				trID = "";
			}
			conState = cmd.Connection.State.ToString();
		}

		/// <summary>
		/// It checks if the DBTransaction is SqlServer one, it gets the transaction id
		/// </summary>
		/// <param name="aTrans"></param>
		/// <returns>TransactionId</returns>
		private string GetTransactionId(IDbTransaction aTrans)
		{
			Type trType = aTrans.GetType();
			try
			{
				// Reads private fields by reflection, first the inner transaction object and then
				// its id. If the inner object is null, or either field is absent or unreadable,
				// the placeholder "TR" is returned instead; an unreadable field is also logged.
				object transactionObj = trType.InvokeMember("_internalTransaction",BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.GetField,null,aTrans,null);
				if (transactionObj != null)
				{
					trType = transactionObj.GetType();
					return trType.InvokeMember("_transactionId",BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.GetField,null,transactionObj,null).ToString();
				}
				else
				{
					return "TR";
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
			return "TR";
		}

		public DateTime TimeStamp
		{
			get{return timeStamp;}
			set{timeStamp = value;}
		}

		public string Command
		{
			get{return command;}
			set{command = value;}
		}

		public string Exception
		{
			get{return exception;}
			set{exception = value;}
		}

		public string ExceptionStack
		{
			get{return exceptionStack;}
			set{exceptionStack = value;}
		}

		public string CallStack
		{
			get{return callStack;}
			set{callStack = value;}
		}

		public string TrID
		{
			get{return trID;}
			set{trID=value;}
		}

		public string ConnectionState
		{
			get{return conState;}
			set{conState = value;}
		}

		protected string GetCallStack()
		{
			AlfaStrArray arStr = new AlfaStrArray(20);
			try
			{
				// Frame 0 is this method and the next two are the constructor and the code that
				// created the log object, so collection starts at frame 3.
				int i = 3;
				while (true)
				{
					MethodBase method = new StackTrace().GetFrame(i++).GetMethod();
					// Stops at the first reflection Invoke or System.* frame. Each name is
					// inserted at position 0, so the result lists the outermost caller first, as
					// in "A.Form.Save > A.Repo.Update".
					if ((method.Name == "Invoke") || (method.ReflectedType.FullName.StartsWith("System.")))
					{
						break;
					}
					arStr.Insert(0, method.ReflectedType.FullName + "." + method.Name);
				}
			}
			catch (Exception ex)
			{
				// When the frames run out, GetFrame returns null and the resulting exception ends
				// the loop. The names gathered so far are still returned.
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
			return arStr.ToString(" > ");

		}

		public void Write(string aFileName)
		{
			try
			{
				MemoryStream mem = new MemoryStream();
				BinaryWriter wrtr = new BinaryWriter(mem, Encoding.UTF8);

				// Ticks are written as an Int64 and each string as a length-prefixed UTF-8 value,
				// so Read must take the fields in exactly this order.
				wrtr.Write(timeStamp.Ticks);
				wrtr.Write(command);
				wrtr.Write(trID);
				wrtr.Write(conState);
				wrtr.Write(exception);
				wrtr.Write(exceptionStack);
				wrtr.Write(callStack);
				wrtr.Flush();
				// The whole record is built in memory first, so the file only ever receives
				// complete records and is always closed.
				using (FileStream tram = new FileStream(aFileName, FileMode.Append))
				{
					mem.WriteTo(tram);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}

		}

		public void Read(BinaryReader aReader)
		{
			Int64 ticks = aReader.ReadInt64();
			timeStamp = new DateTime(ticks);
			command = aReader.ReadString();
			trID = aReader.ReadString();
			conState = aReader.ReadString();
			exception = aReader.ReadString();
			exceptionStack = aReader.ReadString();
			callStack = aReader.ReadString();
		}
	}
}
