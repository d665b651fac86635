using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Fills a web app's page template: each {{name}} becomes the value of the web app's template
    /// variable of that name, and each {{name(arg, ...)}} the result of calling its template
    /// function with the page's post and get data and the given arguments. Text naming no variable
    /// is left as written. One instance serves each plugin AppDomain, so it is passed by reference.
    /// </summary>
    public class PrivarelTemplateSubstitutor : SponsoredMarshalByRefObject, ITemplateSubstitutor
    {
        private static readonly Regex placeholder = new Regex(@"\{\{\s*(?<name>[A-Za-z_][\w.]*)\s*(?:\((?<args>[^)]*)\))?\s*\}\}", RegexOptions.Compiled);

        public string Parse(string templateLocation, Dictionary<string, string> postData, Dictionary<string, string> getData, ITemplateInfoSource source)
        {
            string template = File.ReadAllText(templateLocation);
            var variableNames = new HashSet<string>(source.GetVariableNames() ?? new string[0]);

            return placeholder.Replace(template, match =>
            {
                string name = match.Groups["name"].Value;
                object value;

                if (match.Groups["args"].Success)
                {
                    object[] args = match.Groups["args"].Value
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(arg => (object)arg.Trim().Trim('"', '\''))
                        .ToArray();
                    value = source.Call(name, postData, getData, args);
                }
                else if (variableNames.Contains(name))
                {
                    value = source.GetVariableValue(name);
                }
                else
                {
                    return match.Value;
                }

                return value == null ? "" : value.ToString();
            });
        }
    }
}
