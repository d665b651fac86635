/*
 * Loads skin images from the resource set named after this class and caches them in two static
 * tables, one for panel skins and one for button skins, each keyed by id. A lookup checks its
 * table first. On a miss it fetches the bitmap from resources, wraps it with fixed border sizes,
 * stores it and returns it through the ref argument with true. A missing or non-bitmap resource
 * returns false, leaves the ref argument untouched and is not cached, so the next call for that id
 * queries resources again.
 */
using System;
using System.Drawing;
using System.Resources;

namespace R3.Avalanche.Controls
{
    public class SkinBank
    {
        	
	    static private System.Collections.Hashtable skins = new System.Collections.Hashtable();
        static private System.Collections.Hashtable buttonSkins = new System.Collections.Hashtable();
	    static private ResourceManager resources = new ResourceManager("R3.Avalanche.Controls.SkinBank",typeof(R3.Avalanche.Controls.SkinBank).Assembly);

	    static public bool RetrieveSkinByID(string id, ref Skin found)
	    {
		    if(skins.ContainsKey(id))
		    {
			    found = (Skin)skins[id];
			    return true;
		    }
		
		    Object obj = resources.GetObject(id);
		    if(obj is Bitmap)
		    {
			    Bitmap bmp = (Bitmap)obj;
			    Skin skin = new Skin();
			    // Borders are fixed here for every resource-loaded panel skin: 24 pixels at the
			    // top and 16 on the other three sides.
			    skin.TopBorder = 24;
			    skin.BottomBorder = 16;
			    skin.LeftBorder = 16;
                skin.RightBorder = 16;
			    skin.MainImage = bmp;
			    skins[id] = skin;
			    found = skin;
			    return true;
		    }
		    else 
		    {
			    return false;
		    }
	    }

        static public bool RetrieveButtonSkinById(string id, ref ButtonSkin found)
	    {
            if (buttonSkins.ContainsKey(id))
            {
                found = (ButtonSkin)buttonSkins[id];
                return true;
		    }

            // Only the "Up" image decides success. For id "X" the resources "XUp", "XDown",
            // "XOver" and "XDisabled" are read, and any of the last three that is missing or not a
            // Bitmap leaves that image unset by this method.
            Object obj = resources.GetObject(id + "Up");
            if (obj is Bitmap)
            {
                Bitmap bmp = (Bitmap)obj;
                ButtonSkin skin = new ButtonSkin();
                skin.TopBorder = 6;
                skin.BottomBorder = 6;
                skin.LeftBorder = 6;
                skin.RightBorder = 6;
                skin.UpImage = bmp;
                // The skin is cached before the optional images are attached, but the cached entry
                // is the same object, so it ends up with all the images found.
                buttonSkins[id] = skin;

                obj = resources.GetObject(id + "Down");
                Object obj2 = resources.GetObject(id + "Over");
                Object obj3 = resources.GetObject(id + "Disabled");
                if (obj is Bitmap)
                {
                    skin.DownImage = (Bitmap)obj;
                }
                if (obj2 is Bitmap)
                {
                    skin.OverImage = (Bitmap)obj2;
                }
                if (obj3 is Bitmap)
                {
                    skin.DisabledImage = (Bitmap)obj3;
                }
                found = skin;
                return true;
            }
            else
            {
                return false;
		    }
	    }

    }
}
