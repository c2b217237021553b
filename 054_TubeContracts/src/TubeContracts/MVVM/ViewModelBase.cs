using System;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors.Core;
using TubeContracts.Pattern;

namespace TubeContracts.MVVM
{
    public abstract class ViewModelBase : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        /// <summary>
        /// Title of the View
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Hides the child windows of the View
        /// </summary>
        public abstract void HideChildWindows();

        /// <summary>
        /// Always shwo on top of other windows
        /// </summary>
        public virtual bool Topmost { get { return false; } }

        #region Commands

        /// <summary>
        /// Both commands default to no-op actions so bindings always have a target; subclasses may
        /// replace them.
        /// </summary>
        public virtual System.Windows.Input.ICommand Ok { get; protected set; } = new ActionCommand(() => { });
        public virtual System.Windows.Input.ICommand Cancel { get; protected set; } = new ActionCommand(() => { });

        #endregion

        #region Events

        /// <summary>
        /// The empty delegate keeps RequestClose non-null when no view is subscribed.
        /// </summary>
        public event Action RequestClose = delegate { };

        #endregion

        #region Functions

        protected void OnRequestingClose()
        {
            RequestClose();
        }

        #endregion
    }
}
