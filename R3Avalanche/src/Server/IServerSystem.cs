/*
 * Declares the server process as a disposable feature provider. It reports its status, its
 * services and what it is running (sessions, users, plugins, log entries, cloud management
 * endpoints). It can be started, shut down and pinged. Status changes go to listeners added with
 * AttachListener and removed with DetachListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using R3.Avalanche.Updates;
using R3.Avalanche.Types;

namespace R3.Avalanche.Server
{
    // These attributes only silence StyleCop analysis rules and do not change how the interface
    // compiles or behaves.
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1500:CurlyBracketsForMultiLineStatementsMustNotShareLine", Justification = "Using approved coding convention.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1502:ElementMustNotBeOnASingleLine", Justification = "Naturally using lambda expression")]
    [SuppressMessage("StyleCop.CSharp.AccessibilityRules", "SA1633:FileMustHaveHeader", Justification = "Wizard generated")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1600:CurlyBracketsForMultiLineStatementsMustNotShareLine", Justification = "Using approved coding convention.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1636:FileHeaderCopyrightTextMustMatch", Justification = "NH is oblivious to this rule."), SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Generated Avalanche type.")]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Generated Avalanche type.")]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Generated Avalanche type.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Generated Avalanche types.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident usage.")]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1101:PrefixLocalCallsWithThis", Justification = "The 'this' keyword does not improve readability here.")]
    public interface IServerSystem : IDisposable, ISystemFeatureProvider
    {
        ServerStatus Status { get; }
        IServerServiceHost ServerServices { get; }

        bool HasUsersLoggedIn { get; }
        bool HasActiveSessions { get; }

        // Summaries are returned as plain strings, so callers can display them but cannot look a
        // session up from them.
        List<string> ActiveSessionSummaries { get; }

        List<string> ConnectedUserSummaries { get; }

        List<string> RegisteredPluginIds { get; }

        List<LogEntry> LogEntries { get; } 

        // Each IPEndPoint carries both an address and a port.
        List<IPEndPoint> CloudManagementLocations { get; } 

        bool IsService { get; }

        string PluginDirectory { get; }

        /// <summary>
        /// Initialise and start the server
        /// </summary>
        void EnsureStarted();

        // Declared separately from Dispose, which the interface also inherits through IDisposable.
        void Shutdown();

        // When a listener is no longer needed, pair each AttachListener with a DetachListener for
        // the same instance.
        void AttachListener(IServerStatusChangedListener listener);
        void DetachListener(IServerStatusChangedListener listener);
        // Unlike IServerInfoWCF.Ping, which returns nothing, this Ping returns a bool result to
        // the caller.
        bool Ping();
    }
}
