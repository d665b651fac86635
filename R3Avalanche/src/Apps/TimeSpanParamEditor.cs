/*
 * Editor control that binds a TimeSpanEditor to one TimeSpan parameter of an AppParameterValues.
 */
using System;
using System.Windows.Forms;
using R3.Avalanche.Plugin;
using R3.Avalanche.Controls;

namespace R3.Avalanche.Apps
{
	/// <summary>
	///  A Component that allows for visual manipulation of a TimeSpanParameter.  
	/// </summary>
	public partial class TimeSpanParamEditor : ScriptParamEditor
	{
		protected override void acquireValueFromParameterHolder()
		{
			// Uses the stored value when present; otherwise it uses the spec's default, unboxed to
			// TimeSpan.
			if(appParameterValues.ParamValues.ContainsKey(paramName))
				valueEdit.Duration = appParameterValues.GetTimeSpanParam(paramName);
			else
				valueEdit.Duration = (System.TimeSpan) appParameterValues.ParamSpecs[paramName].DefaultValue;
		}

		private void valueEdit_OnDurationChanged(object sender, EventArgs e)
		{
			// Each duration change is written back at once and reported.
			appParameterValues.SetTimeSpanParam(paramName, valueEdit.Duration);
			fireChangeAppliedEvent();
		}
	}
}
