using System;
using System.Windows;
using System.Windows.Ink;
using System.Linq;

using R3.Avalanche.Utils;
using R3.Avalanche.Types;


namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// Utilties and methods used by many different objects that work with 
    /// the Whiteboard
    /// </summary>
	public class WhiteboardUtils
	{
        #region Stroke methods

        public static Guid GetStrokeItemId(Stroke stroke)
        {
            // A stroke with no stored id yields Guid.Empty rather than throwing. Callers must
            // treat Empty as "no item".
            if (stroke.GetPropertyDataIds().Contains(WhiteboardConstants.GuidPropertyDataId))
            {
                // The id is stored as a string, so it is parsed back here. A stored string that is
                // not a valid Guid makes the constructor throw FormatException.
                String GuidString = (String)stroke.GetPropertyData(WhiteboardConstants.GuidPropertyDataId);
                return new Guid(GuidString);
            }
            else
            {
                return Guid.Empty;
            }
        }

        public static void SetStrokeItemId(Stroke stroke, Guid itemId)
        {
            // Stored as the Guid's string form, which GetStrokeItemId parses back.
            stroke.AddPropertyData(WhiteboardConstants.GuidPropertyDataId, itemId.ToString());
        }

        #endregion

        #region Item locating and moving methods

        /// <summary>
        /// Calculates the location for an item that should be placed within a selected area, based on its old position
        /// within the old selected area
        /// </summary>
        /// <param name="oldItemLocation">The old location of the item</param>
        /// <param name="oldSelectionBounds">The old bounds of the selection around it</param>
        /// <param name="newSelectionBounds">The new bounds of the selection around it</param>
        /// <returns>The new point within the new selection bounds for the item to be located at</returns>
        public static Point CalculateEquivalentLocationWithinNewBounds(Point oldItemLocation, Rect oldSelectionBounds, Rect newSelectionBounds)
        {
            // The point is kept at the same relative position in each axis. For example, a
            // proportion of 0.25 with new bounds X = 200 and Width = 400 gives 200 + 0.25 * 400 =
            // 300.
            double oldProportionX = MathUtils.ProportionBetween(oldItemLocation.X, oldSelectionBounds.Left, oldSelectionBounds.Right);            
            double oldProportionY = MathUtils.ProportionBetween(oldItemLocation.Y, oldSelectionBounds.Top, oldSelectionBounds.Bottom);
            double newLocationX = newSelectionBounds.X + (oldProportionX * newSelectionBounds.Width);
            double newLocationY = newSelectionBounds.Y + (oldProportionY * newSelectionBounds.Height);

            return new Point(newLocationX, newLocationY);
        }

        /// <summary>
        /// Calculates the bounds for an item that should be placed within a selected area, based on its old bounds within the old selected area
        /// </summary>
        /// <param name="oldItemBounds">The old bounds of the item</param>
        /// <param name="oldSelectionBounds">The old bounds of the selection around it</param>
        /// <param name="newSelectionBounds">The new bounds of the selection around it</param>
        /// <returns>The new bounds within the new selection bounds for the item to be located at</returns>
        public static Rect CalculateEquivalentBoundsWithinNewBounds(Rect oldItemBounds, Rect oldSelectionBounds, Rect newSelectionBounds)
        {
            // The four edges are mapped independently, so the item scales with the selection
            // instead of only moving.
            double oldProportionX1 = MathUtils.ProportionBetween(oldItemBounds.Left, oldSelectionBounds.Left, oldSelectionBounds.Right);
            double oldProportionY1 = MathUtils.ProportionBetween(oldItemBounds.Top, oldSelectionBounds.Top, oldSelectionBounds.Bottom);
            double oldProportionX2 = MathUtils.ProportionBetween(oldItemBounds.Right, oldSelectionBounds.Left, oldSelectionBounds.Right);
            double oldProportionY2 = MathUtils.ProportionBetween(oldItemBounds.Bottom, oldSelectionBounds.Top, oldSelectionBounds.Bottom);

            double newLocationX1 = newSelectionBounds.X + (oldProportionX1 * newSelectionBounds.Width);
            double newLocationY1 = newSelectionBounds.Y + (oldProportionY1 * newSelectionBounds.Height);
            double newLocationX2 = newSelectionBounds.X + (oldProportionX2 * newSelectionBounds.Width);
            double newLocationY2 = newSelectionBounds.Y + (oldProportionY2 * newSelectionBounds.Height);

            // Width and height come from the mapped far edges. For example, X1 = 300 and X2 = 400
            // give width 100, which is double the old 50 when the selection doubled.
            return new Rect(newLocationX1, newLocationY1, newLocationX2 - newLocationX1, newLocationY2 - newLocationY1);
        }

        #endregion

        #region Shared methods

        public static void AddAndShowWhiteboardInjectToUsers(WhiteboardPool whiteboardPool, ScenarioEvent eventDetails, System.Collections.Generic.IEnumerable<String> usersToReceiveWhiteboard)
        {
            WhiteboardInjectData injectData = eventDetails.EventContents as WhiteboardInjectData;
            // Does nothing if the event carries no whiteboard inject or the user list is null.
            if (injectData?.Whiteboard != null && usersToReceiveWhiteboard != null)
            {
                foreach (String user in usersToReceiveWhiteboard)
                {
                    // Each user gets a separate clone with its own unique items, so one user's
                    // edits never touch another user's copy or the inject template.
                    var whiteboard = injectData.Whiteboard.CloneWithUniqueItems(true);
                    whiteboard.OwnerLogin = user;
                    // Asks the pool for the next board order separately for each user.
                    whiteboard.BoardOrder = whiteboardPool.GetNextAvailableBoardOrderForUser(user);
                    whiteboard.SourceInjectId = eventDetails.UniqueItemId;

                    // A board whose key is already in the pool is not added again, but it is still
                    // shown below.
                    if (!whiteboardPool.DoesWhiteboardExist(whiteboard.WhiteboardKey))
                    {
                        Devel.LogInfo($"Adding board {whiteboard.WhiteboardKey.BoardIdShortVersion} for user {user.Truncate(8)}");
                        whiteboardPool.AddBoard(whiteboard);
                    }

                    Devel.LogInfo($"Showing board {whiteboard.WhiteboardKey.BoardIdShortVersion} to user {user.Truncate(8)}");
                    whiteboardPool.ShowWhiteboardToSite(user, whiteboard.WhiteboardKey);
                }
            }
        }

        public static void ShowExistingWhiteboardInjectToUsers(WhiteboardController whiteboardController, ScenarioEvent eventDetails, System.Collections.Generic.IEnumerable<String> usersToReceiveWhiteboard)
        {
            // Does nothing if the event carries no whiteboard inject or the user list is null.
            WhiteboardInjectData injectData = eventDetails.EventContents as WhiteboardInjectData;
            if (injectData?.Whiteboard != null && usersToReceiveWhiteboard != null)
            {
                var whiteboardGuid = injectData.Whiteboard.Guid;
                var whiteboardPageNumber = injectData.Whiteboard.PageNumber;

                foreach (String user in usersToReceiveWhiteboard)
                {
                    // Builds a key for a board each user is expected to already own. Nothing is
                    // added to the pool here; it only requests that the board be shown.
                    var whiteboardKey = new WhiteboardKey(user, whiteboardGuid, Guid.Empty, whiteboardPageNumber);

                    Devel.LogInfo($"Re-showing board {whiteboardKey.BoardIdShortVersion} to user {user.Truncate(8)}");
                    // Requests are sent one user at a time, each naming a single site.
                    whiteboardController.RequestShowWhiteboardAtSites(whiteboardKey, new string[] { user });
                }
            }
        }


        #endregion
    }
}
