/*
 * Kind of issue report: error or feedback suggestion.
 */
namespace R3.Avalanche.Utils
{
    public enum IssueReportType
    {
        ErrorReport,

        FeedbackSuggestion,
    }
}
