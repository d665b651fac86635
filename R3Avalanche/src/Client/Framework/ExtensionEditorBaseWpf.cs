/*
 * Base for WPF extension editors. Every TextBox inside one gets ExternalUndo switched on through
 * an implicit style. Editors built with a lifetime scope also hear DocumentReadyMessage through
 * the default messenger and pass it on to an overridable hook.
 */
using System;
using System.Windows.Controls;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Types;
using System.Windows;

namespace R3.Avalanche.Client.Framework
{
    public abstract class ExtensionEditorBaseWpf : UserControl, IScreenElement, IDisposable
    {
        protected ILifetimeScope _lifetimeScope;

        public ExtensionEditorBaseWpf()
        {
            // Keyed by type, so it applies to every TextBox under this control that has no
            // explicit style of its own.
            var textBoxStyle = new Style(typeof(TextBox));
            textBoxStyle.Setters.Add(new Setter(ExtensionUI.ExternalUndoProperty, true));
            Resources.Add(typeof(TextBox), textBoxStyle);
        }

        public ExtensionEditorBaseWpf(ILifetimeScope lifetimeScope) : this()
        {
            _lifetimeScope = lifetimeScope;
            // Only this constructor subscribes; editors built with the parameterless one never get
            // handleDocumentReady.
            Messenger.Default.Register<DocumentReadyMessage>(this, handleDocumentReady);
        }

        public void Dispose()
        {
            Messenger.Default.Unregister<DocumentReadyMessage>(this, handleDocumentReady);
        }

        private void handleDocumentReady(DocumentReadyMessage args)
        {
            handleDocumentReady();
        }

        protected virtual void handleDocumentReady()
        {
        }
    }
}
