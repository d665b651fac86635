/*
 * Checks that WhiteboardController keeps a separate undo and redo history for each whiteboard and
 * that title changes pass through it. Display names resolve to the login unchanged, and the test
 * passes null for the controller's last three constructor arguments.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Whiteboard;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class WhiteboardUndoRedoTests
    {
        private class LoginAsDisplayName : IDisplayNameLookup
        {
            public string GetDisplayNameForUser(string login)
            {
                return login;
            }
        }

        [Fact]
        public void TitleChangesAreUndoneAndRedoneOnTheirOwnBoard()
        {
            var controller = new WhiteboardController(new WhiteboardPool(), new LoginAsDisplayName(), null, null, null);
            // Two boards on the same site show that history stays per board.
            var board = controller.RequestAddWhiteboard("site1");
            var otherBoard = controller.RequestAddWhiteboard("site1");

            controller.RequestChangeTitleCaption(board, "Evacuation");
            controller.RequestChangeTitleCaption(board, "Evacuation routes");
            Assert.Equal("Evacuation routes", controller.GetWhiteboardTitle(board));
            // The board that was never changed has nothing to undo.
            Assert.False(controller.CanUndo(otherBoard));

            controller.Undo(board);
            Assert.Equal("Evacuation", controller.GetWhiteboardTitle(board));
            controller.Undo(board);
            // Two undos step back through both changes to the starting title, the empty string,
            // and then nothing is left to undo.
            Assert.Equal("", controller.GetWhiteboardTitle(board));
            Assert.False(controller.CanUndo(board));

            controller.Redo(board);
            Assert.Equal("Evacuation", controller.GetWhiteboardTitle(board));
            // After one redo, the second change can still be redone.
            Assert.True(controller.CanRedo(board));

            // A new change drops what could still be redone.
            controller.RequestChangeTitleCaption(board, "Shelters");
            Assert.False(controller.CanRedo(board));
            controller.Undo(board);
            // Undoing the new change returns to the title before it, not to the dropped one.
            Assert.Equal("Evacuation", controller.GetWhiteboardTitle(board));
        }
    }
}
