/*
 * Backs an inline editor for one improvement. It adds analysis, observation and reference fields
 * to the shared observation-item base and exposes a command that creates a corrective action
 * linked to an improvement. Reads go through ItemBeingEdited and writes go through
 * RequestChangeItems. The display number is not stored; it is recomputed from the controller on
 * every read, keyed by the item's Guid and its CapabilityId.
 */
using System;
using System.Collections.ObjectModel;

using Autofac;

using GalaSoft.MvvmLight.Command;

using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;

namespace R3.Avalanche.Client.Framework
{
	public class AssessmentImprovementV1InlineEditorViewModel : ObjectivesV1ObservationItemEditorViewModelBase<AssessmentImprovementV1>
	{
		private readonly RelayCommand<AssessmentImprovementV1InlineEditorViewModel> _addCorrectiveActionCommand;
		private readonly ObservableCollection<AssessmentCorrectiveActionV1InlineEditorViewModel> _correctiveActionViews;

		public AssessmentImprovementV1InlineEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, AssessmentImprovementV1 improvement)
			: base(lifetimeScope, controller, improvement)
		{
			// The command takes the target improvement view as its parameter rather than acting on
			// this instance.
			_addCorrectiveActionCommand = new RelayCommand<AssessmentImprovementV1InlineEditorViewModel>(addCorrectiveAction_Execute);

			_correctiveActionViews = new ObservableCollection<AssessmentCorrectiveActionV1InlineEditorViewModel>();
		}

		protected override AssessmentImprovementV1 getItemFromDataModel(Guid itemId)
		{
			return _controller.GetImprovement(itemId);
		}

		public RelayCommand<AssessmentImprovementV1InlineEditorViewModel> AddCorrectiveActionCommand
		{
			get
			{
				return _addCorrectiveActionCommand;
			}
		}

		public ObservableCollection<AssessmentCorrectiveActionV1InlineEditorViewModel> CorrectiveActionViews
		{
			get
			{
				return _correctiveActionViews;
			}
		}

		private void addCorrectiveAction_Execute(AssessmentImprovementV1InlineEditorViewModel improvementView)
		{
			// The new corrective action is linked by setting its ImprovementId to the Guid of the
			// parameter's item, so a null command parameter would throw here.
			this.RequestAddItems(new[] { new AssessmentCorrectiveActionV1 { ImprovementId = improvementView.ItemBeingEdited.Guid } });
		}

		protected override void invalidateRelativeProperties()
		{
			RaisePropertyChanged(new[] { "ImprovementNumber",
										 "NumberText" });
		}

		protected override void invalidateOwnProperties()
		{
			// Base first, then this type's extra fields, so one call raises the shared observation
			// properties as well.
			base.invalidateOwnProperties();
			RaisePropertyChanged(new[] { "Analysis",
										 "ObservationStatement",
										 "Reference" });
		}

		public string Analysis
		{
			get
			{
				return ItemBeingEdited.Analysis;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.Analysis = value);
			}
		}

		public string ObservationStatement
		{
			get
			{
				return ItemBeingEdited.ObservationStatement;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.ObservationStatement = value);
			}
		}

		public string Reference
		{
			get
			{
				return ItemBeingEdited.Reference;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.Reference = value);
			}
		}

		public int ImprovementNumber
		{
			get
			{
				// Position of this improvement among those with the same capability, as the
				// controller reports it; recomputed on every read.
				return _controller.GetImprovementNumberWithinCapability(ItemBeingEdited.Guid, ItemBeingEdited.CapabilityId);
			}
		}

		public string NumberText
		{
			get
			{
				// Formats the number as plain text, so an improvement number of 3 becomes "3".
				return String.Format("{0}", ImprovementNumber);
			}
		}

		public bool IsAdvancedAssessmentEnabled
		{
			get { return _controller.IsAdvancedAssessmentEnabled; }
		}
	}
}
