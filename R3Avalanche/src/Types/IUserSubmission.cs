using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A custom timeline item added by a client has this interface. This is the generic type; see
    /// <see cref="AbstractUserSubmissionFactory"/> for more info.
    /// </summary>
    public interface IUserSubmission : ICloneable
    {
        #region Properties from UserSubmission

        /// <summary>
        /// Clone comes from ICloneable and returns object, so cast the result back.
        /// </summary>
        Guid UniqueId { get; set; }

        string Username { get; set; }

        string Category { get; set; }

        /// <summary>
        /// TimeSpan cannot be null and zero is a valid start, so HasStartTime says whether a start
        /// time is present.
        /// </summary>
        TimeSpan StartTime { get; set; }

        bool HasStartTime { get; }

        TimeSpan Duration { get; set; }

        string Synopsis { get; }

        string DetailsText { get; }

        string LongCaption { get; }

        string IconNickname { get; }

        TrackRowId RowPlacement { get; }

        Guid GroupGuid { get; set; }

        /// <summary>
        /// SubmissionTime is a DateTime, while StartTime and Duration are TimeSpans.
        /// </summary>
        DateTime SubmissionTime { get; set; }

        #endregion
    }

    /// <summary>
    /// A custom timeline item added by a client has this interface. This is the interface for the variant with attachment.
    /// </summary>
    public interface IUserSubmissionWithAttachment : IUserSubmission, ICloneable
    {
        #region Instance Properties

        string ContentId { get; set; }

        #endregion
    }
}
