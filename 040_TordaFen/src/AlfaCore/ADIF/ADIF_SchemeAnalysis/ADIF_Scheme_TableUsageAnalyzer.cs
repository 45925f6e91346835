/*
 * Rebuilds the automatically derived table usage list of an ADIF scheme and reports whether the
 * list changed. UpdateTableUsage hashes the current list and removes the automatic entries,
 * keeping the manual ones. It then walks the scheme tree and adds usages found in SQL commands
 * (through the AQL or the native analyzer), import entry classes and temp tables. It restores the
 * rebuild-indices flag on matching Write entries and hashes the list again. The scheme is marked
 * Changed only when the two hashes differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.ADIF.ADIF_SchemeAnalysis;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using gudusoft.gsqlparser.stmt.mssql;
using System.Data;
using System.Security.Cryptography;

namespace AlfaCore.ADIF.ADIF_SchemeAnalysis;

public class ADIF_Scheme_TableUsageAnalyzer
{
	private readonly ADIF_Scheme_NativeSql_TableUsageAnalyzer _nativeAnalyzer;
	private readonly ADIF_Scheme_Aql_TableUsageAnalyzer _aqlAnalyzer;
	private readonly AlfaModelSource _ms;
	/// <summary>
	/// One SHA-256 instance serves every hash computation; HashAlgorithm instances are not
	/// thread-safe, so GetUsageHash locks it.
	/// </summary>
	private readonly HashAlgorithm hashCalculator = HashAlgorithm.Create("SHA256")!;


	public ADIF_Scheme_TableUsageAnalyzer(AlfaModelSource aMs)
	{
		_ms = aMs;
		_aqlAnalyzer = new(_ms);
		_nativeAnalyzer = new(_ms);
	}

	/// <summary>
	/// Lowercases the names and sorts by name, so that letter case and insertion order of distinct
	/// tables don't affect the hash: "Orders" and "orders" with equal mode and flags yield the same
	/// bytes. Each entry adds its UTF-8 name, a 4-byte mode and two flag bytes.
	/// </summary>
	private byte[] GetUsageHash(DatabaseTablesUsage anUsage)
	{
		using var ms = new MemoryStream();

		// Hash aggregation -> Muss in richtiger Reihenfolge durchgeführt werden
		foreach (var usage in anUsage.Select(u => new { TableName = u.TableName.ToLower(), u.UsageMode, u.IsManualEntry, u.RebuildIndicesAfterUsage })
			.OrderBy(u => u.TableName))
		{
			var nameBytes = System.Text.Encoding.UTF8.GetBytes(usage.TableName);
			ms.Write(nameBytes, 0, nameBytes.Length);

			var modeBytes = BitConverter.GetBytes((int)usage.UsageMode);
			ms.Write(modeBytes, 0, modeBytes.Length);

			ms.WriteByte((byte)(usage.IsManualEntry ? 1 : 0));
			ms.WriteByte((byte)(usage.RebuildIndicesAfterUsage ? 1 : 0));
		}

		lock (hashCalculator)
			return hashCalculator.ComputeHash(ms.ToArray());
	}

	public bool UpdateTableUsage(ADIF_Scheme aScheme)
	{
		var usage = aScheme.TablesUsage;
		// Taken before the automatic entries are removed, so the comparison covers the whole list,
		// manual entries included.
		var oldHash = GetUsageHash(usage);

		static HashSet<string> getIndexBuildingCandidates(DatabaseTablesUsage aDatabaseTablesUsage)
		{
			return aDatabaseTablesUsage.Where(e => !e.IsManualEntry && e.RebuildIndicesAfterUsage).Select(e => e.TableName).ToHashSet(StringComparer.OrdinalIgnoreCase);
		}

		// Must be captured before RemoveAutomaticEntries, which discards these entries and their
		// flags; names are matched case-insensitively later.
		var rebuildIndicesAutomaticEntries = getIndexBuildingCandidates(usage);


		usage.RemoveAutomaticEntries();

		// Only classes that have a table and a non-empty tech name produce an entry.
		void addUsageToEntity(AlfaClass? aClass, bool bUsedToWrite)
		{
			if (aClass == null || !aClass.HasTable)
				return;
			var usg = aClass.TechName;
			if (usg.IsEmptyOrNull())
				return;

			usage.Add(new() { TableName = usg, UsageMode = bUsedToWrite ? DatabaseTableUsageEntry.TableUsageMode.Write : DatabaseTableUsageEntry.TableUsageMode.Read, IsManualEntry = false });
		};

		void visit(ADIF_IBase anItem)
		{
			if (anItem is ADIF_ICommandContainer commandContainer)
			{
				foreach (var sqlStatement in commandContainer.SqlCommands.Cast<ADIF_SqlCommand>().Select(cmd => cmd.Text).Where(s => s.HasContent()))
				{
					// A command that fails to parse is logged and skipped, so one bad query does
					// not stop the rest of the scheme from being analysed.
					try
					{
						if (AlfaSqlParser.IsAQL(sqlStatement))
							_aqlAnalyzer.VisitAllTableUsages(sqlStatement, usage.Add);
						else
							_nativeAnalyzer.VisitAllTableUsages(sqlStatement, usage.Add);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Database, Tr.Translate("Exception while analyzing table usage in SQL query: ") + ex.Message, ex);
					}
				}
			}


			if (anItem is ADIF_SchemeBase scheme)
			{
				foreach (ADIF_IBase sub in scheme.Items)
					visit(sub);
			}

			// These type checks are independent rather than else-if, so an item matching several
			// interfaces or types is handled by each matching branch.
			if (anItem is ADIF_ImportScheme importScheme)
			{
				foreach (ADIF_WorkflowEntry workflow in importScheme.Workflows)
					visit(workflow);
			}

			if (anItem is ADIF_ImportEntry importEntry)
			{
				// An import that creates or updates instances writes to its class table; otherwise
				// it only reads it. Both the directly set Class and the class found by ClassName
				// are recorded.
				var isWriteUsage = importEntry.CreateInstances || importEntry.UpdateInstances;
				addUsageToEntity(importEntry.Class, isWriteUsage);
				var className = importEntry.ClassName;
				if (className.HasContent())
					addUsageToEntity(_ms.FindClassByName(className), isWriteUsage);
			}

			if (anItem is ADIF_ImportSet importSet)
			{
				foreach (ADIF_ImportEntry importEntryItem in importSet.Entries)
				{
					visit(importEntryItem);
					// Any non-blank temp table of an entry is always recorded as a Write.
					var tmp = importEntryItem.TempDBTable;
					if (!string.IsNullOrWhiteSpace(tmp))
						usage.Add(new() { TableName = tmp, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write, IsManualEntry = false });
				}
			}

			if (anItem is ADIF_ExportSet exportSet)
				foreach (ADIF_ExportEntry entry in exportSet.Entries)
					visit(entry);
		}

		// After the walk, an automatic Write entry gets RebuildIndicesAfterUsage back when its
		// table had the flag before, e.g. a flagged "Orders" rediscovered as Write; Read entries
		// don't get the flag.
		visit(aScheme);

		// Alle Einträge, die Datensätze hinzufügen/aktualisieren und einen entsprechenden Eintrag im Schema haben, 
		// bekommen den Schalter für die Indexanpassung gesetzt.
		foreach (var entry in usage.Where(e => rebuildIndicesAutomaticEntries.Contains(e.TableName) && !e.IsManualEntry && e.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write))
			entry.RebuildIndicesAfterUsage = true;

		var newHash = GetUsageHash(usage);

		// An identical hash means nothing changed, so the scheme is left unflagged.
		if (oldHash.SequenceEqual(newHash))
			return false;

		aScheme.Changed = true;
		return true;
	}
}
