using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
	/// <summary>
	/// Import kinds with fixed numeric values. Code that stores or compares the numbers depends on
	/// them staying as they are.
	/// </summary>
	public enum ImportType
	{
		API = 0,
		APPLICATION = 1,
		POLICY = 2,
		TRANSACTION = 3,
		TRANSACTIONDETAIL = 4,
		PACKAGE = 5,
		PLAN = 6
	}


	/// <summary>
	/// DataSet column definitions
	/// </summary>
	public static class DataSetColumn
	{
		/// <summary>
		/// Name of the data set column ServiceName.
		/// </summary>
		public static class ServiceName
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Name";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Name");
		}


		/// <summary>
		/// Name of the data set column Description.
		/// </summary>
		public static class Description
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Description";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Description");
		}


		/// <summary>
		/// Name of the data set column Status.
		/// </summary>
		public static class Status
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Status";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Status");
		}


		/// <summary>
		/// Name of the data set column namespace
		/// </summary>
		public static class Namespace
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Namespace";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Namespace");
		}


		/// <summary>
		/// Name of the data set column owner
		/// </summary>
		public static class Owner
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Owner";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Owner");
		}

		/// <summary>
		/// Name of the data set column ServiceRegistry
		/// </summary>
		public static class ServiceRegistry
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "DBConnection";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Database Connection");
		}


		/// <summary>
		/// Name of the data set column Version
		/// </summary>
		public static class Version
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Version";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Version");
		}


		/// <summary>
		/// Name of the data set column Stereotype
		/// </summary>
		public static class Stereotype
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Stereotype";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Stereotype");
		}


		/// <summary>
		/// Name of the data set column Organization
		/// </summary>
		public static class Organization
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Organization";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Organization");
		}

		/// <summary>
		/// Column holding a DateTime value, shown with the header "Created".
		/// </summary>
		public static class CREATION_DATE
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "CREATION_DATE";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.DateTime;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Created");
		}

		/// <summary>
		/// Column holding a DateTime value, shown with the header "Last Updated".
		/// </summary>
		public static class LAST_UPDATE
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "LAST_UPDATE";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.DateTime;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Last Updated");
		}


		/// <summary>
		/// The value is typed as a string, not a boolean.
		/// </summary>
		public static class ReadyToSync
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "ReadyToSync";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public static readonly string Header = ExtensionsTr.Translate("Ready to Synchronize");
		}


		/// <summary>
		/// Unlike most columns above, the header is a constant and is not translated. Members are
		/// ordered Name, Header, Type, unlike the classes above.
		/// </summary>
		public static class Active
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Active";

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public const string Header = "Active";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.Boolean;
		}

		/// <summary>
		/// Header is not translated.
		/// </summary>
		public static class Guid
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "Guid";

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public const string Header = "Guid";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;
		}

		/// <summary>
		/// Header is not translated and repeats the column key.
		/// </summary>
		public static class SR_ServiceKey
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "SR_ServiceKey";

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public const string Header = "SR_ServiceKey";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;
		}

		/// <summary>
		/// Header is not translated and repeats the column key.
		/// </summary>
		public static class WSDL
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "WSDL";

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public const string Header = "WSDL";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;
		}


		/// <summary>
		/// Key "aStereotype", with the untranslated header "AlfaStereotype".
		/// </summary>
		public static class aStereotype
		{
			/// <summary>
			/// Name of the data set column.
			/// </summary>
			public const string Name = "aStereotype";

			/// <summary>
			/// Header of the data set column.
			/// </summary>
			public const string Header = "AlfaStereotype";

			/// <summary>
			/// Type of the data set column.
			/// </summary>
			public const AlfaValueType Type = AlfaValueType.String;
		}
	}

}
