/*
 * Adds to a managed item the login it applies to and the session time of its observation.
 */
using System;
using R3.Avalanche.Types;
using GalaSoft.MvvmLight.Command;
using log4net;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Extensibility;
using Autofac;

namespace R3.Avalanche.Client.Framework
{
    public abstract class ManagedObservationItem : ManagedItem, IManagedObservationItem
    {
        public string AppliesToLogin { get; set; }

        /// <summary>
        /// TimeSpan.Zero is read by the editor view model as not yet linked to the timeline.
        /// </summary>
        public TimeSpan ObservationTime { get; set; }
    }
}
