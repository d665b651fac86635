
/*
 * Declares a competency store that reads entries by session, scenario or user, or all at once, and
 * deletes every entry for one session id.
 */
namespace R3.Avalanche.Types
{
    public interface ICompetencyStore : IAvailabilityTestable
    {
        void DeleteAllCompetenciesForSession(int sessionId);

        CompetencyEntry[] GetCompetenciesForSession(int sessionId);

        CompetencyEntry[] GetCompetenciesForScenario(ScenarioKey scenarioKey);

        CompetencyEntry[] GetCompetenciesForUser(string userLogin);

        CompetencyEntry[] GetAllCompetencies();
    }
}
