/*
 * Computes the missing apps on demand and returns them as a list of strings.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public delegate List<string> MissingAppsCalculator();
}
