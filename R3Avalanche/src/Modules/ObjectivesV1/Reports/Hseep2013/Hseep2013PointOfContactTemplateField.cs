/*
 * Defines a report template field that writes the exercise point of contact as one paragraph. Each
 * detail sits on its own line, separated by breaks. The contact is found by matching the
 * assessment's PointOfContactId against the assessment contacts. If no id is set or no contact
 * matches, the field's help text is returned as a highlighted run instead.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Extensibility.Reporting.Docx;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013PointOfContactTemplateField : TemplateField
    {
        /// <summary>
        /// All settings are fixed in the constructor, and the output is produced by the Template
        /// delegate when the report engine invokes it.
        /// </summary>
        public Hseep2013PointOfContactTemplateField()
        {
            Prefix = "Template_HSEEP2013";
            Name = "Point of Contact";
            Help = "[Insert the name, title, agency, address, phone number, and email address of the primary exercise POC (e.g. exercise director or exercise sponsor)]";
            FieldName = "PointOfContact";
            Description = "Returns the exercise point of contact details formatted for a report.";
            // The delegate receives the field itself, so field.Help refers to the Help text set
            // above.
            Template = (field, data, doc) =>
            {
                var assessment = data?.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();
                // The highlighted help run is built on every call, even when a contact is found
                // and it goes unused.
                var helpRun = SimpleDocxWriter.GetHighlightedRun(field.Help);

                var pointOfContactId = assessment?.ExerciseDetails.PointOfContactId;
                var contact = assessment?.Contacts.FirstOrDefault(c => c.Guid == pointOfContactId);
                // Returning the help run leaves a visible prompt in the document to fill in the
                // contact by hand. This also covers a missing assessment, where the id is null.
                if (!pointOfContactId.HasValue || contact == null)
                {
                    return helpRun;
                }

                var contactInfo = new Paragraph();
                // These give five lines in a fixed order. The title and agency share a line
                // separated by a comma, and the phone number is prefixed with a label.
                var contactLines = new List<string>
                {
                    contact.Name,
                    $"{contact.Title}, {contact.Agency}",
                    contact.Address,
                    $"Phone: {contact.PhoneNumber}",
                    contact.Email
                };
                // Each line gets its own run, and a break follows every line except the last, so
                // the paragraph does not end with an empty line.
                for (var i = 0; i < contactLines.Count; i++)
                {
                    var contactLine = new Run();
                    contactLine.AppendChild(new Text(contactLines[i]));
                    if (i < contactLines.Count - 1)
                    {
                        contactLine.AppendChild(new Break());
                    }
                    contactInfo.AppendChild(contactLine);
                }

                return contactInfo;
            };
        }
    }
}
