/*
 * Loads the current user's proposals from the server into a bound list and lets the user narrow
 * that list with a filter panel of date category, from and to dates, and search text. The
 * constructor fills PostParameters with wildcard defaults and a 60-day window. It then fills the
 * filter rows and runs the first load on a background task. Submitting the filter rebuilds
 * PostParameters from the rows and reloads. Selecting a proposal subscribes once to
 * UpdateMessenger and opens its detail page, and a matching update message reloads with the
 * current PostParameters and drops the subscription.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Briletia
{
    public class MyProposalViewModel : BaseViewModel
    {
        /// <summary>
        /// The filter rows are kept as fields so the constructor, ClearClick and FiterSubmitClick
        /// can read and reset them directly. The same objects are also placed in FilterItemSource.
        /// </summary>
        ListViewItem DateRadioGroup, FromDateDatePicker, ToDateDatePicker, SearchTextBox;

        ObservableCollection<ProposalTable> _ListItemSource;
        /// <summary>
        /// Each load assigns a new collection instead of editing the old one, so the setter's
        /// change notification is what refreshes the bound list.
        /// </summary>
        public ObservableCollection<ProposalTable> ListItemSource { get { return _ListItemSource; } set { _ListItemSource = value; RaisePropertyChanged(() => ListItemSource); } }

        MvxCommand<ProposalTable> m_SelectItemCommand;
        public System.Windows.Input.ICommand SelectItemCommand
        {
            get
            {
                // The command is created once and cached in the field. With no connection the
                // selection is ignored and nothing happens.
                return m_SelectItemCommand = m_SelectItemCommand ?? new MvxCommand<ProposalTable>(obj => {
                    if (HttpBase.IsConnected())
                    {
                        ExecuteSelectItemCommand(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Messages from any page other than SMART_PROPOSAL return early and leave the subscription
        /// in place. Otherwise the list reloads with PostParameters, which holds the last submitted
        /// filter or the constructor defaults. Load errors are swallowed so the unsubscribe and the
        /// dialog hide still run.
        /// </summary>
        async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage != Constants.SMART_PROPOSAL)
            {
                return;
            }

            UserDialog.ShowDialog();

            try
            {
                await GetAllProposalData("GetAllProposalMasterData", PostParameters);
            }
            catch (Exception)
            {

            }

            // Unsubscribing and clearing the token together let ExecuteSelectItemCommand subscribe
            // again on the next selection.
            Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
            _token = null;
            UserDialog.HideDialog();
        }

        MvvmCross.Plugins.Messenger.MvxSubscriptionToken _token;
        /// <summary>
        /// Subscribes only while _token is null. Selecting several proposals before an update
        /// arrives therefore keeps a single handler instead of reloading once per selection.
        /// </summary>
        void ExecuteSelectItemCommand(ProposalTable obj)
        {
            //To Refresh in Detail Page
            if (_token == null)
            {
                _token = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>().Subscribe<UpdateMessenger>(async (message) =>
                {
                    await OnUpdateMessage(message);
                });
            }

            // The detail page receives the selected row's TenId, Circle and ProposalId under these
            // parameter names.
            ShowViewModel<ProposalDetailsViewModel>(new { tensionid = obj.TenId, circleid = obj.Circle, proposalid = obj.ProposalId });
        }

        ObservableCollection<ListViewItem> _FilterItemSource;
        public ObservableCollection<ListViewItem> FilterItemSource { get { return _FilterItemSource; } set { _FilterItemSource = value; RaisePropertyChanged(() => FilterItemSource); } }
        public MvvmCross.Core.ViewModels.IMvxCommand FiterSubmitCommand
        {
            get
            {
                // A new command is built on every get, and it does nothing without a connection.
                return new MvxCommand(async () => {
                    //To check internet availability.
                    if (HttpBase.IsConnected())
                    {
                        await FiterSubmitClick();
                    }
                });
            }
        }

        /// <summary>
        /// Shared request body: the constructor fills in defaults, FiterSubmitClick replaces it,
        /// and OnUpdateMessage reuses whichever is current.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();
        async Task FiterSubmitClick()
        {
            // A fresh dictionary is needed because Add throws for a key that already exists.
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("TensionName", "%");
            PostParameters.Add("CircleName", "%");
            PostParameters.Add("CircleGroupId", "%");
            PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("ProposalStatus", "%");
            // Value is 0 for Created Date or 1 for Due Date, as set on the radio items in the
            // constructor.
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
            PostParameters.Add("FromDate", FromDateDatePicker.Text);
            PostParameters.Add("ToDate", ToDateDatePicker.Text);
            // Only null text becomes "%". An empty string, such as the one ClearClick leaves, is
            // sent as it is.
            PostParameters.Add("Search", SearchTextBox.Text ?? "%");

            UserDialog.ShowDialog();

            try
            {
                // Emptying the list first makes a failed response show as zero items.
                // GetAllProposalData leaves the list untouched on an empty or ERROR_STRING
                // response, so Count stays 0 and the no-data alert appears.
                ListItemSource = new ObservableCollection<ProposalTable>();
                await GetAllProposalData("GetAllProposalMasterData", PostParameters);

                if (ListItemSource.Count == 0)
                {
                    UserDialog.ShowAlert("No data found. Please try with other filter");
                }
            }
            catch (Exception)
            {

            }

            // The panel closes whether the search succeeded, found nothing or threw.
            FilterLayoutVisibility = false;

            UserDialog.HideDialog();
        }

        public MvvmCross.Core.ViewModels.IMvxCommand FilterBtnCommand
        {
            get
            {
                return new MvxCommand(async () => {
                    //To check internet availability.
                    if (HttpBase.IsConnected())
                    {
                        await FilterBtnClick();
                    }
                });
            }
        }

        async Task FilterBtnClick()
        {
            // Only opens the panel; the command still requires a connection before this runs.
            FilterLayoutVisibility = true;
        }

        public MvvmCross.Core.ViewModels.IMvxCommand CancelFilterCommand
        {
            get
            {
                return new MvxCommand(async () => {
                    await CancelFilterClick();
                });
            }
        }

        async Task CancelFilterClick()
        {
            FilterLayoutVisibility = false;
        }

        public MvvmCross.Core.ViewModels.IMvxCommand ClearCommand
        {
            get
            {
                return new MvxCommand(() => {
                    ClearClick();
                });
            }
        }

        void ClearClick()
        {
            // Puts each row back to a default: the first option for spinners and radio groups, the
            // 60-day window for date rows, and empty text otherwise. Each date row resets both
            // pickers, so with two date rows the same values are written twice.
            foreach (var item in FilterItemSource)
            {
                if (item.CellType == CellTypes.LabelSpinner || item.CellType == CellTypes.RadioGroup)
                {
                    item.SelectedItem = item.Items[0];
                }
                else if (item.CellType == CellTypes.DatePicker)
                {
                    // Text and Date are both set so the displayed string and the picker value
                    // agree. The window runs from 60 days before today up to today, the same as
                    // the constructor's.
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);

                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Today.Date;
                }
                else
                {
                    item.Text = string.Empty;
                }
            }
        }

        bool _FilterLayoutVisibility;
        /// <summary>
        /// Bound to the filter panel's visibility, which the filter, submit and cancel handlers
        /// switch.
        /// </summary>
        public bool FilterLayoutVisibility { get { return _FilterLayoutVisibility; } set { _FilterLayoutVisibility = value; RaisePropertyChanged(() => FilterLayoutVisibility); } }


        /// <summary>
        /// A null, empty or ERROR_STRING response leaves ListItemSource unchanged and shows no
        /// alert. Otherwise the JSON becomes a ProposalListResponse whose Table replaces the list,
        /// and a null result or a parse failure shows ERROR_STRING instead. A null Table also ends
        /// in the catch, because the ObservableCollection constructor throws ArgumentNullException
        /// for a null sequence.
        /// </summary>
        async Task GetAllProposalData(string str, Dictionary<string, string> postParameters)
        {
            string response = await HttpBase.GetHttpResponse(str, postParameters);
            if (!string.IsNullOrEmpty(response) && response != Constants.ERROR_STRING)
            {
                try
                {
                    var responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ProposalListResponse>(response);
                    if (responseObj != null)
                    {
                        ListItemSource = new ObservableCollection<ProposalTable>(responseObj.Table);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }
                }
                catch (Exception)
                {
                    UserDialog.ShowAlert(Constants.ERROR_STRING);
                }
            }
        }

        public MyProposalViewModel()
        {
            ViewTitle = Constants.MY_PROPOSALS;

            DateRadioGroup = new ListViewItem { Index = 0, Title = "Date Category", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.RadioGroup, IsEditable = true };
            // Both date pickers allow two years on either side of the moment the view model is
            // created.
            FromDateDatePicker = new ListViewItem { Index = 1, Title = "From Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
            ToDateDatePicker = new ListViewItem { Index = 2, Title = "To Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
            SearchTextBox = new ListViewItem { Index = 1, Title = "Search (max 100)", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelTextEdit, IsEditable = true, TextMaxLength = 100 };

            ListItemSource = new ObservableCollection<ProposalTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();
            PostParameters = new Dictionary<string, string>();

            PostParameters.Add("TensionName", "%");
            PostParameters.Add("CircleName", "%");
            PostParameters.Add("CircleGroupId", "%");
            // Reads the first row of the login response, so login must have finished with at least
            // one row before this view model is built.
            PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("ProposalStatus", "%");
            // "0" matches the Created Date item that the background task selects by default.
            PostParameters.Add("DateType", "0");
            PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
            PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            // Search falls back to "%" when the row has no text yet.
            PostParameters.Add("Search", SearchTextBox.Text ?? "%");

            // Filter setup and the first load run off the constructor while the page is already
            // bound; only the filter rows are added on the main thread.
            Task.Run(async () => {
                UserDialog.ShowDialog();

                // FiterSubmitClick reads SelectedItem.Value from these options, so they must be in
                // place before a submit.
                DateRadioGroup.Items = new List<DropDownTable>();
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });
                DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);

                ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                ToDateDatePicker.Date = DateTime.Today.Date;

                // Display order of the filter panel follows the order of these Add calls. The
                // view is bound to the collection, so the rows are added on the main thread.
                InvokeOnMainThread(() =>
                {
                    FilterItemSource.Add(DateRadioGroup);
                    FilterItemSource.Add(FromDateDatePicker);
                    FilterItemSource.Add(ToDateDatePicker);
                    FilterItemSource.Add(SearchTextBox);
                });

                // The first load uses the constructor's PostParameters, not values read back from
                // the rows.
                await GetAllProposalData("GetAllProposalMasterData", PostParameters);

                // On iOS only, any spinner row that still has no selection after the load gets its
                // first option, provided it has options.
                if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
                {
                    foreach (var item in FilterItemSource)
                    {
                        if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null && item.Items != null && item.Items.Count > 0)
                        {
                            item.SelectedItem = item.Items[0];
                        }
                    }
                }

                UserDialog.HideDialog();

                // Raised after the row values are set, so bindings read the filter collection
                // again.
                RaisePropertyChanged(() => FilterItemSource);
            });
        }
    }
}
