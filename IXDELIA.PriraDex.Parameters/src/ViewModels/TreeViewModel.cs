/*
 * A node of a selectable tree: choosing a node sets or clears all its descendants, and each
 * ancestor becomes chosen only when all of its children are. Leaves carry an Index, while groups
 * only hold Children. Parent must be set by whoever builds the tree, or upward updates stop at
 * that node.
 */
using Ixdelia.EcMasterSharp;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXDELIA.PriraDex.Parameters.DataModels;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class TreeViewModel : BindableBase
    {
        public bool IsGroup { get; set; }
        private bool _choose;
        private string _name;
        private int _index;
        public int Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value); }
        }

        public SlaveModel Tag { get; set; }
        public ICommand SelectCommand { get; }

        public event Action<TreeViewModel> RaseEvent;
        public event Action<TreeViewModel> ChooseEvent;

        public ObservableCollection<TreeViewModel> Children { get; set; } = new ObservableCollection<TreeViewModel>();

        public TreeViewModel()
        {
            SelectCommand = new DelegateCommand(SelectIndex);
        }

        private void SelectIndex()
        {
            RaseEvent?.Invoke(this);
        }

        private void SetParent(TreeViewModel node)
        {
            if (node.Parent is null)
                return;
            var list = new List<TreeViewModel>(node.Parent.Children);
            // Writing the parent's backing field skips its setter, which would otherwise push the
            // value down onto all siblings. Example: with two of three children chosen, choosing
            // the third makes the parent true, and clearing any child makes it false.
            node.Parent._choose = list.All(s => s.Choose);
            node.Parent.RaisePropertyChanged(nameof(Choose));
            SetParent(node.Parent);
        }
        private void SetChildren(TreeViewModel node, bool value)
        {
            if (node.Children == null || node.Children.Count == 0)
                return;
            // Iterating a copy keeps the loop valid if a PropertyChanged handler changes Children.
            // Descendants are set through the field, so they raise no ChooseEvent.
            var list = new List<TreeViewModel>(node.Children);
            list.ForEach(s =>
            {
                s._choose = value;
                s.RaisePropertyChanged(nameof(Choose));
                SetChildren(s, value);
            });
        }
        public bool Choose
        {
            get { return _choose; }
            set
            {
                SetProperty(ref _choose, value);
                // Propagation runs even if the value did not change; ChooseEvent fires only for
                // the node set here, and only on true.
                SetParent(this);
                SetChildren(this, value);
                if (value)
                {
                    ChooseEvent?.Invoke(this);
                }
            }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public TreeViewModel Parent { get; set; }

        public bool Confirmed { get; set; }

        public Tuple<int, int> GetMaxMinIndex()
        {
            var list = new List<int>();
            SearchIndex(list, this);
            // Only leaf indices count, and the pair is (max, min): leaves 3, 7 and 5 give (7, 3),
            // and a tree with no leaves gives (0, 0).
            if (list.Count == 0)
            {
                return Tuple.Create(0, 0);
            }
            else
                return Tuple.Create(list.Max(), list.Min());
        }

        private void SearchIndex(List<int> res, TreeViewModel model)
        {
            if (model.IsGroup)
            {
                foreach (var item in model.Children)
                {
                    SearchIndex(res, item);
                }
            }
            else
            {
                res.Add(model.Index);
            }
        }

    }
}
