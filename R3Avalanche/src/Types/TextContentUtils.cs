/*
 * Decides whether text content is shown inline or needs a separate viewer. The type is detected
 * from fixed prefixes. Plain text counts as big when it exceeds BIG_TEXT_LENGTH characters, or
 * when its estimated line count exceeds five, with lines wrapped at 120 characters.
 */
using System;

namespace R3.Avalanche.Types
{
    public class TextContentUtils
    {
        public const int BIG_TEXT_LENGTH = 400;
        public const string CLICK_FOR_TEXT_CONTENT_MESSAGE = "Click here to view content";

        #region text content type detection
        public static TextContentType GetTextContentType(string content)
        {
            // Prefix checks are case-sensitive, so only "<html>" and "<HTML>" mark HTML; anything
            // else, including empty text, is plain.
            if (content.StartsWith("{\\rtf1"))
            {
                return TextContentType.Rtf;
            }
            else if (content.StartsWith("<html>") || content.StartsWith("<HTML>"))
            {
                return TextContentType.Html;
            }
            else
            {
                return TextContentType.Text;
            }
        }

        public static bool IsTextRequiringPopupViewer(object content)
        {
            // Non-string content, including null, never needs the popup.
            if (content is String)
            {
                if (GetTextContentType((string)content) != TextContentType.Text)
                {
                    return true;
                }

                String stringContent = (string)content;
                int lines = CalculateMinimumLines(stringContent);

                return stringContent.Length > BIG_TEXT_LENGTH ||
                       lines > 5;
            }
            return false;
        }

        private static int CalculateMinimumLines(string text)
        {
            // Each pass consumes one line: through the next newline if it falls within the first
            // 120 characters, otherwise 120 characters. Example: 250 characters with no newline go
            // 250, 130, 10, 0, giving 3; "abc\ndef" gives 2; empty text gives 0.
            text = text.Replace("\n\r", "\n");

            int lineCount = 0;
            while (text.Length > 0)
            {
                int newline = text.IndexOf('\n');
                if (newline < 120)
                {
                    if (newline < 0)
                    {
                        text = text.Length > 120 ? text.Substring(120) : "";
                    }
                    else
                    {
                        text = text.Substring(newline + 1);
                    }
                }
                else
                {
                    
                    text = text.Substring(120);
                }
                lineCount++;
            }

            return lineCount;
        }
        #endregion
    }
}
