/*
 * Serializable whiteboard action: show, hide, or modify.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public enum WhiteboardAction
    {
        Show,

        Hide,

        Modify
    }
}
