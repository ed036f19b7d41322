/*
 * A popup for choosing or clearing leaf nodes of a tree by index range. The constructor takes the
 * first tree in the container's List<TreeViewModel> as root and seeds the range with the smallest
 * and largest leaf index. AddCommand and CancelCommand then set or clear Choose on every leaf
 * inside the range, and CloseCommand raises CloseRequested.
 */
using Ixdelia.EcMasterSharp;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using IXDELIA.PriraDex.Parameters.DataModels;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class SelectRangeViewModel : PopupViewModelBase, IPopupCloseAware, IPopupViewModel, IPopupCloseRequest
    {
        private IContainerProvider _provider;
        TreeViewModel _model;
        public event EventHandler CloseRequested;
        private int _startIndex;
        public int StartIndex
        {
            get { return _startIndex; }
            set
            {
                SetProperty(ref _startIndex, value);
                // Keeps StartIndex at or below EndIndex: with EndIndex 10, entering 12 stores 10
                // and raises the change again so the view shows the corrected value.
                if (_startIndex > _endIndex)
                {
                    _startIndex = _endIndex;
                    RaisePropertyChanged(nameof(StartIndex));
                }
            }
        }

        private int _endIndex;

        public int EndIndex
        {
            get { return _endIndex; }
            set
            {
                SetProperty(ref _endIndex, value);
                // The same clamp from the other side: with StartIndex 5, entering 3 stores 5.
                if (_startIndex > _endIndex)
                {
                    _endIndex = _startIndex;
                    RaisePropertyChanged(nameof(EndIndex));
                }
            }
        }

        public ICommand AddCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand CloseCommand { get; }
        public SelectRangeViewModel(IContainerProvider provider)
        {
            _provider= provider;
            Title = "选择索引";
            var myResolve = _provider.Resolve<List<TreeViewModel>>();
            _model = myResolve[0];
            AddCommand = new DelegateCommand(AddIndex);
            CancelCommand = new DelegateCommand(Cancel);
            CloseCommand=new DelegateCommand(Close);
            var indexRange = _model.GetMaxMinIndex();
            // EndIndex must be set first: both start at 0, so setting StartIndex to a minimum of 3
            // before EndIndex would clamp it to 0.
            EndIndex = indexRange.Item1;
            StartIndex = indexRange.Item2;
        }

        private void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel()
        {
            UpdateTree(_model, false);
        }
        private void AddIndex()
        {
            UpdateTree(_model, true);
        }

        public void OnClosing(System.ComponentModel.CancelEventArgs args)
        {

        }

        private void UpdateTree(TreeViewModel node, bool val)
        {
            if (node is null)
            {
                return;
            }
            if (node.IsGroup)
            {
                foreach (var child in node.Children)
                {
                    UpdateTree(child, val);
                }
            }
            else
            {
                // The range is inclusive and only leaves are tested; each leaf's Choose setter
                // then updates its ancestors and descendants.
                if (node.Index >= StartIndex && node.Index <= EndIndex)
                {
                    node.Choose = val;
                }
            }
        }

    }
}
