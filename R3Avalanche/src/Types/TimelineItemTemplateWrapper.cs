/*
 * A serializable holder that takes an ITimelineItemTemplate at construction and exposes it
 * read-only through Template.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
	public class TimelineItemTemplateWrapper
	{
		private ITimelineItemTemplate template;

		public TimelineItemTemplateWrapper(ITimelineItemTemplate template)
		{
			this.template = template;
		}

		public ITimelineItemTemplate Template
		{
			get { return template; }
		}
	}
}
