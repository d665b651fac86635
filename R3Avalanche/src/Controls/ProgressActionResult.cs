namespace R3.Avalanche.Controls
{
	/// <summary>
	/// The outcome of a progress action: its kind, and the title and message the progress display
	/// reports it with.
	/// </summary>
	public class ProgressActionResult
	{
		public ProgressActionResult(ProgressActionResultType resultType, string title, string message)
		{
			ResultType = resultType;
			Title = title;
			Message = message;
		}

		public ProgressActionResultType ResultType { get; private set; }

		public string Title { get; private set; }

		public string Message { get; private set; }

		/// <summary>
		/// True for Success and SilentSuccess.
		/// </summary>
		public bool IsSuccess
		{
			get { return ResultType == ProgressActionResultType.Success || ResultType == ProgressActionResultType.SilentSuccess; }
		}

		/// <summary>
		/// True for Failure and SilentFailure.
		/// </summary>
		public bool IsFailure
		{
			get { return ResultType == ProgressActionResultType.Failure || ResultType == ProgressActionResultType.SilentFailure; }
		}

		/// <summary>
		/// Silent results close the display without showing the title and message.
		/// </summary>
		public bool IsSilent
		{
			get { return ResultType == ProgressActionResultType.SilentSuccess || ResultType == ProgressActionResultType.SilentFailure; }
		}
	}
}
