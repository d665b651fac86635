/*
 * Displays info, warning and error lists under a heading, returning a bool.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public delegate bool WarningsAndErrorsDisplayMethod(string heading, List<string> infos, List<string> warnings, List<string> errors, bool importAlreadyFinished);
}
