/*
 * Keeps a set of ports as a sorted list of disjoint, non-adjacent, inclusive (start, end) tuples,
 * and converts it to and from comma-separated firewall rule text such as "80,8000-8005". Every add
 * or remove expands the ranges into single ports, applies the set operation and recompresses with
 * calculatePortRanges, so the list stays normalized. Parsing text goes through the same
 * expand-and-recompress step, which merges overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using R3.Avalanche.Utils;
using System.Windows.Threading;

namespace R3.Avalanche.Types
{
	public class PortRanges
	{
		private List<Tuple<int, int>> ranges;

		public PortRanges()
		{
			ranges = new List<Tuple<int, int>>();
		}

		public PortRanges(IEnumerable<int> ports)
		{
			var result = calculatePortRanges(ports);
			ranges = result != null ? result.ToList() : new List<Tuple<int, int>>();
		}

		public PortRanges(string ruleText)
		{
			ranges = convertRuleTextToRanges(ruleText);
		}

		public string ToFirewallRuleText
		{
			get { return convertRangesToRuleText(ranges); }
		}

		public void AddPort(int port)
		{
			addPorts(new int[] { port });
		}

		public void AddPorts(IEnumerable<int> ports)
		{
			addPorts(ports);
		}

		public void RemovePorts(int port)
		{
			removePorts(new int[] { port });
		}

		public void RemovePorts(IEnumerable<int> ports)
		{
			removePorts(ports);
		}

		public IEnumerable<int> AllPorts
		{
			// Yields every port in every range in ascending order; a range of 1000-2000 yields
			// 1001 values.
			get { return calculateAllPortsInRanges(ranges); }
		}

		private void addPorts(IEnumerable<int> ports)
		{
			if (ports != null)
			{
				HashSet<int> portSet = new HashSet<int>(AllPorts);
				portSet.UnionWith(ports);

				// Rebuilding from the full set keeps ranges merged: adding 6 to 3-5 gives the
				// single range 3-6.
				ranges = calculatePortRanges(portSet).ToList();
			}
		}

		private void removePorts(IEnumerable<int> ports)
		{
			if (ports != null)
			{
				HashSet<int> portSet = new HashSet<int>(AllPorts);
				portSet.ExceptWith(ports);

				// Removing a port from the middle splits a range: 3-6 minus 5 gives 3-4 and 6.
				ranges = calculatePortRanges(portSet).ToList();
			}
		}

		private static IEnumerable<int> calculateAllPortsInRanges(IEnumerable<Tuple<int, int>> ranges_list)
		{
			HashSet<int> ports = new HashSet<int>();

			foreach (Tuple<int, int> range in ranges_list)
			{
				for (int port = range.Item1; port <= range.Item2; port++)
				{
					ports.Add(port);
				}
			}

			return ports.OrderBy(x => x);
		}

		private static IEnumerable<Tuple<int, int>> calculatePortRanges(IEnumerable<int> ports)
		{
			if (ports == null || !ports.Any())
			{
				return new List<Tuple<int, int>>();
			}

			// make sure we handle it sorted unique
			List<int> sortedPorts = ports.Distinct().ToList();
			sortedPorts.Sort();

			List<Tuple<int, int>> result = new List<Tuple<int, int>>();

			// current ports
			int pivot = 0;
			Tuple<int, int> currentPort = new Tuple<int, int>(sortedPorts[pivot], sortedPorts[pivot]);

			do
			{
				pivot++;
				// Trace for {9,3,5,4}: sorted to 3,4,5,9. Then 4 and 5 extend (3,3) to (3,5). 9 is
				// not 6, so (3,5) is stored and (9,9) starts. Pivot then reaches the end, (9,9) is
				// stored and the loop stops.
				if (pivot >= sortedPorts.Count || sortedPorts[pivot] != currentPort.Item2 + 1)
				{
					// start a new range
					result.Add(currentPort);

					if (pivot < sortedPorts.Count)
					{
						currentPort = new Tuple<int, int>(sortedPorts[pivot], sortedPorts[pivot]);
					}
				}
				else
				{
					// update the current range
					currentPort = new Tuple<int, int>(currentPort.Item1, sortedPorts[pivot]);
				}
			} while (pivot < sortedPorts.Count);

			return result;
		}

		private static string convertRangesToRuleText(IEnumerable<Tuple<int, int>> portRanges)
		{
			// A one-port range prints as that port alone, e.g. (80,80) as "80"; wider ranges print
			// as "8000-8005".
			List<string> ruleSegments = portRanges.ConvertAll((range) =>
				range.Item1 < range.Item2
					? string.Format("{0}-{1}", range.Item1, range.Item2)
					: string.Format("{0}", range.Item1)
				);

			return string.Join(",", ruleSegments);
		}

		private static List<Tuple<int, int>> convertRuleTextToRanges(string ruleText)
		{
			List<Tuple<int, int>> ranges = new List<Tuple<int, int>>();

			string[] rangeTextList = ruleText.Split(new [] {","}, StringSplitOptions.RemoveEmptyEntries);

			if (rangeTextList.Length > 0)
			{
				// Malformed segments come back null and are dropped; int.Parse accepts surrounding
				// spaces, so "80, 90" still parses.
				ranges.AddRange(rangeTextList.Select(getRangeFromText).Where(range => range != null));
			}

			// Expanding and recompressing merges overlaps and drops reversed ranges:
			// "8000-8002,8001,10-5" becomes (8000,8002) alone, because 10-5 contains no ports.
			return calculatePortRanges(calculateAllPortsInRanges(ranges)).ToList();
		}

		private static Tuple<int, int> getRangeFromText(string rangeText)
		{
			try
			{
				// just individual port or port range information in rule
				string[] rangeTextSegments = rangeText.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

				// One segment is a single port and two are a range; more, as in "1-2-3", is
				// rejected.
				if (rangeTextSegments.Length == 1)
				{
					int port = int.Parse(rangeTextSegments[0]);
					return new Tuple<int, int>(port, port);
				}
				else if (rangeTextSegments.Length == 2)
				{
					int start = int.Parse(rangeTextSegments[0]);
					int end = int.Parse(rangeTextSegments[1]);

					return new Tuple<int, int>(start, end);
				}

				// unexpected format
				return null;
			}
			catch
			{
				return null;
			}
		}
	}
}
