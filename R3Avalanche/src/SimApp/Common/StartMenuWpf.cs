/*
 * Shows the simulated start menu as a borderless, topmost window that owns its StartMenuViewModel
 * and binds to it through DataContext. Application buttons are generated from the model's
 * Applications collection, and three fixed entries at the bottom raise events for the host to
 * handle. Visibility follows the model's IsMenuShowing through a PropertyChanged handler: Start
 * hides the menu, ToggleVisibility flips it, and losing activation, clicking an entry or the
 * exercise ending set it false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using R3.Avalanche.Apps;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.SimApp.Common
{
    /// <summary>
    /// The simulated OS start menu: a borderless WPF window above the hub that lists the available
    /// applications and offers the Avalanche entries. Its visibility follows the model's
    /// IsMenuShowing.
    /// </summary>
    public class StartMenuWpf : Window
    {
        /// <summary>
        /// Each event is raised through raise, so raising it does nothing while no handler is
        /// attached.
        /// </summary>
        public event Action OnViewProceduresRequested;
        public event Action OnMainApplicationShowRequested;
        public event Action OnMainApplicationHelpRequested;

        private readonly StartMenuViewModel model = new StartMenuViewModel();

        public StartMenuWpf()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            // Every binding below resolves against the model, so DataContext must be the model
            // before the menu is used.
            DataContext = model;

            var applications = new ItemsControl();
            var itemTemplate = new DataTemplate();
            var button = new FrameworkElementFactory(typeof(Button));
            // These paths are read from each item of Applications, an AppDetailsViewModel, not
            // from the window's model.
            button.SetBinding(ContentControl.ContentProperty, new Binding("AppMenuName"));
            button.SetBinding(Button.CommandProperty, new Binding("StartApplicationCommand"));
            itemTemplate.VisualTree = button;
            applications.ItemTemplate = itemTemplate;
            applications.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Applications"));

            var panel = new DockPanel();
            var avalancheEntries = new StackPanel();
            avalancheEntries.Children.Add(createEntry("Show Avalanche", () => raise(OnMainApplicationShowRequested)));
            avalancheEntries.Children.Add(createEntry("View Procedures", () => raise(OnViewProceduresRequested)));
            avalancheEntries.Children.Add(createEntry("Help", () => raise(OnMainApplicationHelpRequested)));
            // The bottom entries are added before the ScrollViewer because a DockPanel lets its
            // last child fill the remaining space.
            DockPanel.SetDock(avalancheEntries, Dock.Bottom);
            panel.Children.Add(avalancheEntries);
            panel.Children.Add(new ScrollViewer { Content = applications });
            Content = panel;

            // IsMenuShowing raises a change only when its value differs, so this handler runs once
            // per real change.
            model.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsMenuShowing")
                    Visibility = model.IsMenuShowing ? Visibility.Visible : Visibility.Hidden;
            };
            // Clicking elsewhere closes the menu, as a desktop start menu does.
            Deactivated += (sender, e) => model.IsMenuShowing = false;
        }

        public StartMenuViewModel Model
        {
            get { return model; }
        }

        public IAppTaskStarter TaskStarter
        {
            get { return model.TaskStarter; }
            set { model.TaskStarter = value; }
        }

        /// <summary>
        /// Makes the window ready to show; it stays hidden until toggled.
        /// </summary>
        public void Start()
        {
            // The setter does nothing when the value is already false, as it is at first, so the
            // window is also hidden directly.
            model.IsMenuShowing = false;
            Visibility = Visibility.Hidden;
        }

        public void ToggleVisibility()
        {
            model.IsMenuShowing = !model.IsMenuShowing;
            // The window must be active for the Deactivated handler to close the menu later, when
            // focus moves away.
            if (model.IsMenuShowing)
                Activate();
        }

        /// <summary>
        /// When the exercise is ending, no more applications are started from the menu.
        /// </summary>
        public void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
        {
            // Other proximities are ignored, and nothing in this class enables the window again.
            if (proximity == ExerciseEndingProximity.Ending)
            {
                model.IsMenuShowing = false;
                IsEnabled = false;
            }
        }

        public void RegisterAvailableApps(AppDetails[] availableApps)
        {
            model.RegisterAvailableApps(availableApps);
        }

        private Button createEntry(string caption, Action onClick)
        {
            var entry = new Button { Content = caption };
            entry.Click += (sender, e) =>
            {
                // The menu is hidden before the entry's action runs.
                model.IsMenuShowing = false;
                onClick();
            };
            return entry;
        }

        private static void raise(Action handler)
        {
            if (handler != null)
                handler();
        }
    }
}
