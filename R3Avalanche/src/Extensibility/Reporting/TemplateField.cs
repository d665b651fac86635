using System;
using DocumentFormat.OpenXml;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Extensibility.Reporting
{
	/// <summary>
	/// Defines information about a template field; Each field will appear in the exporter dialog box as a checkbox.
	/// </summary>
	[ToString]
	public class TemplateField : ITemplateField
	{
		[IgnoreDuringToString]
		public string Prefix { get; set; }

		[IgnoreDuringToString]
		public string FieldName { get; set; }

		/// <summary>
		/// Joins the two parts with an underscore. For example, Prefix "obj" and FieldName "Title"
		/// give "obj_Title". A null or empty Prefix gives FieldName alone.
		/// </summary>
		public string Token
		{
			get
			{
				if (!string.IsNullOrEmpty(Prefix))
				{
					return string.Format("{0}_{1}", Prefix, FieldName);
				}
				else
				{
					return FieldName;
				}
			}
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public string Help { get; set; }

		/// <summary>
		/// Defines how this template field should be constructed.
		/// </summary>
		[IgnoreDuringToString]
		public Func<ITemplateField, IReportDataProvider, IDocumentBuilder, OpenXmlElement> Template { get; set; }
	}

	/// <summary>
	/// Defines a group of template fields.
	/// </summary>
	public abstract class TemplateFieldGroup
	{
		protected TemplateFieldGroup()
		{
		}
	}
}
