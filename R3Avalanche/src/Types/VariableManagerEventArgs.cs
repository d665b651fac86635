/*
 * Serializable event data naming the kind of variable change and the affected variable names, both
 * fixed at construction; the names array is returned as stored, not copied.
 */
using System;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class VariableManagerEventArgs : EventArgs
	{

		public VariableManagerEventArgs(VariableManagerEventType type, string[] variableNames)
		{
			this.type = type;
			this.variableNames = variableNames;
		}

		VariableManagerEventType type;
		string[] variableNames;

		public VariableManagerEventType Type
		{
			get { return type; }
		}

		public string[] VariableNames
		{
			get { return variableNames; }
		}
	}
}
