using System;

namespace AlfaCore
{
    /// <summary>
    /// Node of a doubly linked list of text pieces used to highlight found words. The list starts
    /// as one plain node holding the whole text; FindWord splits plain nodes around every
    /// occurrence of a word and marks the pieces holding the word.
    /// </summary>
    public class TxtSrchNode
    {
        private string text;
        private bool isWord;
        private TxtSrchNode prev;
        private TxtSrchNode next;

        public TxtSrchNode(string aText)
        {
            text = aText ?? "";
        }

        private TxtSrchNode(string aText, bool bIsWord)
        {
            text = aText;
            isWord = bIsWord;
        }

        /// <summary>
        /// Text of this piece.
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// True when the piece is a found word.
        /// </summary>
        public bool IsWord
        {
            get { return isWord; }
        }

        public TxtSrchNode Next
        {
            get { return next; }
        }

        public TxtSrchNode Prev
        {
            get { return prev; }
        }

        /// <summary>
        /// Head of the list the node belongs to.
        /// </summary>
        public static TxtSrchNode GetFirstNode(TxtSrchNode aNode)
        {
            if (aNode == null) return null;
            while (aNode.prev != null)
            {
                aNode = aNode.prev;
            }
            return aNode;
        }

        /// <summary>
        /// Marks every occurrence of aWord (case-insensitive) in the plain nodes of the list, as
        /// long as fewer than aMaxCount words are marked in the whole list. bFound is set when at
        /// least one occurrence was marked. Returns the number of marked words in the list.
        /// </summary>
        public static int FindWord(TxtSrchNode aNode, string aWord, int aMaxCount, ref bool bFound)
        {
            bFound = false;
            TxtSrchNode node = GetFirstNode(aNode);
            int count = 0;
            for (TxtSrchNode n = node; n != null; n = n.next)
            {
                if (n.isWord) count++;
            }
            if (String.IsNullOrEmpty(aWord)) return count;

            while (node != null && count < aMaxCount)
            {
                if (node.isWord)
                {
                    node = node.next;
                    continue;
                }

                int pos = node.text.IndexOf(aWord, StringComparison.OrdinalIgnoreCase);
                if (pos == -1)
                {
                    node = node.next;
                    continue;
                }

                // Splits "before|word|after": this node keeps "before" (or becomes the word when
                // nothing precedes it), and the scan goes on with the "after" part.
                string before = node.text.Substring(0, pos);
                string word = node.text.Substring(pos, aWord.Length);
                string after = node.text.Substring(pos + aWord.Length);

                TxtSrchNode wordNode;
                if (before.Length == 0)
                {
                    node.text = word;
                    node.isWord = true;
                    wordNode = node;
                }
                else
                {
                    node.text = before;
                    wordNode = new TxtSrchNode(word, true);
                    wordNode.InsertAfter(node);
                }
                count++;
                bFound = true;

                if (after.Length == 0)
                {
                    node = wordNode.next;
                }
                else
                {
                    TxtSrchNode afterNode = new TxtSrchNode(after, false);
                    afterNode.InsertAfter(wordNode);
                    node = afterNode;
                }
            }
            return count;
        }

        private void InsertAfter(TxtSrchNode aNode)
        {
            prev = aNode;
            next = aNode.next;
            if (aNode.next != null) aNode.next.prev = this;
            aNode.next = this;
        }
    }
}
