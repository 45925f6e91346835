using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The operations, keys and capabilities of a meta-model class, its relation kinds and the
	/// executor of its code assembly.
	/// </summary>
	public partial class AlfaClass : IAlfaMethodContainer
	{
		private ClassOperations operations = new ClassOperations();
		private List<AlfaClassKey> keys = new List<AlfaClassKey>();
		private AlfaStrArray capabilities = new AlfaStrArray();
		private AlfaReference reference = AlfaReference.Empty;

		/// <summary>The operations (buttons) the class offers.</summary>
		public ClassOperations Operations
		{
			get { return operations; }
			set { operations = value ?? new ClassOperations(); }
		}

		/// <summary>The keys (unique or indexed property lists) of the class.</summary>
		public List<AlfaClassKey> Keys
		{
			get { return keys; }
			set { keys = value ?? new List<AlfaClassKey>(); }
		}

		/// <summary>The names of the capabilities assigned to the class.</summary>
		public AlfaStrArray Capabilities
		{
			get { return capabilities; }
			set { capabilities = value ?? new AlfaStrArray(); }
		}

		/// <summary>The reference of the instance that describes the class in the meta-model; empty when none.</summary>
		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value ?? AlfaReference.Empty; }
		}

		/// <summary>
		/// How a relation property stores its values: Shadow for shadow properties, SQL for
		/// relations kept in the relation table, Embeded for references held in the instance
		/// itself, None for unknown or non-reference properties.
		/// </summary>
		public RelationType GetRelationType(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			if (prop == null || !prop.IsReference())
				return RelationType.None;
			if (prop.IsShadow)
				return RelationType.Shadow;
			if (prop.IsSqlRelation)
				return RelationType.SQL;
			return RelationType.Embeded;
		}

		/// <summary>Whether the property is part of one of the class's unique keys.</summary>
		public bool IsPropInClassKey(AlfaProperty aProp)
		{
			if (aProp == null)
				return false;
			foreach (AlfaClassKey key in keys)
			{
				if (!key.Unique)
					continue;
				foreach (string propName in key.Content)
					if (string.Equals(propName.Trim(), aProp.Name, StringComparison.OrdinalIgnoreCase))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Gives every key without a technical (database index) name one, built from the class's
		/// table and the key name, so that the table rebuild can create its indexes.
		/// </summary>
		public void CreateClassKeyTechNames()
		{
			foreach (AlfaClassKey key in keys)
			{
				if (string.IsNullOrEmpty(key.TechName))
					key.TechName = (DBTableName + "_" + key.Name).ToUpperInvariant();
			}
		}

		/// <summary>The first picture or image property of the class; null when it has none.</summary>
		public string GetDefaultImageProperty()
		{
			foreach (AlfaProperty prop in Properties)
			{
				if (prop.Type == AlfaValueType.Picture || prop.Type == AlfaValueType.RefImage)
					return prop.Name;
			}
			return null;
		}

		/// <summary>
		/// Replaces the executor of the class's code assembly. Without an assembly name and class
		/// there is no executor.
		/// </summary>
		public void InitCodeExecutor(AlfaAssemblyManager anAsmManager)
		{
			DisposeCodeExecutor();
			if (string.IsNullOrEmpty(AssemblyName) || string.IsNullOrEmpty(AssemblyClass))
				return;
			try
			{
				CodeExecutor = new AlfaCodeExecutor(anAsmManager, this, AssemblyName, AssemblyClass);
				CodeExecutor.Rescan();
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				DisposeCodeExecutor();
			}
		}

		public void DisposeCodeExecutor()
		{
			if (CodeExecutor != null)
			{
				CodeExecutor.Dispose();
				CodeExecutor = null;
			}
		}

		public AlfaMethodArray GetExecutableMethods()
		{
			return Methods;
		}
	}
}
