/*
 * Panel version of the site-tracking pattern. Setting Site moves seven designer event
 * subscriptions from the change service of the old site to that of the new one. A subclass is then
 * told about component changes, additions, removals and renames on whatever design surface
 * currently hosts it. The hooks are protected virtual no-ops, so a subclass in any assembly can
 * override them.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Hides the panel from the toolbox and opens its file in code view rather than the designer.
	/// </summary>
	[ToolboxItem(false),
	DesignerCategory("Code")]
	public class AwarePanel : Panel
	{
		/// <summary>
		/// Change service from the latest GetService lookup; reassigned on both sides of the site
		/// swap.
		/// </summary>
		private IComponentChangeService m_changeService;

		#region Constructors

		public AwarePanel()
			: base()
		{ }

		#endregion

		#region  Properties

		public override ISite Site
		{
			get
			{
				return base.Site;
			}

			set
			{
				// Looked up before base.Site changes, so this is still the service of the outgoing
				// site.
				m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

				if (m_changeService != null)
				{
					// Detaching first keeps each handler subscribed at most once. Removal with
					// fresh delegates works because delegate equality compares target and method.
					m_changeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
					m_changeService.ComponentChanging -= new ComponentChangingEventHandler(OnComponentChanging);
					m_changeService.ComponentAdded -= new ComponentEventHandler(OnComponentAdded);
					m_changeService.ComponentAdding -= new ComponentEventHandler(OnComponentAdding);
					m_changeService.ComponentRemoved -= new ComponentEventHandler(OnComponentRemoved);
					m_changeService.ComponentRemoving -= new ComponentEventHandler(OnComponentRemoving);
					m_changeService.ComponentRename -= new ComponentRenameEventHandler(OnComponentRename);
				}

				base.Site = value;

				// No null check on value is needed here: with no site, GetService returns null and
				// the block below is skipped.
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

		#endregion

		#region  Methods

		/// <summary>
		/// Protected virtual, so subclasses in any assembly can override these empty defaults.
		/// </summary>
		protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs ce){}

		protected virtual void OnComponentChanging(object sender, ComponentChangingEventArgs ce){}

		protected virtual void OnComponentAdded(object sender, ComponentEventArgs ce){}

		protected virtual void OnComponentAdding(object sender, ComponentEventArgs ce){}

		protected virtual void OnComponentRemoved(object sender, ComponentEventArgs ce){}

		protected virtual void OnComponentRemoving(object sender, ComponentEventArgs ce){}

		protected virtual void OnComponentRename(object sender, ComponentRenameEventArgs ce){}

		#endregion
	}
}
