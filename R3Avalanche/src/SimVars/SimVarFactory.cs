/*
 * Maps a sim var's type to the objects that hold it, edit it and show it. CreateSimVar and
 * CreateSingleValueEditorForType switch on the SimVarType enum. CreateVarDisplay checks the
 * runtime class of an existing variable. The two converters turn the enum into lowercase names and
 * back again. A new variable type needs a case in each method, or those methods throw for it, and
 * ConvertStringToVarType would silently return Number.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	public class SimVarFactory
	{
		/// <summary>
		/// Creates a sim var object for the summary passed.
		/// </summary>
		/// <param name="simVarSummary">The summary describing the sim var to create</param>
		/// <returns>The new sim var object</returns>
        public static ISimVar CreateSimVar(SimVarSummary simVarSummary)
		{
			// Each supported type gets its own class; an unrecognised Type throws rather than
			// returning null.
			switch (simVarSummary.Type)
			{
                case SimVarType.Number:
                    return new SimVarNum(simVarSummary);
				case SimVarType.TimeSpan:
                    return new SimVarTimeSpan(simVarSummary);
				case SimVarType.Boolean:
                    return new SimVarBool(simVarSummary);
				case SimVarType.String:
                    return new SimVarString(simVarSummary);
				default:
                    throw new Exception("Unknown sim var type: " + simVarSummary.Type);
			}
		}

        public static ISimVarValueEditor CreateSingleValueEditor(ISimVar simVar)
        {
            return CreateSingleValueEditorForType(simVar.VarType);
        }

        public static ISimVarValueEditor CreateSingleValueEditorForType(SimVarType varType)
        {
            switch (varType)
            {
                case SimVarType.Number:
                    return new SVNumValueEditor();
                case SimVarType.TimeSpan:
                    return new SVTimeSpanValueEditor();
                case SimVarType.Boolean:
                    return new SVBoolValueEditor();
                case SimVarType.String:
                    return new SVStringValueEditor();
                default:
                    throw new Exception("Unknown sim var type: " + varType);
            }
        }

        /// <summary>
        /// The class is tested in turn, so a subclass of one of these types gets that base type's
        /// display.
        /// </summary>
        public static ISimVarDisplay CreateVarDisplay(ISimVar simVar)
        {
            if (simVar is SimVarNum)
                return new SVNumDisplay(simVar as SimVarNum);

            if (simVar is SimVarBool)
                return new SVBoolDisplay(simVar as SimVarBool);

            if (simVar is SimVarTimeSpan)
                return new SVTimeSpanDisplay(simVar as SimVarTimeSpan);

            if (simVar is SimVarString)
                return new SVStringDisplay(simVar as SimVarString);

            throw new Exception("Unknown sim var type: " + simVar.GetType());
        }

        public static R3.Avalanche.Types.SimVarType ConvertStringToVarType(string text)
        {
            // Matching ignores case, so "TimeSpan" and "timespan" both give TimeSpan. A null text
            // throws when ToLower is called on it.
            switch (text.ToLower())
            {
                case "number":
                    return R3.Avalanche.Types.SimVarType.Number;
                case "boolean":
                    return R3.Avalanche.Types.SimVarType.Boolean;
                case "string":
                    return R3.Avalanche.Types.SimVarType.String;
                case "timespan":
                    return R3.Avalanche.Types.SimVarType.TimeSpan;
                // Unrecognised text falls back to Number without any error.
                default:
                    return R3.Avalanche.Types.SimVarType.Number;
            }
        }

        public static string ConvertVarTypeToString(R3.Avalanche.Types.SimVarType varType)
        {
            // This is the inverse of ConvertStringToVarType: TimeSpan becomes "timespan", which
            // parses back to TimeSpan. Unlike the parser, this method throws on an unknown value.
            switch (varType)
            {
                case R3.Avalanche.Types.SimVarType.Number:
                    return "number";
                case R3.Avalanche.Types.SimVarType.Boolean:
                    return "boolean";
                case R3.Avalanche.Types.SimVarType.String:
                    return "string";
                case R3.Avalanche.Types.SimVarType.TimeSpan:
                    return "timespan";
                default:
                    throw new Exception("Unknown sim var type: " + varType);
            }
        }
	}
}
