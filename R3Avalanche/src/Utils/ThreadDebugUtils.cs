/*
 * Records the thread that owns the GUI window and hooks SystemEvents.UserPreferenceChanged. On
 * each such event, or on a click of an optional floating button, it writes every handler of that
 * event to a log file. Handlers are read out of non-public fields of SystemEvents by reflection.
 * For each handler's target the dump climbs its Parent chain and marks any window whose thread
 * differs from the recorded GUI thread. Initialise must run first so the thread id is set, and
 * Shutdown removes the hook and the button form.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Dumps the list of handlers attached to SystemEvents.UserPreferenceChanged,
	/// flagging those whose window lives on another thread than the GUI thread.
	/// </summary>
	public class ThreadDebugUtils
	{
		[DllImport( "user32.dll" )]
		private static extern uint GetWindowThreadProcessId( IntPtr hWnd,
			IntPtr ProcessId );

		private static uint guiThreadId;
		private static Form debugForm;
		private static Button debugButton;

		public static void Initialise( Form windowOnGuiThread, bool requireFloatingDebugButton )
		{
			// Passing IntPtr.Zero skips the process id, so only the returned thread id is kept; a
			// nonzero value also tells Shutdown that Initialise has run.
			guiThreadId = GetWindowThreadProcessId( windowOnGuiThread.Handle, IntPtr.Zero );
			SystemEvents.UserPreferenceChanged += printoutHandlersBeforeFreeze;

			if ( requireFloatingDebugButton )
			{
				// A small topmost tool window whose only child is a button filling it, so the dump
				// can be triggered by hand.
				debugForm = new Form { Size = new System.Drawing.Size( 200, 100 ), FormBorderStyle = FormBorderStyle.FixedToolWindow, TopMost = true };
				debugButton = new Button { Text = "Debug", Parent = debugForm, Dock = DockStyle.Fill };
				debugButton.Click += debugButtonClick;
				debugForm.Show();
			}
		}

		public static void Shutdown()
		{
			// Zero means Initialise hasn't run or Shutdown already ran, so a second call does
			// nothing.
			if ( guiThreadId != 0 )
			{
				SystemEvents.UserPreferenceChanged -= printoutHandlersBeforeFreeze;
				if ( debugForm != null )
				{
					debugForm.Close();
					debugButton.Click -= debugButtonClick;
					debugButton.Dispose();
					debugForm.Dispose();
					debugForm = null;
					debugButton = null;
				}
				guiThreadId = 0;
			}
		}

		private static void debugButtonClick( object sender, EventArgs e )
		{
			DebugUserPreferenceChangedHandlers( "debug button clicked" );
		}

		private static void printoutHandlersBeforeFreeze( object sender, UserPreferenceChangedEventArgs e )
		{
			DebugUserPreferenceChangedHandlers( "near the start of a UserPreferenceChanged event being fired" );
		}

		public static void DebugUserPreferenceChangedHandlers( string when )
		{
			// Cross-thread checks are off while the dump reads Handle, Name and Parent of controls
			// that may belong to other threads, and are switched back on after the file is
			// written.
			Control.CheckForIllegalCrossThreadCalls = false;

			using ( FileStream fs = new FileStream( @"C:\guithreadlog.txt", FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete ) )
			{
				using ( StreamWriter sw = new StreamWriter( fs ) )
				{
					sw.WriteLine( "************************************************************************" );
					sw.WriteLine( " UserPreferenceChanged Handlers {0}", when );
					sw.WriteLine( "************************************************************************" );

					// The event key and the handler dictionary are private static fields of
					// SystemEvents; each dictionary entry is a list of invocation-info objects
					// whose _delegate field holds the subscribed delegate.
					object key = typeof( SystemEvents ).GetField( "OnUserPreferenceChangedEvent", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null );
					IDictionary handlersByEvent = (IDictionary) typeof( SystemEvents ).GetField( "_handlers", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null );
					IList handlersList = (IList) handlersByEvent[ key ];
					FieldInfo dField = Assembly.GetAssembly( typeof( SystemEvents ) ).GetType( "Microsoft.Win32.SystemEvents+SystemEventInvokeInfo", true, true ).GetField( "_delegate", BindingFlags.Instance | BindingFlags.NonPublic );
					List<object> handlerList = new List<object>();

					// Entries are copied into a separate list first, so the loop below walks a
					// fixed snapshot.
					for ( int i = 0; i < handlersList.Count; i++ )
					{
						handlerList.Add( handlersList[ i ] );
					}

					foreach ( object item in handlerList )
					{
						Delegate del = (Delegate) dField.GetValue( item );

						// A null Target means a static method, which has no object to inspect.
						if ( del.Target == null )
						{
							sw.WriteLine( "[{0}] -> {1} (static)", del.Method.DeclaringType, del.Method.Name );
						}
						else
						{
							object target = del.Target;
							bool hasParent;
							string indent = "";

							// Writes one line per level, starting at the delegate target and
							// following Parent until it returns null or the type has no public
							// Parent property; each level is indented by two more spaces.
							do
							{
								Type type = target.GetType();
								PropertyInfo nameInfo = type.GetProperty( "Name", BindingFlags.Public | BindingFlags.Instance );
								PropertyInfo parentInfo = type.GetProperty( "Parent", BindingFlags.Public | BindingFlags.Instance );
								string name = nameInfo != null ? nameInfo.GetValue( target, null ) as string : "";

								// extra checks for separate work thread... if not all in the same thread, add a warning
								bool sameThreadData = true;
								// Only window targets are checked; a handle on a thread other than
								// the GUI thread, or a Handle read that throws, gets the row of @
								// signs appended.
								if ( target is IWin32Window )
								{
									try
									{
										if ( GetWindowThreadProcessId( ( (IWin32Window) target ).Handle, IntPtr.Zero ) != guiThreadId )
										{
											sameThreadData = false;
										}
									}
									catch
									{
										sameThreadData = false; // if cannot get the thread from it's handle, it is bad data and needs purging
									}
								}
								sw.WriteLine( "{0}[{1} '{2}'] -> {3} {4}", indent, target.GetType().FullName, name ?? "", del.Method.Name, sameThreadData ? "" : "@@@@@@@@@@@@@@@" );
								indent += "  ";
								hasParent = false;
								if ( parentInfo != null )
								{
									object parent = parentInfo.GetValue( target, null );

									if ( parent != null )
									{
										target = parent;
										hasParent = true;
									}
								}
							} while ( hasParent );
						}
					}
				}
			}

			Control.CheckForIllegalCrossThreadCalls = true;
		}
	}
}
