/*
 * Turns a call into the invoke XML string. ToXml writes the escaped method name and then each
 * argument through appendValue. appendValue picks an element by the argument's runtime type and
 * recurses into dictionaries and sequences. The order of its type checks decides how values that
 * fit several types are written.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Text;

namespace R3.Avalanche.Apps
{
	/// <summary>
	/// A call of a function that a Flash movie exposes to its container, written in the XML that
	/// the Flash player's external interface takes: the function name and each argument as a
	/// string, number, true/false, null, array or object.
	/// </summary>
	public class FlashMethodCall
	{
		private readonly string methodName;
		private readonly object[] arguments;

		public FlashMethodCall(string methodName, params object[] arguments)
		{
			this.methodName = methodName;
			// A call passing an explicit null array becomes an empty list, so ToXml writes empty
			// arguments.
			this.arguments = arguments ?? new object[0];
		}

		public string ToXml()
		{
			var xml = new StringBuilder();
			// SecurityElement.Escape turns <, >, &, " and ' into entities, so a name cannot break
			// the attribute or the markup.
			xml.AppendFormat("<invoke name=\"{0}\" returntype=\"xml\"><arguments>", SecurityElement.Escape(methodName));
			foreach (object argument in arguments)
			{
				appendValue(xml, argument);
			}
			xml.Append("</arguments></invoke>");
			return xml.ToString();
		}

		private static void appendValue(StringBuilder xml, object value)
		{
			if (value == null)
			{
				xml.Append("<null/>");
			}
			else if (value is bool)
			{
				xml.Append((bool)value ? "<true/>" : "<false/>");
			}
			else if (value is string || value is char)
			{
				xml.AppendFormat("<string>{0}</string>", SecurityElement.Escape(value.ToString()));
			}
			else if (value is IConvertible && isNumber((IConvertible)value))
			{
				// The invariant culture writes 1.5 as "1.5" even where the current culture uses a
				// decimal comma.
				xml.AppendFormat("<number>{0}</number>", Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				xml.Append("<object>");
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					xml.AppendFormat("<property id=\"{0}\">", SecurityElement.Escape(entry.Key.ToString()));
					appendValue(xml, entry.Value);
					xml.Append("</property>");
				}
				xml.Append("</object>");
			}
			else if (value is IEnumerable)
			{
				xml.Append("<array>");
				int index = 0;
				foreach (object item in (IEnumerable)value)
				{
					// Indexes count from 0: new object[] {"a", 2} gives <array><property
					// id="0"><string>a</string></property><property
					// id="1"><number>2</number></property></array>.
					xml.AppendFormat("<property id=\"{0}\">", index++);
					appendValue(xml, item);
					xml.Append("</property>");
				}
				xml.Append("</array>");
			}
			else
			{
				// Anything else, such as a DateTime, whose type code isNumber rejects, falls back
				// to its ToString text as a string.
				xml.AppendFormat("<string>{0}</string>", SecurityElement.Escape(value.ToString()));
			}
		}

		private static bool isNumber(IConvertible value)
		{
			// An enum reports its underlying type's code, so an enum value is written as a number.
			switch (value.GetTypeCode())
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	}
}
