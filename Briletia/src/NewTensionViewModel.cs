/*
 * Builds and submits a "new tension" form as a list of twelve editable rows. The constructor
 * creates the rows, seeds the owner row with the logged-in user and fills the dropdown rows in a
 * background task while a busy dialog shows. Selecting a group or circle re-queries the dependent
 * circle and owner lists, and firstTimeLoad makes the first selection callback only clear itself.
 * Submit checks the rows in a fixed order and then posts their text to "InsertNewTension", with
 * empty or "-1" values sent as "0". The row fields and roleID are shared between that task and the
 * command handlers.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using System.Threading.Tasks;

using MvvmCross.Plugins.File;

namespace Briletia
{
    /// <summary>
    /// Keeps a named field for each row, so handlers reach a row directly instead of searching
    /// NewTensionItemSource by index.
    /// </summary>
    public class NewTensionViewModel: BaseViewModel
    {
        #region ItemSource 
        private ObservableCollection<ListViewItem> _NewTensionItemSource;
        /// <summary>
        /// The setter raises PropertyChanged so a bound list refreshes if the whole collection is
        /// replaced; the constructor assigns it once and then only adds to it.
        /// </summary>
        public ObservableCollection<ListViewItem> NewTensionItemSource
        {
            get { return _NewTensionItemSource; }
            set
            {
                _NewTensionItemSource = value;
                RaisePropertyChanged(() => NewTensionItemSource);
            }
        }

        ListViewItem TensionTypeComboBox;
        ListViewItem TensionNameTextBox;
        ListViewItem CircleComboBox;
        ListViewItem GroupComboBox;
        ListViewItem TensionOwnerComboBox;
        ListViewItem CustomerComboBox;
        ListViewItem ProductComboBox;
        ListViewItem QuantityTextBox;
        ListViewItem UOMComboBox;
        ListViewItem ValueinLacTextBox;
        ListViewItem DraftProposalTextBox;
        ListViewItem DueDateDatePicker;
        /// <summary>
        /// Stays null until the constructor's background task has fetched it; both selection
        /// handlers pass it on to GetCircles and GetOwners.
        /// </summary>
        string roleID;
        /// <summary>
        /// Starts true and is shared by both selection handlers: whichever handler is called first
        /// only sets it to false, and later calls to either handler refresh the lists.
        /// </summary>
        bool firstTimeLoad;
        #endregion

        public NewTensionViewModel()
		{
            firstTimeLoad = true;
            ViewTitle = Constants.NEW_TENSION;
            NewTensionItemSource = new ObservableCollection<ListViewItem>();
            // Each row has a DefaultCellType and an EditableCellType; spinner rows get their Items
            // later, from the background fetch.
            TensionTypeComboBox = new ListViewItem
            {
                Index = 0,
                Title = "Tension Type",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
            };
            TensionNameTextBox = new ListViewItem
            {
                Index = 1,
                Title = "Tension Name  (max 250)",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                IsEditable = true,
                TextMaxLength = 250
            };

            // ListSelectionCommand reads the command property, which builds a new MvxCommand on
            // each read, so this row keeps the instance created here.
            GroupComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Group",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
                ListSelectionCommand = GroupListSelectionCommand,
            };
            CircleComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Circle",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
                ListSelectionCommand = CircleListSelectionCommand,
            };
            TensionOwnerComboBox = new ListViewItem
            {
                Index = 3,
                Title = "Tension Owner",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
            };

            CustomerComboBox = new ListViewItem
            {
                Index = 4,
                Title = "Customer",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
            };
            ProductComboBox = new ListViewItem
            {
                Index = 5,
                Title = "Product",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
            };
            QuantityTextBox = new ListViewItem
            {
                Index = 6,
                Title = "Quantity",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal,
                IsEditable = true,
            };
            UOMComboBox = new ListViewItem
            {
                Index = 7,
                Title = "UOM",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
            };
            ValueinLacTextBox = new ListViewItem
            {
                Index = 8,
                Title = "Value in Lac",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal,
                IsEditable = true,
            };
            // The allowed range is fixed once, at construction: from two years before to two years
            // after the moment the view model is created.
            DueDateDatePicker = new ListViewItem
            {
                Index = 9,
                Title = "Due Date",
                DefaultCellType = CellTypes.DatePicker,
                EditableCellType = CellTypes.DatePicker,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2)
            };
            DraftProposalTextBox = new ListViewItem
            {
                Index = 10,
                Title = "Draft Proposal (max 1000)",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                IsEditable = true,
                TextMaxLength = 1000
            };

            // The owner row starts with a single entry for the logged-in user so it shows a name
            // before the fetch; Table must have at least one row and GLOBALID must convert to an
            // int, or this throws.
            TensionOwnerComboBox.Items = new List<DropDownTable>();
            TensionOwnerComboBox.Items.Add(new DropDownTable { Text = Constants.LoginResponseObj.Table[0].USER_NAME, Value = Convert.ToInt32(Constants.LoginResponseObj.Table[0].GLOBALID) });
            TensionOwnerComboBox.SubTitle = Constants.LoginResponseObj.Table[0].USER_NAME;

            UserDialog.ShowDialog();
            // The task is not awaited, so the constructor goes on to add the rows at once while
            // the fetches run. roleID is fetched first because the group, circle and owner queries
            // need it, and the owner fetch replaces the seeded single-entry list.
            Task.Run(async () =>
            {
                this.roleID = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID);
                TensionTypeComboBox.Items = await HttpBase.GetLibrary("TensionType");
                GroupComboBox.Items = await HttpBase.GetGroups(this.roleID, Constants.LoginResponseObj.Table[0].GLOBALID);
                CircleComboBox.Items = await HttpBase.GetCircles(this.roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%");
                CustomerComboBox.Items = await HttpBase.GetCustomers();
                ProductComboBox.Items = await HttpBase.GetProducts();
                UOMComboBox.Items = await HttpBase.GetLibrary("UOM");
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(this.roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%");

                // On iOS, each spinner row that has items but no selection gets its first item
                // selected once every list has loaded.
                if (CrossDeviceInfo.Current.Platform == Platform.iOS)
                {
                    foreach (ListViewItem item in NewTensionItemSource)
                    {
                        if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null && item.Items != null && item.Items.Count > 0)
                        {
                            item.SelectedItem = item.Items[0];
                        }
                    }
                }
                UserDialog.HideDialog();
            });

            // The order of these Add calls sets the order of the rows on screen, with Group shown
            // above Circle.
            NewTensionItemSource.Add(TensionTypeComboBox);
            NewTensionItemSource.Add(TensionNameTextBox);
            NewTensionItemSource.Add(GroupComboBox);
            NewTensionItemSource.Add(CircleComboBox);
            NewTensionItemSource.Add(TensionOwnerComboBox);
            NewTensionItemSource.Add(CustomerComboBox);
            NewTensionItemSource.Add(ProductComboBox);
            NewTensionItemSource.Add(QuantityTextBox); 
            NewTensionItemSource.Add(UOMComboBox);
            NewTensionItemSource.Add(ValueinLacTextBox);
            NewTensionItemSource.Add(DueDateDatePicker);
            NewTensionItemSource.Add(DraftProposalTextBox);
		}

        /// <summary>
        /// Each read returns a new command; when HttpBase.IsConnected is false, submission is
        /// skipped without any message.
        /// </summary>
        public IMvxCommand SubmitCommand
        {
            get
            {
                return new MvxCommand(async() =>
                {
                    if (HttpBase.IsConnected())
                        await SubmitClick();
                });
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, showing its alert; a Value of -1
        /// counts as nothing selected. Those spinners must have a SelectedItem, since it is
        /// dereferenced. Customer, product, UOM, due date and draft are not checked. For example, a
        /// valid type with an empty name stops at the second alert.
        /// </summary>
        async Task SubmitClick()
        {
            if (TensionTypeComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Tension Type");
            }
            else if (string.IsNullOrEmpty(TensionNameTextBox.Text))
            {
                UserDialog.ShowAlert("please enter valid Tension Name");
            }
            else if (GroupComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Group");
            }
            else if (CircleComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Circle");
            }
            else if (TensionOwnerComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Owner");
            }

            else if (!ValidationUtility.IsDecimal(QuantityTextBox.Text))
            {
                UserDialog.ShowAlert(Constants.QUANTITY_ERROR);
            }
            else if (!ValidationUtility.IsDecimal(ValueinLacTextBox.Text))
            {
                UserDialog.ShowAlert(Constants.VALUE_ERROR);
            }
            else
            {
                // Each row's Text goes through GetValue, so an empty or "-1" field is sent as "0".
                var postParameters = new Dictionary<string, string>();
                postParameters.Add("TensionType", GetValue(TensionTypeComboBox.Text));
                postParameters.Add("TensionName", GetValue(TensionNameTextBox.Text));
                postParameters.Add("CircleId", GetValue(CircleComboBox.Text));
                // The owner picked in the form is sent as owner and the logged-in user as creator.
                postParameters.Add("TensionOwner", GetOwnerValue(TensionOwnerComboBox.Text));
                // Unlike the other fields, an empty draft is sent as an empty string, not "0".
                postParameters.Add("TensionDraftProposal", DraftProposalTextBox.Text == null ? "" : DraftProposalTextBox.Text);
                postParameters.Add("CreatedBy", GetValue(Constants.LoginResponseObj.Table[0].GLOBALID));
                postParameters.Add("Quantity", GetValue(QuantityTextBox.Text));
                postParameters.Add("UOM", GetValue(UOMComboBox.Text));
                postParameters.Add("Value", GetValue(ValueinLacTextBox.Text));
                postParameters.Add("Customer", GetValue(CustomerComboBox.Text));
                postParameters.Add("Product", GetValue(ProductComboBox.Text));
                postParameters.Add("TensionDueDate", GetValue(DueDateDatePicker.Text));
                
                UserDialog.ShowDialog();
                // An empty response or Constants.ERROR_STRING counts as failure, and so do a null
                // result or any exception while parsing the JSON; every failure shows the same
                // alert.
                var response = await HttpBase.GetHttpResponse("InsertNewTension", postParameters);
                if (!string.IsNullOrEmpty(response) && response != Constants.ERROR_STRING)
                {
                    try
                    {
                        NewTenReponse newTenReponse = JsonConvert.DeserializeObject<NewTenReponse>(response);
                        if (newTenReponse != null)
                        {
                            // On success, navigates with resultsForPreviousView "pop" and then
                            // shows the Results value from the parsed response.
                            ShowViewModel<NewTensionViewModel>(new { resultsForPreviousView = "pop" });
                            UserDialog.ShowAlert("Tension Created with " + newTenReponse.Results);
                        }
                        else
                        {
                            UserDialog.ShowAlert(Constants.FAILED_NEWTENSION);
                        }
                    }
                    catch (Exception)
                    {
                        UserDialog.ShowAlert(Constants.FAILED_NEWTENSION);
                    }
                }
                else
                {
                    UserDialog.ShowAlert(Constants.FAILED_NEWTENSION);
                }
                // Reached after every outcome of the request, so the dialog shown before the post
                // is always closed here.
                UserDialog.HideDialog();
            }
        }

        /// <summary>
        /// Maps empty and "-1" to "0" and returns everything else unchanged: null gives "0", "-1"
        /// gives "0", "12.5" gives "12.5".
        /// </summary>
        string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "0";
            }

            if (text == "-1")
            {
                return "0";
            }
            return text;
        }

        public IMvxCommand ClearCommand
        {
            get
            {
                return new MvxCommand(ClearClick);
            }
        }

        /// <summary>
        /// Spinner rows go back to their first item and every other row, the date row included, has
        /// its Text cleared. Spinner rows must have a non-empty Items list, or indexing fails.
        /// </summary>
        void ClearClick()
        {
            foreach (var item in NewTensionItemSource)
            {
                if (item.CellType == CellTypes.LabelSpinner)
                {
                    item.SelectedItem = item.Items[0];
                }
                else
                {
                    item.Text = string.Empty;
                }
            }
        }

        public IMvxCommand GroupListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                        await GroupListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// Unless this is the first call, passes the chosen group to GetCircles and GetOwners as
        /// the fourth argument, with "-1" replaced by the "%" wildcard. The circle list then
        /// selects its first entry. The owner list selects entry 1, skipping entry 0, only when it
        /// has at least two entries: a list of three owners selects the second one.
        /// </summary>
        async Task GroupListSelectionChanged(ListViewItem item)
        {

            if (!firstTimeLoad)
            {
                UserDialog.ShowDialog();
                CircleComboBox.Items = await HttpBase.GetCircles(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", item.Text == "-1" ? "%" : item.Text);
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    CircleComboBox.SelectedItem = CircleComboBox.Items[0];
                }
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", item.Text == "-1" ? "%" : item.Text);
                if (TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 1)
                {
                    TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[1];
                }
                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoad = false;
            }
        }

        public IMvxCommand CircleListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                        await CircleListSelectionChanged(obj);
                });
            }
        }

        async Task CircleListSelectionChanged(ListViewItem item)
        {

            if (!firstTimeLoad)
            {
                UserDialog.ShowDialog();
                // Uses "%" when there are no groups; otherwise uses the selected group's Value, so
                // group 3 gives "3".
                var groupId = "%";
                if (GroupComboBox.Items != null && GroupComboBox.Items.Count > 0)
                {
                    groupId = GroupComboBox.SelectedItem.Value + "";
                }
                // Here the circle is passed as the third argument and the group as the fourth:
                // circle "7" with group 3 calls GetOwners(roleID, id, "7", "3").
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, item.Text == "-1" ? "%" : item.Text, groupId);
                if (TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 1)
                {
                    TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[1];
                }
                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoad = false;
            }
        }

        /// <summary>
        /// Works like GetValue but puts "000" in front of any real value: "1234" gives "0001234",
        /// while empty or "-1" still give "0".
        /// </summary>
        string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "0";
            }

            if (text == "-1")
            {
                return "0";
            }
            return "000" + text;
        }
    }
}
