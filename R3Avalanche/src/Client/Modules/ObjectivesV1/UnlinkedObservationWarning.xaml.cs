using System.Windows.Controls;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    /// <summary>
    /// The note that the inline observation editors show while their observation is linked to no
    /// capability.
    /// </summary>
    public partial class UnlinkedObservationWarning : UserControl
    {
        public UnlinkedObservationWarning()
        {
            InitializeComponent();
        }
    }
}
