using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace R3.Avalanche.Controls {
  /// <summary>
  /// Designer component that holds one image so it can be set once and referenced by other
  /// components.
  /// </summary>
  public class ImageHolder : System.ComponentModel.Component {

    [DefaultValue(null)]
    public Image Image {
      get { return image; }
      set { image = value; }
    }

    /// <summary>
    /// Reports 0 when there is no image, whereas ImageEntry reports -1.
    /// </summary>
    public int Width {
      get {
        return image == null ? 0 : image.Width;
      }
    }
    
    public int Height {
      get {
        return image == null ? 0 : image.Height;
      }
    }

    /// <summary>
    /// Registering with the container means it is disposed along with that container.
    /// </summary>
    public ImageHolder(System.ComponentModel.IContainer container) {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      /// 
      container.Add(this);
      InitializeComponent();
    }

    public ImageHolder() {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      /// 
      InitializeComponent();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      // The held Image is not disposed here.
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }
    #endregion

    private System.ComponentModel.Container components = null;
    private Image image;
  }
}
