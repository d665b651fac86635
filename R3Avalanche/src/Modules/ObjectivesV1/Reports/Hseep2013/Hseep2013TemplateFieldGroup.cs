/*
 * Builds the HSEEP 2013 report's template fields, each pairing a prefixed field name with a lambda
 * that renders that field into the Word document. GetFields reads the assessment's custom data
 * once, and every Template closure captures that result. When exercise details are present, a
 * closure returns a Text element holding the stored value. Otherwise it returns the field's Help
 * text as a highlighted run, so unfilled parts stand out in the generated document.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using R3.Avalanche.Reporting;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Client.Framework;
using DocumentFormat.OpenXml.Wordprocessing;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    /// <summary>
    /// Defines all the FieldGroups used by the HSEEP 2013 document builder
    /// </summary>
    public class Hseep2013TemplateFieldGroup : TemplateFieldGroup, ITemplateFieldGroup
    {
        /// <summary>
        /// Each field built in GetFields copies this value into its own Prefix, so every field in
        /// the group carries the same prefix.
        /// </summary>
        public string Prefix => "Template_HSEEP2013";

        /// <summary>
        /// Returns only the scenario-specific fields for the HSEEP 2013 Format
        /// </summary>
        /// <param name="dataProvider">scenario data provider</param>
        /// <returns>list of fields specific to the HSEEP 2013 Format AAR</returns>
        public IEnumerable<TemplateField> GetFields(IReportDataProvider dataProvider)
        {
            // The null-conditional chain turns a null provider, missing custom data or absent
            // ObjectivesV1AssessmentData into null instead of an exception, and the templates then
            // fall back to help text. The lookup runs once per GetFields call, so the closures see
            // the data as it was at that call, not when they are later executed.
            var assessmentData = dataProvider?.AssessmentCustomData?.GetCustomData<ObjectivesV1AssessmentData>();

            // A new list is built on every call, and the fields appear in the order written here.
            return new List<TemplateField>
            {
                #region Exercise Details

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ExecutiveSummary",
                    Name = "Executive Summary",
                    Help = "[TODO]",
                    Description = "The Executive Summary provided in the scenario assesment",
                    Template = (field, data, doc) =>
                    {
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.ExecutiveSummary ?? "None provided");

                        return highlight(field.Help);
                    },
                },

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseLocation",
                    Name = "Exercise Location",
                    Help = "[TODO]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        // Unlike the executive summary, the location goes to Text as is, with no
                        // default for a null value; only a missing ExerciseDetails object triggers
                        // the highlighted help.
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.ExerciseLocation);

                        return highlight(field.Help);
                    },
                },

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseSponsor",
                    Name = "Exercise Sponsor",
                    Help = "[TODO]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.ExerciseSponsor);

                        return highlight(field.Help);
                    },
                },

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "MissionAreas",
                    Name = "Mission Areas",
                    Help = "[Prevention, Protection, Mitigation, Response, and/or Recovery]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        // The Help text for this field lists the five mission areas, so an empty
                        // report shows the choices the author is expected to fill in.
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.MissionAreas);

                        return highlight(field.Help);
                    },
                },

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "OrganizationOrJurisdiction",
                    Name = "Organization or Jurisdiction",
                    Help = "[Organization or Jurisdiction]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.OrganizationOrJurisdiction);

                        return highlight(field.Help);
                    },
                },
                
                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ParticipatingOrganizationsSummary",
                    Name = "Participating Organizations Summary",
                    Help = "[TODO]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        // This field and ParticipatingOrganizations below both render
                        // ParticipatingOrganizationsSummary, but this one checks only that
                        // ExerciseDetails exists.
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.ParticipatingOrganizationsSummary);

                        return highlight(field.Help);
                    },
                },

                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ThreatOrHazard",
                    Name = "Threat or Hazard",
                    Help = "[List the threat or hazard (e.g. natural/hurricane, technological/radiological release)]",
                    Description = "[TODO]",
                    Template = (field, data, doc) =>
                    {
                        if (assessmentData?.ExerciseDetails != null)
                            return new Text(assessmentData.ExerciseDetails.ThreatOrHazard);

                        return highlight(field.Help);
                    },
                },
                
                new TemplateField()
                {
                    Prefix = Prefix,
                    FieldName = "ParticipatingOrganizations",
                    Name = "Participating Organizations",
                    Help =
                            "[Insert a brief summary of the total number of participants and participation level (i.e., Federal, State, Local, Tribal, Non-Governmental Organizations (NGOs), and/or international agencies).  Consider including the full list of participating agencies in Appendix B.  Delete Appendix B if not required.]",
                    Description = "",
                    Template = (field, data, doc) =>
                    {
                        // The null check reaches down to the summary itself, so a null summary
                        // falls back to the long highlighted prompt about participant counts and
                        // Appendix B rather than rendering a null value.
                        if (assessmentData?.ExerciseDetails?.ParticipatingOrganizationsSummary != null)
                            return new Text(assessmentData.ExerciseDetails.ParticipatingOrganizationsSummary);

                        return highlight(field.Help);
                    },
                },
                #endregion Exercise Details
            };
        }

        /// <summary>
        /// Every template's fallback goes through this helper. It returns OpenXmlElement, which
        /// lets the same lambda return either a Text element or a highlighted run.
        /// </summary>
        protected static OpenXmlElement highlight(string text)
        {
            return SimpleDocxWriter.GetHighlightedRun(text);
        }
    }
}
