/*
 * Reports a failed dispatcher task with its failure id and the exception.
 */
using System;

namespace R3.Avalanche.Types
{
    public delegate void OnTaskFailure<T>(GenericDispatcher<T> dispatcher, string failureId, Exception exception) where T : class;
}
