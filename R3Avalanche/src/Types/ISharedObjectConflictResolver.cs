/*
 * Resolves a conflict on a shared object, given change descriptions, the old base state and
 * uncommitted changes.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
  public interface ISharedObjectConflictResolver
  {
    void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions,Dictionary<string,object> oldBaseState, Dictionary<string,object> uncommitedChanges);
	}
}
