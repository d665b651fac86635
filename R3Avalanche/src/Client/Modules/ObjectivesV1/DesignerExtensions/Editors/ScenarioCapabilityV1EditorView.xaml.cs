/*
 * Code-behind for an editor view that only loads its XAML.
 */
using R3.Avalanche.Client.Framework;
using System.Windows;
using System.Windows.Controls;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.DesignerExtensions.Editors
{
    public partial class ScenarioCapabilityV1EditorView : UserControl
    {
        public ScenarioCapabilityV1EditorView()
        {
            InitializeComponent();
        }
    }
}
