/*
 * Static helpers: a RichTextBox emptiness test and two local-time stamps, one with ten-thousandths
 * of a second and one using hyphens instead of colons for file names.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;

namespace privoto
{
    class Common
    {
        public static bool IsRichTextBoxEmpty(RichTextBox rtb)
        {
            if (rtb.Document.Blocks.Count == 0) return true;
            // The box counts as empty when stepping inward from both ends lands on the same
            // position.
            TextPointer start = rtb.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
            TextPointer end = rtb.Document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
            return start.CompareTo(end) == 0;
        }

        public static string getTimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
        }

        public static string getTimeStampForFilename()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");
        }
    }
}
