// Stand-in for f_in_box (a Flash player ActiveX wrapper): the provider and the player control that
// FlashUtils uses. No Flash player is hosted, so no movie is ever loaded and a function call fails.
using System;
using System.Windows.Forms;

namespace f_in_box__lib
{
    /// <summary>
    /// The provider of the Flash player code that player controls are created from.
    /// </summary>
    public class AxCode
    {
    }

    /// <summary>
    /// The control that would show a Flash movie.
    /// </summary>
    public class f_in_box__control : Control
    {
        /// <summary>
        /// Calls a function of the loaded movie with the call written as external-interface XML.
        /// </summary>
        public string FlashMethod_CallFunction(string request)
        {
            throw new InvalidOperationException("No Flash movie is loaded: this stand-in hosts no Flash player.");
        }
    }
}
