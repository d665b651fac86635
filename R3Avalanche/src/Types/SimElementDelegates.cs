using System.Collections.Generic;
using System.Xml;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Creates an editor for a condition
    /// </summary>
    public delegate ISimConditionEditor CreateConditionEditorDelegate();

    /// <summary>
    /// Creates a condition from its xml form
    /// </summary>
    public delegate ISimCondition CreateConditionFromXmlDelegate(string xmlName, string xmlParameters);

    /// <summary>
    /// Creates an editor for an effect
    /// </summary>
    public delegate ISimEffectEditor CreateEffectEditorDelegate();

    /// <summary>
    /// Creates an effect from its xml form
    /// </summary>
    public delegate ISimEffect CreateEffectFromXmlDelegate(string xmlName, string xmlParameters, ScenarioFeatures scenarioFeatures, List<FileDetailsInfo> filesToImport);

    /// <summary>
    /// Creates an empty condition
    /// </summary>
    public delegate ISimCondition CreateEmptyConditionDelegate();

    /// <summary>
    /// Creates an empty effect
    /// </summary>
    public delegate ISimEffect CreateEmptyEffectDelegate();

    /// <summary>
    /// Writes a condition to its xml form
    /// </summary>
    public delegate string ExportConditionToXmlDelegate(string xmlName, ISimCondition condition, XmlWriterSettings xmlWriterSettings, List<string> filesToExport);

    /// <summary>
    /// Writes an effect to its xml form
    /// </summary>
    public delegate string ExportEffectToXmlDelegate(string xmlName, ISimEffect effect, XmlWriterSettings xmlWriterSettings, ScenarioFeatures scenarioFeatures, List<string> filesToExport);
}
