using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface IScenarioWebStore
  {
    /// <summary>
    /// Gets the details of public scenarios on the server
    /// </summary>
    WebStoreItem[] GetScenarioStoreScenarioList();

    /// <summary>
    /// Gets the download URL of the resource zipfile that contains the scenario store preview
    /// </summary>
    /// <param name="scenarioPreviewId">scenario preview id</param>
    /// <returns>download URL of the zip file</returns>
    string GetScenarioStoreDownloadURL(Guid scenarioPreviewId);

  }


  public interface IScenarioWebStoreHost
  {
    /// <summary>
    /// Gathers a list of public scenarios that has already been acquired and in  the library
    /// </summary>
    /// <returns>scenario IDs</returns>
    IEnumerable<Guid> GetScenariosAlreadyInLibrary();

    /// <summary>
    /// Returns void, so progressDelegate is the only way success or failure reaches the caller, as
    /// ImportProgress values.
    /// </summary>
    void AttemptToImportScenario(Guid scenarioId, string zipFilePath, ImportProgressDelegate progressDelegate);
  }

  /// <summary>
  /// Done and Failed end an import. ExtractingFile and ImportingScenario are reported while it is
  /// still running.
  /// </summary>
  public enum ImportProgress
  {
    ExtractingFile,
    ImportingScenario,
    Done,
    Failed
  }

  public delegate void ImportProgressDelegate(ImportProgress progress);
}
