/*
 * Edits one exercise contact, chosen by ExerciseContactId. The view model keeps no copy of the
 * contact: every property read or write looks it up again through the controller. Changing the id
 * or receiving a matching change notification therefore only needs to raise property-changed for
 * all six fields. A missing controller or a missing contact yields a blank placeholder object, so
 * bindings still get values.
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
	public class ExerciseContactV1EditorViewModel : ExtensionEditorViewModelBase
	{
		private Guid _exerciseContactId;
		private readonly ObjectivesV1ReviewController _controller;

		public ExerciseContactV1EditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller)
			: base(lifetimeScope)
		{
			_controller = controller;
		}

		public Guid ExerciseContactId
		{
			get
			{
				return _exerciseContactId;
			}
			set
			{
				_exerciseContactId = value;
				// Rebinding to another contact changes every field's value, so all of them are
				// raised.
				invalidateProperties();
			}
		}

		protected override void handleItemsChanged(System.Collections.Generic.IEnumerable<IGuiEditableItem> changedItems)
		{
			var pointsOfContact = changedItems.OfType<ExerciseContactV1>().ToList();

			// Notifications about other contacts are ignored; only a change to the contact with
			// the current id refreshes the fields.
			var changedContact = pointsOfContact.FirstOrDefault(c => c.Guid == _exerciseContactId);

			if (changedContact != null)
			{
				invalidateProperties();
			}
		}

		protected override void refreshFromDocument()
		{
			invalidateProperties();
		}

		private void invalidateProperties()
		{
			RaisePropertyChanged(new[] { "Name",
										 "Title",
										 "Email",
										 "Address",
										 "Agency",
										 "PhoneNumber" });
		}

		private ExerciseContactV1 exerciseContact
		{
			get
			{
				if (_controller == null)
				{
					// Without a controller, each read returns a new blank contact that is not tied
					// to the current id.
					return new ExerciseContactV1();
				}

				ExerciseContactV1 contact = _controller.GetExerciseContact(_exerciseContactId);

				if (contact == null)
				{
					// The placeholder keeps the requested id, so the object passed to
					// RequestChangeItems carries that Guid.
					contact = new ExerciseContactV1();
					contact.Guid = _exerciseContactId;
				}

				return contact;
			}
		}

		public string Name
		{
			get
			{
				return exerciseContact.Name;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.Name = value);
			}
		}

		public string Title
		{
			get
			{
				return exerciseContact.Title;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.Title = value);
			}
		}

		public string Email
		{
			get
			{
				return exerciseContact.Email;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.Email = value);
			}
		}

		public string Address
		{
			get
			{
				return exerciseContact.Address;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.Address = value);
			}
		}

		public string Agency
		{
			get
			{
				return exerciseContact.Agency;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.Agency = value);
			}
		}

		public string PhoneNumber
		{
			get
			{
				return exerciseContact.PhoneNumber;
			}
			set
			{
				this.RequestChangeItems(new[] { exerciseContact }, s => s.PhoneNumber = value);
			}
		}
	}
}
