/*
 * Reads Avalanche startup settings from two sources. Command-line switches fill CommandLineOptions
 * through the CommandLine parser attributes. An XML link file is deserialized into
 * AvalancheStartupOptions by ParseFileByPath. Its Item holds one AvalancheLinkAction subtype,
 * chosen during reading by the xsi:type the XmlInclude attributes allow.
 */
using System;
using System.IO;
using System.Management;
using System.Xml.Serialization;

namespace R3.Avalanche
{
	/// <summary>
	/// Target object for the CommandLine parser: each attributed property receives one switch, and
	/// parse errors are recorded in LastParserState.
	/// </summary>
	public class CommandLineOptions
	{
		/// <summary>
		/// Index 0 binds the first argument that is not a switch, so a bare path given on the
		/// command line lands here.
		/// </summary>
		[CommandLine.ValueOption(0)]
		public string LinkFile { get; set; }

		[CommandLine.Option('u', "login", Required = false, DefaultValue="", HelpText = "A username to run Avalanche as")]
		public string Login { get; set; }

		[CommandLine.Option('p', "encpassword", Required = false, DefaultValue ="", HelpText = "The user's password, encrypted")]
		public string EncryptedPassword { get; set; }

		[CommandLine.Option('s', "server", Required = false, HelpText = "Server to connect to on login")]
		public string Server { get; set; }

		[CommandLine.Option('m', "startupmode", Required = false, HelpText = "Mode to startup in - client or server")]
		public string StartupMode { get; set; }

		[CommandLine.Option('d', "datasourcezipfile", Required = false, HelpText = "Path to a database dump to load for testing")]
		public string DataSourceZipFile { get; set; }

		[CommandLine.ParserState]
		public CommandLine.IParserState LastParserState { get; set; }

		/// <summary>
		/// Marked as the help option, so the parser calls this to print usage; the error handler
		/// adds the recorded parse errors to the generated text.
		/// </summary>
		[CommandLine.HelpOption]
		public string GetUsage()
		{
			return CommandLine.Text.HelpText.AutoBuild(this,
											  (CommandLine.Text.HelpText current) => CommandLine.Text.HelpText.DefaultParsingErrorsHandler(this, current));
		}
	}

	/// <summary>
	/// Root element of the XML link file; XmlSerializer maps its public read/write properties to
	/// child elements.
	/// </summary>
	public class AvalancheStartupOptions
	{
		private AvalancheLinkAction itemField;
		private System.DateTime creationDateField;
		private bool creationDateFieldSpecified;
		private string authenticationTokenField;
		private string minimumSoftwareVersionField;

		/// <summary>
		/// Same field as Item, but with no setter, so XmlSerializer skips it and the action is
		/// written only once.
		/// </summary>
		public AvalancheLinkAction RequestedAction
		{
			get { return itemField; }
		}

        /// <summary>
        /// Public and writable, so XmlSerializer also maps this flag to an element; it is false
        /// when the element is absent.
        /// </summary>
        public bool IsRequestedActionProcessed { get; set; }

        /// <summary>
        /// Returns null when the file does not exist. XML that does not fit this type makes
        /// Deserialize throw, and that exception reaches the caller. The stream is closed before
        /// the result is inspected.
        /// </summary>
        public static AvalancheStartupOptions ParseFileByPath(string fileName)
        {
            if (File.Exists(fileName))
            {
                var serializer = new XmlSerializer(typeof(AvalancheStartupOptions));

                object action;
                using (var stream = new FileStream(fileName, FileMode.Open))
                {
                    action = serializer.Deserialize(stream);
                }
                var options = action as AvalancheStartupOptions;
                if(options != null)
                {
                    // Only start-scenario links are logged to the console; review-session links
                    // are returned without output.
                    var startScenarioAction = options.Item as StartScenarioLinkAction;
                    if (startScenarioAction != null)
                    {
                        Console.WriteLine(@"Avalanche Link Id = {0}", startScenarioAction.ScenarioId);
                    }

                    return options;
                }
            }

            return null;
        }

		/// <remarks/>
		public AvalancheLinkAction Item
		{
			get { return itemField; }
			set { itemField = value; }
		}

		/// <remarks/>
		public System.DateTime CreationDate
		{
			get { return creationDateField; }
			set { creationDateField = value; }
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CreationDateSpecified
		{
			// XmlSerializer pairs this flag with CreationDate by its Specified suffix:
			// CreationDate is written only when the flag is true, and the flag becomes true when
			// the element is read.
			get { return creationDateFieldSpecified; }
			set { creationDateFieldSpecified = value; }
		}

		/// <remarks/>
		public string AuthenticationToken
		{
			get { return authenticationTokenField; }
			set { authenticationTokenField = value; }
		}

		/// <remarks/>
		public string MinimumSoftwareVersion
		{
			get { return minimumSoftwareVersionField; }
			set { minimumSoftwareVersionField = value; }
		}
	}


	/// <remarks/>
	public class ReviewSessionLinkAction : AvalancheLinkAction
	{
		private string sessionIdField;

		/// <remarks/>
		public string SessionId
		{
			get { return sessionIdField; }
			set { sessionIdField = value; }
		}
	}

	/// <summary>
	/// Registers both subtypes so Item can be written and read as either, tagged with xsi:type; a
	/// new subtype needs its own XmlInclude here or XmlSerializer throws on it.
	/// </summary>
	[XmlInclude(typeof(StartScenarioLinkAction))]
	[XmlInclude(typeof(ReviewSessionLinkAction))]
	public abstract class AvalancheLinkAction
	{
		private string serverIdField;

		/// <remarks/>
		public string ServerId
		{
			get { return serverIdField; }
			set { serverIdField = value; }
		}
	}
	/// <remarks/>
	public class StartScenarioLinkAction : AvalancheLinkAction
	{

		private string scenarioIdField;

		private string versionIdField;

		private string sourceUrlField;

		/// <remarks/>
		public string ScenarioId
		{
			get { return scenarioIdField; }
			set { scenarioIdField = value; }
		}

		/// <remarks/>
		public string VersionId
		{
			get { return versionIdField; }
			set { versionIdField = value; }
		}

		/// <remarks/>
		public string SourceUrl
		{
			get { return sourceUrlField; }
			set { sourceUrlField = value; }
		}
	}
}
