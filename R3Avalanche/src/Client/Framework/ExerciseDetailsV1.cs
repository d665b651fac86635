/*
 * Serializable record of an exercise's descriptive fields, with its point of contact linked by
 * Guid.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	[Serializable]
	public class ExerciseDetailsV1 : ManagedItem
	{
		public string ExecutiveSummary { get; set; }
		public string ExerciseLocation { get; set; }
		public string MissionAreas { get; set; }
		public string ThreatOrHazard { get; set; }
		public string ExerciseSponsor { get; set; }
		public string ParticipatingOrganizationsSummary { get; set; }
		public string OrganizationOrJurisdiction { get; set; }
		/// <summary>
		/// Holds a Guid reference to a contact rather than the contact record itself.
		/// </summary>
		public Guid PointOfContactId { get; set; }
	}
}
