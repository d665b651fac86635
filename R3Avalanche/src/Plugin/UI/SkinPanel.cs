/*
 * A Panel whose background is painted from a Skin, either stretching the centre with fixed borders
 * or keeping the centre fixed and growing the borders. After each background paint it records the
 * skin's centre region and raises CenterRegionChanged when that region differs. The skin is looked
 * up in SkinBank by SkinID or assigned directly, and "None" clears it so the normal panel
 * background is used. At design time, the Site setter subscribes to the component change service,
 * so editing the skin component repaints the panel and removing it detaches the skin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace R3.Avalanche.Plugin.UI
{
[ToolboxItem(true)]
[DesignerCategory("Code")]
public class SkinPanel : Panel
{	
    private bool inverseStretchStyle;
    private Skin skin;
    private string skinID;

    // this is returned from GetService and is
    //used to track component changes.
    private IComponentChangeService m_changeService;

    
    public SkinPanel() {
	    this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
	    this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
	    this.SetStyle(ControlStyles.UserPaint, true);
	    this.SetStyle(ControlStyles.ResizeRedraw, true);
        // Goes through the SkinID setter. If SkinBank has no "DefaultPanel", both skin and skinID
        // stay null.
        SkinID = "DefaultPanel";
    }
    public override ISite Site {
	    get { return base.Site; }
	    set {
	        // The old service must be fetched before base.Site changes and its handlers removed;
	        // otherwise moving between sites would leave handlers on the old designer. After the
	        // change, handlers attach to the new site's service. A null site has no service, so
	        // nothing is attached.
	        m_changeService =
		        (IComponentChangeService)GetService(typeof(IComponentChangeService));
	        if (m_changeService != null) {
		        m_changeService.ComponentChanged -=
			        new ComponentChangedEventHandler(OnComponentChanged);
		        m_changeService.ComponentChanging -=
			        new ComponentChangingEventHandler(OnComponentChanging);
		        m_changeService.ComponentAdded -=
			        new ComponentEventHandler(OnComponentAdded);
		        m_changeService.ComponentAdding -=
			        new ComponentEventHandler(OnComponentAdding);
		        m_changeService.ComponentRemoved -=
			        new ComponentEventHandler(OnComponentRemoved);
		        m_changeService.ComponentRemoving -=
			        new ComponentEventHandler(OnComponentRemoving);
		        m_changeService.ComponentRename -=
			        new ComponentRenameEventHandler(OnComponentRename);
	        }
	        base.Site = value;
	        m_changeService =
		        (IComponentChangeService)GetService(typeof(IComponentChangeService));
	        if (m_changeService != null) {
		        m_changeService.ComponentChanged +=
			        new ComponentChangedEventHandler(OnComponentChanged);
		        m_changeService.ComponentChanging +=
			        new ComponentChangingEventHandler(OnComponentChanging);
		        m_changeService.ComponentAdded +=
			        new ComponentEventHandler(OnComponentAdded);
		        m_changeService.ComponentAdding +=
			        new ComponentEventHandler(OnComponentAdding);
		        m_changeService.ComponentRemoved +=
			        new ComponentEventHandler(OnComponentRemoved);
		        m_changeService.ComponentRemoving +=
			        new ComponentEventHandler(
			        OnComponentRemoving);
		        m_changeService.ComponentRename +=
			        new ComponentRenameEventHandler(OnComponentRename);
	        }
	    }
    }
    /// <summary>
    /// Empty hooks that subclasses can override.
    /// </summary>
    protected virtual void OnComponentChanging(object sender, ComponentChangingEventArgs ce) { }
    protected virtual void OnComponentAdded(object sender, ComponentEventArgs ce) { }
    protected virtual void OnComponentAdding(object sender, ComponentEventArgs ce) { }
    protected virtual void OnComponentRemoving(object sender, ComponentEventArgs ce) { }
    protected virtual void OnComponentRename(object sender, ComponentRenameEventArgs ce) { }

    protected override void OnPaintBackground(PaintEventArgs pe) {
        if (skin != null) {
            Rectangle newCentreRegion;
	        if ( inverseStretchStyle ) {
		        skin.PaintInverseTo(pe.Graphics, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
                newCentreRegion = skin.GetCenterRegionForInverseStyle(this.ClientSize.Width, this.ClientSize.Height);
	        } else {
		        skin.PaintTo(pe.Graphics, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
                newCentreRegion = skin.GetCenterRegionForNormalStyle(this.ClientSize.Width, this.ClientSize.Height);
            }
            // The region is recomputed on every background paint, and the event fires only when it
            // changes. It is Rectangle.Empty until the first paint with a skin, and the event is
            // raised with null arguments.
            if (newCentreRegion != centerRegion)
            {
                centerRegion = newCentreRegion;
                if (CenterRegionChanged != null)
                    CenterRegionChanged(this, null);
            }
        } else {
            base.OnPaintBackground(pe);
        }
    }
    protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs ce) {
	    if ( ce.Component == skin ) this.Invalidate();
    }
    protected virtual void OnComponentRemoved(object sender, ComponentEventArgs ce) {
	    // Dropping the removed skin stops the panel from painting a component that is no longer in
	    // the designer. skinID is left as it was.
	    if ( ce.Component == skin ) {
	        skin = null;
	        this.Invalidate();
	    }
    }




    //========================================================================
    // Public Properties
    //========================================================================    
    [Category("Appearance")]
    [Description("The skin with which to decorate this panel")]
    public Skin Skin { 
	    get { return skin; }
	    set { 
	        // A direct assignment sets skinID to "" for a skin, or to "None" for null, the same
	        // value the SkinID setter uses to clear the skin.
	        skin = value;
	        if ( skin != null ) {
		        skinID = "";
	        } else skinID = "None";
	        this.Invalidate();
	    }
    }

    [Description("If false, the centre is stretched and the borders stay the same. If true, the centre stays fixed and the borders grow")]
    [DefaultValue(false)]
    public bool InverseStretchStyle { 
	    get { return inverseStretchStyle; }
	    set {
	        if ( inverseStretchStyle != value ) {
		        inverseStretchStyle = value;
		        this.Invalidate();
	        }
	    }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool AutoSizeToSkinNow { 
	    get { return false; }
	    // Works as a command: reading gives false, and setting any value resizes the panel to the
	    // skin's size when a skin is set.
	    set { if ( skin != null ) this.Size = skin.Size; }
    }

    private Rectangle centerRegion = Rectangle.Empty;
    public Rectangle CenterRegion
    {
        get { return centerRegion; }
    }

    public event EventHandler CenterRegionChanged;

    [DefaultValue("DefaultPanel")]
    public string SkinID { 
        get { return skinID; }
        set {
            Skin skin = this.skin;
            // "None" always clears the skin. Any other id is applied only when SkinBank finds it,
            // and an unknown id leaves both the id and the skin as they were.
            if (value == "None")
            {
                skinID = value;
                this.skin = null;
                this.Invalidate();
            }
            else if (SkinBank.RetrieveSkinByID(value, ref skin))
            {
                skinID = value;
                this.skin = skin;
                this.Invalidate();
            }
        }
    }
}
}
