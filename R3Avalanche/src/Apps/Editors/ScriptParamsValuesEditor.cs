/*
 * Shows one editor per known parameter of an AppParameterValues inside a scrolling flow panel.
 * Assigning AppParametersValues rebuilds the editors only when the parameter list differs from the
 * one last built. It then hands each editor the holder, its name and its hint by position. Edits
 * inside any editor surface as ChangeAppliedToItem. registeredControls and registeredParamInfo are
 * kept index-aligned, which refreshValues relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps.Editors
{
	/// <summary>
	///  A Component that allows for visual manipulation of an AppParameterValues.  
	/// </summary>
	public class ScriptParamsValuesEditor : UserControl
    {
        /* Not Designer assisted attributes */
        List<Control> registeredControls = new List<Control>();
        /// <summary>
        /// Holds exactly the parameters the current editors were built for; needToBuildEditor
        /// compares against it.
        /// </summary>
        List<AppParameterInfo> registeredParamInfo = new List<AppParameterInfo>();


		[System.ComponentModel.DefaultValue(null)]
		[System.ComponentModel.Browsable(false)]
		public AppParameterValues AppParametersValues {
			get {
				return appParameterValues;
			}

			set {
				// Null is ignored and the current editors stay; assigning the same holder again
				// neither rebuilds nor refreshes.
				if(value == null) {
					return;
				}
				//Check if parameters holder is same
				if(appParameterValues != value) {
					appParameterValues = value;
					buildEditor(appParameterValues);
				}
			}
		}

		private AppParameterValues appParameterValues;

        /// <summary>
        /// Build the editor based on the current contents of the parameters holder.
        /// </summary>
		private void buildEditor( AppParameterValues appParameterValues ) {
			// Painting and layout stay suspended across the rebuild, and the finally block resumes
			// them even if an unknown parameter type throws.
			try {
				Utilities.SuspendPainting(this);

				this.flowPanel.SuspendLayout();

				rebuildControlsIfNecessary(appParameterValues);

				refreshValues(appParameterValues);
            } finally {
				this.flowPanel.ResumeLayout(true);

				Utilities.ResumePainting(this);
			}
		}

		private void refreshValues(AppParameterValues appParameterValues) {
			// With no known parameters registeredParamInfo is empty, so the placeholder label is
			// never reached here.
			for( int i = 0 ; i < registeredParamInfo.Count ; ++i ) {
				var paramInfo = registeredParamInfo[i];
				var control = registeredControls[i] as ScriptParamEditor;

				if( control != null )
				{
					control.AppParametersValues = appParameterValues;
					control.ParamName           = paramInfo.ParamName;
					control.UsageHint           = paramInfo.UsageHint;
				}
			}
		}

		private void rebuildControlsIfNecessary( AppParameterValues appParameterValues ) {
			if( !needToBuildEditor(appParameterValues) ) {
				return;
			}

			if( registeredControls.Count > 0 ) {
				try {
					foreach( var control in registeredControls ) {
						ScriptParamEditor scriptParamEditor = control as ScriptParamEditor;

						if( scriptParamEditor != null ) {
							// Unsubscribe before disposing, so a discarded editor can no longer
							// raise ChangeAppliedToItem.
							scriptParamEditor.ChangeAppliedToParameters -= OnParamEditorModifiedParameters;
						}

						control.Parent = null;
						control.Dispose();
					}
				} finally {
					// Cleared in finally, so the list is emptied even when a Dispose throws
					// partway.
					registeredControls.Clear();
				}
			}

			registeredParamInfo.Clear();

			var knownParams = appParameterValues.KnownParameters;

			if( knownParams != null ) {
				foreach( var param in knownParams ) {
					buildEditorForParam(param);
				}
			}
			else {
				// Null KnownParameters shows a placeholder label instead of editors.
				var temp =  new Label() {
					Text = "This command has no parameters to edit"
				};

				addControl(temp);
			}

			registeredParamInfo.Clear();
			// Recorded only after every editor is built; if buildEditorForParam throws, the list
			// stays empty and the next assignment rebuilds.
			registeredParamInfo.AddRange(knownParams ?? new AppParameterInfo[0]);
		}

		private bool needToBuildEditor( AppParameterValues values ) {
			// Null is compared as an empty array, so going from null to an empty array does not
			// rebuild, and the placeholder label stays.
			return !StructureUtils.IsArrayEquals(values.KnownParameters ?? new AppParameterInfo[0], 
			                                     registeredParamInfo.ToArray());
		}

		private void addControl( Control control ) {
			// Editors are 30 pixels narrower than this control and a fixed 20 pixels high.
			control.Width     = Width - 30;
	        control.Height    = 20;
	        control.BackColor = BackColor;
	        control.Parent    = flowPanel;

			registeredControls.Add(control);
		}

        /// <summary>
        /// Construct a ScriptParamEditor for the parameter described by the spec supplied.
        /// </summary>
        /// <param name="spec">Specification of the parameter for which we need an editor</param>
        private void buildEditorForParam( AppParameterInfo spec ) {
            Control paramEditor = null;

            // Each AppParameterType maps to one editor class; the casts below require every one of
            // them to derive from ScriptParamEditor.
            switch( spec.AppParameterType ) {
                case AppParameterType.Bool:
                    paramEditor = new BoolParamEditor();
                    
                    break;
                
                case AppParameterType.Integer:
                    paramEditor = new IntegerParamEditor();
                    
                    break;

                case AppParameterType.String:
                    paramEditor = new StringParamEditor();
                    
                    break;
                
                case AppParameterType.Double:
                    paramEditor = new DoubleParamEditor();
                    
                    break;
                
                case AppParameterType.DateTime:
                    paramEditor = new DateTimeParamEditor();
                    
                    break;
                
                case AppParameterType.TimeSpan:
                    paramEditor = new TimeSpanParamEditor();
                    
                    break;

    			case AppParameterType.Enum:
    				paramEditor = new EnumParamEditor();
    				
    				break;

    			default:
                    throw new ArgumentOutOfRangeException("Unknown parameter type " + spec.AppParameterType);
            }

			((ScriptParamEditor)paramEditor).ToolTipManager = toolTip;

            paramEditor.BackColor   = Color.Transparent;
			((ScriptParamEditor) paramEditor).ChangeAppliedToParameters += OnParamEditorModifiedParameters;

            addControl(paramEditor);
        }

        public event EventHandler ChangeAppliedToItem;

		private void OnParamEditorModifiedParameters(object sender, EventArgs e)
		{
			fireChangeAppliedEvent();
		}

        private void fireChangeAppliedEvent() {
            if( ChangeAppliedToItem != null ) {
                // Sends null EventArgs.
                ChangeAppliedToItem(this, null);
            }
        }

        #region WINFORM Designer Generated Code
        private System.Windows.Forms.FlowLayoutPanel flowPanel;
    	private System.Windows.Forms.ToolTip toolTip;
    	private IContainer components;
    
    	protected override void Dispose( bool disposing )
    	{
    		// components owns the tool tip; base.Dispose disposes the flow panel and editors as
    		// child controls.
    		if( disposing && components != null )
    		{
    			components.Dispose();
    		}
    		base.Dispose( disposing );
    	}
    
    	private void InitializeComponent()
    	{
    		this.components = new System.ComponentModel.Container();
    		this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);

    		this.SuspendLayout();

    		this.flowPanel.AutoScroll = true;
    		this.flowPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(238)))), ((int)(((byte)(255)))));
    		this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
    		this.flowPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    		this.flowPanel.Location = new System.Drawing.Point(0, 0);
    		this.flowPanel.Margin = new System.Windows.Forms.Padding(0);
    		this.flowPanel.Name = "flowPanel";
    		this.flowPanel.Size = new System.Drawing.Size(355, 364);
    		this.flowPanel.TabIndex = 1;

    		this.toolTip.AutoPopDelay = 15000;
    		this.toolTip.InitialDelay = 500;
    		this.toolTip.IsBalloon = true;
    		this.toolTip.ReshowDelay = 100;
    		this.toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
    		this.toolTip.ToolTipTitle = "Usage";

    		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    		this.Controls.Add(this.flowPanel);
    		this.Name = "ScriptParamsValuesEditor";
    		this.Size = new System.Drawing.Size(355, 364);
    		this.ResumeLayout(false);
    	}
    
    	public ScriptParamsValuesEditor()
    	{
    		InitializeComponent();
    	}
        #endregion
    }
}
