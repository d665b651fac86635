using System;
using System.Collections.Generic;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;

namespace R3.Avalanche.Framework
{
    /// <summary>
    /// A Timeline Extension affords a module the ability to act on the contents of a primary 
    /// pane of timeline data. Some examples of a track extension might be individual exercise 
    /// tracks dedicated to a particular trainee's performance.
    /// In a default configuration the timeline would contain a number of extensions matching the
    /// number of modules in use that are capable of adding an extension to the timeline
    /// 
    /// A timeline extension is a plugin. That means it can contain SVMaster Structures and subscribe
    /// to them (using the external plugin SVMaster Structures API)
    /// </summary>
    public interface ITimelineExtension: IDisposable
    {
        /// <summary>
        /// The unique extension id string. If this doesn't match the module id that seems to break
        /// things, although perhaps won't break things; but can't confirm
        /// </summary>
        string ExtensionId { get; }

        /// <summary>
        /// The displayTimeline where the thing is installed.
        /// </summary>
        DisplayTimeline DisplayTimeline { get; set; }

        /// <summary>
        /// Used when the extension reports it has initialised properly, before the timeline starts drawing itself
        /// </summary>
        void Start();

        /// <summary>
        /// This function indicates to the core timeline processor whether a particular timeline track extension
        /// can or cannot deal with item.
        /// The <see cref="SupportsItemType"/> routine is deprecated and can return false in all cases. All relevant
        /// messaging uses the HandleTimelineRequests method.
        /// </summary>
        bool SupportsItemType(ITimelineItem item);

        /// <summary>
        /// Before any timeline track moving antics are processed, the module extensions are given a chance to intercept
        /// and handle with effects themselves. In this way, the framework module is free to assert it's policy for a particular
        /// context of design sessions.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="handledItems"></param>
        void HandleTimelineRequests(string executorId, TimelineRequestArgs args, List<ITimelineItem> handledItems);
        }
}
