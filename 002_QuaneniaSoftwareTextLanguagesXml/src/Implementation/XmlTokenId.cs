namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using System;
	using System.Collections.Concurrent;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Lexing;
	using QuaneniaSoftware.Text.Lexing.Implementation;
	using QuaneniaSoftware.Text.RegularExpressions;
	
	/// <summary>An implementation of <see cref="QuaneniaSoftware.Text.Lexing.ITokenIdProvider"/> which stores and returns identifiers used by the Xml language.</summary>
	/// <remarks>To see the <b>Token IDs</b> in the <b>Language Designer</b>:
	/// <ol>
	/// <li>Click the <b>Language Configurations</b> node in the <b>Language Objects</b> tool window.</li>
	/// <li>Select a <b>Language Configuration</b> node from the tool window (composite languages have multiple).</li>
	/// <li>In the right-hand grid, click the <b>TokenIds Code Language Service</b> property and then click the <b>ellipsis</b> to open the <b>Token IDs Editor</b>.</li>
	/// </ol></remarks>
	[GeneratedCode("LanguageDesigner", "14.2.611.0")]
	public class XmlTokenId : TokenIdProviderBase
	{
		
		#region Constant Definitions
		
		/// <summary>Represents the token id <c>Default</c>, which has a numerical value of <c>12000</c>.</summary>
		public const int Default = 12000;
		
		/// <summary>Represents the token id <c>Entity</c>, which has a numerical value of <c>12001</c>.</summary>
		public const int Entity = 12001;
		
		/// <summary>Represents the token id <c>Identifier</c>, which has a numerical value of <c>12002</c>.</summary>
		public const int Identifier = 12002;
		
		/// <summary>Represents the token id <c>Whitespace</c>, which has a numerical value of <c>12003</c>.</summary>
		public const int Whitespace = 12003;
		
		/// <summary>Represents the token id <c>InvalidEndTagStartDelimiter</c>, which has a numerical value of <c>12004</c>.</summary>
		public const int InvalidEndTagStartDelimiter = 12004;
		
		/// <summary>Represents the token id <c>InvalidStartTagStartDelimiter</c>, which has a numerical value of <c>12005</c>.</summary>
		public const int InvalidStartTagStartDelimiter = 12005;
		
		/// <summary>Represents the token id <c>StartTagText</c>, which has a numerical value of <c>12006</c>.</summary>
		public const int StartTagText = 12006;
		
		/// <summary>Represents the token id <c>StartTagStartDelimiter</c>, which has a numerical value of <c>12007</c>.</summary>
		public const int StartTagStartDelimiter = 12007;
		
		/// <summary>Represents the token id <c>StartTagEndDelimiter</c>, which has a numerical value of <c>12008</c>.</summary>
		public const int StartTagEndDelimiter = 12008;
		
		/// <summary>Represents the token id <c>StartTagName</c>, which has a numerical value of <c>12009</c>.</summary>
		public const int StartTagName = 12009;
		
		/// <summary>Represents the token id <c>StartTagAttributeName</c>, which has a numerical value of <c>12010</c>.</summary>
		public const int StartTagAttributeName = 12010;
		
		/// <summary>Represents the token id <c>StartTagNextTagStartDelimiter</c>, which has a numerical value of <c>12011</c>.</summary>
		public const int StartTagNextTagStartDelimiter = 12011;
		
		/// <summary>Represents the token id <c>StartTagAttributeValueText</c>, which has a numerical value of <c>12012</c>.</summary>
		public const int StartTagAttributeValueText = 12012;
		
		/// <summary>Represents the token id <c>StartTagAttributeValueStartDelimiter</c>, which has a numerical value of <c>12013</c>.</summary>
		public const int StartTagAttributeValueStartDelimiter = 12013;
		
		/// <summary>Represents the token id <c>StartTagAttributeValueEndDelimiter</c>, which has a numerical value of <c>12014</c>.</summary>
		public const int StartTagAttributeValueEndDelimiter = 12014;
		
		/// <summary>Represents the token id <c>EndTagText</c>, which has a numerical value of <c>12015</c>.</summary>
		public const int EndTagText = 12015;
		
		/// <summary>Represents the token id <c>EndTagStartDelimiter</c>, which has a numerical value of <c>12016</c>.</summary>
		public const int EndTagStartDelimiter = 12016;
		
		/// <summary>Represents the token id <c>EndTagEndDelimiter</c>, which has a numerical value of <c>12017</c>.</summary>
		public const int EndTagEndDelimiter = 12017;
		
		/// <summary>Represents the token id <c>CommentText</c>, which has a numerical value of <c>12018</c>.</summary>
		public const int CommentText = 12018;
		
		/// <summary>Represents the token id <c>CommentStartDelimiter</c>, which has a numerical value of <c>12019</c>.</summary>
		public const int CommentStartDelimiter = 12019;
		
		/// <summary>Represents the token id <c>CommentEndDelimiter</c>, which has a numerical value of <c>12020</c>.</summary>
		public const int CommentEndDelimiter = 12020;
		
		/// <summary>Represents the token id <c>ProcessingInstructionText</c>, which has a numerical value of <c>12021</c>.</summary>
		public const int ProcessingInstructionText = 12021;
		
		/// <summary>Represents the token id <c>ProcessingInstructionStartDelimiter</c>, which has a numerical value of <c>12022</c>.</summary>
		public const int ProcessingInstructionStartDelimiter = 12022;
		
		/// <summary>Represents the token id <c>ProcessingInstructionEndDelimiter</c>, which has a numerical value of <c>12023</c>.</summary>
		public const int ProcessingInstructionEndDelimiter = 12023;
		
		/// <summary>Represents the token id <c>DeclarationText</c>, which has a numerical value of <c>12024</c>.</summary>
		public const int DeclarationText = 12024;
		
		/// <summary>Represents the token id <c>DeclarationStartDelimiter</c>, which has a numerical value of <c>12025</c>.</summary>
		public const int DeclarationStartDelimiter = 12025;
		
		/// <summary>Represents the token id <c>DeclarationEndDelimiter</c>, which has a numerical value of <c>12026</c>.</summary>
		public const int DeclarationEndDelimiter = 12026;
		
		/// <summary>Represents the token id <c>CDataSectionText</c>, which has a numerical value of <c>12027</c>.</summary>
		public const int CDataSectionText = 12027;
		
		/// <summary>Represents the token id <c>CDataSectionStartDelimiter</c>, which has a numerical value of <c>12028</c>.</summary>
		public const int CDataSectionStartDelimiter = 12028;
		
		/// <summary>Represents the token id <c>CDataSectionEndDelimiter</c>, which has a numerical value of <c>12029</c>.</summary>
		public const int CDataSectionEndDelimiter = 12029;
		
		/// <summary>Represents the token id <c>DocTypeDeclarationStartDelimiter</c>, which has a numerical value of <c>12030</c>.</summary>
		public const int DocTypeDeclarationStartDelimiter = 12030;
		
		/// <summary>Represents the token id <c>DocTypeDeclarationEndDelimiter</c>, which has a numerical value of <c>12031</c>.</summary>
		public const int DocTypeDeclarationEndDelimiter = 12031;
		
		/// <summary>Represents the token id <c>DocTypeDeclarationInternalSubsetText</c>, which has a numerical value of <c>12032</c>.</summary>
		public const int DocTypeDeclarationInternalSubsetText = 12032;
		
		/// <summary>Represents the token id <c>DocTypeDeclarationInternalSubsetStartDelimiter</c>, which has a numerical value of <c>12033</c>.</summary>
		public const int DocTypeDeclarationInternalSubsetStartDelimiter = 12033;
		
		/// <summary>Represents the token id <c>DocTypeDeclarationInternalSubsetEndDelimiter</c>, which has a numerical value of <c>12034</c>.</summary>
		public const int DocTypeDeclarationInternalSubsetEndDelimiter = 12034;
		#endregion
		
		#region Properties
		
		/// <summary>Gets the minimum ID value in the provider.</summary>
		public override int MinId
		{
			get
			{
				return XmlTokenId.Default;
			}
		}
		
		/// <summary>Gets the maximum ID value in the provider.</summary>
		public override int MaxId
		{
			get
			{
				return XmlTokenId.DocTypeDeclarationInternalSubsetEndDelimiter;
			}
		}
		#endregion
		
		#region Methods
		
		/// <summary>Gets whether the specified id is contained in the enumeration of known IDs.</summary>
		/// <param name="id">The id.</param>
		/// <returns><c>true</c> if <paramref name="id"/> is contained in the enumeration of known IDs; otherwise, <c>false</c>.</returns>
		public override bool ContainsId(int id)
		{
			if (id < this.MinId) return false;
			return (id <= this.MaxId);
		}
		
		private static System.Reflection.FieldInfo[] ___GetFieldInfoArray() => typeof(XmlTokenId).GetFields(BindingFlags.Public | BindingFlags.Static);
		
		/// <summary>Gets the description for the specified token.</summary>
		/// <param name="id">The token id.</param>
		/// <returns>The description text; otherwise, <c>null</c> if not found.</returns>
		/// <remarks>Tokens use the <see cref="System.ComponentModel.DescriptionAttribute"/> to tag the field with information about what the token represents.</remarks>
		public override string GetDescription(int id)
		{
			System.Reflection.FieldInfo[] fields = null;
			fields = ___GetFieldInfoArray();
			for (int index = 0; index < fields.Length; index++)
			{
				var fieldInfo = fields[index];
				if (id.Equals(fieldInfo.GetValue(null)))
				{
					var descriptionAttribute = (System.ComponentModel.DescriptionAttribute)fieldInfo.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).FirstOrDefault();
					return (descriptionAttribute != null ? descriptionAttribute.Description : fieldInfo.Name);
				}
			}
			
			return null;
		}
		
		/// <summary>Gets the unique identifier associated with the specified token.</summary>
		/// <param name="id">The token id.</param>
		/// <returns>The unique token identifier if found; otherwise, <c>null</c>.</returns>
		/// <remarks>The <see cref="System.Reflection.FieldInfo.Name"/> from reflection is returned.
		/// If no field has the specified id, <c>null</c> is returned.</remarks>
		public override string GetKey(int id)
		{
			System.Reflection.FieldInfo[] fields;
			fields = ___GetFieldInfoArray();
			for (int index = 0; index < fields.Length; index++)
			{
				var fieldInfo = fields[index];
				if (id.Equals(fieldInfo.GetValue(null)))
				{
					return fieldInfo.Name;
				}
			}

			return null;
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlAttributeClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlAttributeClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlAttributeClassificationType(int id)
		{
			return (id == XmlTokenId.StartTagAttributeName);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlAttributeValueClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlAttributeValueClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlAttributeValueClassificationType(int id)
		{
			return (id == XmlTokenId.StartTagAttributeValueText);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlCDataSectionClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlCDataSectionClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlCDataSectionClassificationType(int id)
		{
			return (id == XmlTokenId.CDataSectionText);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlCommentClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlCommentClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlCommentClassificationType(int id)
		{
			return (id == XmlTokenId.CommentText);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlDeclarationClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlDeclarationClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlDeclarationClassificationType(int id)
		{
			return (id == XmlTokenId.DeclarationText);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlDelimiterClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlDelimiterClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlDelimiterClassificationType(int id)
		{
			if ((id >= XmlTokenId.InvalidEndTagStartDelimiter) && (id <= XmlTokenId.InvalidStartTagStartDelimiter))
				return true;
			if ((id >= XmlTokenId.StartTagStartDelimiter) && (id <= XmlTokenId.StartTagEndDelimiter))
				return true;
			if (id == XmlTokenId.StartTagNextTagStartDelimiter)
				return true;
			if ((id >= XmlTokenId.EndTagStartDelimiter) && (id <= XmlTokenId.EndTagEndDelimiter))
				return true;
			if ((id >= XmlTokenId.ProcessingInstructionStartDelimiter) && (id <= XmlTokenId.ProcessingInstructionEndDelimiter))
				return true;
			if ((id >= XmlTokenId.DeclarationStartDelimiter) && (id <= XmlTokenId.DeclarationEndDelimiter))
				return true;
			if ((id >= XmlTokenId.CDataSectionStartDelimiter) && (id <= XmlTokenId.DocTypeDeclarationEndDelimiter))
				return true;
			
			return (id >= XmlTokenId.DocTypeDeclarationInternalSubsetStartDelimiter) && (id <= XmlTokenId.DocTypeDeclarationInternalSubsetEndDelimiter);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlEntityClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlEntityClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlEntityClassificationType(int id)
		{
			return (id == XmlTokenId.Entity);
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlNameClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlNameClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlNameClassificationType(int id)
		{
			if ((id != XmlTokenId.StartTagName) && (id != XmlTokenId.EndTagText))
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>Gets whether the specified token is a <b>XmlProcessingInstructionClassificationType</b> token.</summary>
		/// <param name="id">The token id to check.</param>
		/// <returns><c>true</c> if the specified token is a <b>XmlProcessingInstructionClassificationType</b> token; otherwise, <c>false</c>.</returns>
		public static bool IsXmlProcessingInstructionClassificationType(int id)
		{
			return (id == XmlTokenId.ProcessingInstructionText);
		}
		#endregion
		
	}
}
