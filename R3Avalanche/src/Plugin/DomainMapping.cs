using System;
using System.IO;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// A class representing the mapping of the url prefix tag to a resource in the file system for the website plugin.
    /// </summary>
    public class DomainMapping : SponsoredMarshalByRefObject
    {

        private readonly DomainMappingType domainMappingType;
        private readonly string websiteURLPath;
        private readonly string fileSystemPath;
        private readonly string virtualContentPath;
        private readonly IWebAppUserControlFactory userControlFactory;

        private DomainMapping(DomainMappingType domainMappingType, string websiteURLPath, string fileSystemPath, string virtualContentPath, IWebAppUserControlFactory userControlFactory)
        {
            this.domainMappingType = domainMappingType;
            this.websiteURLPath = websiteURLPath;
            this.fileSystemPath = fileSystemPath;
            this.virtualContentPath = virtualContentPath;
            this.userControlFactory = userControlFactory;
        }

        /// <summary>
        /// Creates a mapping of a url prefix to a location in the file system.
        /// </summary>
        /// <param name="targetFileSystem">The target location in the file system to which to map</param>
        public static DomainMapping CreateMappingToFileSystem(string targetFileSystem)
        {
            // The path is made absolute before the existence check, so a relative path resolves
            // against the current directory at the time of the call.
            targetFileSystem = new DirectoryInfo(targetFileSystem).FullName;

            if (!Directory.Exists(targetFileSystem))
                throw new ArgumentException(string.Format("Directory {0} doesn't exists.", targetFileSystem));

            // The path is stored lowercased, which assumes a case-insensitive file system such as
            // Windows.
            return new DomainMapping(DomainMappingType.FileSystem, null, targetFileSystem.ToLower(), null, null);
        }

        /// <summary>
        /// Creates a mapping of a url prefix to a website.
        /// </summary>
        /// <param name="websiteURL">The target website url to which to map</param>
        public static DomainMapping CreateMappingToWebsite(string websiteURL)
        {
            // The URL and the virtual path below are lowercased, and a null argument throws
            // NullReferenceException.
            return new DomainMapping(DomainMappingType.Website, websiteURL.ToLower(), null, null, null);
        }

        /// <summary>
        /// Creates a mapping of a url prefix to a UserControl
        /// </summary>
        /// <param name="factory">The target UserControlerFactory to which to map</param>
        public static DomainMapping CreateMappingToUserControl(IWebAppUserControlFactory factory)
        {
            return new DomainMapping(DomainMappingType.UserControl, null, null, null, factory);
        }

        /// <summary>
        /// Creates a mapping of a url prefix to a file system content folder.
        /// The web server must be configured to serve the content folder.
        /// </summary>
        /// <param name="virtualContentPath">The virtual path to which to map. This is the path
        /// to local server's content folder which contains application specific content.
        /// </param>
        public static DomainMapping CreateMappingToLocalWebServer(string virtualContentPath)
        {
            return new DomainMapping(DomainMappingType.LocalWebServer, null, null, virtualContentPath.ToLower(), null);
        }

        /// <summary>
        /// The type of this mapping.
        /// </summary>
        public DomainMappingType DomainMappingType
        {
            get { return domainMappingType; }
        }

        /// <summary>
        /// The targeted prefix which cannot be null.
        /// </summary>
        public string WebsiteURLPath
        {
            get
            {
                ensureMappingTypeIs(DomainMappingType.Website);

                return websiteURLPath;
            }
        }

        /// <summary>
        /// The target file system path. Cannot be null or empty.
        /// </summary>
        public string FileSystemPath
        {
            get
            {
                ensureMappingTypeIs(DomainMappingType.FileSystem);

                return fileSystemPath;
            }
        }

        /// <summary>
        /// The target virtual file system path.
        /// </summary>
        public string VirtualContentPath
        {
            get
            {
                ensureMappingTypeIs(DomainMappingType.LocalWebServer);

                return virtualContentPath;
            }
        }

        /// <summary>
        /// The target user control factory.
        /// </summary>
        public IWebAppUserControlFactory UserControlFactory
        {
            get
            {
                ensureMappingTypeIs(DomainMappingType.UserControl);

                return userControlFactory;
            }
        }

        /// <summary>
        /// Each getter is valid only for the matching mapping type, so reading a value of another
        /// kind throws instead of returning null.
        /// </summary>
        private void ensureMappingTypeIs(DomainMappingType type)
        {
            if (domainMappingType != type)
                throw new ArgumentException("This property only available if domain type is " + type);
        }
    }
}
