using System;
using System.Linq;
using System.Runtime.Serialization;
using Autofac;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Serializable class to store and retrieve all details of a scenario.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class is intended to abstract the element serialization and retrieval requirements for an object that must hold details of a scenario.
	/// </para>
	/// <para>
	/// If additional elements are added to this internal class structure, this class must be update to incorporate the new elements.
	/// The GetObjectData method and another version with a provided serialization info object must additionally add and retrieve the corresponding element from serialized data.
	/// </para>
	/// </remarks>
	[Serializable]
	public class Scenario : IScenarioContext, ISerializable
		, IGuiEditableItem, IGuiViewableItem
	{
		private ScenarioDetails details;
		private ScenarioStructure structure;
		private AssessmentGuide assessment;
		private ScenarioElementKey key;

		/// <summary>
		/// A null first string matches null or "". A non-null first string uses Equals. So (null,
		/// "") is true but ("", null) is false.
		/// </summary>
		public static bool ImportExportStringCompare(string string1, string string2)
		{
			if (string1 == null)
			{
				if (string2 != null && string2 != "")
				{
					// Fails if both string are not either null or empty
					return false;
				}

				// String 1 is null, and string 2 is either null or empty, this is a pass
				return true;
			}
			else
			{
				return string1.Equals(string2);
			}
		}

		/// <summary>
		/// Creates a new Scenario object from the given arguments.
		/// </summary>
		/// <param name="details">
		/// The initial details of the scenario.
		/// </param>
		/// <param name="structure">
		/// The initial structure of the scenario.
		/// </param>
		/// <param name="assessment">
		/// The initial assessment guide of the scenario.
		/// </param>
		/// <remarks>
		/// It is not neccesary to create an assessment guide at the same time as a scenario.  If not specified, however, the assessment guide must be assigned to this scenario before the scenario is added to the system.
		/// </remarks>
		public Scenario(ScenarioDetails details, ScenarioStructure structure, AssessmentGuide assessment)
		{
			this.details = details;
			this.structure = structure;
			this.assessment = assessment;
			// Details must be non-null; the scenario key is derived from its ScenarioKey.
			this.key = ScenarioElementKey.CreateScenarioKey(details.ScenarioKey);
		}

		/// <summary>
		/// Creates a new Scenario object as a deep copy of a given scenario.
		/// </summary>
		/// <param name="reference">
		/// The original scenario to copy.
		/// </param>
		public Scenario(Scenario reference)
		{
			copyDetailsFrom(reference);
		}

		/// <summary>
		/// Existing parts are overwritten in place and missing ones are deep-copied. The key is
		/// rebuilt from the reference's ScenarioKey, then pushed down so regions are re-parented to
		/// this scenario.
		/// </summary>
		private void copyDetailsFrom(Scenario reference)
		{
			if (details == null)
			{
				details = new ScenarioDetails(reference.details);
			}
			else
			{
				details.CopyDetailsFrom(reference.details);
			}
			if (structure == null)
			{
				structure = new ScenarioStructure(reference.Structure);
			}
			else
			{
				structure.CopyDetailsFrom(reference.Structure);
			}
			if (assessment == null)
			{
				// A reference without an assessment yields an empty guide, so this scenario always
				// has one afterwards.
				assessment = reference.Assessment != null ? new AssessmentGuide(reference.Assessment) : new AssessmentGuide();
			}
			else
			{
				assessment.CopyDetailsFrom(reference.Assessment);
			}
			key = ScenarioElementKey.CreateScenarioKey(reference.Details.ScenarioKey);
			updateChildrensKeys();
		}

		public object GetKeyForDisplay()
		{
			// Return some generic key for the GUI
			return typeof(Scenario);
		}


		/// <summary>
		/// Serialization constructor, not to be used by the outside system.
		/// </summary>
		/// <param name="original_info">
		/// The object that holds the serialized data.
		/// </param>
		/// <param name="context">
		/// The serialization context.
		/// </param>
		/// <remarks>
		/// This method restores the state of the object from the serialized data source.
		/// </remarks>
		protected Scenario(SerializationInfo original_info, StreamingContext context)
		{
			// typeof(ISerializable) is the versioning type on both read and write; both must stay
			// the same.
			ISerializationInfo my_info = Versioning.GetDeserializer(original_info, context, typeof(ISerializable));
			details = (ScenarioDetails)my_info.GetValue("Scenario_details", typeof(ScenarioDetails));
			structure = (ScenarioStructure)my_info.GetValue("Scenario_structure", typeof(ScenarioStructure));
			assessment = (AssessmentGuide)my_info.GetValue("Scenario_assessment", typeof(AssessmentGuide));

			// The key is never serialized, so it is always null here. It is rebuilt from the
			// details and pushed to the regions.
			if (key == null)
			{
				key = ScenarioElementKey.CreateScenarioKey(details.ScenarioKey);
				updateChildrensKeys();
			}
		}

		/// <summary>
		/// GetObjectData method - serializes the data contents to data source.
		/// </summary>
		/// <param name="original_info">
		/// The object that holds the data content to be serialized.
		/// </param>
		/// <param name="context">
		/// The serialization context.
		/// </param>
		/// <remarks>
		/// This method puts all internal details of the object into a provided collection object for serialization to stream.
		/// </remarks>
		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo my_info = Versioning.GetSerializer(original_info, context, typeof(ISerializable));
			my_info.AddValue("Scenario_details", details);
			my_info.AddValue("Scenario_structure", structure);
			my_info.AddValue("Scenario_assessment", assessment);
		}

		/// <summary>
		/// Retrieves and sets the details of the scenario that this object holds.
		/// </summary>
		public ScenarioDetails Details
		{
			get { return details; }
			set { details = value; }
		}

		/// <summary>
		/// Retrieves and sets the structure of the scenario that this object holds.
		/// </summary>
		public ScenarioStructure Structure
		{
			get { return structure; }
			set { structure = value; }
		}

		/// <summary>
		/// Retrieves and sets the assessment of the scenario that this object holds.
		/// </summary>
		public AssessmentGuide Assessment
		{
			get { return assessment; }
			set { assessment = value; }
		}

		public ScenarioElementKey Key 
		{ 
			get { return key; }
			set
			{
				key = value;
				updateChildrensKeys();
			}
		}

		/// <summary>
		/// Requires details and structure to be set. The scenario key is written into the details
		/// and each region's key is re-parented.
		/// </summary>
		private void updateChildrensKeys()
		{
			details.ScenarioKey = key.ScenarioKey;
			foreach (string regionName in structure.GetScenarioRegionNames())
			{
				ScenarioRegion region = structure.GetScenarioRegion(regionName);
				region.Key = ScenarioElementKey.CopyWithNewParent(key, region.Key);
			}
		}

		public override string ToString()
		{
			return string.Format("Scenario:{0}Details:{0}{1}{0}Structure:{0}{2}{0}Assessment:{0}{3}{0}",
				Environment.NewLine, details, structure, assessment);
		}

		/// <summary>
		/// Details, structure and assessment are compared; the key is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			var that = obj as Scenario;
			if (that == null)
			{
				return false;
			}

			if (!this.details.Equals(that.details))
			{
				return false;
			}
			if (!this.structure.Equals(that.structure))
			{
				return false;
			}
			if (!this.assessment.Equals(that.assessment))
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			int hash = details.GetHashCode();

			// Combine part hashes, e.g. 1, 2, 3 give 29*(29*1+2)+3 = 902. Int arithmetic wraps on
			// overflow unless checked arithmetic is enabled.
			hash = 29 * hash + structure.GetHashCode();
			hash = 29 * hash + assessment.GetHashCode();

			return hash;
		}

		public void ApplyGuidSubstitution(ILifetimeScope lifetimeScope, GuidSubstitutor guidSubstitutor)
		{
			details.ApplyGuidSubstitution(guidSubstitutor);
			structure.ApplyGuidSubstitution(lifetimeScope, guidSubstitutor);
			assessment.ApplyGuidSubstitution(guidSubstitutor);
		}

		/// <summary>
		/// The assessment takes part in guid substitution but not in content id substitution.
		/// </summary>
		public void ApplyContentIdSubstitution(ILifetimeScope lifetimeScope, ContentIdSubstitutor contentIdSubstitutor)
		{
			details.ApplyContentIdSubstitution(contentIdSubstitutor);
			structure.ApplyContentIdSubstitution(lifetimeScope, contentIdSubstitutor);
		}

		public void CopyDetailsFrom(Scenario reference)
		{
			copyDetailsFrom(reference);
		}
	}
}
