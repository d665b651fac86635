/*
 * Backs an inline editor for one strength. It adds a capability level, chosen from the
 * controller's available levels, and an observation statement to the shared observation-item base.
 * Its display number is derived on every read from the controller's numbering of strengths within
 * the item's capability.
 */
using System.Collections.Generic;

using Autofac;

using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;

namespace R3.Avalanche.Client.Framework
{
	public class AssessmentStrengthV1InlineEditorViewModel : ObjectivesV1ObservationItemEditorViewModelBase<AssessmentStrengthV1>
	{
		public AssessmentStrengthV1InlineEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, AssessmentStrengthV1 strength)
			: base(lifetimeScope, controller, strength)
		{
		}

		protected override AssessmentStrengthV1 getItemFromDataModel(System.Guid itemId)
		{
			return _controller.GetStrength(itemId);
		}

		protected override void invalidateRelativeProperties()
		{
			RaisePropertyChanged(new[] { "StrengthNumber",
										 "NumberText" });
		}

		protected override void invalidateOwnProperties()
		{
			base.invalidateOwnProperties();
			// Base properties first, then the two fields this type adds.
			RaisePropertyChanged(new[] { "CapabilityLevel",
										 "ObservationStatement" });
		}

		public IEnumerable<string> KnownCapabilityLevels
		{
			get
			{
				// Returns the controller's sequence itself, re-read on each get, so the choices
				// follow whatever the controller currently offers.
				return _controller.AvailableCapabilityLevels;
			}
		}

		public string CapabilityLevel
		{
			get
			{
				return ItemBeingEdited.CapabilityLevel;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.CapabilityLevel = value);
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

		public int StrengthNumber
		{
			get
			{
				return _controller.GetStrengthNumberWithinCapability(ItemBeingEdited.Guid, ItemBeingEdited.CapabilityId);
			}
		}

		public string NumberText
		{
			get
			{
				// NumberText mirrors StrengthNumber, which is why invalidateRelativeProperties
				// raises both names together.
				return System.String.Format("{0}", StrengthNumber);
			}
		}

		public bool IsAdvancedAssessmentEnabled
		{
			get { return _controller.IsAdvancedAssessmentEnabled; }
		}
	}
}
