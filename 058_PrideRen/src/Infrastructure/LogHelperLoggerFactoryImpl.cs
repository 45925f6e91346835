using System;
using System.Collections.Generic;
using QuanoLix;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PrideRen.Infrastructure
{
	public class LogHelperLoggerFactoryImpl : BriritorLoggerFactoryBase, IBriritorLoggerFactory
	{
		/// <summary>
		/// Loggers are cached per subject and category, so repeated requests return the same
		/// instance.
		/// </summary>
		private readonly Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>();
		private readonly LogSubjects DefaultSubject = LogSubjects.Session;

		public LogHelperLoggerFactoryImpl(IOptions<BriritorLoggingOptions> options) : base(options.Value.ConfiguredLogLevels)
		{
		}

		public void AddProvider(ILoggerProvider provider)
		{
			// Since our LogHelper based system is not a provider based one, this method is just not used anymore or supported.
		}

		public ILogger CreateLogger(string categoryName)
		{
			return GetLogger(DefaultSubject, categoryName);
		}

		ILogger GetLogger(LogSubjects subj, string categoryName)
		{
			// The key is "SUBJECT,category". A category that contains a comma could collide with
			// another subject/category pair.
			var key = $"{subj},{categoryName}";
			// Locked because the plain Dictionary is not safe for concurrent writes.
			lock (_loggers)
			{
				if (!_loggers.TryGetValue(key, out var logger))
				{
					logger = new LogHelperLoggerImpl(subj, categoryName, this);
					_loggers[key] = logger;
				}
				return logger;
			}
		}
		
		public ILogger CreateLogger(string categoryName, string subjectName)
		{
			// Unknown subject names, matched case-insensitively, fall back to SESSION instead of
			// failing.
			if(!Enum.TryParse<LogSubjects>(subjectName, true, out var subject))
			{
				subject = DefaultSubject;
			}
			
			return GetLogger(subject, categoryName);
		}

		#region IDisposable Support
		public void Dispose()
		{
			// Since our LogHelper based system is not a provider based one which is disposable, we can't clear to avoid reentrancy problems where certain I/O operations in dispose are infact logging things.
		}
		#endregion

	}
}
