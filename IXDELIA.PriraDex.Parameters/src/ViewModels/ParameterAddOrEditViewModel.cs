/*
 * View model for a popup that adds or edits a parameter. Load fills Display from OperateOne when
 * one is set, otherwise with a blank display. OperateOne must therefore be assigned before
 * LoadCommand runs for the popup to show existing values.
 */
using System;
using Prism.Mvvm;
using Prism.Interactivity.InteractionRequest;
using IXDELIA.PriraDex.Utility.Interfaces;
using System.Windows.Input;
using Prism.Commands;
using System.ComponentModel;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Models.DbEntities;
using IXDELIA.PriraDex.DataSource;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterAddOrEditViewModel : BindableBase, INotification, IPopupCloseAware, IPopupCloseRequest
    {
        public Parameter OperateOne { get; set; }
        public Parameter_E Parameter { get; set; }
        PnParameterDisplay _display;
        /// <summary>
        /// SetProperty raises change notification so the view rebinds when Load replaces Display;
        /// the other properties raise none.
        /// </summary>
        public PnParameterDisplay Display { get { return _display; } set { SetProperty(ref _display, value); } }

        public ServoDesc Servo { get; }
        public string Title { get; set; }
        public object Content { get; set; }

        public ICommand CancelCommand { get; }
        public ICommand ConfirmCommand { get; }
        public ICommand LoadCommand { get; }

        public event EventHandler CloseRequested;

        /// <summary>
        /// Args.Cancel is never set, so closing is never blocked.
        /// </summary>
        public void OnClosing(CancelEventArgs args)
        {
        }

        public ParameterAddOrEditViewModel()
        {
            CancelCommand = new DelegateCommand(Cancel);
            ConfirmCommand = new DelegateCommand(Confirm);
            LoadCommand = new DelegateCommand(Load);
        }

        void Load()
        {
            if (OperateOne != null)
            {
                Display = PnParameterDisplay.FromParameter(OperateOne);
            }
            else
            {
                Display = new PnParameterDisplay();
            }
        }

        void Confirm()
        {
            // Confirm and Cancel raise the same event with null args, so a listener cannot tell
            // them apart from the event itself.
            CloseRequested?.Invoke(this, null);
        }

        void Cancel()
        {
            CloseRequested?.Invoke(this, null);
        }
    }
}
