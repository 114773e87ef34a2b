/*
 * Builds and submits a form for creating a proposal against a tension. Init creates the form's row
 * descriptors and shows a busy dialog. A background task then fetches the role, circle,
 * responsible and UOM lists, and adds the rows to NewPropItemSource on the main thread. The
 * selection handlers reload dependent lists: a group choice refills circles and a circle choice
 * refills owners, both using the roleID that Init's task stores. NewPropCommand validates the
 * rows, maps them into a dictionary of form fields and posts it; on success it navigates away and
 * publishes an update message.
 */
using MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

namespace Briletia
{
    public class NewProposalViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only in Init. Both values are sent in the insert request, and NP_CircleID also
        /// filters the initial lookups.
        /// </summary>
        private string tenID;
        private string NP_CircleID;
        /// <summary>
        /// Row descriptors created in Init. NewPropClick reads back the Text and SelectedItem
        /// values the view writes into them, so it needs Init to have run with a non-null tenid.
        /// </summary>
        ListViewItem ProposalNameTextBox, GroupComboBox, CircleComboBox, ResposibleComboBox, QuantityTextBox,
        UOMComboBox, ValueinLacTextBox, DueDateDatePicker;

        /// <summary>
        /// Assigned by Init's background task. The selection handlers pass it to lookups and
        /// compare it with fixed role codes, and it stays null until that task has set it.
        /// </summary>
        private string roleID;

