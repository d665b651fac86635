using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Autofac;
using Autofac.Core;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Client;
using R3.Avalanche.Types.Client;

namespace R3.Avalanche.Framework
{
    /// <summary>
    /// The IExerciseFramework interface represents either a built-in or external module that can translate Avalanche Compliance inject & capability types
    /// into other equivalent ones that may be more relevant for an external framework. For instance, the TEE Teaching framework module will allow training leaders
    /// to develop their own teaching exercises within the Avalanche Designer. By templating the content of the training exercise it can be auto-converted to
    /// a compliance exercise on the server, which can be used to accomplish training assessments
    /// </summary>
    public interface IExerciseFramework : IModule
    {
        /// <summary>
        /// Unique ID that identifies this framework and its built-in exercise features
        /// </summary>
        string FrameworkId { get; }

        /// <summary>
        /// The human-friendly name that will be used to label the framework in the Avalanche UI. Could
        /// also be considered the descriptive, plural name of the inject category that the module provides
        /// </summary>
        string FrameworkName { get; }

        /// <summary>
        /// The category of the framework. Separates the descriptive options within the Avalanche UI. TEE
        /// is considered EDP. 
        /// </summary>
        string FrameworkCategory { get; }

        /// <summary>
        /// If this feature has been replaced by an updated version, a Guid, provided by the maintainer of this feature, is useful
        /// for a smoother transition to the new module releas.
        /// </summary>
        string SupercededByFrameworkId { get; }

        /// <summary>
        /// An enumeration of the scenario types that should receive this framework based on project requests.
        /// </summary>
        IEnumerable<ScenarioType> SupportedScenarioTypes { get; }

        /// <summary>
        /// Controls risk density ordering
        /// </summary>
        double SortPriority { get; }

        /// <summary>
        /// Description of feature set provided
        /// </summary>
        IEnumerable<string> FeatureDescriptions { get; }

        /// <summary>
        /// Mandatory concepts module features
        /// </summary>
        List<string> RequiredDesignerPaletteItems { get; }

        /// <summary>
        /// This is the assessment counterpart of RequiredDesignerPaletteItems. Both are get-only
        /// List&lt;string&gt; properties, but callers can still add or remove items on whatever
        /// list instance the implementation returns. Return a copy if the framework's own set must
        /// stay fixed. The type does not separate an empty list from null, so callers should handle
        /// both.
        /// </summary>
        List<string> RequiredAssessmentPaletteItems { get; }

        /// <summary>
        /// Capability preset routine
        /// </summary>
        List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(
            Action<string> addCapabilityPresetAction
        );

        /// <summary>
        /// Terminology language substitution
        ///
        /// There is a subtle difference between terms and words. A term can be a single words, but it can 
        /// also be phrase. For instance, "Simulation Venue" could be a term describing a design concept 
        /// for Avalanche, whereas just "Venue" is the associated repcaement word. Whether it is an term
        /// or just a word, the terminology system treats the input and output the same. So, the module
        /// is not really checking if an input is a term or just a word.
        /// </summary>
        string GetTerminologySubstitution(string term);
    }
}
