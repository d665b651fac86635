/*
 * A user control that edits a condition held as a PluginConditionEffect. It shows the condition's
 * description and help text, and a red status label about its version, above a parameter-values
 * editor loaded with the condition's Parameters. Loading goes through copyItemToEditors and saving
 * through copyEditorsToItem, and both work on the object assigned to Item. Edits made in the
 * parameter editor are passed on through notifyItemChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using R3.Avalanche.Controls;
using R3.Avalanche.Types;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimControls;

namespace R3.Avalanche.Apps
{
	public class PluginConditionEditor : ScenarioElementItemEditorBase, ISimConditionEditor
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set only through Item and must be non-null before loading or saving, because both read
		/// its Condition member directly.
		/// </summary>
		private PluginConditionEffect myCondition = null;
		private R3.Avalanche.Controls.SkinPanel editorsPanel;
		private Panel topPanel;
		private SmartLabel helpUsageLabel;
		private SmartLabel descriptionLabel;
		private SmartLabel statusVersionLabel;

        private R3.Avalanche.Apps.Editors.ScriptParamsValuesEditor paramsEditor;

		public PluginConditionEditor()
		{
			InitializeComponent();

            // Subscribed after InitializeComponent has created paramsEditor; before that call the
            // field is still null.
            paramsEditor.ChangeAppliedToItem += new System.EventHandler(paramsEditor_ChangeAppliedToItem);
		}//---------------------------------------

        private void paramsEditor_ChangeAppliedToItem(object sender, System.EventArgs e)
        {
            notifyItemChanged();
        }//---------------------------------------

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}//---------------------------------------

		#region Component Designer generated code
		/// <summary> 
		/// required method - don't modify
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginConditionEditor));
            this.topPanel = new System.Windows.Forms.Panel();
            this.helpUsageLabel = new Controls.SmartLabel();
            this.descriptionLabel = new Controls.SmartLabel();
            this.editorsPanel = new Controls.SkinPanel();
            this.paramsEditor = new R3.Avalanche.Apps.Editors.ScriptParamsValuesEditor();
            this.statusVersionLabel = new R3.Avalanche.Controls.SmartLabel();
            this.topPanel.SuspendLayout();
            this.editorsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPanel
            // 
            this.topPanel.AutoSize = true;
            this.topPanel.Controls.Add(this.statusVersionLabel);
            this.topPanel.Controls.Add(this.helpUsageLabel);
            this.topPanel.Controls.Add(this.descriptionLabel);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(5, 5);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(406, 137);
            this.topPanel.TabIndex = 2;
            // 
            // helpUsageLabel
            // 
            this.helpUsageLabel.AutoSize = true;
            this.helpUsageLabel.CustomFont = null;
            this.helpUsageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpUsageLabel.ForeColor = System.Drawing.Color.DimGray;
            this.helpUsageLabel.Location = new System.Drawing.Point(5, 27);
            this.helpUsageLabel.MaximumSize = new System.Drawing.Size(400, 200);
            this.helpUsageLabel.Name = "helpUsageLabel";
            this.helpUsageLabel.Size = new System.Drawing.Size(397, 69);
            this.helpUsageLabel.TabIndex = 4;
            this.helpUsageLabel.Text = resources.GetString("helpUsageLabel.Text");
            this.helpUsageLabel.TrimmingMode = System.Drawing.StringTrimming.None;
            this.helpUsageLabel.UseCompatibleTextRendering = true;
            this.helpUsageLabel.WordWrap = true;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.CustomFont = null;
            this.descriptionLabel.FitTextToExtents = true;
            this.descriptionLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.descriptionLabel.ForeColor = System.Drawing.Color.Black;
            this.descriptionLabel.Location = new System.Drawing.Point(5, 3);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(398, 26);
            this.descriptionLabel.TabIndex = 3;
            this.descriptionLabel.Text = "Check if a new incident is already in incident list";
            this.descriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.descriptionLabel.TrimmingMode = System.Drawing.StringTrimming.None;
            this.descriptionLabel.UseCompatibleTextRendering = true;
            // 
            // editorsPanel
            // 
            this.editorsPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(238)))), ((int)(((byte)(255)))));
            this.editorsPanel.Controls.Add(this.paramsEditor);
            this.editorsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editorsPanel.Location = new System.Drawing.Point(5, 142);
            this.editorsPanel.Name = "editorsPanel";
            this.editorsPanel.Padding = new System.Windows.Forms.Padding(1);
            this.editorsPanel.Size = new System.Drawing.Size(406, 329);
            this.editorsPanel.Skin = null;
            this.editorsPanel.SkinID = "None";
            this.editorsPanel.TabIndex = 1;
            // 
            // paramsEditor
            // 
            this.paramsEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paramsEditor.Location = new System.Drawing.Point(1, 1);
            this.paramsEditor.Name = "paramsEditor";
            this.paramsEditor.Size = new System.Drawing.Size(404, 327);
            this.paramsEditor.TabIndex = 0;
            // 
            // statusVersionLabel
            // 
            this.statusVersionLabel.CustomFont = null;
            this.statusVersionLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusVersionLabel.ForeColor = System.Drawing.Color.Red;
            this.statusVersionLabel.Location = new System.Drawing.Point(5, 101);
            this.statusVersionLabel.MaximumSize = new System.Drawing.Size(400, 200);
            this.statusVersionLabel.Name = "statusVersionLabel";
            this.statusVersionLabel.Size = new System.Drawing.Size(397, 36);
            this.statusVersionLabel.TabIndex = 5;
            this.statusVersionLabel.Text = "This version of condition is no longer used. Please re-add the equivalent version" +
    " of this condition";
            this.statusVersionLabel.TrimmingMode = System.Drawing.StringTrimming.None;
            this.statusVersionLabel.UseCompatibleTextRendering = true;
            this.statusVersionLabel.WordWrap = true;
            // 
            // PluginConditionEditor
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(232)))), ((int)(((byte)(243)))));
            this.Controls.Add(this.editorsPanel);
            this.Controls.Add(this.topPanel);
            this.Name = "PluginConditionEditor";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(416, 476);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.editorsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		#region ISimEditor interface implementation
		[DefaultValue(null)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public R3.Avalanche.Types.ISimCondition Item
		{
			get { return myCondition; }
			// The cast throws InvalidCastException for any ISimCondition that is not a
			// PluginConditionEffect, while null passes through.
			set { myCondition = (PluginConditionEffect) value; }
		}//----------------------------------------

		protected override void copyItemToEditorsInternal()
		{
			copyItemToEditors(myCondition);
		}//---------------------------------------
	
		protected override void copyEditorsToItemInternal()
		{
			copyEditorsToItem(myCondition);
		}//---------------------------------------
		#endregion	

		private void copyItemToEditors(PluginConditionEffect condition)
		{
			descriptionLabel.Text = condition.Condition.Description;
			string helpString = condition.Condition.HelpUsage;
			// Null or empty help text is replaced by a fixed fallback, so the label is never left
			// blank.
			if(String.IsNullOrEmpty(helpString)) {
				helpString = "No usage information available.";
			}//endif
			helpUsageLabel.Text = helpString;

            // The editor receives the condition's own Parameters, and copyEditorsToItem later
            // assigns back whatever the editor then holds.
            paramsEditor.AppParametersValues = condition.Condition.Parameters; 

			refreshStatusVersionLabel(condition);
		}//-------------------------------------

        private void copyEditorsToItem(PluginConditionEffect condition)
        {
            condition.Condition.Parameters = paramsEditor.AppParametersValues;
        }//-------------------------------------

		/// <summary>
		/// Hides the label when there is no plugin group or the versions match. It shows the label
		/// when the stored version differs from the version advertised for the same name, or when
		/// no supported condition has that name.
		/// </summary>
		private void refreshStatusVersionLabel(PluginConditionEffect condition)
		{
			if(pluginGroup == null) { 
				statusVersionLabel.Visible = false;
				return;
			}//endif

			// Only the first entry with a matching ConditionName counts. For example, stored
			// VersionNumber 1 against an advertised 2 shows the label, and 2 against 2 hides it.
			foreach(AppConditionInfo ac_info in pluginGroup.SupportedAppConditions) {
				if(ac_info.ConditionName == condition.Condition.ConditionName) {
					int condVersionNo = condition.Condition.VersionNumber;
					int currentVersionNo = ac_info.VersionNumber;
					// The text is restored because an earlier call may have left the
					// not-registered message in the label.
					statusVersionLabel.Text = "This version of condition is no longer used. Please re-add the equivalent version of this condition";  
					statusVersionLabel.Visible = (condVersionNo == currentVersionNo)? false : true;
					return;
				}//endif
			}//endforeach

			statusVersionLabel.Text = "The associated condition is not registered by any of registered plugin.";
			statusVersionLabel.Visible = true;
		}//-------------------------------------

        #region IGuiControl implementation
        /// <summary>
        /// Explicit IGuiControl members, each forwarding to the same member of this control.
        /// </summary>
        Control IGuiControl.Parent { get { return this.Parent; } set { this.Parent = value; } }
        int IGuiControl.Top { get { return this.Top; } }
        int IGuiControl.Left { get { return this.Left; } }
        int IGuiControl.Width { get { return this.Width; } }
        int IGuiControl.Height { get { return this.Height; } }
        void IGuiControl.SetBounds(int x, int y, int width, int height) { this.SetBounds(x, y, width, height); }
        Size IGuiControl.PreferredSize { get { return this.PreferredSize; } }
        Size IGuiControl.Size { get { return this.Size; } set { this.Size = value; } }
        Point IGuiControl.Location { get { return this.Location; } set { this.Location = value; } }
        bool IGuiControl.Visible { get { return this.Visible; } set { this.Visible = value; } }
        void IGuiControl.SendToBack() { this.SendToBack(); }
        void IGuiControl.BringToFront() { this.BringToFront(); }
        
        bool IGuiControl.Focus()
        {
            return (base.Focus());
        }
        #endregion

	}//endclass
}//endnamespace
