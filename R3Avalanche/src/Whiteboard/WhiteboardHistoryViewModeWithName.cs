/*
 * Pairs each whiteboard history view mode with a display phrase, and gives every caller one shared
 * list of the two modes, built the first time it is read.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Whiteboard
{
    public class WhiteboardHistoryViewModeWithName
    {
        private static List<WhiteboardHistoryViewModeWithName> _allModes;
        public WhiteboardHistoryViewMode Mode { get; set; }
        public String Name { get; set; }

        public WhiteboardHistoryViewModeWithName(WhiteboardHistoryViewMode mode, String name)
        {
            Mode = mode;
            Name = name;
        }

        public static System.Collections.Generic.IEnumerable<WhiteboardHistoryViewModeWithName> AllModes
        {
            get
            {
                // The list is built on the first read, and later reads return the same instance,
                // in this order: final states first, then the states at the selected time.
                if(_allModes == null)
                {
                    _allModes = new List<WhiteboardHistoryViewModeWithName>();
                    _allModes.Add(new WhiteboardHistoryViewModeWithName(WhiteboardHistoryViewMode.ViewFinalStates, "at the end of the exercise"));
                    _allModes.Add(new WhiteboardHistoryViewModeWithName(WhiteboardHistoryViewMode.ViewStatesAtCurrentTime, "at the selected time"));
                }

                return _allModes;
            }
        }
    }
}
