using System.Security;
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    /// <summary>
    /// The three context properties below are write-only, so the implementation must keep its own
    /// references because nothing can read them back.
    /// </summary>
    public interface IAssessmentScreenTimelineExtension : ITimelineExtension
    {
        
        

        /// <summary>
        /// A corresponding scenario context if one is available. Might be null in some contexts
        /// </summary>
        IScenarioContext ScenarioContext {
            set;
        }

        /// <summary>
        /// The controller of the design timeline
        /// </summary>
        IScenarioDesignerContext ScenarioDesignerContext {
            set;
        }

        /// <summary>
        /// The context of the session review
        /// </summary>
        ISessionReviewContext SessionReviewContext {
            set;
        }

        /// <summary>
        /// Unlike the contexts above, this property can be read as well as set.
        /// </summary>
        IDisplayNameLookup DisplayNameLookup {
            set;
            get;
        }
    }
}
