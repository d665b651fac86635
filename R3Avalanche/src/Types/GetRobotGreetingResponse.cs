/*
 * Serializable holder that pairs a robot greeting type with a start content ID and an end content
 * ID.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class GetRobotGreetingResponse
    {
        public ChangeRobotGreetingEffectType RobotGreetingType { get; set; }
        public string StartContentId { get; set; }
        public string EndContentId { get; set; }
    }  
}
