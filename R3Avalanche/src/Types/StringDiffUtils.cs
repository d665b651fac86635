/*
 * Encodes the change from one string to another as a compact byte diff and replays that diff on
 * the old string. At most one delete and one insert are found, around the longest common prefix
 * and suffix. The whole new text is sent instead when both strings are non-empty and differ at
 * both their first and last characters. The binary layout is a count byte followed, for each
 * operation, by a type byte and that operation's fields. ApplyDiff reads the same layout and
 * applies the operations in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class StringDiffUtils
    {
        private const byte INSERTED = 1;
        private const byte DELETED = 2;
        private const byte REPLACED = 3;

        /// <summary>
        /// Layout per operation: insert writes its index and text, delete writes its index and
        /// length, and replace writes only the new text.
        /// </summary>
        public static byte[] GenerateDiff(string fromText, string toText)
        {
            List<byte> diffBinary = new List<byte>();

            List<IStringDiffOperation> operations = calculateDiffOperationsBetweenStrings(fromText, toText);

            // The count fits in a byte because the calculation returns at most two operations.
            SerializeUtilsRawElement.SerializeByte(ref diffBinary, (byte)operations.Count());

            foreach (var operation in operations)
            {
                if (operation is StringInsert)
                {
                    StringInsert o = (StringInsert)operation;
                    
                    SerializeUtilsRawElement.SerializeByte(ref diffBinary, INSERTED);
                    SerializeUtilsRawElement.SerializeInt16(ref diffBinary, (short)o.StartIndex);
                    SerializeUtilsRawElement.SerializeString(ref diffBinary, o.InsertedText);
                }
                else if (operation is StringDelete)
                {
                    StringDelete o = operation as StringDelete;

                    SerializeUtilsRawElement.SerializeByte(ref diffBinary, DELETED);
                    SerializeUtilsRawElement.SerializeInt16(ref diffBinary, (short)o.StartIndex);
                    SerializeUtilsRawElement.SerializeInt16(ref diffBinary, (short)o.Count);
                }
                else if (operation is StringReplace)
                {
                    StringReplace o = operation as StringReplace;

                    SerializeUtilsRawElement.SerializeByte(ref diffBinary, REPLACED);
                    SerializeUtilsRawElement.SerializeString(ref diffBinary, o.NewText);
                }
            }

            return diffBinary.ToArray();
        }

        /// <summary>
        /// Operations run in the order they were written, so the delete runs before the insert, and
        /// the insert index is a position in the new text. Example: "abcd" with delete(2,1) then
        /// insert(2,"X") becomes "abd" and then "abXd".
        /// </summary>
        public static string ApplyDiff(string fromText, byte[] diffBinary)
        {
            List<IStringDiffOperation> operations = new List<IStringDiffOperation>();

            int currentIndex = 0;
            byte amount = SerializeUtilsRawElement.DeserializeByte(diffBinary, ref currentIndex);

            // An unknown type byte is passed over without reading any fields.
            for (int i = 0; i < amount; i++)
            {
                byte operationByte = SerializeUtilsRawElement.DeserializeByte(diffBinary, ref currentIndex);
                if (operationByte == INSERTED)
                {
                    operations.Add(new StringInsert(SerializeUtilsRawElement.DeserializeInt16(diffBinary, ref currentIndex), 
                        SerializeUtilsRawElement.DeserializeString(diffBinary, ref currentIndex)));
                }
                else if (operationByte == DELETED)
                {
                    operations.Add(new StringDelete(SerializeUtilsRawElement.DeserializeInt16(diffBinary, ref currentIndex), 
                        SerializeUtilsRawElement.DeserializeInt16(diffBinary, ref currentIndex)));
                }
                else if (operationByte == REPLACED)
                {
                    operations.Add(new StringReplace(SerializeUtilsRawElement.DeserializeString(diffBinary, ref currentIndex)));
                }
            }

            return operations.Aggregate(fromText, (current, operation) => operation.ApplyDiffTo(current));
        }

        /// <summary>
        /// Returns 0 when either string is null or empty; "abc" and "abd" give 2.
        /// </summary>
        internal static int calculateCommonPrefixLength(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1) || string.IsNullOrEmpty(text2))
                return 0;

            int minLength = Math.Min(text1.Length, text2.Length);
            for (int i = 0; i < minLength; i++)
            {
                if (text1[i] != text2[i])
                {
                    return i;
                }
            }
            return minLength;
        }

        /// <summary>
        /// Counts matching characters from the end; "xbc" and "abc" give 2.
        /// </summary>
        internal static int calculateCommonSuffixLength(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1) || string.IsNullOrEmpty(text2))
                return 0;

            int minLength = Math.Min(text1.Length, text2.Length);
            for (int i = 0; i < minLength; i++)
            {
                if (text1[text1.Length - 1 - i] != text2[text2.Length - 1 - i])
                {
                    return i;
                }
            }
            return minLength;
        }

        
        /// <summary>
        /// Equal strings, null with null included, produce an empty list.
        /// </summary>
        internal static List<IStringDiffOperation> calculateDiffOperationsBetweenStrings(string fromText, string toText)
        {
            if (Equals(fromText, toText))
                return new List<IStringDiffOperation>();

            // If both ends differ, trimming cannot find common text, so a single whole-text
            // replacement is used.
            if (fromText.Any() && toText.Any() && fromText.First() != toText.First() && fromText.Last() != toText.Last())
                return new List<IStringDiffOperation> {new StringReplace(toText)};

            int commonPrefixLength = calculateCommonPrefixLength(fromText, toText);

            string fromShorterText = fromText.Substring(commonPrefixLength);
            string toShorterText = toText.Substring(commonPrefixLength);

            // The suffix is measured on what remains after the prefix, so the two never overlap.
            // Example: "aa" to "aaa" has a prefix of 2 and remainders "" and "a", which leaves
            // suffix 0 and inserted text "a".
            int commonSuffixLength = calculateCommonSuffixLength(fromShorterText, toShorterText);

            string deletedText = fromShorterText.Substring(0, fromShorterText.Length - commonSuffixLength);
            string insertedText = toShorterText.Substring(0, toShorterText.Length - commonSuffixLength);

            List<IStringDiffOperation> retVal = new List<IStringDiffOperation>();

            if (deletedText.Length > 0)
            {
                // The delete position is the first place the removed text occurs in the old string
                // but not at the same index in the new string.
                List<int> indexesOnOldText = fromText.IndexesOf(deletedText);
                List<int> indexesOnNewText = toText.IndexesOf(deletedText);
                int indexInOldText = indexesOnOldText.Except(indexesOnNewText).First();
                retVal.Add(new StringDelete(indexInOldText, deletedText.Length));
            }

            if (insertedText.Length > 0)
            {
                List<int> indexesOnOldText = fromText.IndexesOf(insertedText);
                List<int> indexesOnNewText = toText.IndexesOf(insertedText);
                // In the same way, the insert position is the first occurrence in the new string
                // that does not occur at that index in the old one. For "aa" to "aaa" that is
                // {0,1,2} minus {0,1}, which gives 2.
                int indexInNewText = indexesOnNewText.Except(indexesOnOldText).First();
                retVal.Add(new StringInsert(indexInNewText, insertedText));
            }

            return retVal;
        }

        /// <summary>
        /// Finds overlapping ordinal matches by moving one character past each hit, e.g. "aaa" and
        /// "aa" give [0,1]. An empty substring would match at every index, but the callers above
        /// pass only non-empty text.
        /// </summary>
        public static List<int> IndexesOf(this string text, string substring)
        {
            List<int> retVal = new List<int>();
            int index = 0;
            while (index < text.Length)
            {
                int i = text.IndexOf(substring, index, StringComparison.Ordinal);
                if (i == -1)
                {
                    break;
                }

                retVal.Add(i);
                index = i + 1;
            }
            return retVal;
        }

        #region StringInsert, StringDelete, StringReplace classes

        internal interface IStringDiffOperation
        {
            string ApplyDiffTo(string text);
        }

        /// <summary>
        /// Inserts at StartIndex of the text it is given; ApplyDiff applies it after any delete.
        /// </summary>
        internal struct StringInsert : IStringDiffOperation
        {
            public int StartIndex { get; set; }
            public string InsertedText { get; set; }

            public StringInsert(int startIndex, string insertedText) : this()
            {
                StartIndex = startIndex;
                InsertedText = insertedText;
            }

            public string ApplyDiffTo(string text)
            {
                return text.Insert(StartIndex, InsertedText);
            }
        }

        /// <summary>
        /// Removes Count characters starting at StartIndex.
        /// </summary>
        internal class StringDelete : IStringDiffOperation
        {
            public int StartIndex { get; set; }
            public int Count { get; set; }

            public StringDelete(int startIndex, int count)
            {
                StartIndex = startIndex;
                Count = count;
            }

            public string ApplyDiffTo(string text)
            {
                return text.Remove(StartIndex, Count);
            }
        }

        /// <summary>
        /// Ignores its input and returns NewText.
        /// </summary>
        internal class StringReplace : IStringDiffOperation
        {
            public string NewText { get; set; }

            public StringReplace(string newText)
            {
                NewText = newText;
            }

            public string ApplyDiffTo(string text)
            {
                return NewText;
            }
        }

        #endregion
    }
}