        /// <summary>
        /// Does nothing when tenid is null, which leaves every row field null. The date argument
        /// becomes the due date picker's upper bound and must match Constants.DATE_FORMAT, or
        /// ParseExact throws a FormatException before any lookup starts.
        /// </summary>
        public void Init(string tenid, string circleid, string date, string circlename)
        {
            if (tenid != null)
            {
                tenID = tenid;
                NP_CircleID = circleid;

                ProposalNameTextBox = new ListViewItem
                {
                    Index = 1,
                    Title = "Proposal (max 1000)",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelMultiLineTextEdit,
                    IsEditable = true,
                    TextMaxLength = 1000
                };
                GroupComboBox = new ListViewItem
                {
                    Index = 2,
                    Title = "Group",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelSpinner,
                    IsEditable = true,
                    ListSelectionCommand = GroupListSelectionCommand
                };
                // The circle row is read-only and preset to circlename. Its selection command
                // refills the responsible list rather than the circle list.
                CircleComboBox = new ListViewItem
                {
                    Index = 2,
                    Title = "Circle",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelSpinner,
                    IsEditable = false,
                    ListSelectionCommand = ListSelectionCommand,
                    Text = circlename
                };
                ResposibleComboBox = new ListViewItem
                {
                    Index = 3,
                    Title = "Responsible",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelSpinner,
                    IsEditable = true
                };
                QuantityTextBox = new ListViewItem
                {
                    Index = 6,
                    Title = "Quantity",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelTextEditDecimal,
                    IsEditable = true
                };
                UOMComboBox = new ListViewItem
                {
                    Index = 7,
                    Title = "UOM",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelSpinner,
                    IsEditable = true
                };
                ValueinLacTextBox = new ListViewItem
                {
                    Index = 8,
                    Title = "Value in Lac",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.LabelTextEditDecimal,
                    IsEditable = true
                };
                // Due dates range from two years before today's date up to the parsed date
                // argument. For example, with today as day D, the earliest selectable date is D
                // minus two years.
                DueDateDatePicker = new ListViewItem
                {
                    Index = 9,
                    Title = "Due Date",
                    DefaultCellType = CellTypes.LabelLabel,
                    EditableCellType = CellTypes.DatePicker,
                    MinDate = DateTime.Now.Date.AddYears(-2),
                    MaxDate = DateTime.ParseExact(date, Constants.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture),
                    IsEditable = true
                };

                // The busy dialog covers the four lookups and is hidden by the background task
                // once they have completed.
                UserDialog.ShowDialog(null);

                // The lookups run off the UI thread and in sequence, because GetCircles and
                // GetOwners need the roleID returned by the first call. Init returns before any of
                // this finishes.
                Task.Run(async () =>
                {
                    roleID = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, NP_CircleID, tenID, "");
                    // A circle id of "-1" is replaced by the "%" wildcard for the circle filter;
                    // any other id is passed as is.
                    CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", NP_CircleID == "-1" ? "%" : NP_CircleID, false);

                    ResposibleComboBox.Items = await HttpBase.GetOwners(roleID, "%", NP_CircleID, "%", false);
                    UOMComboBox.Items = await HttpBase.GetLibrary("UOM", false);

                    UserDialog.HideDialog();

                    // The rows are added on the main thread because the collection is bound to the
                    // view. The collection's order follows these Add calls, not the Index values.
                    InvokeOnMainThread(() =>
                    {
                        NewPropItemSource.Add(ProposalNameTextBox);
                        NewPropItemSource.Add(CircleComboBox);
                        NewPropItemSource.Add(ResposibleComboBox);
                        NewPropItemSource.Add(QuantityTextBox);
                        NewPropItemSource.Add(UOMComboBox);
                        NewPropItemSource.Add(ValueinLacTextBox);
                        NewPropItemSource.Add(DueDateDatePicker);

                        // On Android each editable spinner that has items but no selection starts
                        // on its first item; the circle row only shows the tension's circle.
                        if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
                        {
                            foreach (var itemSource in NewPropItemSource)
                            {
                                if (itemSource.IsEditable && itemSource.EditableCellType == CellTypes.LabelSpinner && itemSource.SelectedItem == null && itemSource.Items != null && itemSource.Items.Count > 0)
                                {
                                    itemSource.SelectedItem = itemSource.Items[0];
                                }
                            }
                        }

                        // Raised once more after the Android preselection so the view rereads the
                        // rows together with their preset SelectedItem values.
                        RaisePropertyChanged(() => NewPropItemSource);
                    });
                });
            }
        }

        public NewProposalViewModel()
        {
            ViewTitle = Constants.ADD_PROPOSAL;
            NewPropItemSource = new ObservableCollection<ListViewItem>();
        }

        ObservableCollection<ListViewItem> _NewPropItemSource;
        public ObservableCollection<ListViewItem> NewPropItemSource
        {
            get { return _NewPropItemSource; }
            set
            {
                _NewPropItemSource = value;
                RaisePropertyChanged(() => NewPropItemSource);
            }
        }

        /// <summary>
        /// Each get returns a new MvxCommand. The click does nothing unless HttpBase.IsConnected()
        /// returns true.
        /// </summary>
        public IMvxCommand NewPropCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await NewPropClick();
                    }
                });
            }
        }

        /// <summary>
        /// Validation stops at the first failing check with an alert, in the order proposal,
        /// responsible, quantity, value. Only after all checks pass is the busy dialog shown and
        /// the request sent.
        /// </summary>
        private async Task NewPropClick()
        {
            try
            {
                if (string.IsNullOrEmpty(ProposalNameTextBox.Text))
                {
                    UserDialog.ShowAlert("please enter Proposal");
                    return;
                }

                // No selection, as when the responsible list is empty, or the item value -1 that
                // marks the "no choice" entry.
                if (ResposibleComboBox.SelectedItem == null || ResposibleComboBox.SelectedItem.Value == -1)
                {
                    UserDialog.ShowAlert("please select Resposible");
                    return;
                }

                // Quantity and value must pass ValidationUtility.IsDecimal. UOM and due date are
                // not validated and fall back through GetValue instead.
                if (!ValidationUtility.IsDecimal(QuantityTextBox.Text))
                {
                    UserDialog.ShowAlert(Constants.QUANTITY_ERROR);
                    return;
                }

                if (!ValidationUtility.IsDecimal(ValueinLacTextBox.Text))
                {
                    UserDialog.ShowAlert(Constants.VALUE_ERROR);
                    return;
                }

                // The keys are the insert call's field names. Empty or "-1" texts become "0", so
                // an unselected UOM is sent as "0". CircleName carries the circle id, not its
                // name.
                var senddata = new Dictionary<string, string>();

                senddata.Add("TensionId", tenID);
                senddata.Add("SuggestedProposal", GetValue(ProposalNameTextBox.Text));
                senddata.Add("Quantity", GetValue(QuantityTextBox.Text));
                senddata.Add("UOM", GetValue(UOMComboBox.Text));
                senddata.Add("Value", GetValue(ValueinLacTextBox.Text));
                senddata.Add("CircleName", NP_CircleID);
                // AssignedTo goes through GetOwnerValue, so owner text "123" is sent as "000123".
                senddata.Add("AssignedTo", GetOwnerValue(ResposibleComboBox.Text));
                senddata.Add("ProposalDuedate", GetValue(DueDateDatePicker.Text));
                senddata.Add("ProposalStatus", "1");
                senddata.Add("CreatedBy", GetValue(Constants.LoginResponseObj.Table[0].GLOBALID));

                UserDialog.ShowDialog(null);

                // An empty response, or one equal to Constants.ERROR_STRING, counts as failure.
                // Success additionally requires the response to deserialize to a non-null
                // NewTenReponse.
                var response = await HttpBase.GetHttpResponse("NLLIS_Insert_ProposalDetails", senddata, null);

                if (!String.IsNullOrEmpty(response) && response != Constants.ERROR_STRING)
                {
                    try
                    {
                        if (Newtonsoft.Json.JsonConvert.DeserializeObject<NewTenReponse>(response) != null)
                        {
                            // On success the code first navigates to this view model type with the
                            // pop parameter, then shows the alert, then publishes an
                            // UpdateMessenger tagged ADD_PROPOSAL for subscribers.
                            ShowViewModel<NewProposalViewModel>(new { pop = "pop" });
                            UserDialog.ShowAlert("Smart Proposal created Successfully");

                            var updateMessenger = new UpdateMessenger(this, Constants.ADD_PROPOSAL);
                            Mvx.Resolve<IMvxMessenger>().Publish(updateMessenger);
                        }
                        else
                        {
                            UserDialog.ShowAlert(Constants.FAILED_NEWPROPOSAL);
                        }
                    }
                    catch (Exception)
                    {
                        // Malformed JSON makes DeserializeObject throw. The exception is caught
                        // here and reported with the same failure alert as a null result.
                        UserDialog.ShowAlert(Constants.FAILED_NEWPROPOSAL);
                    }
                }
                else
                {
                    UserDialog.ShowAlert(Constants.FAILED_NEWPROPOSAL);
                }

                // Reached after every response outcome, so the dialog shown before the request is
                // hidden. The validation returns happen before that dialog is shown, so they need
                // no hide.
                UserDialog.HideDialog();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Null, empty and "-1" all map to "0", and any other text passes through unchanged. For
        /// example, "12.5" stays "12.5".
        /// </summary>
        private string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "0";
            }
            else if (text == "-1")
            {
                return "0";
            }

            return text;
        }

        public IMvxCommand CloseCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await CloseClick();
                });
            }
        }

        /// <summary>
        /// Requests navigation to this view model type with the pop parameter, the same call made
        /// after a successful save.
        /// </summary>
        private async Task CloseClick()
        {
            try
            {
                ShowViewModel<NewProposalViewModel>(new { pop = "pop" });
            }
            catch (Exception)
            {
                throw;
            }
        }

        public IMvxCommand GroupListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async obj =>
                {
                    await GroupListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// A null item or a text of "-1" clears both the circle and responsible lists. For role
        /// "100" the circle lookup's second filter is the "%" wildcard, and for "101" or "104" it
        /// is the user's GLOBALID. Any other role leaves the circle items unchanged.
        /// </summary>
        private async Task GroupListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog(null);

            if (item != null && item.Text != "-1")
            {
                if (roleID == "100")
                {
                    CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", item.Text == "-1" ? "%" : item.Text, false);
                }
                else if (roleID == "101" || roleID == "104")
                {
                    CircleComboBox.Items = await HttpBase.GetCircles(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", item.Text == "-1" ? "%" : item.Text, false);
                }

                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    // Presets the first circle. Setting SelectedItem here does not itself reload
                    // the responsible list.
                    CircleComboBox.SelectedItem = CircleComboBox.Items[0];
                }
            }
            else
            {
                CircleComboBox.Items = new List<DropDownTable>();
                ResposibleComboBox.Items = new List<DropDownTable>();
            }

            UserDialog.HideDialog();
        }

        public IMvxCommand ListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async obj =>
                {
                    await ListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// Loads owners using the chosen item's text as the circle filter. A null item or "-1"
        /// empties the list, so a later save stops at the responsible check.
        /// </summary>
        private async Task ListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog(null);

            if (item != null && item.Text != "-1")
            {
                ResposibleComboBox.Items = await HttpBase.GetOwners(roleID, "%", item.Text == "-1" ? "%" : item.Text, "%", false);
            }
            else
            {
                ResposibleComboBox.Items = new List<DropDownTable>();
            }

            UserDialog.HideDialog();
        }

        /// <summary>
        /// Works like GetValue but prefixes "000" to real values. For example, "" or "-1" gives
        /// "0", and "45" gives "000045".
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "0";
            }
            else if (text == "-1")
            {
                return "0";
            }

            return "000" + text;
        }
    }
}
