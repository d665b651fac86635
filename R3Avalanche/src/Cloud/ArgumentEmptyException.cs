// Stand-in: older Remotion.Linq releases held this exception public in Remotion.Linq.Utilities; the
// served 2.2 does not, so the callers that name it get it here.
using System;

namespace Remotion.Linq.Utilities
{
    [Serializable]
    public class ArgumentEmptyException : ArgumentException
    {
        public ArgumentEmptyException(string message) : base(message)
        {
        }
    }
}
