/*
 * A serializable, data-contract list of SimVarSummary entries that adds the ISimVarList lookups on
 * top of AwareList; every lookup scans in list order, so with duplicate names the first entry
 * wins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	[CollectionDataContract(Name="SimVarCollection")]
	public class SimVarCollection : AwareList<SimVarSummary>, ISimVarList
	{
		public SimVarCollection() : base()
		{
		}

		protected SimVarCollection(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
		{
		}

		/// <summary>
		/// Copies each summary reference from the other list; a null reference yields an empty
		/// collection instead of an exception.
		/// </summary>
		public SimVarCollection(ISimVarList reference)
		{
			if (reference != null)
			{
				foreach (SimVarSummary varSummary in reference)
				{
					Add(varSummary);
				}
			}
		}

		#region ISimVarList Members

		public bool ContainsSimVar(string varName)
		{
			foreach (SimVarSummary varInfo in this)
			{
				if (varInfo.Name == varName)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Names and descriptions come back in list order, so the two arrays line up index by
		/// index.
		/// </summary>
		public string[] GetSimVarNames()
		{
			var varNames = new List<string>();

			foreach (SimVarSummary varInfo in this)
			{
				varNames.Add(varInfo.Name);
			}

			return varNames.ToArray();
		}

		public string[] GetSimVarDescriptions()
		{
			var varDescriptions = new List<string>();

			foreach (SimVarSummary varInfo in this)
			{
				varDescriptions.Add(varInfo.Description);
			}

			return varDescriptions.ToArray();
		}

		/// <summary>
		/// Returns null when no entry has exactly that name; the comparison is case-sensitive.
		/// </summary>
		public SimVarSummary GetSimVarSummary(string varName)
		{
			foreach (SimVarSummary varInfo in this)
			{
				if (varInfo.Name == varName)
					return varInfo;
			}

			return null;
		}

		#endregion
	}
}
