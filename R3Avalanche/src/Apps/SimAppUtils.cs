/*
 * Splits a separator-delimited string and returns one token by zero-based index.
 */
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Apps
{
    public class SimAppUtils
    {
        /// <summary>
        /// Example: ("a,b,c", 1, ',') skips through the first comma and returns "b"; an index past
        /// the last separator returns an empty string.
        /// </summary>
        public static string ExtractTokenizedParam(string all, int paramnum, char separator)
		{
			int count = 0;
			string returnValue = "";

			while (count < paramnum)
			{
				if (all.Length == 0)
				{
					return "";
				}
				else if (all[0] == separator)
				{
					count++;
				}
				all = all.Substring(1);
			}

			while(all.Length > 0 && all[0] != separator)
			{
				returnValue += all[0];
				all = all.Substring(1);
			}

			return returnValue;
		}
    }
}
