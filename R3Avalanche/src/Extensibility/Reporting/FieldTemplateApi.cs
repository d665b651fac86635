using System;
using System.Collections.Generic;
using System.Drawing;
using DocumentFormat.OpenXml;
using R3.Avalanche.Reporting;
using R3.Avalanche.Types;

namespace R3.Avalanche.Extensibility.Reporting
{
	/// <summary>
	/// Enables a plugin to provide an implementation of the IDocumentBuilder interface which is available 
	/// to plugin reporting field templates.
	/// </summary>
	public interface IDocumentBuilder
	{
		/// <summary>
		/// Adds an image to the underlying document's images part
		/// </summary>
		/// <param name="image">image to be added to the document</param>
		/// <param name="size">size of the image</param>
		/// <returns>an image element that can be used directly in the template replacement routines</returns>
		OpenXmlElement AddImageToDocument(Image image, SizeF size);
		void InsertElement(OpenXmlElement field, OpenXmlElement substitutedContent);
	}

	/// <summary>
	/// A template field can retrieve values from an implementation of this interface
	/// </summary>
	public interface IFakeReportDataProvider
	{
		/// <summary>
		/// Returns both of the objects passed in, but with their properties causing it 
		/// to generate fake data.
		/// </summary>
		Tuple<ScenarioDetails, SessionAssessment> GetScenarioAndAssessmentData(ScenarioDetails scenarioDetails, SessionAssessment sessionAssessment);
	}

	/// <summary>
	/// Enables a plugin to obtain a report data field which can obtain data from whatever datasource is appropriate 
	/// for the type of report currently being generated
	/// </summary>
	public interface ITemplateField
	{
		string Prefix { get; set; }
		string FieldName { get; set; }
		string Token { get; }
		string Name { get; set; }
		string Description { get; set; }
		string Help { get; set; }
		/// <summary>
		/// Called with the field itself, the data provider and the document builder. The returned
		/// element is the field's content, and an element from AddImageToDocument can be returned
		/// directly.
		/// </summary>
		System.Func<ITemplateField, IReportDataProvider, IDocumentBuilder, OpenXmlElement> Template { get; set; }
	}

	/// <summary>
	/// Enables a plugin to provide an implementation of this interface which contains all fields that it wants the 
	/// reporting extension to provide
	/// </summary>
	public interface ITemplateFieldGroup
	{
		string Prefix { get; }
		/// <summary>
		/// Yields the concrete TemplateField type rather than ITemplateField.
		/// </summary>
		IEnumerable<TemplateField> GetFields(IReportDataProvider dataProvider);
	}
}
