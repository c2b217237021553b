/*
 * Backs a window that lists roll ticket sources. On construction it copies every source info from
 * the source service into an observable collection and keeps that collection in step through the
 * service's Added and Removed events. It also registers a single add/edit dialog view model with
 * the MVVM service. Removing goes through the service, whose Removed event then updates the list,
 * and Dispose undoes the subscriptions and the registration. Ok, Cancel and Topmost throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using JalbeNix.ServiceRegistry;
using JalbeNix.QLink.UI;
using JalbeNix.QLink.UI.Settings;

using TubeWpfControls.Commands;

using TubeContracts;
using TubeContracts.Pattern;
using ICommand = System.Windows.Input.ICommand;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;
using TubeContracts.QLink;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Workflow
{
    public class RollTicketSourcesViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        #region Constructors ================================
        public RollTicketSourcesViewModel()
        {
            AddCommand = new ActionCommand((p) => Add());

            // CanExecute always returns false, so this command stays disabled.
            EditCommand = new RelayCommand<IRollTicketSourceInfo>(Remove, (p) => false);

            RemoveCommand = new RelayCommand<IRollTicketSourceInfo>(Remove, CanRemove);

            // Field initializers have already run here; without a source service the list stays
            // empty and nothing is subscribed or registered.
            if (m_SourceInfoService is null)
            {
                return;
            }

            foreach (var info in m_SourceInfoService.GetAllSourceInfos())
            {
                Infos.Add(info);
            }

            m_SourceInfoService.Added += SourceInfoService_Added;
            m_SourceInfoService.Removed += SourceInfoService_Removed;

            m_MVVMService.RegisterViewableContentWithConcreteVM<AddRollTicketSourceView>(m_AddSourceVM);
        }
        #endregion Constructors


        #region Events =========================================
        #endregion Events


        #region EventHandlers ===================================
        /// <summary>
        /// Both handlers only mirror the service, so the list changes only when the service raises
        /// an event.
        /// </summary>
        private void SourceInfoService_Removed(IRollTicketSourceInfo info) => Infos.Remove(info);
        private void SourceInfoService_Added(IRollTicketSourceInfo info) => Infos.Add(info);
        #endregion EventHandlers


        #region Interface IViewModelBase ========================
        public event Action RequestClose = delegate { }; // Unused
        #endregion Interface IViewModelBase


        #region Properties ======================================
        /// <summary>
        /// Observable, so a bound view refreshes on each Add or Remove.
        /// </summary>
        public ObservableCollection<IRollTicketSourceInfo> Infos { get; private set; } = [];
        #endregion Properties


        #region Commands ========================================
        public ActionCommand AddCommand { get; private set; }
        public RelayCommand<IRollTicketSourceInfo> EditCommand { get; private set; }
        public RelayCommand<IRollTicketSourceInfo> RemoveCommand { get; private set; }
        #endregion Commands

        #region ICommand Ok =================================
        public ICommand Ok => throw new NotSupportedException();
        #endregion ICommand Ok

        #region ICommand Cancel =============================
        public ICommand Cancel => throw new NotSupportedException();
        #endregion ICommand Cancel


        public string Title => "Roll Ticket Sources";
        public bool Topmost => throw new NotSupportedException();
        #region AddCommand ============================
        private void Add()
        {
            m_AddSourceVM.PrepareAddNew();
            // The same dialog view model is reused for every add; PrepareAddNew resets it before
            // it is shown.
            m_MVVMService.ShowView(m_AddSourceVM, true, true, true);
        }

        private void Edit(IRollTicketSourceInfo info)
        {
            // Loads the existing info into the shared dialog before showing it, the same way Add
            // does.
            m_AddSourceVM.PrepareEdit(info);
            m_MVVMService.ShowView(m_AddSourceVM, true, true, true);
        }

        public void HideChildWindows()
        {
            m_AddSourceVM.HideChildWindows();
            m_MVVMService.HideView(m_AddSourceVM);
        }
        #endregion AddCommand

        #region RemoveCommand ====================================
        /// <summary>
        /// Keeps the remove command disabled until a source is selected.
        /// </summary>
        private bool CanRemove(IRollTicketSourceInfo info) => info is not null;

        private void Remove(IRollTicketSourceInfo info)
        {
            // Checked again because Remove can be invoked without going through CanRemove.
            if (info is not null)
            {
                // The list is not touched here; it shrinks when the service raises Removed.
                m_SourceInfoService.Remove(info);
            }
        }
        #endregion RemoveCommand


        #region IDisposable =====================================
        public void Dispose()
        {
            // Mirrors the constructor: handlers are detached and the dialog is hidden and
            // unregistered.
            m_SourceInfoService.Added -= SourceInfoService_Added;
            m_SourceInfoService.Removed -= SourceInfoService_Removed;

            m_AddSourceVM.HideChildWindows();
            m_MVVMService.UnregisterViewModel(m_AddSourceVM);
        }
        #endregion IDisposable

        /// <summary>
        /// The direct cast throws when the entry has another type, while the MVVM lookup below
        /// gives null.
        /// </summary>
        private readonly IQLinkRollTicketSourceService m_SourceInfoService = (IQLinkRollTicketSourceService)Services[ServiceType.QLinkRollTicketSource];
        /// <summary>
        /// One dialog view model per list view model, shared by add and edit.
        /// </summary>
        private readonly AddRollTicketSourceViewModel m_AddSourceVM = new();
        private readonly IMVVMService m_MVVMService = Services[ServiceType.MVVM] as IMVVMService;
    }
}
