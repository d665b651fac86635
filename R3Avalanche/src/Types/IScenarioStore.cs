/*
 * Defines the persistence operations for scenarios, without the login parameters the WCF contract
 * carries. SwitchToDatabase takes an NHibernate ISessionFactory, and RefreshContentUsedOfScenario
 * takes an Autofac lifetime scope from the caller.
 */
using System;
using System.Xml.Serialization;
using System.ServiceModel;
using R3.Avalanche.Types;
using R3.Avalanche.Plugin;
using NHibernate;
using Autofac;

namespace R3.Avalanche.Types
{
  public interface IScenarioStore : IAvailabilityTestable
	{
    void SwitchToDatabase(ISessionFactory serverDatabaseSessionFactory);
    ScenarioDetails[] GetScenarioList(BoolCondition activeCondition, BoolCondition lockedCondition, BoolCondition groupModeCondition, bool latestVersionOnly);
    /// <summary>
    /// The return type is nullable, so the result may hold no version number.
    /// </summary>
    int? GetLatestVersionNumber(int scenarioId);
    void UpdateScenarioDetails(ScenarioDetails scenarioDetails);
    void UpdateScenario(ScenarioKey key, Scenario scenario);
    int AddNewScenario(ScenarioDetails newDetails, ScenarioStructure newStructure, AssessmentGuide newAssessGuide);
    void DeleteScenarioVersion(ScenarioKey scenarioKey);
    string[] GetCategoryList();
    int[] GetVersionNumbersOfScenario(int scenarioId);
    ScenarioDetails GetScenarioDetails(ScenarioKey scenarioKey);
    Scenario GetScenario(ScenarioKey scenarioKey);
    ContentSynchronizationInfo GetScenarioContentSyncInfo(ScenarioKey scenarioKey);
    ScenarioDetails GetScenarioSnapshot(Guid scenarioSnapshotId);
    ScenarioDetails[] GetAllVersionScenarioList(int scenarioId);
    /// <summary>
    ///   for querying latest version of scenario, for usage of clean up task
    /// </summary>
    ScenarioKey[] GetAllLatestScenarioCreatedBy(string userLogin);

    /// <summary>
    /// The caller passes its own Autofac lifetime scope on each call, together with the key and the
    /// full list of used content ids.
    /// </summary>
    void RefreshContentUsedOfScenario(ILifetimeScope lifetimeScope, ScenarioKey scenarioKey, string[] allUsedContentIds);
    /// <summary>
    /// Gets the number of scenarios in the library
    /// </summary>
    /// <returns>Number of scenarios in the library</returns>
    int GetScenarioCount();

  }
}
