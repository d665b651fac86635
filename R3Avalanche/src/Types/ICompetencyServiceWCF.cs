/*
 * Declares a WCF contract that returns competency entries for a session, a scenario or a user, or
 * all entries at once; every call takes the caller's login first.
 */
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface ICompetencyServiceWCF
    {
        [OperationContract]
        CompetencyEntry[] GetCompetenciesForSession(string login, int sessionId);

        [OperationContract]
        CompetencyEntry[] GetCompetenciesForScenario(string login, ScenarioKey scenarioKey);

        [OperationContract]
        CompetencyEntry[] GetCompetenciesForUser(string login, string userLogin);

        [OperationContract]
        CompetencyEntry[] GetAllCompetencies(string login);
    }
}
