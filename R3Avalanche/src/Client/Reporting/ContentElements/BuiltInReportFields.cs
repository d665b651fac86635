/*
 * Registers the built-in report content with Autofac: the table, repeater and content templates,
 * and one field group of simple text fields. Each TemplateField pairs a field name with a lambda
 * that builds a Wordprocessing element from report data. When a value is missing, most fields fall
 * back to their Help text or to a fixed message. The lambdas close over the dataProvider passed to
 * GetFields and also receive a data argument when invoked.
 */
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Reporting;
using DocumentFormat.OpenXml.Wordprocessing;
using Humanizer;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Types;
using Autofac;
using R3.Avalanche.Extensibility.Reporting.ContentElements;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    public class BuiltInReportFields : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance shares one field group for the container's lifetime. The templates
            // below have no lifetime set, so they get Autofac's default of a new instance per
            // resolve.
            builder.RegisterType<BuiltInReportFieldGroup>().AsImplementedInterfaces().SingleInstance();
           
            // AsImplementedInterfaces exposes each type only through its interfaces, such as
            // ITableContentTemplate or IRepeaterContentTemplate, and not as its concrete class.
            builder.RegisterType<AcronymTableTemplate>().AsImplementedInterfaces();
            builder.RegisterType<ScenarioEventsTableTemplate>().AsImplementedInterfaces();
            builder.RegisterType<ObjectivesDefaultContentTemplate>().AsImplementedInterfaces();
            builder.RegisterType<WhiteboardImagesDocxContentTemplate>().AsImplementedInterfaces();
            builder.RegisterType<ExerciseDetailsTableDocxTemplateField>().AsImplementedInterfaces();
        }
    }

    public class BuiltInReportFieldGroup : TemplateFieldGroup, ITemplateFieldGroup
    {
        /// <summary>
        /// Every field below copies this empty prefix into its own Prefix.
        /// </summary>
        public string Prefix { get { return ""; } }

        /// <summary>
        /// This explicit interface implementation can only be called through an ITemplateFieldGroup
        /// reference. It builds a new list on each call, and each lambda captures this call's
        /// dataProvider.
        /// </summary>
        IEnumerable<TemplateField> ITemplateFieldGroup.GetFields(IReportDataProvider dataProvider)
        {
            // The fields handle missing values in several ways. Some render Help as plain Text.
            // Some render Help as a highlighted run. Scope falls back to the fixed text "No scope
            // provided" when null or empty. Others pass the value straight to Text with no check.
            // Dates use the current culture's short or long date format.
            return new List<TemplateField>
            {
                new TemplateField
                {
                    // Each Template delegate takes the field, the data and the document. Fallbacks
                    // read field.Help, so the placeholder text comes from the field definition.
                    Prefix = Prefix,
                    FieldName = "ExerciseName",
                    Name = "Exercise name",
                    Help = "[TODO]",
                    Description = "The exercise name",
                    Template =
                        (field, data, doc) =>
                            dataProvider.SessionCaption == null
                                ? new Text(field.Help)
                                : new Text(data.SessionCaption)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "FullExerciseName",
                    Name = "Full exercise name",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                        {
                            // When the scenario name is missing, Help goes through
                            // SimpleDocxWriter.GetHighlightedRun instead of into plain Text.
                            if (dataProvider.ScenarioName != null)
                            {
                                return new Text(data.ScenarioName);
                            }
                            return SimpleDocxWriter.GetHighlightedRun(field.Help);
                        }
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseType",
                    Name = "Exercise Type",
                    Help = "The type of exercise that was run",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ExerciseType)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseDuration",
                    Name = "Exercise duration",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            dataProvider.Duration == null
                                ? new Text(field.Help)
                                : new Text(data.Duration)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseDateLong",
                    Name = "Exercise date, long format",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ExerciseDate.ToLongDateString())
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseDate",
                    Name = "Exercise name",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ExerciseDate.ToShortDateString())
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ReportDateLong",
                    Name = "Report creation date, long format",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ReportDate.ToLongDateString())
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ReportDate",
                    Name = "Report creation date",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ReportDate.ToShortDateString())
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseDates",
                    Name = "Exercise dates",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            dataProvider.SessionCaption == null
                                ? new Text(field.Help)
                                : new Text(data.ExerciseDates)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseEndDateLong",
                    Name = "Exercise name",
                    Help = "[TODO]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ExerciseDate.ToLongDateString())
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "OrganizationName",
                    Name = "Organization name",
                    Help = "The name of the organization",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            dataProvider.OrganizationName == null
                                ? new Text(field.Help)
                                : new Text(data.OrganizationName)
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseAim",
                    Name = "Exercise aim",
                    Help = "The aim of the exercise",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            dataProvider.ExerciseAim == null
                                ? new Text(field.Help)
                                : new Text(data.ExerciseAim)
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ExerciseScope",
                    Name = "Exercise scope",
                    Help = "The scope and boundaries of the exercise",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            string.IsNullOrEmpty(dataProvider.ExerciseScope) ?
                                new Text("No scope provided") :
                                new Text(data.ExerciseScope)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ScenarioDescription",
                    Name = "Scenario description",
                    Help = "[Insert a brief overview of the exercise scenario, including scenario impacts (2-3 sentences)]",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                        {
                            // IsNullOrEmpty means an empty description also gets the highlighted
                            // bracketed prompt from Help.
                            if (!string.IsNullOrEmpty(data.ScenarioDescription))
                            {
                                return new Text(data.ScenarioDescription);
                            }
                            return SimpleDocxWriter.GetHighlightedRun(field.Help);
                        }
                },
                
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "SitesInvolvedSentence",
                    Name = "Sites involved sentence",
                    Help = "A sentence regarding how many sites/locations were involved and their names",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                        {
                            // ToList evaluates the used roles once, since the list is counted four
                            // times below.
                            var roles = data.RoleAssignments.GetUsedRoles(data.RolesInvolved).ToList();
                            // Exactly one role short-circuits to the single-location sentence.
                            // With zero roles the code falls through and reports 0 presentation
                            // sites.
                            if (roles.Count == 1)
                            {
                                return new Text("The exercise was run in a single location");
                            }
                            // Only these three role types are counted, so roles of any other type
                            // add to none of the numbers in the sentence.
                            var presentationSites = roles.Count(s => s.RoleType == RoleType.PresentationSite);
                            var breakoutGroupSite = roles.Count(s => s.RoleType == RoleType.PresentationSiteWithoutFacilitator);
                            var tabletopParticipants = roles.Count(s => s.RoleType == RoleType.TabletopParticipant);
                            // Example: 3 presentation sites, 1 site without a facilitator and 2
                            // tabletop participants give "The exercise was run with participants
                            // in 3 presentation sites, with 3 breakout groups".
                            var toReturn = string.Format("The exercise was run with participants in {0} {1}", presentationSites,
                                                         "presentation site".Pluralize(presentationSites == 1));

                            // Sites without a facilitator and tabletop participants are added
                            // together as breakout groups. The clause is left out when that sum is
                            // zero.
                            if (breakoutGroupSite + tabletopParticipants > 0)
                            {
                                toReturn += string.Format(", with {0} breakout groups", breakoutGroupSite + tabletopParticipants);
                            }
                            return new Text(toReturn);
                        }
                },
                
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ProductName",
                    Name = "Obnotix Product Name",
                    Help = "The name of the product used to generate the report",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ProductName)
                },

                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "ComputerName",
                    Name = "Computer Name",
                    Help = "The name of the computer on which the exercise resides",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.ComputerName)
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "SessionId",
                    Name = "Session ID",
                    Help = "The session number for the exercise",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.SessionId)
                },
                new TemplateField
                {
                    Prefix = Prefix,
                    FieldName = "FacilitatorName",
                    Name = "Facilitator Name",
                    Help = "The name of the user who ran the exercise",
                    Description = "",
                    Template =
                        (field, data, doc) =>
                            new Text(data.FacilitatorName)
                },
            };
        }

      
    }
}
