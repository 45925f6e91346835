/*
 * Holds the caption, two texts and a link of a warning tied to a use case, along with static
 * helpers that query the table storing these warnings through an AlfaModelSource.
 * UseCaseDefinedInDb and GetAllDefinedUseCases find which UseCaseType values have a row.
 * GetUndefinedUseCases compares that list with every enum value. CreateDatasetForView returns the
 * rows with translated column captions, and ReadFromDb builds an instance from the first row
 * matching a use case. DbNames supplies the table and column names all these queries share.
 */
using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    public class ThirdPartyServiceDataSecurityInfo
    {
        /// <summary>
        /// ClassName is the table given to AlfaSql and put after FROM; the ShowAcceptButton column
        /// name is not queried by any method here.
        /// </summary>
        public static class DbNames
        {
            public const string ClassName = "ALFA_THIRDPARTYSECURITY_WRN";
            public const string UseCase = "UseCase";
            public const string ShowAcceptButton = "ShowAcceptButton";
            public const string Caption = "Caption";
            public const string Text1 = "Text1";
            public const string Text2 = "Text2";
            public const string LinkText = "LinkText";
            public const string LinkUrl = "LinkUrl";
        }

        /// <summary>
        /// Members are stored in the UseCase column by name through ToString, so renaming a member
        /// stops existing rows from matching it.
        /// </summary>
        public enum UseCaseType : int
        {
            AlfaBot,
        };

        private UseCaseType useCase;
        public UseCaseType UseCase
        {
            get { return useCase; }
            set { useCase = value; }
        }

        /// <summary>
        /// No method here reads ShowWarning or ShowAcceptButton from the table, so they are false
        /// unless a caller sets them.
        /// </summary>
        private bool bShowWarning;
        public bool ShowWarning
        {
            get { return bShowWarning; }
            set { bShowWarning = value; }
        }

        private bool bShowAcceptButton;
        public bool ShowAcceptButton
        {
            get { return bShowAcceptButton; }
            set { bShowAcceptButton = value; }
        }

        private string captionText = "";
        public string CaptionText
        {
            get { return captionText; }
            set { captionText = value; }
        }

        private string text1 = "";
        public string Text1
        {
            get { return text1; }
            set { text1 = value; }
        }

        private string text2 = "";
        public string Text2
        {
            get { return text2; }
            set { text2 = value; }
        }

        private string linkText = "";
        public string LinkText
        {
            get { return linkText; }
            set { linkText = value; }
        }

        private string linkUrl = "";
        public string LinkUrl
        {
            get { return linkUrl; }
            set { linkUrl = value; }
        }

        /// <summary>
        /// For AlfaBot the query reads SELECT REFSTR FROM ALFA_THIRDPARTYSECURITY_WRN WHERE
        /// UseCase='AlfaBot'; a null dataset gives false, since a lifted null &gt; 0 comparison is
        /// false.
        /// </summary>
        public static bool UseCaseDefinedInDb(AlfaModelSource ms, UseCaseType aUseCase)
        {
            string s = string.Format("SELECT REFSTR FROM {0} WHERE {1}='{2}'", DbNames.ClassName, DbNames.UseCase, aUseCase.ToString());
            AlfaDataSet oRes = ms.GetDataSetSql(s);
            return oRes?.Count > 0;
        }

        /// <summary>
        /// If the table has an AlfaBot row the result is empty; if not, it holds AlfaBot alone.
        /// </summary>
        public static List<UseCaseType> GetUndefinedUseCases(AlfaModelSource ms)
        {
            List<UseCaseType> undefinedUseCases = new List<UseCaseType>();

            List<UseCaseType> definedUseCases = GetAllDefinedUseCases(ms);
            foreach (UseCaseType aUseCase in Enum.GetValues(typeof(UseCaseType)))
            {
                if (definedUseCases.IndexOf(aUseCase) < 0)
                    undefinedUseCases.Add(aUseCase);
            }
            return undefinedUseCases;
        }

        /// <summary>
        /// Rows whose UseCase value is undefined, not a string, or not a member name are skipped.
        /// Parsing ignores case, so "alfabot" counts, and a numeric string such as "0" also parses.
        /// Duplicate rows add duplicate entries.
        /// </summary>
        public static List<UseCaseType> GetAllDefinedUseCases(AlfaModelSource ms)
        {
            List<UseCaseType> definedUseCases = new List<UseCaseType>();

            AlfaSql oSql = new AlfaSql(DbNames.ClassName, DbNames.UseCase);
            AlfaDataSet res = ms.GetDataSet(oSql);
            for (int irow=0; irow<res.Count; irow++)
            {
                AlfaValue aVal = res.GetValue(irow, DbNames.UseCase);
                if(aVal?.Defined() == true && aVal is AlfaStrValue strUseCase && Enum.TryParse(strUseCase.Datum, true, out UseCaseType aUseCase))
                {
                    definedUseCases.Add(aUseCase);
                }
            }
            return definedUseCases;
        }

        public static AlfaDataSet CreateDatasetForView(AlfaModelSource ms)
        {
            AlfaDataSet result = null;
            AlfaSql oSql = new AlfaSql(DbNames.ClassName, DbNames.UseCase + "," + DbNames.Caption + "," + 
                DbNames.Text1 + "," + DbNames.LinkText + "," + DbNames.LinkUrl + "," + DbNames.Text2);
            result = ms.GetDataSet(oSql);
            // The switch below renames only those columns whose default ShowName equals a DbNames
            // column name; any other column keeps its default caption.
            result.CreateDefaultInfoNoTranslation();
            for (int i = 0; i < result.Info.Columns.Count; i++)
            {
                AlfaDataSetColInfo aInfo = result.Info.Columns[i];
                switch (aInfo.ShowName)
                {
                    case DbNames.UseCase:
                        aInfo.ShowName = Tr.Translate("Use Case");
                        break;
                    case DbNames.Caption:
                        aInfo.ShowName = Tr.Translate("Caption");
                        break;
                    case DbNames.Text1:
                        aInfo.ShowName = Tr.Translate("Text 1");
                        break;
                    case DbNames.Text2:
                        aInfo.ShowName = Tr.Translate("Text 2");
                        break;
                    case DbNames.LinkText:
                        aInfo.ShowName = Tr.Translate("Link Text");
                        break;
                    case DbNames.LinkUrl:
                        aInfo.ShowName = Tr.Translate("Link URL");
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when no row matches. When several rows match, only row 0 is used, and an
        /// undefined column leaves that property as an empty string.
        /// </summary>
        public static ThirdPartyServiceDataSecurityInfo ReadFromDb(AlfaModelSource ms, UseCaseType aUseCase)
        {
            ThirdPartyServiceDataSecurityInfo result = null;
            AlfaSql oSql = new AlfaSql(DbNames.ClassName, DbNames.UseCase + "," + DbNames.Caption + "," +
                DbNames.Text1 + "," + DbNames.LinkText + "," + DbNames.LinkUrl + "," + DbNames.Text2);
            // Builds a filter such as UseCase='AlfaBot' from the enum member name.
            oSql.Where = DbNames.UseCase +"='" + aUseCase.ToString() + "'";
            AlfaDataSet res = ms.GetDataSet(oSql);
            if (res?.Count > 0)
            {
                result = new ThirdPartyServiceDataSecurityInfo();
                result.UseCase = aUseCase;

                AlfaValue aRes = res.GetValue(0, DbNames.Caption);
                if (aRes?.Defined() == true)
                    result.CaptionText = aRes.ToString();

                aRes = res.GetValue(0, DbNames.Text1);
                if (aRes?.Defined() == true)
                    result.Text1 = aRes.ToString();

                aRes = res.GetValue(0, DbNames.LinkText);
                if (aRes?.Defined() == true)
                    result.LinkText = aRes.ToString();

                aRes = res.GetValue(0, DbNames.LinkUrl);
                if (aRes?.Defined() == true)
                    result.LinkUrl = aRes.ToString();

                aRes = res.GetValue(0, DbNames.Text2);
                if (aRes?.Defined() == true)
                    result.Text2 = aRes.ToString();
            }
            return result;
        }
    }
}
