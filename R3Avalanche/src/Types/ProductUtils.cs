/*
 * Maps executable file names to product type strings, and from the running entry assembly's
 * product it derives service names, display names, descriptions and a home-screen title. Most
 * current-product properties call CurrentProductType, which lowercases the entry assembly's file
 * name and looks it up in a fixed table, so each read repeats that lookup. An unrecognised
 * executable gives a null product type: the service name properties then throw
 * ArgumentOutOfRangeException, while the description and home-screen properties format the null as
 * empty text. Two more methods replace named placeholders with values from ProductDetails, either
 * in text or in the string Text property of any object.
 */
using System.Reflection;
using System.Windows;
using R3.Avalanche.Utils;
using R3.Avalanche.Licensing;
using System;

namespace R3.Avalanche.Types
{
    public static class ProductUtils
    {      
        /// <summary>
        /// Based on the current process name running we determine the product type
        /// </summary>
        public static string CurrentProductType
        {
            get
            {            
                return getProductTypeBasedOnExecutable(CurrentExecutableName);
            }      
        }

        /// <summary>
        /// Lowercases its input before matching, so case does not matter, and a null name throws
        /// NullReferenceException from ToLower. Each product's plain and .vshost.exe names map to
        /// the same string, and any name not listed gives null.
        /// </summary>
        private static string getProductTypeBasedOnExecutable(string binaryName)
        {              
            switch (binaryName.ToLower())
            {
                case "avalanchest.exe":
                case "avalanchest.vshost.exe":
                case "testdrive.exe":
                case "testdrive.vshost.exe":
                    return "Avalanche ST";
                case "avalanchettx.exe":
                case "avalanchettx.vshost.exe":
                    return "Avalanche TTX";
                case "teamready.exe":
                case "teamready.vshost.exe":
                    return "TeamReady";
                case "aerodromex.exe":
                case "aerodromex.vshost.exe":
                    return "Aerodrome-X";
                case "avalanchestservice.exe":
			    case "avalanchestserver.exe":
                case "avalanchestservice.vshost.exe":
			    case "avalanchestserver.vshost.exe":
                    return "Avalanche ST Server";
                case "avalanchettxserviceatlas.exe":
                case "avalanchettxservice.exe":
                case "avalanchettxserver.exe":
                case "avalanchettxserviceatlas.vshost.exe":
                case "avalanchettxservice.vshost.exe":
                case "avalanchettxserver.vshost.exe":
                    return "Avalanche TTX Server";
                case "teamreadyserviceatlas.exe":
                case "teamreadyservice.exe":
                case "teamreadyserver.exe":
                case "teamreadyserviceatlas.vshost.exe":
                case "teamreadyservice.vshost.exe":
                case "teamreadyserver.vshost.exe":
                    return "TeamReady Server";
                case "aerodromexserviceatlas.exe":
                case "aerodromexservice.exe":
                case "aerodromexserver.exe":
                case "aerodromexserviceatlas.vshost.exe":
                case "aerodromexservice.vshost.exe":
                case "aerodromexserver.vshost.exe":
                    return "Aerodrome-X Server";
                case "obnotixresourcekit.exe":
                    return "Obnotix Resource Kit";
                case "avalanchestapp.exe":
                case "avalanchestapp.vshost.exe":
                    return "Avalanche ST App";
                case "avalanchettxapp.exe":
                case "avalanchettxapp.vshost.exe":
                    return "Avalanche TTX App";
                case "teamreadyapp.exe":
                case "teamreadyapp.vshost.exe":
                    return "TeamReady App";
                case "aerodromexapp.exe":
                case "aerodromexapp.vshost.exe":
                    return "Aerodrome-X App";
                default:
                    return null;
            }              
        }

        /// <summary>
        /// Public lookup with the same shape as getProductTypeBasedOnExecutable but a shorter
        /// table. Several names that getProductTypeBasedOnExecutable recognises fall to the default
        /// here and return null, so the two can disagree for the same input.
        /// </summary>
        public static string GetProductTypeFromExecutableName(string binaryName)
        {              
            switch (binaryName.ToLower())
            {
                case "avalanchest.exe":
                case "avalanchest.vshost.exe":
                    return "Avalanche ST";
                case "avalanchettx.exe":
                case "avalanchettx.vshost.exe":
                    return "Avalanche TTX";
                case "teamready.exe":
                case "teamready.vshost.exe":
                    return "TeamReady"; 
                case "avalanchestservice.exe":
                case "avalanchestserver.exe":
                case "avalanchestservice.vshost.exe":
                case "avalanchestserver.vshost.exe":
                    return "Avalanche ST Server";
                case "avalanchettxserviceatlas.exe":
                case "avalanchettxservice.exe":
                case "avalanchettxserver.exe":
                case "avalanchettxserviceatlas.vshost.exe":
                case "avalanchettxservice.vshost.exe":
                case "avalanchettxserver.vshost.exe":
                    return "Avalanche TTX Server";
                case "teamreadyserviceatlas.exe":
                case "teamreadyservice.exe":
                case "teamreadyserver.exe":
                case "teamreadyserviceatlas.vshost.exe":
                case "teamreadyservice.vshost.exe":
                case "teamreadyserver.vshost.exe":
                    return "TeamReady Server";
                case "obnotixresourcekit.exe":
                    return "Obnotix Resource Kit";
                case "avalanchestapp.exe":
                case "avalanchestapp.vshost.exe":
                    return "Avalanche ST App";
                case "avalanchettxapp.exe":
                case "avalanchettxapp.vshost.exe":
                    return "Avalanche TTX App";
                case "teamreadyapp.exe":
                case "teamreadyapp.vshost.exe":
                    return "TeamReady App";
                default:
                    return null;
            }              
        }

