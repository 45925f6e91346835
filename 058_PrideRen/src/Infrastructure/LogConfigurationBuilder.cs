/*
 * Initializes LogHelper either from the log settings of a named alias in an alias file or, when
 * logging is configured elsewhere, with no settings. Both file-based builders share one lookup
 * that reads the file, takes the first alias whose name matches exactly, and expands its trace
 * directory through that alias's server variables. The two builders differ only in the first flag
 * they pass to LogHelper.Init.
 */
using System;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen.Infrastructure
{
	public static class LogConfigurationBuilder
	{
		public static void BuildNlogConfig(string aliasFilePath, string aliasName)
		{
			(LogConfig logConfig, string expandedTraceDirectory) = GetConfigurationSource(aliasFilePath, aliasName);
			if (logConfig != null)
			{
				LogHelper.Init(true, logConfig, expandedTraceDirectory, aliasName);
			}
		}

		static (LogConfig logConfig, string expandedTraceDirectory) GetConfigurationSource(string aliasFilePath, string aliasName)
		{
			// An empty alias name, a missing file or an unknown alias yields a null config, so
			// callers skip initialization entirely.
			if (String.IsNullOrEmpty(aliasName) || !File.Exists(aliasFilePath))
			{
				return (null, String.Empty);
			}

			// Load the ms-alias first
			AlfaMSAliasManager aliasManager = new AlfaMSAliasManager();
			aliasManager.ReadXml(aliasFilePath);
			var alias = aliasManager.Aliases.Cast<AlfaMSAlias>().FirstOrDefault(al => al.Name == aliasName);
			if (alias == null)
			{
				return (null, String.Empty);
			}

			string szPath = alias.ServerOptions.ServerVars.ApplyTo(alias.LogConfig.TraceDirectory, false);
			return (alias.LogConfig, szPath);
		}

		public static void BuildLogHelperLogConfig(string aliasFilePath, string aliasName)
		{
			(LogConfig logConfig, string expandedTraceDirectory) = GetConfigurationSource(aliasFilePath, aliasName);
			if (logConfig != null)
			{
				LogHelper.Init(false, logConfig, expandedTraceDirectory, aliasName);
			}
		}

		public static void BuildLogHelperConfiguredExternally(string aliasName)
		{
			LogHelper.Init(true, null, null, aliasName);
		}
	}
}
