namespace R3.Avalanche.Types
{
	using System;
	using System.Globalization;

	/// <summary>
	/// A GetText language setting (either server-side when running in service mode or client-side)
	/// </summary>
	public class LanguageHub
	{
		/// <summary>
		/// These are two independent process-wide settings; changing one never raises the other's
		/// event.
		/// </summary>
		public static LanguageHub ClientLanguage = new LanguageHub();
		public static LanguageHub ServerLanguage = new LanguageHub();

		public const string DefaultLanguage = "en-AU";	// used as a fallback value when no client language pack exists
		private CultureInfo currentUICulture;

		/// <summary>
		/// The current culture used by the Resource Manager to look up culture-specific
		/// resources at run time.
		/// 
		/// NOTE: Don't use System.Threading.Thread.CurrentThread.CurrentUICulture; hence this class.
		/// </summary>
		public CultureInfo CurrentUICulture
		{
			get
			{
				return currentUICulture;
			}
			set
			{
				// The event fires only when the value actually changes. Assigning null over a set
				// culture counts as a change and fires with null.
				if ( currentUICulture != null )
				{
					if ( ! currentUICulture.Equals(value) )
					{
						// the new UI Culture is different to the current one: assign and notify
						fireLanguageChanged(value);
					}
				}
				else
				{
					// the current culture setting is not defined, we need to assign the new culture
					// and notify
					fireLanguageChanged(value);
				}
			}
		}

		// fires a language changed event, assigning the provided culture info to the CurrentUICulture property
		private void fireLanguageChanged(CultureInfo value)
		{
			currentUICulture = value;

			// Handlers receive null event args, so they should read CurrentUICulture instead.
			if ( LanguageChanged != null )
				LanguageChanged(this, null);
		}

		/// <summary>
		/// Fired in the event that a new language has been selected in its CurrentUICulture setting.
		/// </summary>
		public event EventHandler LanguageChanged;
	}
}
