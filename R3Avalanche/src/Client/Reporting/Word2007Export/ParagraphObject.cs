using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;
using System;

namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    /// <summary>
    /// Represents only a abstract styling, for creating a unique yet commonly used styles
    /// </summary>
    [Serializable]
    public class ParagraphStyle
    {
        public const int DefaultIndentation = 0;

        /// <summary>
        /// Left indentation in cm
        /// </summary>
        public double? LeftIndentationInCm;

        public HorizontalAlignment HorizontalAlignment;

        public double? SpaceBeforeParagraph;

        public double? SpaceAfterParagraph;

        /// <summary>
        /// Safe to ignore if not known, set the styleId to null to let the InternalParagraphized use the default Table # style in the document
        /// </summary>
        public string StyleId;

        /// <summary>
        /// Left alignment unless given. The nullable spacing and indentation fields stay null,
        /// meaning not set.
        /// </summary>
        public ParagraphStyle() : this(HorizontalAlignment.Left)
        {
        }

        public ParagraphStyle(HorizontalAlignment horizontalAlignment) : base()
        {
            this.HorizontalAlignment = horizontalAlignment;
        }
    }

    /// <summary>
    /// Represents a paragraph within the document.
    /// 
    /// A paragraph happens to be supported by horizontal line message in Word 2007 meaning each paragraph will occupy a single horizontal space
    /// in the document.
    /// 
    /// Paragraphs are made up by RunObjects.
    /// </summary>
    public partial class ParagraphObject
    {
        /// <summary>
        /// Shared instance: adding runs to it changes every paragraph that uses it.
        /// </summary>
        public static readonly ParagraphObject EmptyParagraphObject = CreateSimpleText("");

        public List<IRunObject> Runs = new List<IRunObject>();

        public ParagraphObject(params IRunObject[] runs) : base()
        {
            if (runs != null)
            {
                Runs.AddRange(runs);
            }
        }

        public static ParagraphObject CreateSimpleText(string text)
        {
            return CreateSimpleText(text ?? "", TextRunObjectStyle.None);
        }

        public static ParagraphObject CreateSimpleText(string text, TextRunObjectStyle style)
        {
            // The initializer adds to the list created by the field initializer rather than
            // replacing it.
            return new ParagraphObject()
            {
                Runs = { new TextRunObject(text, style) }
            };
        }

        public static ParagraphObject[] CreateSimpleTextLines(string text, TextRunObjectStyle style)
        {
            var ret = new List<ParagraphObject>();

            // Omits null; splits multiple lines
            if (!string.IsNullOrWhiteSpace(text))
            {
                // CRLF is collapsed first so it counts as one break, and a lone CR or LF also
                // splits. Example: "a\r\n b\n\nc" gives "a", "b", "", "c", so blank lines inside
                // stay as empty paragraphs.
                foreach (var paraLine in text.Replace("\r\n", "\n").Split(new char[] { '\r', '\n' }))
                {
                    var txt = paraLine.Trim();
                    var pg = new ParagraphObject();
                    pg.Runs.Add(new TextRunObject(txt, style));
                    ret.Add(pg);
                }
            }

            // Null or whitespace-only text gives an empty array.
            return ret.ToArray();
        }

        /// <summary>
        /// Represents a special field type
        /// </summary>
        public class FieldRunObject : IRunObject
        {
            public FieldRunObject(FieldRunType fieldType)
                : base()
            {
                this.FieldType = fieldType;
            }

            /// <summary>
            /// Defines all the available field types
            /// </summary>
            public enum FieldRunType
            {
                PageNumber
            }

            public FieldRunType FieldType;
        }

        public class TextRunObject : IRunObject
        {
            public TextRunObjectStyle Style;

            public float? FontSize;

            public TextRunObject(string text, TextRunObjectStyle style)
                : this(text, style, null)
            {
            }

            public string Text = "";

            public TextRunObject(string text, TextRunObjectStyle style, float? fontSize)
                : base()
            {
                // Text is never null after construction. A null FontSize means no size is given
                // here.
                this.Text = text ?? "";
                this.Style = style;
                this.FontSize = fontSize;
            }
        }

        [Flags]
        public enum TextRunObjectStyle
        {
            None = 0x00,

            Bold = 0x01,

            Italic = 0x02,

            Underline = 0x04,
        }
    }
}
