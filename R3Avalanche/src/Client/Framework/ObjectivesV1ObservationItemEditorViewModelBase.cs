/*
 * Shared base for the observation-item inline editors; it keeps the review controller that the
 * derived editors use for lookups and numbering.
 */
using System.Diagnostics.CodeAnalysis;

using Autofac;

using R3.Avalanche.Client.Modules.ObjectivesV1;

namespace R3.Avalanche.Client.Framework
{
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Expressions can't be evaluated at runtime if missing parenthesis.")]
	public abstract class ObjectivesV1ObservationItemEditorViewModelBase<T> : ManagedObservationItemEditorViewModelBase<T>
		where T : ManagedObservationItem
	{
		protected readonly ObjectivesV1ReviewController _controller;

		public ObjectivesV1ObservationItemEditorViewModelBase(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, T itemBeingEdited)
			: base(lifetimeScope, itemBeingEdited)
		{
			_controller = controller;
		}

		public bool IsItemNew
		{
			get
			{
				// Asks the controller, by the edited item's Guid, whether the item counts as new.
				return _controller.IsItemNew(_itemBeingEdited.Guid);
			}
		}
	}
}
