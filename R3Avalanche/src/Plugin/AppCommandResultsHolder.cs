/*
 * Stores an app command's result as a byte array, serialized and deserialized through
 * SerializeUtils on every Result set and get, and collects error strings. As a MarshalByRefObject
 * it is reached by reference across application domains.
 */
using System;
using R3.Avalanche.Utils;
using System.Collections.Specialized;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Holds the serialized result of an app command and any errors raised.
	/// </summary>
	public class AppCommandResultsHolder : MarshalByRefObject
	{
		private byte[] result;

		private StringCollection errors;
		
		public IAppCommandResult Result
		{
			get { return (IAppCommandResult)SerializeUtils.FromByteArray(result); }
			set { result = SerializeUtils.ToByteArray(value); }
		}

		public byte[] RawResult
		{
			set
			{
				result = value;
			}
			get
			{
				return result;
			}
		}


		public void AddError(string errorText)
		{
			// The error collection is created on the first AddError call, so Errors returns null
			// until then.
			if (errors == null)
				errors = new StringCollection();

			errors.Add(errorText);
		}

		public StringCollection Errors
		{
			get { return errors; }
		}




	}
}
