/*
 * Edits the single exercise-details record and owns a nested contact editor for its point of
 * contact. Every property re-reads the record from the controller, so a refresh consists of
 * raising property-changed for each field. Each refresh first copies the record's PointOfContactId
 * into the nested editor. That editor's ExerciseContactId setter then raises its own fields, so
 * the contact panel follows whichever contact the details now reference.
 */
using System;
using System.Linq;

using Autofac;

using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework
{
	public class ExerciseDetailsV1EditorViewModel : ExtensionEditorViewModelBase
	{
		private readonly ObjectivesV1ReviewController _controller;
		/// <summary>
		/// Resolved once in the constructor and exposed through PointOfContactEditorModel; only its
		/// contact id changes afterwards.
		/// </summary>
		private readonly ExerciseContactV1EditorViewModel _pointOfContactEditorModel;

		public ExerciseDetailsV1EditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller)
			: base(lifetimeScope)
		{
			_controller = controller;
			// Resolved from the lifetime scope, which supplies the nested editor's constructor
			// arguments, including the controller.
			_pointOfContactEditorModel = _lifetimeScope.Resolve<ExerciseContactV1EditorViewModel>();
			// An initial id only; invalidateProperties replaces it with the record's
			// PointOfContactId.
			_pointOfContactEditorModel.ExerciseContactId = Guid.Empty;
		}

		private ExerciseDetailsV1 exerciseDetails
		{
			get
			{
				if (_controller == null)
				{
					// With no controller, each read returns a fresh blank record, so every getter
					// and setter works on a different new object.
					return new ExerciseDetailsV1();
				}

				return _controller.GetExerciseDetails();
			}
		}

		protected override void handleItemsChanged(System.Collections.Generic.IEnumerable<IGuiEditableItem> changedItems)
		{
			// Unlike the contact editor, this compares no id: any details record in the batch
			// triggers a refresh, because the controller exposes the details without an id.
			if (changedItems.OfType<ExerciseDetailsV1>().FirstOrDefault() != null)
			{
				invalidateProperties();
			}
		}

		protected override void refreshFromDocument()
		{
			// Skips the refresh when the controller has no details record yet.
			if (_controller.GetExerciseDetails() != null)
			{
				invalidateProperties();
			}
		}

		private void invalidateProperties()
		{
			// Repointing the nested editor here keeps the contact panel in step whenever the
			// details change or the document reloads.
			_pointOfContactEditorModel.ExerciseContactId = exerciseDetails.PointOfContactId;
			RaisePropertyChanged(new[] { "ExecutiveSummary",
										 "ExerciseLocation",
										 "ExerciseSponsor",
										 "ParticipatingOrganizationsSummary",
										 "MissionAreas",
										 "ThreatOrHazard",
										 "OrganizationOrJurisdiction",
										 "PointOfContactId" });
		}

		public string ExecutiveSummary
		{
			get
			{
				return exerciseDetails.ExecutiveSummary;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.ExecutiveSummary = value);
			}
		}

		public string ExerciseLocation
		{
			get
			{
				return exerciseDetails.ExerciseLocation;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.ExerciseLocation = value);
			}
		}

		public string ExerciseSponsor
		{
			get
			{
				return exerciseDetails.ExerciseSponsor;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.ExerciseSponsor = value);
			}
		}

		public string ParticipatingOrganizationsSummary
		{
			get
			{
				return exerciseDetails.ParticipatingOrganizationsSummary;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.ParticipatingOrganizationsSummary = value);
			}
		}

		public string MissionAreas
		{
			get
			{
				return exerciseDetails.MissionAreas;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.MissionAreas = value);
			}
		}

		public string ThreatOrHazard
		{
			get
			{
				return exerciseDetails.ThreatOrHazard;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.ThreatOrHazard = value);
			}
		}

		public string OrganizationOrJurisdiction
		{
			get
			{
				return exerciseDetails.OrganizationOrJurisdiction;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.OrganizationOrJurisdiction = value);
			}
		}

		public ExerciseContactV1EditorViewModel PointOfContactEditorModel
		{
			get
			{
				return _pointOfContactEditorModel;
			}
		}

		public Guid PointOfContactId
		{
			get
			{
				return exerciseDetails.PointOfContactId;
			}
			set
			{
				// Stores the id on the details record only. The nested contact editor's
				// ExerciseContactId follows it when properties are invalidated.
				this.RequestChangeItems(new[] { exerciseDetails }, s => s.PointOfContactId = value);
			}
		}
	}
}
