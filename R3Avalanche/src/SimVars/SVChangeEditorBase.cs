using System.Windows.Forms;
using R3.Avalanche.SimControls;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Base of the editors of a change to a sim variable: shows the variable's name in varNameLbl,
    /// above the controls that each subclass adds for its kind of change.
    /// </summary>
    public class SVChangeEditorBase : ScenarioElementItemEditorBase
    {
        protected Label varNameLbl;

        public SVChangeEditorBase()
        {
            varNameLbl = new Label();
            varNameLbl.Location = new System.Drawing.Point(20, 20);
            varNameLbl.Name = "varNameLbl";
            varNameLbl.Size = new System.Drawing.Size(231, 22);
            Controls.Add(varNameLbl);
        }

        public virtual ISimEffect Item { get; set; }

        /// <summary>
        /// Shows a newly set item in the editor's controls.
        /// </summary>
        protected void notifyNewItemForEditing()
        {
            copyItemToEditors();
        }
    }
}
