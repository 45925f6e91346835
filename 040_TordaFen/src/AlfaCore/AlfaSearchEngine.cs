using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

using QuanoLix;
using AlfaLuceneService.SearchEngine;

namespace AlfaCore
{
    /// <summary>
    /// Full-text index of one directory. CreateIndex adds documents (objects of a data set or help
    /// topics) to the index, PerformIndexing commits them, and Search runs a query against it.
    /// Texts are split into words at every character that is neither a letter nor a digit and
    /// indexed in lower case.
    /// </summary>
    public class AlfaSearchEngine
    {
        private const string FIELD_ID = "anID";
        private const string FIELD_IMAGE = "image";
        private const string FIELD_IMAGE_NATIVE = "image_native";
        private const string FIELD_TEXT = "text";
        private const string FIELD_MANDATES = "mandates";

        private static readonly LuceneVersion Version = LuceneVersion.LUCENE_48;

        private readonly AlfaModelSource ms;
        private string indexDir = "";
        private int fuzziness = 0;

        private FSDirectory writerDirectory;
        private IndexWriter writer;

        public AlfaSearchEngine(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// Directory that holds the index.
        /// </summary>
        public string IndexDir
        {
            get { return indexDir; }
            set { indexDir = value ?? ""; }
        }

        /// <summary>
        /// Number of character edits a searched word may differ by from an indexed word (0 is an
        /// exact match). Lucene allows at most 2.
        /// </summary>
        public int Fuzziness
        {
            get { return fuzziness; }
            set { fuzziness = value; }
        }

        /// <summary>
        /// Adds one document per row of the data set: its reference, its first column as image and
        /// all its values as text. bCreate starts a new index, replacing what the directory holds;
        /// otherwise the rows are appended.
        /// </summary>
        public void CreateIndex(AlfaDataSet aDataSet, bool bCreate)
        {
            OpenWriter(bCreate);
            if (aDataSet == null) return;

            for (int i = 0; i < aDataSet.Count; i++)
            {
                AlfaDataSetRow row = aDataSet[i];
                string sRef = row.Reference != null ? row.Reference.ToString() : "";
                writer.AddDocument(CreateDocument(sRef, row.Image(true), row.Image(false), row.GetImage("\n"),
                    row.Mandates != 0 ? row.Mandates.ToString() : ""));
            }
        }

        /// <summary>
        /// Adds one document per help topic: its file name as id, its title as image and its title
        /// and content as text.
        /// </summary>
        public void CreateIndex(AlfaHelpIndexEntryArray anEntries, bool bCreate)
        {
            OpenWriter(bCreate);
            if (anEntries == null) return;

            for (int i = 0; i < anEntries.Count; i++)
            {
                AlfaHelpIndexEntry entry = anEntries[i];
                if (entry == null) continue;
                writer.AddDocument(CreateDocument(entry.FileName, entry.Title, entry.Title,
                    entry.Title + "\n" + entry.Content, ""));
            }
        }

        /// <summary>
        /// Commits the documents added by CreateIndex and closes the index. Without a CreateIndex
        /// call before, it does nothing.
        /// </summary>
        public void PerformIndexing()
        {
            if (writer == null) return;
            try
            {
                writer.Commit();
            }
            finally
            {
                CloseWriter();
            }
        }

        /// <summary>
        /// Finds the documents that contain all words of aQueryText (words with '*' or '?' are
        /// wildcard patterns; with a positive Fuzziness the other words also match similar words),
        /// best score first. aMaxCount limits the hits; a value below 1 returns all of them. Hits
        /// whose mandates share no bit with a positive aMandateMask are left out by the result.
        /// </summary>
        public AlfaSearchResult Search(string aGroupName, int aMandateMask, string aQueryText, int aMaxCount)
        {
            List<AlfaSrcData> hits = new List<AlfaSrcData>();
            AlfaStrArray foundWords = new AlfaStrArray();

            using (FSDirectory dir = FSDirectory.Open(new DirectoryInfo(indexDir)))
            {
                if (DirectoryReader.IndexExists(dir))
                {
                    using (DirectoryReader reader = DirectoryReader.Open(dir))
                    {
                        Query query = CreateQuery(aQueryText);
                        if (query != null && reader.MaxDoc > 0)
                        {
                            IndexSearcher searcher = new IndexSearcher(reader);
                            int n = aMaxCount > 0 ? aMaxCount : reader.MaxDoc;
                            TopDocs topDocs = searcher.Search(query, n);
                            foreach (ScoreDoc sd in topDocs.ScoreDocs)
                            {
                                Document doc = searcher.Doc(sd.Doc);
                                AlfaSrcData data = new AlfaSrcData();
                                data.anID = doc.Get(FIELD_ID) ?? "";
                                data.image = doc.Get(FIELD_IMAGE) ?? "";
                                data.image_native = doc.Get(FIELD_IMAGE_NATIVE) ?? "";
                                data.text = doc.Get(FIELD_TEXT) ?? "";
                                data.mandates = doc.Get(FIELD_MANDATES) ?? "";
                                data.score_percent = (int)(sd.Score * 100 / topDocs.MaxScore);
                                hits.Add(data);
                            }

                            // The rewritten query names the indexed words that wildcard and fuzzy
                            // words stand for; these are the words to highlight.
                            ISet<Term> terms = new HashSet<Term>();
                            searcher.Rewrite(query).ExtractTerms(terms);
                            foreach (Term term in terms)
                            {
                                string sWord = term.Text;
                                if (term.Field == FIELD_TEXT && !foundWords.Contains(sWord))
                                {
                                    foundWords.Add(sWord);
                                }
                            }
                        }
                    }
                }
            }

            AlfaSearchResult res = new AlfaSearchResult(new SearchResult<AlfaSrcData>(hits, 1), aGroupName, aMandateMask);
            res.Query = aQueryText;
            if (ms != null && ms.SearchManager != null)
            {
                res.HighlightCount = ms.SearchManager.HighlightCount;
            }
            foundWords.SortByLength(false);
            res.FoundWords = foundWords;
            return res;
        }

        private Query CreateQuery(string aQueryText)
        {
            if (String.IsNullOrWhiteSpace(aQueryText)) return null;

            BooleanQuery bq = new BooleanQuery();
            string[] parts = aQueryText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string sPart = part.Trim('"', '~').ToLowerInvariant();
                if (sPart.IndexOf('*') != -1 || sPart.IndexOf('?') != -1)
                {
                    // Wildcard patterns keep their own characters; a pattern made of wildcards
                    // only would match everything and is ignored.
                    if (sPart.Trim('*', '?').Length == 0) continue;
                    WildcardQuery wq = new WildcardQuery(new Term(FIELD_TEXT, sPart));
                    wq.MultiTermRewriteMethod = MultiTermQuery.SCORING_BOOLEAN_QUERY_REWRITE;
                    bq.Add(wq, Occur.MUST);
                    continue;
                }

                foreach (string sWord in SplitWords(sPart))
                {
                    Term term = new Term(FIELD_TEXT, sWord);
                    if (fuzziness > 0)
                    {
                        bq.Add(new FuzzyQuery(term, Math.Min(fuzziness, 2)), Occur.MUST);
                    }
                    else
                    {
                        bq.Add(new TermQuery(term), Occur.MUST);
                    }
                }
            }
            return bq.Clauses.Count > 0 ? bq : null;
        }

