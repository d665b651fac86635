using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Static logging and diagnostics helpers. The format-based logging methods end in
    /// DebugWriteLine or MyEventLog.WriteEntry and catch their own failures instead of passing them
    /// to the caller.
    /// </summary>
    public static class Devel
    {
        /// <summary>
        /// Shared by every DebugWriteLine call. It receives the same masked message as the event
        /// log, with the entry type mapped by mapEventTypeToTraceEventType.
        /// </summary>
        private static readonly TraceSource _traceSource = new TraceSource( "Obnotix.UserTraceSource" );
        /// <summary>
        /// Set on the first LogInfoInSeparateFile call and reused after that, so the directory
        /// check runs only while this is still null.
        /// </summary>
        private static string _logInfoInSeparateFilesPath = null;

        private const string UNKNOWN_CONSTANTS = "<Unknown>";
        [ThreadStatic]
        private static bool _inDebuggerBreak;
        /// <summary>
        /// Evaluated on every read. IsDebuggerAttached always returns false, so code guarded by
        /// this property takes the non-debug branch.
        /// </summary>
        public static bool IsDebugging { get { return IsDebuggerAttached(); } }

        /// <summary>
        /// Null format text and null args become empty, so string.Format never receives null.
        /// Without debugging, the entry goes to the event log with no class.method prefix.
        /// </summary>
        public static void CriticalWriteLine( string formatText, params object[] args )
        {
            args = args ?? new object[0];
            formatText = formatText ?? "";

            try
            {
                if ( IsDebugging )
                    DebugWriteLine( EventLogEntryType.Error, 1, formatText, args );
                else
                    MyEventLog.WriteEntry( string.Format( formatText, args ), EventLogEntryType.Error );
            }
            catch ( Exception )
            {
                // Any failure ends here and is logged through DebuggerBreak rather than thrown,
                // including a format string that does not match args.
                DebuggerBreak();
            }
        }

        public static void LogInfo( string formatText, params object[] args )
        {
            DebugWriteLine( EventLogEntryType.Information, 1, formatText, args );
        }

        public static void LogWarning( string formatText, params object[] args )
        {
            DebugWriteLine( EventLogEntryType.Warning, 1, formatText, args );
        }

        public static void LogError( string formatText, params object[] args )
        {
            DebugWriteLine( EventLogEntryType.Error, 1, formatText, args );
        }

        public static void LogError( Exception ex, string formatText, params object[] args )
        {
            // The message is logged first at Error. The exception text follows as a separate
            // Information entry, and only when ex is not null.
            DebugWriteLine( EventLogEntryType.Error, 1, formatText, args );
            if ( ex != null )
                DebugWriteLine( EventLogEntryType.Information, 1, "Error details: " + ex );
        }

        public static void LogWarning( Exception ex, string formatText, params object[] args )
        {
            DebugWriteLine( EventLogEntryType.Warning, 1, formatText, args );
            if ( ex != null )
                DebugWriteLine( EventLogEntryType.Information, 1, "Warning details: " + ex );
        }

        public static void DebugWriteLine( string formatText, params object[] args )
        {
            DebugWriteLine( 1, formatText, args );
        }

        public static void DebugWriteError( string formatText, params object[] args )
        {
            DebugWriteLine( EventLogEntryType.Error, 1, formatText, args );
        }

        public static void DebugWriteLine( int depth, string formatText, params object[] args )
        {
            // With depth 1, the entry names the method that called this overload. Each extra level
            // names one frame further up the stack.
            DebugWriteLine( EventLogEntryType.Information, depth, formatText, args );
        }

        // Logs the contentText to a temp file named with a unique GUID.  Logs the name of the temp file to the normal event/debug
        // log, with the given summary text.  This is useful when you want to log extra information, while limiting the volume of
        // log text, and the log information will be looked at by a view with limited visibility.
        public static void LogInfoInSeparateFile( string summary, string contentText )
        {
            try
            {
                if ( _logInfoInSeparateFilesPath == null )
                {
                    _logInfoInSeparateFilesPath = Path.Combine( Path.GetTempPath(), "Log Info Files" );
                    if ( !Directory.Exists( _logInfoInSeparateFilesPath ) )
                        Directory.CreateDirectory( _logInfoInSeparateFilesPath );
                }

                // A new GUID per call gives every entry its own file, so concurrent or repeated
                // calls never overwrite each other.
                string logFilePath = Path.Combine( _logInfoInSeparateFilesPath, string.Format( "{0}.txt", Guid.NewGuid() ) );
                string logFileContents = string.Format( "At {0}, extra information was logged\r\nSummary: {1}\r\n\r\n{2}",
                    DateTime.Now, summary, contentText );
                File.WriteAllText( logFilePath, logFileContents );

                // Only the summary and the file path go to the regular log. The bulky content
                // stays in the temp file.
                LogInfo( string.Format( "{0} - Information can be found here: {1}", summary, logFilePath ) );
            }
            catch ( Exception ex )
            {
                // A failed write is reported in the regular log with the same summary and is not
                // rethrown.
                LogInfo( string.Format( "{0} - Information failed to write to a temp file - error: {1}", summary, ex.Message ) );
            }
        }

        public static void DebugWriteLine( EventLogEntryType entryType, int depth, string formatText, params object[] args )
        {
            args = args ?? new object[0];
            formatText = formatText ?? "";

            try
            {
                // Figure out which type called this method, via stack trace, to build a better log entry.
                String className = UNKNOWN_CONSTANTS;
                String methodName = UNKNOWN_CONSTANTS;
                try
                {
                    // Frame 0 is this method and frame 1 its wrapper. With depth 1 from LogInfo,
                    // frame 2 is picked, so a call from Foo.Bar is logged as "Foo.Bar: ...".
                    StackFrame frame = new StackTrace().GetFrame( depth + 1 );
                    // A null ReflectedType throws here, which leaves both names as <Unknown>.
                    className = frame.GetMethod().ReflectedType.Name ?? UNKNOWN_CONSTANTS;
                    methodName = frame.GetMethod().Name ?? UNKNOWN_CONSTANTS;
                }
                catch ( Exception )
                {
                    // If we can't figure out where a message came from, we won't log above, and just ignore the exception
                }

                // With no args the text is used verbatim, so braces in a plain message do not
                // reach string.Format.
                string message = args.Length == 0 ? formatText : string.Format( formatText, args );
                // Remove secrets from log
                message = message.Replace( "YOUR_SECRET_HERE", "******" );

                // Masking runs after formatting, so the secret is hidden even when it arrives
                // through args. Both outputs below get the masked text.
                _traceSource.TraceEvent( mapEventTypeToTraceEventType( entryType ), 0, message );
                MyEventLog.WriteEntry( string.Format( "{0}.{1}: {2}", className, methodName, message ), entryType );
            }
            catch ( Exception )
            {
                // If the system doesn't have permission to write to the debug window
                DebuggerBreak();
            }
        }

        /// <summary>
        /// FailureAudit is reported as Warning. SuccessAudit and Information fall through to
        /// Information.
        /// </summary>
        private static TraceEventType mapEventTypeToTraceEventType( EventLogEntryType t )
        {
            switch ( t )
            {
                case EventLogEntryType.Error: return TraceEventType.Error;

                case EventLogEntryType.FailureAudit: return TraceEventType.Warning;

                case EventLogEntryType.Warning: return TraceEventType.Warning;

                default: return TraceEventType.Information;
            }
        }

        public static void CriticalWriteException( this Exception e )
        {
            CriticalWriteException( e, EventLogEntryType.Error );
        }

        public static void CriticalWriteException( Exception e, EventLogEntryType eventType )
        {
            // e must not be null, because UnpackExceptionInformation reads its members directly.
            string fullDebugMessage = UnpackExceptionInformation( e );
            // Unlike the string overload below, this one writes the event log entry whatever
            // IsDebugging returns.
            if ( IsDebugging )
                DebugWriteLine( fullDebugMessage );
            MyEventLog.WriteEntry( fullDebugMessage, eventType );
        }

        public static void DebugWriteException( Exception e )
        {
            DebugWriteException( null, e );
        }

        public static void CriticalWriteException( string message, Exception e )
        {
            string fullDebugMessage = ( message != null ? message + Environment.NewLine : "" )
                + UnpackExceptionInformation( e );
            // Writes to exactly one of the two outputs, chosen by IsDebugging.
            if ( IsDebugging )
                DebugWriteLine( 1, fullDebugMessage );
            else
                MyEventLog.WriteEntry( fullDebugMessage, EventLogEntryType.Error );
        }

        public static void DebugWriteException( string message, Exception e )
        {
            string fullDebugMessage = ( message != null ? message + Environment.NewLine : "" )
                + UnpackExceptionInformation( e );
            DebugWriteLine( 1, fullDebugMessage );
        }

        public static string UnpackExceptionInformation( Exception e )
        {
            // The outer exception comes first, then each InnerException down the chain, each with
            // its own stack trace. For an exception wrapping one inner exception, the text has two
            // blocks, and the second starts with "Caused by".
            string result = string.Format( "{0} threw a {1}: [{2}]\r\n{3}", e.Source, e.GetType(), e.Message, e.StackTrace );

            // Provide a trace of the reason for the error
            for ( Exception ie = e.InnerException; ie != null; ie = ie.InnerException )
                result += string.Format( "\r\n\r\nCaused by {0} throwing a {1}[{2}]\r\n{3}", ie.Source, ie.GetType(),
                    ie.Message, ie.StackTrace );

            return result;
        }

        /// <summary>
        /// Returns the outermost exception whose Source is not mscorlib. Returns null when e is
        /// null or every exception in the chain has mscorlib as its Source.
        /// </summary>
        public static Exception FindInnerExceptionFromUserCode( Exception e )
        {
            for ( Exception current = e; current != null; current = current.InnerException )
                if ( current.Source != "mscorlib" )
                    return current;
            return null;
        }

        /// <summary>
        /// Depth 0 names the method that called this one. A depth beyond the top of the stack gives
        /// a null frame, which throws on the next line.
        /// </summary>
        public static string ExecutingMethodName( int depth )
        {
            StackFrame callingFrame = new StackTrace().GetFrame( depth + 1 );
            return callingFrame.GetMethod().Name;
        }

        public static string ExecutingFileName( int depth )
        {
            StackFrame callingFrame = new StackTrace().GetFrame( depth + 1 );
            // Null when no debug symbols are available for that frame.
            return callingFrame.GetFileName();
        }

        public static int ExecutingFileLineNumber( int depth )
        {
            StackFrame callingFrame = new StackTrace().GetFrame( depth + 1 );
            // 0 when no debug symbols are available for that frame.
            return callingFrame.GetFileLineNumber();
        }

        public static void WriteLogOutput( string logPath, string debugString )
        {
            StreamWriter writer = null;
            try
            {
                // Only the time of day is stamped, with no date, for example "14:03:07.1234567:
                // message".
                debugString = DateTime.Now.TimeOfDay + ": " + debugString;
                // Append creates the file if it is missing and writes at its end. Any failure,
                // such as a locked file or a missing directory, is dropped by the empty catch.
                writer = new StreamWriter( File.Open( logPath, FileMode.Append ) );
                writer.WriteLine( debugString );
                writer.Flush();
            }
            catch ( Exception )
            {
            }
            finally
            {
                if ( writer != null )
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }

        public static bool IsSneakyHotkeyCombinationHeldDown
        {
            get
            {
                // always false, but when that changes, we want to remember to update the usage of this method
                return false;
            }
        }

        /// <summary>
        ///     We want to allow some sneaky hotkeys always, because we need those behaviors to troubleshoot problems at people's
        ///     houses when we don't have developer builds on their systems.
        /// </summary>
        public static bool IsSneakyHotkeyCombinationHeldDown_EvenInReleaseMode
        {
            // Only the left-hand Ctrl, Shift and Alt keys count. The right-hand keys do not
            // satisfy this check.
            get
            {
                // (Ctrl + Shift + Alt)
                return Keyboard.IsKeyDown( Key.LeftCtrl )
                    && Keyboard.IsKeyDown( Key.LeftShift )
                    && Keyboard.IsKeyDown( Key.LeftAlt );
            }
        }

        public static bool IsDebuggerAttached()
        {
            // Always false, so IsDebugging and every branch guarded by it take the non-debug path.
            return false;
        }

        public static void DebuggerLaunch()
        {
        }

        /// <summary>
        /// Does not stop in a debugger. It logs the current stack trace as an error through
        /// CriticalWriteLine and swallows any failure.
        /// </summary>
        public static void DebuggerBreak()
        {
            if ( _inDebuggerBreak )
                return;
            _inDebuggerBreak = true;
            string stackTraceWhereDebuggerBreakWasCalled = "";
            try
            {
                stackTraceWhereDebuggerBreakWasCalled = Environment.StackTrace ?? "";
                CriticalWriteLine( "Debugger Breakpoint triggered at {0}.", stackTraceWhereDebuggerBreakWasCalled );
            }
            catch ( Exception )
            {
            }
            finally
            {
                _inDebuggerBreak = false;
            }
        }

        public static void Assert( bool assertion )
        {
            Assert( assertion, null );
        }

        /// <summary>
        ///     Similar to what asserts do in unmanaged code, it will break into the debugger or log into the event log, and then
        ///     crash the application.
        /// </summary>
        public static void Assert( bool assertion, string message )
        {
            // With no debugger, the message is logged, shown to the user, and an exit is
            // requested. Application.Exit returns to the caller, so code after a failed Assert
            // still runs.
            if ( !assertion )
            {
                if ( IsDebuggerAttached() )
                {
                    DebuggerBreak();
                    return;
                }
                string stackTrace = string.Format( "Avalanche will exit because the assertion is false. Assertion is false on:\r\n{0}\r\n", Environment.StackTrace );
                if ( !string.IsNullOrEmpty( message ) )
                    stackTrace += string.Format( "Message: {0}", message );
                CriticalWriteLine( stackTrace );
                Utilities.ShowError( stackTrace );
                System.Windows.Forms.Application.Exit();
            }
        }

        public static bool IsDesignerRuntime()
        {
            // True only while hosted in the forms designer. At run time LicenseManager reports
            // Runtime.
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }

        public static string ChangeApplicationNameIfDebug( string applicationName )
        {
            return applicationName;
        }

        /// <summary>
        /// If the executable is started by the WAP, at shutdown we'll see an access denied exception when terminating the process.
        /// This is documented as a known issue with debuggers.  In order to attach the debugger, during the startup process, we
        /// want to Wait for the debugger before continuing so that the debugger can be attached before we start the process.  That
        /// way, the shutdown works, and debugging is still possible.
        /// </summary>
        public static void WaitForDebuggerBeforeContinuing()
        {
            // Wait for debugger to attach
            while ( !Debugger.IsAttached )
            {
                // Polls once a second with a short beep. The higher, longer beep after the loop
                // marks that a debugger is attached.
                System.Threading.Thread.Sleep( 1000 );
                Console.Beep( 2000, 100 );
            }
            Console.Beep( 4000, 500 );
        }
    }

    [Serializable]
    public class DevelException : Exception
    {
        public DevelException()
        {
        }

        public DevelException( string message )
            : base( message )
        {
        }
    }
}
