using System;

namespace R3.Avalanche.Types
{
    // This event intentionally has two possible signatures, to allow both display of status and suggestion that the same or loosely related text(s) be spoken.
    public class StatusDisplayRequestArgs : EventArgs
    {
        string statusText;
        string speechText;



	    /// <summary>
	    /// Leaves speechText null, so IsSpeechSuggested is false and nothing is to be spoken.
	    /// </summary>
	    public StatusDisplayRequestArgs(string statusText)
        {
            this.statusText = statusText;
        }




	    public StatusDisplayRequestArgs(string statusText, string speechText)
        {
            this.statusText = statusText;
            this.speechText = speechText;
        }






	    public string StatusText
        {
            get { return statusText; }
        }





	    public string SpeechText
        {
            get { return speechText; }
        }






	    /// <summary>
	    /// True for any non-null speech text, including an empty string.
	    /// </summary>
	    public bool IsSpeechSuggested
        {
            get { return speechText != null; }
        }
    }
}