        private Document CreateDocument(string anID, string anImage, string anImageNative, string aText, string aMandates)
        {
            Document doc = new Document();
            doc.Add(new StringField(FIELD_ID, anID ?? "", Field.Store.YES));
            doc.Add(new TextField(FIELD_IMAGE, anImage ?? "", Field.Store.YES));
            doc.Add(new StoredField(FIELD_IMAGE_NATIVE, anImageNative ?? ""));
            doc.Add(new TextField(FIELD_TEXT, aText ?? "", Field.Store.YES));
            doc.Add(new StoredField(FIELD_MANDATES, aMandates ?? ""));
            return doc;
        }

        private void OpenWriter(bool bCreate)
        {
            if (writer != null)
            {
                if (!bCreate) return;
                // A new index replaces the documents added so far.
                writer.DeleteAll();
                return;
            }
            writerDirectory = FSDirectory.Open(new DirectoryInfo(indexDir));
            IndexWriterConfig config = new IndexWriterConfig(Version, new WordAnalyzer());
            config.OpenMode = bCreate ? OpenMode.CREATE : OpenMode.CREATE_OR_APPEND;
            writer = new IndexWriter(writerDirectory, config);
        }

        private void CloseWriter()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
            if (writerDirectory != null)
            {
                writerDirectory.Dispose();
                writerDirectory = null;
            }
        }

        /// <summary>
        /// Lower-case words of the text: runs of letters and digits.
        /// </summary>
        internal static List<string> SplitWords(string aText)
        {
            List<string> words = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (char c in aText)
            {
                if (Char.IsLetterOrDigit(c))
                {
                    sb.Append(Char.ToLowerInvariant(c));
                }
                else if (sb.Length > 0)
                {
                    words.Add(sb.ToString());
                    sb.Length = 0;
                }
            }
            if (sb.Length > 0) words.Add(sb.ToString());
            return words;
        }

        /// <summary>
        /// Analyzer that splits texts into lower-case words of letters and digits.
        /// </summary>
        private sealed class WordAnalyzer : Analyzer
        {
            protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
            {
                return new TokenStreamComponents(new WordTokenizer(reader));
            }
        }

        private sealed class WordTokenizer : Tokenizer
        {
            private readonly ICharTermAttribute termAtt;
            private readonly IOffsetAttribute offsetAtt;
            private string text = "";
            private int pos = 0;

            public WordTokenizer(TextReader reader) : base(reader)
            {
                termAtt = AddAttribute<ICharTermAttribute>();
                offsetAtt = AddAttribute<IOffsetAttribute>();
            }

            public override bool IncrementToken()
            {
                ClearAttributes();
                while (pos < text.Length && !Char.IsLetterOrDigit(text[pos])) pos++;
                if (pos >= text.Length) return false;

                int start = pos;
                while (pos < text.Length && Char.IsLetterOrDigit(text[pos])) pos++;
                termAtt.SetEmpty().Append(text.Substring(start, pos - start).ToLowerInvariant());
                offsetAtt.SetOffset(CorrectOffset(start), CorrectOffset(pos));
                return true;
            }

            public override void Reset()
            {
                base.Reset();
                text = m_input.ReadToEnd();
                pos = 0;
            }

            public override void End()
            {
                base.End();
                int final = CorrectOffset(text.Length);
                offsetAtt.SetOffset(final, final);
            }
        }
    }
}
