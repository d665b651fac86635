/*
 * Event arguments that wrap one GuiLevelForUndo value. The setter lets a handler replace the value
 * after construction, and the raiser can read the new value back.
 */
using System;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public class GuiLevelForUndoEventArgs:EventArgs
    {
        private GuiLevelForUndo guiLevelForUndo;
        
        public GuiLevelForUndoEventArgs(GuiLevelForUndo guiLevelForUndo)
        {
            this.guiLevelForUndo = guiLevelForUndo;
        }

        public GuiLevelForUndo GuiLevelForUndo
        {
            get { return guiLevelForUndo; }
            set { guiLevelForUndo = value; }
        }
    }
}
