using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// This exception is thrown when there is a problem loading/running the customizations for Avalanche
    /// </summary>
    [Serializable]
    public class CustomizationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizationException"/> class.
        /// </summary>
        public CustomizationException()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CustomizationException(String message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CustomizationException(String message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizationException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <remarks>
        /// This Constructor is needed for serialization.
        /// </remarks>
        protected CustomizationException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
