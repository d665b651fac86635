/*
 * Holds the report-related types: a typed list of report elements, a name-to-value parameter bag,
 * a parameter description, a composite factory that queries registered report and editor sources,
 * and the exception thrown by report generators. AvalancheReport restricts CollectionBase to
 * IReportElement by checking every insert, removal and assignment. ReportingFactory keeps two
 * ordered source lists. Listing names walks them in registration order and merges all results,
 * while each lookup walks from the most recently added source back and returns the first answer,
 * so later sources take precedence. ReportingFactory also implements both source interfaces, so
 * one factory can be registered inside another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AvalancheReport : CollectionBase, ICloneable
    {
        /// <summary>
        /// The getter casts the stored object back to IReportElement. The setter goes through
        /// CollectionBase's IList, so OnValidate and OnSet run before the slot is replaced.
        /// </summary>
        public IReportElement this[int index]
        {
            get { return ((IReportElement)List[index]); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Returns the index the value was placed at. CollectionBase runs OnValidate and then
        /// OnInsert first, so a null or non-IReportElement value raises ArgumentException and
        /// nothing is added.
        /// </summary>
        public int Add(IReportElement value)
        {
            return List.Add(value);
        }

        public int IndexOf(IReportElement value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, IReportElement value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// CollectionBase validates the value and throws ArgumentException when the value is not in
        /// the list, rather than ignoring it.
        /// </summary>
        public void Remove(IReportElement value)
        {
            List.Remove(value);
        }

        public bool Contains(IReportElement value)
        {
            // If value is not of type IReportElement, this will return false.
            return List.Contains(value);
        }

        /// <summary>
        /// Runs after OnValidate has already checked the same condition, just before the element is
        /// stored.
        /// </summary>
        protected override void OnInsert(int index, Object value)
        {
            if (!(value is IReportElement))
                throw new ArgumentException("value must be of type IReportElement.", "value");
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is IReportElement))
                throw new ArgumentException("value must be of type IReportElement.", "value");
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is IReportElement))
                throw new ArgumentException("newValue must be of type IReportElement.", "newValue");
        }

        /// <summary>
        /// CollectionBase calls this before every add, insert, remove and assignment. It writes the
        /// value to the console each time, including once per element copied by Clone.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            Console.Out.WriteLine("validating value = {0}", value);
            if (!(value is IReportElement))
                throw new ArgumentException("value must be of type IReportElement.");
        }

        #region ICloneable Members

        /// <summary>
        /// Shallow copy: the new report holds the same element references in the same order. Each
        /// one passes through Add and its validation again.
        /// </summary>
        public object Clone()
        {
            AvalancheReport c = new AvalancheReport();
            for (int i = 0; i < List.Count; i++)
            {
                c.Add(this[i]);
            }
            return c;
        }

        #endregion
    }


    [Serializable]
    public class ReportParameters : IReportParameters
    {
        /// <summary>
        /// Keyed by parameter name with the default case-sensitive comparer.
        /// </summary>
        Dictionary<string, object> paramValues;

        public ReportParameters()
        {
            paramValues = new Dictionary<string, object>();
        }

        #region IReportParameters Members

        /// <summary>
        /// Overwrites any existing value for the name. A null value is stored like any other.
        /// </summary>
        public void SetParameterValue(string paramName, object value)
        {
            paramValues[paramName] = value;
        }

        /// <summary>
        /// Removing a name that is not present does nothing.
        /// </summary>
        public void ClearParameter(string paramName)
        {
            paramValues.Remove(paramName);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name, so callers check ContainsParameter
        /// first.
        /// </summary>
        public object GetParameterValue(string paramName)
        {
            return paramValues[paramName];
        }

        public bool ContainsParameter(string paramName)
        {
            return paramValues.ContainsKey(paramName);
        }

        #endregion
    }

    /// <summary>
    /// ReportParameterSpec is a class that describes what a parameter for a report require
    /// </summary>
    [Serializable]
    public class ReportParameterSpec : IReportParameterSpec
    {
        string paramName;
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }

        ReportParameterType paramType;
        public ReportParameterType ParamType
        {
            get { return paramType; }
            set { paramType = value; }
        }

        bool optional;
        public bool Optional
        {
            get { return optional; }
            set { optional = value; }
        }

        public ReportParameterSpec(string paramName, ReportParameterType paramType, bool optional)
        {
            this.paramName = paramName;
            this.paramType = paramType;
            this.optional = optional;
        }
    }

    public class ReportingFactory : IReportGeneratorSource, IReportParametersEditorSource
    {
        /// <summary>
        /// Both lists are untyped and are cast on every read; entries only arrive through the two
        /// typed Add methods, so the casts hold.
        /// </summary>
        private ArrayList reportGeneratorSources;
        private ArrayList paramEditorSources;

        public ReportingFactory()
        {
            reportGeneratorSources = new ArrayList();
            paramEditorSources = new ArrayList();
        }

        public void AddReportGeneratorSource(IReportGeneratorSource source)
        {
            reportGeneratorSources.Add(source);
        }

        public void AddReportParamsEditorSource(IReportParametersEditorSource source)
        {
            paramEditorSources.Add(source);
        }

        /// <summary>
        /// Concatenates every source's names in registration order and skips sources that return
        /// null. For example, sources returning ["x","y"], null and ["x"] give ["x","y","x"], so
        /// duplicates are kept.
        /// </summary>
        public string[] GetAvailableReportNames()
        {
            System.Collections.Specialized.StringCollection reportNames = new System.Collections.Specialized.StringCollection();

            foreach (object source in this.reportGeneratorSources)
            {
                string[] names = ((IReportGeneratorSource)source).GetAvailableReportNames();

                if (null != names)
                {
                    reportNames.AddRange(names);
                }
            }

            string[] strings = new string[reportNames.Count];
            reportNames.CopyTo(strings, 0);

            return strings;
        }

        /// <summary>
        /// Searches newest first: if sources A then B were added and both answer for "x", B's
        /// generator is returned. Returns null when no source answers.
        /// </summary>
        public IReportGenerator GetGeneratorForReport(string reportName)
        {
            for (int i = this.reportGeneratorSources.Count - 1; i >= 0; i--)
            {
                IReportGenerator generator = ((IReportGeneratorSource)this.reportGeneratorSources[i]).GetGeneratorForReport(reportName);

                if (null != generator)
                    return generator;
            }
            return null;
        }

        /// <summary>
        /// Same newest-first search, but over the separate editor source list.
        /// </summary>
        public IReportParametersEditor GetEditorForReport(string reportName)
        {
            for (int i = this.paramEditorSources.Count - 1; i >= 0; i--)
            {
                IReportParametersEditor editor = ((IReportParametersEditorSource)this.paramEditorSources[i]).GetEditorForReport(reportName);

                if (null != editor)
                    return editor;
            }
            return null;
        }


        /// <summary>
        /// Descriptions come from the report generator sources, not the editor sources.
        /// </summary>
        public string GetDescriptionForReport(string reportName)
        {
            for (int i = this.reportGeneratorSources.Count - 1; i >= 0; i--)
            {
                string description = ((IReportGeneratorSource)this.reportGeneratorSources[i]).GetDescriptionForReport(reportName);

                if (null != description)
                    return description;
            }
            return null;
        }

        /// <summary>
        /// A source that throws is skipped. The first source that returns without throwing wins,
        /// and ReportIcon.Text is the fallback when there are no sources or all of them throw.
        /// </summary>
        public ReportIcon GetIconForReport(string reportName)
        {
            for (int i = this.reportGeneratorSources.Count - 1; i >= 0; i--)
            {
                IReportGeneratorSource source = (IReportGeneratorSource)this.reportGeneratorSources[i];
                ReportIcon icon;
                try
                {
                    icon = source.GetIconForReport(reportName);
                }
                catch
                {
                    continue; // this source doesn't have an icon, no need to let this terminate the loop
                }

                return icon;
            }
            return ReportIcon.Text;
        }
    }

    /// <summary>
    /// ReportGenerationException
    /// If a report is generated with the new auto-generation mechanism (see ReportWizardReportGenerator), 
    /// the report template must provide an attribute tagged MarkerFinder[text!="wizard_errors"], below the
    /// body marker.  This marker will next be replaced with a linear list of error messages derived 
    /// from any uncaught ReportGenerationExceptions thrown by any of the query generators.
    /// </summary>
    [Serializable]
    public class ReportGenerationException : Exception
    {
        public ReportGenerationException(string message) : base(message) { }
        public ReportGenerationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
