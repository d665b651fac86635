/*
 * Base for WinForms controls that follow design-time component changes. Whenever the control is
 * sited, it subscribes seven handlers to the site's IComponentChangeService, after first
 * unsubscribing them from the service reached through the previous site. The handlers do nothing
 * here; subclasses in the same assembly override the ones they need.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace R3.Avalanche.Plugin.UI
{
	/// <summary>
	/// Hidden from the toolbox and opened in the code view rather than a designer.
	/// </summary>
	[ToolboxItem(false)]
	[DesignerCategory("Code")]
	public abstract class AwareControl : Control
	{
        /// <summary>
        /// Change service of the current site, or null when the control is unsited or the site
        /// offers none.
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
                // Looked up before base.Site changes, so GetService still goes through the old
                // site. Unsubscribing first prevents the handlers from being attached twice when
                // the control is re-sited.
                m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (m_changeService != null)
                {
                    m_changeService.ComponentChanged -= OnComponentChanged;
                    m_changeService.ComponentChanging -= OnComponentChanging;
                    m_changeService.ComponentAdded -= OnComponentAdded;
                    m_changeService.ComponentAdding -= OnComponentAdding;
                    m_changeService.ComponentRemoved -= OnComponentRemoved;
                    m_changeService.ComponentRemoving -= OnComponentRemoving;
                    m_changeService.ComponentRename -= OnComponentRename;
                }

                //Let the base class do what it needs to with the site being set
                base.Site = value;

                //Now go and establish the event handlers we need for the live "control"
                if (value != null)
                {
                    // Looked up again, now through the new site; setting Site to null leaves the
                    // handlers detached.
                    m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                    if (m_changeService != null)
                    {
                        m_changeService.ComponentChanged += OnComponentChanged;
                        m_changeService.ComponentChanging += OnComponentChanging;
                        m_changeService.ComponentAdded += OnComponentAdded;
                        m_changeService.ComponentAdding += OnComponentAdding;
                        m_changeService.ComponentRemoved += OnComponentRemoved;
                        m_changeService.ComponentRemoving += OnComponentRemoving;
                        m_changeService.ComponentRename += OnComponentRename;
                    }
                }
            }
        }

        /// <summary>
        /// No-op hooks; because they are internal, only types in this assembly can override them.
        /// </summary>
        internal virtual void OnComponentChanged(object sender, ComponentChangedEventArgs ce) { }
        internal virtual void OnComponentChanging(object sender, ComponentChangingEventArgs ce) { }
        internal virtual void OnComponentAdded(object sender, ComponentEventArgs ce) { }
        internal virtual void OnComponentAdding(object sender, ComponentEventArgs ce) { }
        internal virtual void OnComponentRemoved(object sender, ComponentEventArgs ce) { }
        internal virtual void OnComponentRemoving(object sender, ComponentEventArgs ce) { }
        internal virtual void OnComponentRename(object sender, ComponentRenameEventArgs ce) { }
    }
}
