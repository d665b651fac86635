using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.Utils
{
    /// <summary>
    /// Where ScenarioInfo reads the scenario and session details of the client it runs on.
    /// </summary>
    public interface IScenarioInfoSource
    {
        DateTime ScenarioTime { get; }
        TimeSpan SessionTime { get; }
        UserInfo CurrentUser { get; }
        Set<string> PeopleInvolved { get; }
        UserInfo GetUserInfo(string login);
    }
}
