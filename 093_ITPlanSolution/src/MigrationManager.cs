/*
 * Builds data sets and checks for migration links, each of which ties a source object to a target
 * object within one migration. GetMigrationLinksDataSet runs one joined query for every ordered
 * pair of classes in MigrationClasses, merges the results, and adds translated class captions and
 * column headings. The node methods take a set of references, split it by the same classes, and
 * query names, with versions where the class has them. CheckMigrationRule rejects incomplete or
 * duplicate links, and CopyMigration duplicates a migration together with its links.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("SolutionManagerHandler")]
	public class MigrationManager : SolutionManager
	{
		/// <summary>
		/// Every per-class loop below walks this list, so its order sets the order of merged rows
		/// and tree groups. With six classes, GetMigrationLinksDataSet issues 36 queries per call.
		/// </summary>
		public static AlfaStrArray MigrationClasses = new AlfaStrArray("ICTObject,Application,SystemBuildingBlock,Component,StandardPlatform,VendorProduct", ',');

		public static AlfaDataSet GetMigrationLinksDataSet(IAlfaContext aCntx, AlfaReference aMigrationRef)
		{
			AlfaClass mlClass = aCntx.ModelSource.FindClassByName("MigrationLink");
			// The list starts with two fixed properties. Every public, sortable global property of
			// MigrationLink is then added to it.
			AlfaStrArray mlShowProps = new AlfaStrArray("CompletionDate,Description", ',');
			for (int i = 0; i < mlClass.GlobalProperties.Count; i++)
				if (mlClass.GlobalProperties[i].IsPublic && mlClass.GlobalProperties[i].IsSortable)
					mlShowProps.Add(mlClass.GlobalProperties[i].Name);

			return GetMigrationLinksDataSet(aCntx, aMigrationRef, mlShowProps);
		}

		public static AlfaDataSet GetMigrationLinksDataSet(IAlfaContext aCntx, AlfaReference aMigrationRef, AlfaStrArray mlShowProps)
		{
			// This changes the caller's array in place. After From and To are added, every name
			// gets the MigrationLink prefix so it cannot be confused with the O1 and O2 join
			// columns.
			mlShowProps.Adjoin("From");
			mlShowProps.Adjoin("To");
			mlShowProps.AddPrefix("MigrationLink.");

			AlfaStrArray classes = new AlfaStrArray(MigrationClasses);
			AlfaDataSet mlds = null;

			// The first six columns are the reference, name and version of the source (O1) and of
			// the target (O2).
			string mlColumns = "O1.REFSTR,O1.Name,O1.Version,O2.REFSTR,O2.Name,O2.Version";
			if (mlShowProps.Count > 0)
				mlColumns = mlColumns + "," + mlShowProps.ToCommaString();

			for (int i = 0; i < classes.Count; i++)
			{
				string fromClass = classes[i];
				for (int j = 0; j < classes.Count; j++)
				{
					string toClass = classes[j];

					// There is one query per ordered (from, to) class pair, because each inner
					// join needs the concrete class of that end. A link whose end belongs to a
					// class outside MigrationClasses appears in none of the results.
					AlfaSql s = new AlfaSql("MigrationLink", mlColumns, mlColumns);
					s.Join =
						string.Format("INNERJOIN {0} AS O1 ON MigrationLink.From = O1.RefStr", fromClass) + "\r\n" +
						string.Format("INNERJOIN {0} AS O2 ON MigrationLink.To = O2.RefStr", toClass);
					s.Where = "MigrationLink.Migration = '" + aMigrationRef + "'";
					AlfaDataSet ds = aCntx.GetDataSet(s);
					// The version is joined into the name column with " v." as the separator, so
					// each end shows as one name.
					ds.JoinColumns("O1.Name,O1.Version", "O1.Name", " v.");
					ds.JoinColumns("O2.Name,O2.Version", "O2.Name", " v.");

					// The first pair's data set becomes the accumulator, and every later pair's
					// rows are appended to it.
					if (mlds == null)
						mlds = ds;
					else
						mlds.AddDataSet(ds, false);
				}
			}

			// mlds stays null only when no pair was queried at all.
			if (mlds == null)
				return mlds;

			// These two text columns hold the translated class caption of each end. They are
			// filled row by row from the O1 and O2 references.
			mlds.AddColumn("<FromClass>", AlfaValueType.Text, false);
			mlds.AddColumn("<ToClass>", AlfaValueType.Text, false);

			for (int i = 0; i < mlds.Count; i++)
			{
				AlfaReference fromRef = mlds.GetReference(i, "O1.REFSTR");
				mlds.PutValue(i, "<FromClass>", CommonUtil.GetClassTrCaption(aCntx, fromRef));
				fromRef = mlds.GetReference(i, "O2.REFSTR");
				mlds.PutValue(i, "<ToClass>", CommonUtil.GetClassTrCaption(aCntx, fromRef));
			}

			// Info lists the visible columns with their headings and widths, and the four fixed
			// columns come first.
			mlds.Info = new AlfaDataSetInfo();
			mlds.Info.CreateColInfo(SolTr.Translate("From Type"), mlds.GetColIndex("<FromClass>"), 30);
			mlds.Info.CreateColInfo(SolTr.Translate("From (Original)"), mlds.GetColIndex("O1.Name"), 50);
			mlds.Info.CreateColInfo(SolTr.Translate("To Type"), mlds.GetColIndex("<ToClass>"), 30);
			mlds.Info.CreateColInfo(SolTr.Translate("To (Target)"), mlds.GetColIndex("O2.Name"), 50);

			// Each remaining column name is split on '.'. Only a two-part "Class.Property" name
			// gets a heading, and only when the class and property both resolve and the property
			// is not a reference. For example, "MigrationLink.Description" gets the caption of its
			// property.
			for (int i = 2; i < mlds.Columns.Count; i++)
			{
				AlfaStrArray a = new AlfaStrArray(mlds.Columns[i], '.');
				if (a.Count != 2)
					continue;

				AlfaClass cls = aCntx.FindClassByName(a[0]);
				if (cls == null)
					continue;

				AlfaProperty prop = cls.GetProperty(a[1]);
				if (prop == null)
					continue;

				if (prop.IsReference())
					continue;

				string s = aCntx.GetPropertyCaption(cls, prop, false);
				mlds.Info.CreateColInfo(Tr.TranslateMM(s), i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
			}
			return mlds;
		}

		public static void CheckMigrationRule(IAlfaContext aCntx, AlfaInstance aRule)
		{
			AlfaReference fromRef = aCntx.GetRefValue(aRule, "From");
			AlfaReference toRef = aCntx.GetRefValue(aRule, "To");
			AlfaReference migRef = aCntx.GetRefValue(aRule, "Migration");

			if (fromRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The source object must be defined."));
			if (toRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The target object must be defined."));
			if (migRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The migration rule has not been assigned to a migration."));

			// A link from an object to itself is rejected after the three required references are
			// checked.
			if (fromRef.Equals(toRef))
				throw new AlfaSolutionException(SolTr.Translate("The source and target objects must be different."));

			AlfaSql qsql = new AlfaSql("MigrationLink", "");
			// This finds every link that has the same source, target and migration as the rule.
			qsql.Where = "(AND From CONTAINS '" + fromRef + "' " + "To CONTAINS '" + toRef + "' " + "Migration CONTAINS '" + migRef + "')";
			AlfaDataSet qds = aCntx.GetDataSet(qsql);
			if (qds.Count == 0)
				return;

			// A single match that is the rule itself means the rule is being checked again, not
			// duplicated. Any other match raises the error.
			if (qds.Count == 1 && qds[0].Reference.Equals(aRule.Reference))
				return;

			throw new AlfaSolutionException(SolTr.Translate("A migration rule with the same source and target already exists."));
		}

		public static AlfaRefArray GetMigrationLinksInputsOutputs(IAlfaContext aCntx, AlfaReference aMigrationRef)
		{
			AlfaSql qsql = new AlfaSql("MigrationLink", "From,To");
			// Returns the source and target references of all links in the migration, with empty
			// references removed. If there are no links, the result is an empty array.
			qsql.Where = "Migration CONTAINS " + aMigrationRef.ToSqlString();
			AlfaDataSet mlds = aCntx.GetDataSet(qsql);

			if (AlfaDataSet.IsNullOrEmpty(mlds))
				return new AlfaRefArray();

			AlfaRefArray refs = mlds.GetColumnRefArray("From");
			refs.RemoveEmpty();
			// Sources are loaded first and targets are then adjoined, so the RefHashArray holds
			// both sets in one array.
			RefHashArray rha = new RefHashArray(refs);

			refs = mlds.GetColumnRefArray("To");
			refs.RemoveEmpty();
			rha.Adjoin(refs);

			return rha.RefArray;
		}


		public static AlfaDataSet GetMigrationNodeSelectorDataSet(IAlfaContext aCntx, AlfaRefArray refs)
		{
			// Builds a two-level tree. There is one caption row for each class that has matching
			// references, and under it the names of those objects.
			AlfaDataSet ds = aCntx.CreateDataSet("Name", "");
			ds.IsTree = true;

			foreach (string cname in MigrationClasses)
			{
				int cid = aCntx.GetClassId(cname);
				AlfaRefArray crefs = refs.GetArrayIfClass(cid, true);
				if (crefs.Count == 0)
					continue;

				AlfaDataSetRow r = ds.AddRow(CommonUtil.GetClassTrCaption(aCntx, cname));

				string columns = "Name", sortColumns = "Name";
				// These five classes also show a version, while ICTObject is listed by name only.
				switch (cname)
				{
					case "VendorProduct":
					case "SystemBuildingBlock":
					case "Component":
					case "StandardPlatform":
					case "Application":
						columns = "Name,Version";
						sortColumns = "Name,Version";
						break;
				}

				AlfaSelectSql sql = new AlfaSelectSql(cname, crefs, columns, sortColumns);
				AlfaDataSet ds1 = aCntx.GetDataSet(sql);
				if (ds1.Columns.Contains("Version"))
					ds1.JoinColumns("Name,Version", "Name");

				r.AddRows(ds1.Rows);
			}
			return ds;
		}

		public static AlfaDataSet GetMigrationNodeDataSetWithDates(IAlfaContext aCntx, AlfaRefArray refs)
		{
			// Builds a flat data set with start and end dates. It returns null when none of the
			// references belongs to a migration class.
			AlfaDataSet ds = null;
			foreach (string cname in MigrationClasses)
			{
				int cid = aCntx.GetClassId(cname);
				AlfaRefArray crefs = refs.GetArrayIfClass(cid, true);
				if (crefs.Count == 0)
					continue;

				string columns = "Name,StartDate,EndDate", displayColumns = "Name";
				switch (cname)
				{
					case "VendorProduct":
					case "SystemBuildingBlock":
					case "Component":
					case "StandardPlatform":
					case "Application":
						columns = "Name,Version,StartDate,EndDate";
						displayColumns = "Name,Version";
						break;
				}

				AlfaSelectSql sql = new AlfaSelectSql(cname, crefs, columns, displayColumns);
				AlfaDataSet ds1 = aCntx.GetDataSet(sql);
				if (ds1.Columns.Contains("Version"))
					ds1.JoinColumns("Name,Version", "Name", " ");

				if (ds is null)
					ds = ds1;
				else
					ds.AddDataSet(ds1, false);
			}
			return ds;
		}

		public static void CopyMigration(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
		{
			AlfaModelSource res = aCntx.ModelSource;
			// The source is read through the model source and the target through the context. A
			// missing instance on either side throws before anything is copied.
			AlfaInstance fromMigration = res.GetActualInstance(new AlfaInstRef(aFromRef));
			if (fromMigration == null)
				throw new AlfaSolutionException(SolTr.Translate("Source instance not found"));

			AlfaInstance toMigration = aCntx.GetInstance(aToRef);
			if (toMigration == null)
				throw new AlfaSolutionException(SolTr.Translate("Target instance not found"));

			// Artifact properties and the listed properties are copied first. The name is then
			// overwritten with the "Copy of " prefix, so the copy does not keep the source's name.
			SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromMigration, toMigration, false);
			res.CopyInstance(fromMigration, toMigration, "CompletionDate,MigartionGroups");
			string name = aCntx.GetStrValue(fromMigration, "Name");
			name = "Copy of " + name;
			toMigration.PutValue("Name", name);

			AlfaSql qsql = new AlfaSql("MigrationLink", "");
			qsql.Where = "Migration = " + aFromRef.ToSqlString();
			AlfaDataSet mlds = aCntx.GetDataSet(qsql);
			if (!AlfaDataSet.IsNullOrEmpty(mlds))
			{
				AlfaInstRefArray mlRefs = new AlfaInstRefArray(mlds.GetRowsReferences());
				aCntx.ModelSource.GetInstances(mlRefs);
				// Links whose instances could not be loaded are dropped before copying.
				mlRefs.RemoveNullInstances();

				string cpProps = "From,To,Description,CompletionDate,Documents,SourceBusinessServices,TargetBusinessServices,SourceComponents,TargetComponents";
				for (int i = 0; i < mlRefs.Count; i++)
				{
					AlfaInstance frominst = mlRefs[i].Instance;
					AlfaInstance toinst = aCntx.CreateInstance("MigrationLink");
					aCntx.ModelSource.CopyInstance(frominst, toinst, cpProps);
					aCntx.ModelSource.CopyInstancePublicProperties(frominst, toinst);
					// Each new link is pointed at the target migration, so the copies belong to it
					// while the source's links stay unchanged.
					toinst.PutValue("Migration", aToRef);
				}
			}
		}
	}
}
