using System.Windows.Controls;

namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// Shows one objective of ObjectivesV1ReviewEditor with its capabilities for rating and
    /// assessment.
    /// </summary>
    public partial class ObjectiveV1ReviewEditor : UserControl
    {
        public ObjectiveV1ReviewEditor()
        {
            InitializeComponent();
        }
    }
}
