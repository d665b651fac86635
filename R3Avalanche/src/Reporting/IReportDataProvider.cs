using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DocumentFormat.OpenXml;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// Encapsulation of services that are required during report generation
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Structured organisationally")]
    public interface IReportDataProvider : IDisplayNameLookup
    {
        #region Datasets

        /// <summary>
        /// Returns dataset that should contain any tables the template uses to extract data from.
        /// </summary>
        DataSet ReportTables { get; }

        /// <summary>
        /// Returns a dictionary containing name-value pairs for any key-values a template uses to I
        /// create figures, eg '$TimeAdjust$':'1000', '$FontColour$':'White'
        /// </summary>
        Dictionary<string, string> ReportFields { get; } 

        #endregion

        /// <summary>
        /// Deprecated.
        /// </summary>
        IWhiteboardImageGenerator WhiteboardImageGenerator { get; }

        /// <summary>
        /// Generate a field as used in Word templates.
        /// </summary>
        IEnumerable<OpenXmlElement> GenerateField(string fieldName);

        #region Exercise properties

        /// <summary>
        /// This is really a user-readable label for the description of the scenario. It is not the scenario name.
        /// </summary>
        string ScenarioName { get; }

        /// <summary>
        /// Returns the description of the scenario/exercise
        /// </summary>
        string ExerciseType { get; }

        /// <summary>
        /// Returns string describing the duration of the scenario.
        /// </summary>
        string Duration { get; }

        /// <summary>
        /// Returns a string with a formatted date of when the scenario was run. Hard-coded format at this stage.
        /// </summary>
        string ExerciseDates { get; }

        /// <summary>
        /// Returns the name of the organisation that this is scenario is dedicated to
        /// </summary>
        string OrganizationName { get; }

        /// <summary>
        /// Returns a short description of the scenario.
        /// </summary>
        string ScenarioDescription { get; }

        /// <summary>
        /// Returns a description of the aims of the exercise
        /// </summary>
        string ExerciseAim { get; }

        /// <summary>
        /// Returns a description of the scoping of the exercise. NOT USED.
        /// </summary>
        string ExerciseScope { get; }

        /// <summary>
        /// Returns details of whether the exercise is Unclassified or some other level
        /// </summary>
        string ExerciseObjectives { get; }

        /// <summary>
        /// List of roles along with their user login descriptions
        /// </summary>
        IRoleList RolesInvolved { get; }

        #endregion
  
        /// <summary>
        /// Name of the product, eg "Avalanche" or "Torpedo"
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Returns the name of the PC running Avalanche, which would indicate where
        /// the data being used for reports has originated.
        /// </summary>
        string ComputerName { get; }

        /// <summary>
        /// Exposed as IEnumerable, so each enumeration may redo the work; copy it to a list if it
        /// is walked more than once.
        /// </summary>
        IEnumerable<ExerciseEventReportItem> DetailsOfExercise { get; }

        IRoleAssignments RoleAssignments { get; }

        /// <summary>
        /// This session id is a string, while IActiveSessionConnection exposes it as an int;
        /// convert before comparing the two.
        /// </summary>
        string SessionId { get; }

        DateTime ExerciseDate { get; }

        DateTime ReportDate { get; }

        string FacilitatorName { get; }

        string TemplateName { get; }

        /// <summary>
        /// Custom data as parsed JSON with no schema enforced by the type, so check that each token
        /// exists before reading it.
        /// </summary>
        JObject ScenarioCustomData { get; }

        JObject AssessmentCustomData { get; }

        /// <summary>
        /// The user-defined display caption of the selected session (if any). 
        /// If none, empty string will be returned.
        /// </summary>
        string SessionCaption { get; }

        /// <summary>
        /// A FileInfo can describe a file that does not exist, so check Exists before opening it.
        /// </summary>
        FileInfo GetTemplateFile(string fileName);

        /// <summary>
        /// Keyed by login, the same as GetUserIdentityDescription.
        /// </summary>
        string GetUserRoleDescription(string login);

        /// <summary>
        /// Pass true for dropUserNameWhereIrrelevant to get the shorter form without the user name.
        /// </summary>
        string GetRecipientDescription(ScenarioEventTarget target, bool dropUserNameWhereIrrelevant);

        string GetUserIdentityDescription(string login, bool dropUserNameWhereIrrelevant);
    }
}
