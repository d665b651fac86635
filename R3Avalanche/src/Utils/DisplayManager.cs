using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using R3.Avalanche.Utils;
namespace R3.Avalanche.Utils
{
    /// <summary>
    ///     There are two indexing schemes, whose numbering match each other in the initial stage.  Order of screens in
    ///     Screen.AllScreens - GDI's enumeration - can be changed arbitrarily, and is not controllable by avalanche. Avalanch
    ///     provides a second numbering scheme that doesn't suffer from this caprice.  This system can be used by clients who
    ///     can't use any of the Screens static methods.
    ///     For Example, you might have 3 screens - indexes are 0, 1 and 2.  If you don't *do* anything then
    ///     Screen.AllScreens[0] ==> user screen index 0
    ///     Screen.AllScreens[1] ==> user screen index 1
    ///     Screen.AllScreens[2] ==> user screen index 2
    /// </summary>
    public static class DisplayManager
    {
        /// <summary>
        ///     Wrapped my head around different indexes to describe the same thing.  User Screen Indexes accept suggestions from
        ///     the GUI on which screen the user considers primary or secondary.  They are not equivalent to system screen
        ///     indexes.  This method returns a system screen index, which is never aware of the user's preferred screen index.
        ///     It returns the INDEX into Screen.AllScreens, so 0 is the first screen, 1 is the second screen, 2 is the third
        ///     screen, etc.  Note that it COULD be one of the three screens (presumably Screen.AllScreens[0].Bounds.X == 0 &&
        ///     Screen.AllScreens[0].Bounds.Y == 0) but it's not usually the case that the screen whose bounds start at 0, 0 are
        ///     the primary screen needed by this class (but it usually is).  Along the same lien, the user might think of
        ///     whatever screen is the primary screen as the secondary screen, since he/she wants the presenter on a different
        ///     screen and he thinks that the first one is wrong.  Use the
        ///     method that returns User screen Indexes instead of this one, so you don't get muddled up.
        /// </summary>
        public static int GetActualScreenIndex( System.IntPtr windowHandle )
        {
            // Returns the index into Screen.AllScreens, which is -1 when the screen is not in the
            // current array.
            Screen window_screen = Screen.FromHandle( windowHandle );
            return Array.IndexOf( Screen.AllScreens, window_screen );
        }

        // See SystemInformation.MonitorCount
        public static int MonitorCount
        { get { return SystemInformation.MonitorCount; } }

        /// <summary>
        /// Read by MainScreenReservedSpace. Until it is set, every side is 0.
        /// </summary>
        public static Padding CurrentFullScreenPadding { get; set; }
        public static bool CurrentFullScreenEnabled { get; set; }

        /// <summary>
        ///     The WPF app yields the taskbar space when it's fullscreen.  We need to make sure that the video fits on a
        ///     projector unside of either case, so shrink the size of the video by the tasbar size, or
        ///     CurrentFullScreenPadding.  This method might better be placed in a ScreenOutputProxy class, since that knows
        ///     which screen the media is scheduled for.
        /// </summary>
        public static Padding MainScreenReservedSpace
        {
            get
            {
                // In full-screen mode the padding is used as is. Otherwise each side takes the
                // larger of the padding and the gap between Bounds and WorkingArea. Example: a
                // 1920x1080 screen with a 40-pixel bottom taskbar and padding 10 on every side
                // gives (10, 10, 10, 40).
                Screen main_screen = GetUserScreen( 0 );
                if ( CurrentFullScreenEnabled )
                    return new Padding( CurrentFullScreenPadding.Left, CurrentFullScreenPadding.Top,
                                        CurrentFullScreenPadding.Right, CurrentFullScreenPadding.Bottom );
                else
                    return new Padding(
                        Math.Max( CurrentFullScreenPadding.Left,
                                  main_screen.WorkingArea.Left - main_screen.Bounds.Left ),
                        Math.Max( CurrentFullScreenPadding.Top,
                                  main_screen.WorkingArea.Top - main_screen.Bounds.Top ),
                        Math.Max( CurrentFullScreenPadding.Right,
                                  main_screen.Bounds.Right - main_screen.WorkingArea.Right ),
                        Math.Max( CurrentFullScreenPadding.Bottom,
                                  main_screen.Bounds.Bottom - main_screen.WorkingArea.Bottom ) );
            }
        }

