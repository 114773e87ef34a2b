using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace Briletia
{
    /// <summary>
    /// One row of a form or filter list. The row shows DefaultCellType until IsEditable is set,
    /// then EditableCellType. Choosing an item sets Text to the item's Value and SubTitle to its
    /// Text, then runs ListSelectionCommand with the row; a placeholder item gives Text "-1".
    /// </summary>
    public class ListViewItem : MvxNotifyPropertyChanged
    {
        public int Index { get; set; }

        string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; RaisePropertyChanged(() => Title); }
        }

        string _SubTitle;
        public string SubTitle
        {
            get { return _SubTitle; }
            set { _SubTitle = value; RaisePropertyChanged(() => SubTitle); }
        }

        string _Text;
        public string Text
        {
            get { return _Text; }
            set { _Text = value; RaisePropertyChanged(() => Text); }
        }

        public CellTypes DefaultCellType { get; set; }

        public CellTypes EditableCellType { get; set; }

        bool _IsEditable;
        public bool IsEditable
        {
            get { return _IsEditable; }
            set
            {
                _IsEditable = value;
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => CellType);
            }
        }

        public CellTypes CellType
        {
            get { return IsEditable ? EditableCellType : DefaultCellType; }
        }

        List<DropDownTable> _Items;
        public List<DropDownTable> Items
        {
            get { return _Items; }
            set { _Items = value; RaisePropertyChanged(() => Items); }
        }

        DropDownTable _SelectedItem;
        /// <summary>
        /// Choosing the item already chosen changes nothing and runs no command.
        /// </summary>
        public DropDownTable SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                if (ReferenceEquals(_SelectedItem, value))
                    return;
                _SelectedItem = value;
                if (value != null)
                {
                    Text = value.Value.ToString();
                    SubTitle = value.Text;
                }
                RaisePropertyChanged(() => SelectedItem);
                if (value != null && ListSelectionCommand != null)
                    ListSelectionCommand.Execute(this);
            }
        }

        DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                Text = value.ToString(Constants.DATE_FORMAT);
                RaisePropertyChanged(() => Date);
            }
        }

        public DateTime MinDate { get; set; }

        public DateTime MaxDate { get; set; }

        public int TextMaxLength { get; set; }

        public IMvxCommand ListSelectionCommand { get; set; }
    }
}
