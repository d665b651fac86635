/*
 * Serializable kinds of scenario event, stored as int. None is -1 and the rest count up from
 * Timewarp = 0 to Form = 17, so default(ScenarioEventType) is Timewarp, not None.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public enum ScenarioEventType : int
    {
        None = -1,

        Timewarp = 0,

        Information,

        Control,

        PlayAudio,

        PlayVideo,

        PlayFlash,

        PhoneCall,

        Email,

        Question,

        BranchPoint,

        TextMessage,

        RadioInject,

        Image,

        Discussion,

        Whiteboard,

        Welcome,

        SocialMedia,

        Form
    }
}