        /// <summary>
        /// Runs once, on first use of the class. It subscribes to display changes, fills the map
        /// with 0..n-1, then moves the system primary screen to user index 0.
        /// </summary>
        static DisplayManager()
        {
            syncRoot = new object();
            SystemEvents.DisplaySettingsChanged += handleSystemDisplaySettingsChanged;


            userScreenIndexes = new List<int>();
            ensureMappingListMatchesScreenCount();
            // Example: if AllScreens is [A, B, C] and B is primary, the map [0, 1, 2] becomes [1,
            // 0, 2].
            moveSystemScreenToUserIndex( Array.IndexOf( Screen.AllScreens, Screen.PrimaryScreen ), 0 );  // First in our list is the user's main monitor.
        }

        private static readonly object syncRoot;
        /// <summary>
        /// Position is the user index, and the value is an index into Screen.AllScreens. Every
        /// access goes through syncRoot.
        /// </summary>
        private static readonly List<int> userScreenIndexes;

        /// <summary>
        /// Always raised with a null sender and null args, and outside the lock.
        /// </summary>
        public static event EventHandler OnDisplaySettingsChanged;

        public static Screen GetUserScreen( int userScreenIndex )
        {
            lock ( syncRoot )
            {
                ensureMappingListMatchesScreenCount();
                // Both the requested index and the mapped value are passed through ClipToRange
                // against the current counts before indexing.
                userScreenIndex = MathUtils.ClipToRange( userScreenIndex, 0, userScreenIndexes.Count - 1 );
                int actual_screen_index = userScreenIndexes[userScreenIndex];
                actual_screen_index = MathUtils.ClipToRange( actual_screen_index, 0, Screen.AllScreens.Length - 1 );
                return Screen.AllScreens[actual_screen_index];
            }
        }

        public static int GetUserScreenIndex( Screen screen )
        {
            lock ( syncRoot )
            {
                ensureMappingListMatchesScreenCount();
                int actual_screen_index = Array.IndexOf( Screen.AllScreens, screen );
                int user_screen_index = userScreenIndexes.IndexOf( actual_screen_index );
                // A screen missing from the map falls back to its system index, which is -1 for a
                // screen not in Screen.AllScreens.
                if ( user_screen_index < 0 )
                    user_screen_index = actual_screen_index;
                // A simple approach to fixing a reported problem.  It can never take effect unless the order is different in Screen.AllScreens and Avalanches ordering of the screens.  See user screen index documentation above.
                return user_screen_index;
            }
        }

        public static int GetUserScreenIndex( Control control )
        {
            lock ( syncRoot )
            {
                ensureMappingListMatchesScreenCount();
                // Unlike GetUserScreenIndex(Screen), a screen missing from the map yields -1 here
                // instead of its system index.
                return getUserScreenIndex( Screen.FromControl( control ) );
            }
        }

        public static int GetUserScreenIndex( int x, int y )
        {
            lock ( syncRoot )
            {
                ensureMappingListMatchesScreenCount();
                return getUserScreenIndex( Screen.FromPoint( new Point( x, y ) ) );
            }
        }

        /// <summary>
        ///     This moves the primary screen index in our user index list to be the primary screen from the system.
        /// </summary>
        public static void SetPrimaryScreen( Screen screen )
        {
            // The event is raised only after the lock is released, so handlers can call back into
            // this class.
            bool something_changed = false;
            lock ( syncRoot )
            {
                int system_screen_index = Array.IndexOf( Screen.AllScreens, screen );
                // A screen not in Screen.AllScreens is ignored. The map is not resized first,
                // unlike in MoveScreenToUserIndex.
                if ( system_screen_index >= 0 )
                    if ( userScreenIndexes[0] != system_screen_index )
                        something_changed = moveSystemScreenToUserIndex( system_screen_index,
                                                                         0 ); // First in our list is the user's main monitor.
            }
            if ( something_changed ) fireDisplaysChanged();
        }

        public static void MoveScreenToUserIndex( Screen screen, int newUserIndex )
        {
            bool something_changed = false;
            lock ( syncRoot )
            {
                ensureMappingListMatchesScreenCount();
                int system_screen_index = Array.IndexOf( Screen.AllScreens, screen );
                if ( system_screen_index >= 0 )
                    something_changed = moveSystemScreenToUserIndex( system_screen_index, newUserIndex );
            }
            if ( something_changed ) fireDisplaysChanged();
        }

        public static void SortScreensLeftToRight()
        {
            lock ( syncRoot )
                sortScreens( sortLeftToRight );
            // Raised even when sorting leaves the order unchanged.
            fireDisplaysChanged();
        }