        /// <summary>
        /// Keeps only the file name part of the entry assembly's path, lowercased; e.g. a path
        /// ending in \Bin\App.EXE gives "app.exe".
        /// </summary>
        public static string CurrentExecutableName
        {
            get { return new System.IO.FileInfo(AssemblyUtils.EntryAssemblyFile).Name.ToLower(); }
        } 
        
        /// <summary>
        /// Only the four server product types have a service executable, so a client, app or
        /// unrecognised product, null included, throws ArgumentOutOfRangeException. The name
        /// returned is always the plain service variant, even when the current process runs as a
        /// server or .vshost executable.
        /// </summary>
        public static string ServiceExecutableNameForCurrentProduct
        {
            get
            {
                string product = CurrentProductType;

                switch (product)
                {
                    case "Avalanche ST Server":
                        return "avalanchestservice.exe";
                    case "Avalanche TTX Server":
                        return "avalanchettxservice.exe";
                    case "TeamReady Server":
                        return "teamreadyservice.exe";
                    case "Aerodrome-X Server":
                        return "aerodromexservice.exe";
                    default:
                        throw new ArgumentOutOfRangeException("Can't get service binary name for product " + product);
                }

            }
        }

        public static string ServiceNameForCurrentProduct
        {
            get
            {
                return getServiceNameForProductType(CurrentProductType);
            }
        }

        public static string ServiceDisplayNameForCurrentProduct
        {
            get
            {
                return getServiceDisplayNameForProductType(CurrentProductType);
            }
        }

        public static string ServiceDescriptionForCurrentProduct
        {
            get
            {
                return getServiceDescriptionForProductType(CurrentProductType);
            }
        }
        
        /// <summary>
        /// A null product type formats as empty text here, giving " Home Screen".
        /// </summary>
        public static string HomeScreenDescription
        {
            get
            {
                return string.Format("{0} Home Screen", CurrentProductType);
            }
        }  
    
        /// <summary>
        /// Removes spaces from the display name but keeps other characters such as hyphens; e.g. "X
        /// Y Server Service" becomes "XYServerService". Unknown product types throw before any
        /// spaces are removed.
        /// </summary>
        private static string getServiceNameForProductType(string productType)
        {
            return getServiceDisplayNameForProductType(productType).Replace(" ", "");
        }

        /// <summary>
        /// Only the four server product types are known. Any other value, null included, throws
        /// ArgumentOutOfRangeException, and the current-product name and display-name properties
        /// pass that exception on.
        /// </summary>
        private static string getServiceDisplayNameForProductType(string productType)
        {
            switch (productType)
            {
                case "Avalanche ST Server":
                    return "Avalanche ST Server Service";
                case "Avalanche TTX Server":
                    return "Avalanche TTX Server Service";
                case "TeamReady Server":
                    return "TeamReady Server Service";
                case "Aerodrome-X Server":
                    return "Aerodrome-X Server Service";
                default:
                    throw new ArgumentOutOfRangeException("Can't get service name for product " + productType);
            }
        }

        /// <summary>
        /// Accepts any string, unlike the name lookups, so it does not throw for unknown products;
        /// a null product gives "Provides  functionality" with two spaces.
        /// </summary>
        internal static string getServiceDescriptionForProductType(string productType)
        {
            return string.Format("Provides {0} functionality", productType);
        }
        
        /// <summary>
        /// This function does what it says on the tin.
        /// It takes a list of objects and goes through each checking for a member called 'Text'.
        /// If a Text field is found, it replaces the any occurances of the phrase '{Product Name}'
        /// with the string containing the relevent product name.
        /// </summary>
        public static void InsertProductNameInto(params object[] guiObjects)
        {
            // Go through GuiObject passed and replace any instance of {ProductName} with the relevent ProductName

            if (guiObjects == null)
                return;

            foreach(object guiObject in guiObjects)
            {
                // Only a public instance property named exactly Text and of type string is used,
                // and objects without one are skipped. A null element in the array throws when
                // GetType is called on it.
                PropertyInfo textPropertyInfo = guiObject.GetType().GetProperty("Text");
                if (textPropertyInfo != null && textPropertyInfo.PropertyType == typeof(string))
                {
                    // The current value is read, rewritten and written back. A null Text throws
                    // inside InsertProductNameIntoText, and a property without a public setter
                    // makes SetValue throw.
                    textPropertyInfo.SetValue(guiObject, InsertProductNameIntoText(textPropertyInfo.GetValue(guiObject) as string)); 
                }
            }
        }

        /// <summary>
        /// Replaces the four placeholders one after another with ProductDetails values; e.g.
        /// "Welcome to {ProductName}" becomes "Welcome to " followed by ApplicationName. Text
        /// without placeholders comes back unchanged, and null text throws.
        /// </summary>
        public static string InsertProductNameIntoText(string text)
        {
            return text.Replace("{ProductFriendlyName}", ProductDetails.ApplicationFriendlyName).
                        Replace("{ProductName}", ProductDetails.ApplicationName).
                        Replace("{ProductLauncherName}", ProductDetails.ApplicationLauncherName).
                        Replace("{ProductLauncherDownloadLink}", ProductDetails.ApplicationLauncherDownloadLink);
                
        }
    }
}
