/*
 * Carries one change to an assessment guide criterion across a WCF data contract. It holds the
 * kind of operation and the criterion id, and for adds and edits it also holds the rule, response
 * and description.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using R3.Avalanche.Scripting;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Arguments passed to an <see cref="AssessGuideEventHandler"/>
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/AvalancheServices")]
    [KnownType(typeof(AssessGuideEventArgs))]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Structured according to data contracts.")]
    public class AssessGuideEventArgs : EventArgs
    {
        /// <summary>
        /// With private setters and no constructor, these properties are filled by the data
        /// contract serializer, which can set private members.
        /// </summary>
        [DataMember(IsRequired = true)]
        public AssessGuideEventType CriterionOperation { get; private set; }

        [DataMember(IsRequired = true)]
        public int CriterionId { get; private set; }

        // only for criterion add, modify
        [DataMember(IsRequired = true)]
        public CompositeCondition Rule { get; private set; }
        /// <summary>
        /// IsRequired means deserialising fails when this member is missing from the message. This
        /// applies to every member here, even on a deletion.
        /// </summary>
        [DataMember(IsRequired = true)]
        public MultipleChoiceResponse Response { get; private set; }
        [DataMember(IsRequired = true)]
        public string Description { get; private set; }
    }
}