        public static void SortScreensRightToLeft()
        {
            lock ( syncRoot )
                sortScreens( sortRightToLeft );
            fireDisplaysChanged();
        }

        //the "sender" argument in this handler is never used, unsure why it's even needed.
        private static void handleSystemDisplaySettingsChanged( object sender, EventArgs e )
        {
            lock ( syncRoot )
                ensureMappingListMatchesScreenCount();
            fireDisplaysChanged();
        }

        /// <summary>
        ///     This currently sorts the userScreenIndexes list without ever reordering it beyond initial multimonitor
        ///     discovery.
        ///     Wished that Screen.AllScreens was a List<Screen>, so I could call sort directly on it, but it's an array.
        /// </summary>
        private static void sortScreens( Comparison<Screen> sorter )
        {
            // Sorting a copy leaves Screen.AllScreens untouched, and each sorted screen is mapped
            // back to its system index. Example: with left edges [1920, 0, -1920], sorting left to
            // right gives the map [2, 1, 0].
            var actual = new List<Screen>( Screen.AllScreens );
            actual.Sort( sorter );
            for ( int i = 0; i < userScreenIndexes.Count; i++ )
                userScreenIndexes[i] = Array.IndexOf( Screen.AllScreens, actual[i] );
        }

        private static int sortLeftToRight( Screen a, Screen b )
        {
            // Only WorkingArea.Left is compared, so stacked monitors with the same left edge
            // compare equal.
            return Comparer<int>.Default.Compare( a.WorkingArea.Left, b.WorkingArea.Left );
        }

        private static int sortRightToLeft( Screen a, Screen b )
        {
            return Comparer<int>.Default.Compare( b.WorkingArea.Left, a.WorkingArea.Left );
        }

        /// <summary>
        /// </summary>
        /// <param name="system_screen_index">This is not an index relative to our list of user screens so don't use it on userScreenIndexes list</param>
        /// <param name="new_user_index"></param>
        private static bool moveSystemScreenToUserIndex( int system_screen_index, int new_user_index )
        {
            // new_user_index must lie within 0..Count-1. Remove takes the first occurrence, and
            // Insert shifts later entries down. Example: [0, 1, 2] with system 2 moved to user 0
            // gives [2, 0, 1]. Returns false, so no event fires, when the screen is already there.
            if ( system_screen_index != userScreenIndexes[new_user_index] )
            {
                userScreenIndexes.Remove( system_screen_index );
                userScreenIndexes.Insert( new_user_index, system_screen_index );
                return true;
            }
            return false;
        }

        private static int getUserScreenIndex( Screen current_screen )
        {
            int app_screen_index = Array.IndexOf( Screen.AllScreens, current_screen );
            return userScreenIndexes.IndexOf( app_screen_index );
        }

        private static void fireDisplaysChanged()
        {
            if ( OnDisplaySettingsChanged != null )
                OnDisplaySettingsChanged( null, null );
        }

        private static void ensureMappingListMatchesScreenCount()
        {
            // New screens get identity entries, entries past the screen count are trimmed, and
            // every value is bounded to the count. Example: [1, 0, 2] with two screens becomes [1,
            // 0]. Going back to three screens gives [1, 0, 2].
            if ( userScreenIndexes.Count < Screen.AllScreens.Length )
                for ( int i = userScreenIndexes.Count; i < Screen.AllScreens.Length; i++ )
                    userScreenIndexes.Add( i );
            if ( userScreenIndexes.Count > Screen.AllScreens.Length )
                userScreenIndexes.RemoveRange( Screen.AllScreens.Length,
                                               ( userScreenIndexes.Count - Screen.AllScreens.Length ) );
            for ( int i = 0; i < Screen.AllScreens.Length; i++ )
                userScreenIndexes[i] = MathUtils.ClipToRange( userScreenIndexes[i], 0, Screen.AllScreens.Length - 1 );
        }

        /// <summary>
        ///     Swaps the primary and secondary screens.
        /// </summary>
        public static void SwapPrimaryAndSecondaryScreens()
        {
            // With one monitor nothing changes. Otherwise user screen 1 moves to position 0, so
            // [a, b, c] becomes [b, a, c].
            if ( SystemInformation.MonitorCount > 1 )
                MoveScreenToUserIndex( GetUserScreen( 1 ), 0 );
        }
    }
}
