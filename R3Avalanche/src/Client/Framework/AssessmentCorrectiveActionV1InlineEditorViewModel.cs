/*
 * Backs an inline editor for one corrective action. Each editable property reads the current item
 * through ItemBeingEdited, and its setter passes a one-item array and a setter lambda to
 * RequestChangeItems instead of assigning the field. The controller supplies the item lookup, the
 * new-item check, the feature flags and the list of improvements a corrective action can be
 * attached to. That list is one ObservableCollection, filled at construction and refilled whenever
 * a changed-items notification contains an improvement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Autofac;

using GalaSoft.MvvmLight.CommandWpf;

using Microsoft.Practices.Prism;

using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	public class AssessmentCorrectiveActionV1InlineEditorViewModel : UniqueItemEditorViewModelBase<AssessmentCorrectiveActionV1>
	{
		private readonly ObjectivesV1ReviewController _controller;
		/// <summary>
		/// Created once in the constructor and afterwards only cleared and refilled, so a binding
		/// to KnownImprovements keeps seeing the same instance.
		/// </summary>
		private ObservableCollection<AssessmentImprovementV1> _knownImprovements;

		public AssessmentCorrectiveActionV1InlineEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, AssessmentCorrectiveActionV1 corrective)
			: base(lifetimeScope, corrective)
		{
			_controller = controller;
			// The collection and the controller must both exist before fetchKnownImprovements
			// runs, since it clears the one and queries the other.
			_knownImprovements = new ObservableCollection<AssessmentImprovementV1>();

			fetchKnownImprovements();
		}

		public bool IsItemNew
		{
			get
			{
				return _controller.IsItemNew(_itemBeingEdited.Guid);
			}
		}

		protected override AssessmentCorrectiveActionV1 getItemFromDataModel(Guid itemId)
		{
			return _controller.GetCorrectiveAction(itemId);
		}

		protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
		{
			base.handleItemsChanged(changedItems);

			// Only improvement changes alter the list of choices; notifications about corrective
			// actions or other items skip the refetch.
			if (changedItems.OfType<AssessmentImprovementV1>().Any())
			{
				fetchKnownImprovements();
			}
		}

		private void fetchKnownImprovements()
		{
			// Clearing first means a repeated fetch replaces the list instead of appending
			// duplicates of improvements already shown.
			_knownImprovements.Clear();
			_knownImprovements.AddRange(_controller.GetImprovements());
		}

		protected override void invalidateRelativeProperties()
		{
			RaisePropertyChanged(new[] { "CorrectiveActionNumber",
										 "NumberText" });
		}

		protected override void invalidateOwnProperties()
		{
			RaisePropertyChanged(new[] { "ImprovementId",
										 "CapabilityElement",
										 "Description",
										 "OrganizationPointOfContact",
										 "PrimaryResponsibleOrganization",
										 "StartDate",
										 "CompletionDate",
										 "Priority" });
		}

		public ObservableCollection<AssessmentImprovementV1> KnownImprovements
		{
			get
			{
				return _knownImprovements;
			}
		}

		public Guid ImprovementId
		{
			get
			{
				return ItemBeingEdited.ImprovementId;
			}
			set
			{
				// The lambda captures value, and every setter below follows the same
				// one-item-array pattern for the edited item.
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.ImprovementId = value);
			}
		}

		public string CapabilityElement
		{
			get
			{
				return ItemBeingEdited.CapabilityElement;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.CapabilityElement = value);
			}
		}

		public string Description
		{
			get
			{
				return ItemBeingEdited.Description;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.Description = value);
			}
		}

		public string OrganizationPointOfContact
		{
			get
			{
				return ItemBeingEdited.OrganizationPointOfContact;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.OrganizationPointOfContact = value);
			}
		}

		public string PrimaryResponsibleOrganization
		{
			get
			{
				return ItemBeingEdited.PrimaryResponsibleOrganization;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.PrimaryResponsibleOrganization = value);
			}
		}

		public DateTime StartDate
		{
			get
			{
				return ItemBeingEdited.StartDate;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.StartDate = value);
			}
		}

		public DateTime CompletionDate
		{
			get
			{
				return ItemBeingEdited.CompletionDate;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.CompletionDate = value);
			}
		}

		public int Priority
		{
			get
			{
				return ItemBeingEdited.Priority;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.Priority = value);
			}
		}

		/// <summary>
		/// Read through from the controller on each get; nothing in this class raises a change
		/// notification for it.
		/// </summary>
		public bool IsAdvancedAssessmentEnabled
		{
			get { return _controller.IsAdvancedAssessmentEnabled; }
		}

        public bool ShouldShowPriority
        {
            // Ordinal, case-sensitive string comparison: only the exact id "Advanced" shows the
            // priority field, so "advanced" would not match.
            get { return _controller.ExerciseFrameworkId == "Advanced"; }
        }
	}
}
