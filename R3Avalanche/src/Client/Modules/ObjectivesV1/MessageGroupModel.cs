/*
 * View models for grouped preset texts: each group holds a title and an observable list of items,
 * one per string given. Every item exposes a command that, when executed, passes its own title to
 * the callback shared by the group. The command's parameter is ignored.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    public class PresetTextGroupViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public string Title { get; set; }

        /// <summary>
        /// Filled once in the constructor; the class itself never adds or removes items after that.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<PresetTextItemViewModel> _children;

        public PresetTextGroupViewModel(string title, IEnumerable<string> items, Action<string> textItemAction)
        {
            Title = title;
            _children = new System.Collections.ObjectModel.ObservableCollection<PresetTextItemViewModel>();
            // A null items sequence throws here; an empty one yields a group with no children.
            foreach (string item in items)
            {
                // Every child shares the same textItemAction, so a single callback serves the
                // whole group.
                _children.Add(new PresetTextItemViewModel(textItemAction, item));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<PresetTextItemViewModel> Children
        {
            get { return _children; }
        }



    }

    public class PresetTextItemViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private Action<string> _textItemAction = null;
        private R3.Avalanche.Controls.RelayCommand<string> _command = null;
        private string _title = null;

        public PresetTextItemViewModel(Action<string> textItemAction, string title)
        {
            _textItemAction = textItemAction;
            // The command is created once per item and bound to that item's title.
            _command = new R3.Avalanche.Controls.RelayCommand<string>(textItemActionCommand_Execute);
            _title = title;
        }

        /// <summary>
        /// The command parameter is ignored; the stored title is what reaches the callback.
        /// </summary>
        private void textItemActionCommand_Execute(string obj)
        {
            // A null textItemAction passed at construction throws here when the command runs.
            _textItemAction(_title);
        }

        public string Title
        {
            get { return _title; }
        }

        public R3.Avalanche.Controls.RelayCommand<string> Command
        {
            get { return _command; }
        }
    }
}
