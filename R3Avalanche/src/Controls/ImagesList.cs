/*
 * Holds a list of named images: ImagesList is a component that forwards lookups to an
 * ImageCollection. The collection keeps a list of ImageEntry items and a nickname-to-entry
 * dictionary in step. Add rejects duplicate nicknames, and both Add and Remove recompute the
 * largest image width and height. A failed lookup returns something different depending on how it
 * is made: an out-of-range index gives the first entry or a placeholder entry, the string indexer
 * gives a shared placeholder bitmap, and GetImageByNickname gives null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace R3.Avalanche.Controls {
  [Serializable]
  public class ImagesList : System.ComponentModel.Component {
    
    public ImagesList(System.ComponentModel.IContainer container) {
      container.Add(this);
      InitializeComponent();
    }

    public ImagesList() {
      InitializeComponent();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public ImageCollection Images {
      get { return images; }
      set { images = value; }
    }
    
    public Image ImageAt(int index) {
      return images[index].Image;
    }
    
    public Size MaximumSize {
      get { return images.MaximumSize; }     
    }
    
    public Image GetImageByNickname(string nickname) {
      return images.GetImageByNickname(nickname);
    }
    
    /// <summary>
    /// Goes through GetImageByNickname, so an unknown nickname gives null here, not the
    /// collection's placeholder bitmap.
    /// </summary>
    public Image this[string nickname] {
      get { return images.GetImageByNickname(nickname); }
    }    

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
    }
    #endregion

    private System.ComponentModel.Container components = null;
    private ImageCollection images = new ImageCollection();
  }



  [Serializable]
  public class ImageCollection : System.Collections.CollectionBase {
    public ImageCollection() {    
      // The placeholder bitmap is static. It is drawn by the first collection built with this
      // constructor and then shared by every collection.
      if (DEFAULT_IMAGE == null) {
        DEFAULT_IMAGE = new Bitmap(21, 21);
        Graphics.FromImage(DEFAULT_IMAGE).DrawLine(Pens.Red, 1, 1, 48, 48);
        Graphics.FromImage(DEFAULT_IMAGE).DrawLine(Pens.Red, 48, 1, 1, 48);
        Graphics.FromImage(DEFAULT_IMAGE).DrawRectangle(Pens.Red, 1, 1, 48, 48);
      }
    }
    
    /// <summary>
    /// Entries pass through addEntry, so duplicate nicknames in the source still throw; the size is
    /// computed once after all entries are added.
    /// </summary>
    public ImageCollection(ImageCollection reference) {
      foreach (ImageEntry entry in reference) {
        addEntry(entry);
      }
      recalcMaxSize();
    }
    
    private void recalcMaxSize() {
      // Entries without an image report -1 and never raise the maximum; an empty list leaves the
      // stored size unchanged.
      if (this.List.Count > 0) {
        maximumSize.Width = maximumSize.Height = 0;
        foreach (ImageEntry entry in this.List) {
          if (entry.ImageWidth > maximumSize.Width) {
            maximumSize.Width = entry.ImageWidth;
          }
          if (entry.ImageHeight > maximumSize.Height) {
            maximumSize.Height = entry.ImageHeight;
          }
        }
      }
    }

    public ImageEntry this[int index] {
      get {
        // A negative index passes this check and reaches List, which throws. An index at or past
        // Count returns the first entry, or a placeholder entry when the collection is empty.
        if (index < this.List.Count) {
          return (ImageEntry)this.List[index];
        } else {
          return this.Count > 0 ? (ImageEntry)this.List[0] : new ImageEntry(DEFAULT_IMAGE);
        }
      }
      set {
        this.List[index] = value;
      }
    }

    public Image this[string imageKey] {
      get {
        if (!nicknameToEntry.ContainsKey(imageKey)) {
          return DEFAULT_IMAGE;
        }
        return nicknameToEntry[imageKey].Image;
      }
    }

    public void Add(ImageEntry image) {
      addEntry(image);
      recalcMaxSize();
    }

    private void addEntry(ImageEntry entry) {
      // Entries built without a nickname all share "", so only one of them can be added; a null
      // nickname makes the dictionary lookup throw.
      if (!nicknameToEntry.ContainsKey(entry.Nickname)) {
        this.List.Add(entry);
        nicknameToEntry[entry.Nickname] = entry;
      } else {
        throw new Exception("An image with the nickname '" + entry.Nickname + "' already exists");
      }
    }

    public void Remove(ImageEntry image) {
      this.List.Remove(image);
      nicknameToEntry.Remove(image.Nickname);
      recalcMaxSize();
    }

    public int IndexOf(ImageEntry image) {
      return this.List.IndexOf(image);
    }

    public Image GetImageByNickname(string nickname) {
      return nicknameToEntry.ContainsKey(nickname) ? nicknameToEntry[nickname].Image : null;
    }
    
    /// <summary>
    /// Recomputed on every read, so the result reflects images that were swapped on entries after
    /// they were added.
    /// </summary>
    public Size MaximumSize {
      get {
        recalcMaxSize();
        return maximumSize;
      }
    }

    #region Private Variables

    private static Bitmap DEFAULT_IMAGE = null;

    private Size maximumSize = new Size(0, 0);

    private Dictionary<string, ImageEntry> nicknameToEntry = new Dictionary<string, ImageEntry>();

    #endregion
  }

  /// <summary>
  /// Represents an image entry in an ImageCollection.
  /// </summary>
  [Serializable]
  public class ImageEntry {
    public ImageEntry() { }
    public ImageEntry(string nickname, Image image) {
      this.nickname = nickname;
      this.image = image;
    }
    public ImageEntry(Image image) {
      this.image = image;
    }

    public Image Image {
      get { return image; }
      set { image = value; }
    }

    public string Nickname {
      get { return nickname; }
      set { nickname = value; }
    }

    public int ImageWidth {
      get { return image == null ? -1 : image.Width; }
    }

    public int ImageHeight {
      get { return image == null ? -1 : image.Height; }
    }

    /// <summary>
    /// With nickname "logo" and a 16x16 image this gives "logo (16x16)"; with no nickname and no
    /// image it gives "Null Image".
    /// </summary>
    public override string ToString() {
      return image == null ? (nickname == "" ? "Null Image" : nickname) :
        (nickname == "" ? "Image" : nickname) + String.Format(" ({0}x{1})", image.Width, image.Height);
    }

    private Image image;
    private string nickname = "";
  }
}
