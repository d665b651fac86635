/*
 * Abstract WinForms control base that follows designer component events. Whenever its Site is
 * assigned, it detaches its handlers from the change service of the outgoing site and attaches
 * them to the change service of the incoming one. The seven handlers are empty here, and
 * subclasses override them to react to changes, additions, removals and renames on the design
 * surface.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Keeps the class out of the designer toolbox and makes its file open in code view instead of
	/// the visual designer.
	/// </summary>
	[ToolboxItem(false),
	DesignerCategory("Code")]
	public abstract class AwareControl : Control
	{
		/// <summary>
		/// Holds the change service last looked up through GetService; the Site setter refreshes it
		/// before detaching and again after the site changes.
		/// </summary>
		private IComponentChangeService m_changeService;

		public override ISite Site
		{
			get
			{
				return base.Site;
			}
			set
			{
				// Runs before base.Site is replaced, so GetService still queries the outgoing site
				// and finds the service the handlers were attached to.
				m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

				if (m_changeService != null)
				{
					// New delegate instances can remove the old ones because delegates compare
					// equal by target and method. Without this step the handlers would stay
					// attached to the old service, and assigning the same site again would fire
					// each one twice.
					m_changeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
					m_changeService.ComponentChanging -= new ComponentChangingEventHandler(OnComponentChanging);
					m_changeService.ComponentAdded -= new ComponentEventHandler(OnComponentAdded);
					m_changeService.ComponentAdding -= new ComponentEventHandler(OnComponentAdding);
					m_changeService.ComponentRemoved -= new ComponentEventHandler(OnComponentRemoved);
					m_changeService.ComponentRemoving -= new ComponentEventHandler(OnComponentRemoving);
					m_changeService.ComponentRename -= new ComponentRenameEventHandler(OnComponentRename);
				}

				base.Site = value;

				// With a null site the handlers are left detached.
				if (value != null)
				{
					m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

					if (m_changeService != null)
					{
						m_changeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
						m_changeService.ComponentChanging += new ComponentChangingEventHandler(OnComponentChanging);
						m_changeService.ComponentAdded += new ComponentEventHandler(OnComponentAdded);
						m_changeService.ComponentAdding += new ComponentEventHandler(OnComponentAdding);
						m_changeService.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);
						m_changeService.ComponentRemoving += new ComponentEventHandler(OnComponentRemoving);
						m_changeService.ComponentRename += new ComponentRenameEventHandler(OnComponentRename);
					}
				}
			}
		}

		/// <summary>
		/// Being internal, these hooks can only be overridden by types in the same assembly.
		/// </summary>
		internal virtual void OnComponentChanged(object sender, ComponentChangedEventArgs ce){}

		internal virtual void OnComponentChanging(object sender, ComponentChangingEventArgs ce){}

		internal virtual void OnComponentAdded(object sender, ComponentEventArgs ce){}

		internal virtual void OnComponentAdding(object sender, ComponentEventArgs ce){}

		internal virtual void OnComponentRemoved(object sender, ComponentEventArgs ce){}

		internal virtual void OnComponentRemoving(object sender, ComponentEventArgs ce){}

		internal virtual void OnComponentRename(object sender, ComponentRenameEventArgs ce){}
	}
}
