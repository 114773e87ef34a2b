/*
 * Shows the tensions owned by the logged-in user and lets them filter that list. The constructor
 * fills PostParameters with a default query, then on a background task builds four filter rows and
 * loads the list. Submitting the filter rebuilds PostParameters from those rows and reloads.
 * Selecting a tension subscribes to UpdateMessenger and opens its details; a message back from the
 * details page reloads with the last PostParameters and drops the subscription. GetAllTensionData
 * is the one place that replaces ListItemSource from the HTTP response.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;

namespace Briletia
{
    public class MyTensionsViewModel : BaseViewModel
    {
        #region Constructor

        public MyTensionsViewModel()
        {
            ViewTitle = Constants.MY_TENSIONS;
            ListItemSource = new ObservableCollection<TensionTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();
            PostParameters = new Dictionary<string, string>();
            // Fields that the filter panel never sets are sent as "%", both here and in
            // FiterSubmitClick.
            PostParameters.Add("TensionId", "%");
            PostParameters.Add("CircleGroupId", "%");
            PostParameters.Add("CircleId", "%");
            // Requires a completed login: Table[0] of the stored login response supplies the owner
            // id, so an empty table throws here.
            PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("FinalStatus", "%");
            PostParameters.Add("Customer", "%");
            PostParameters.Add("Product", "%");
            // "0" matches Value 0 ("Created Date"), which the date radio group selects by default,
            // so the first load and the shown filter agree.
            PostParameters.Add("DateType", "0");
            // The default window runs from 60 days before today up to today. With today on 1 March
            // 2024, for example, FromDate is 1 January 2024 (2024 being a leap year). The same
            // window is set on the pickers below and by ClearClick.
            PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
            PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            PostParameters.Add("Search", "%");
            // The constructor returns before any data arrives. The loading dialog shown inside
            // stays up until the first fetch has finished.
            Task.Run(async () =>
            {
                UserDialog.ShowDialog(null);
                DateRadioGroup = new ListViewItem() { Index = 0, Title = "Date Category", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.RadioGroup, IsEditable = true };

                FromDateDatePicker = new ListViewItem() { Index = 1, Title = "From Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };

                ToDateDatePicker = new ListViewItem() { Index = 2, Title = "To Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };

                SearchTextBox = new ListViewItem() { Index = 1, Title = "Search (max 100)", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelTextEdit, IsEditable = true, TextMaxLength = 100 };

                DateRadioGroup.Items = new List<DropDownTable>();
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });
                // Index 0 is "Created Date", consistent with the DateType "0" sent in the initial
                // query.
                DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                FromDateDatePicker.Text = DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                FromDateDatePicker.Date = DateTime.Now.Date.AddDays(-60);

                ToDateDatePicker.Text = DateTime.Now.Date.ToString(Constants.DATE_FORMAT);
                ToDateDatePicker.Date = DateTime.Now.Date;

                // The view is bound to the collection, so the rows are added on the main thread.
                InvokeOnMainThread(() =>
                {
                    // Row order here is the order the filter panel displays.
                    FilterItemSource.Add(DateRadioGroup);
                    FilterItemSource.Add(FromDateDatePicker);
                    FilterItemSource.Add(ToDateDatePicker);
                    FilterItemSource.Add(SearchTextBox);
                });

                // Pickers are not clickable so forcefully set the data from first index if null
                if (CrossDeviceInfo.Current.Platform == Platform.iOS)
                {
                    foreach (var item in FilterItemSource)
                    {
                        // Fills only spinner rows that have items but no selection, so that a
                        // later read of SelectedItem finds a value.
                        if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null && item.Items != null && item.Items.Count > 0)
                        {
                            item.SelectedItem = item.Items[0];
                        }
                    }
                }
                // Uses the default PostParameters built above; the result lands in ListItemSource
                // through its notifying setter.
                await GetAllTensionData("GetAllTensionMasterData", PostParameters);

                RaisePropertyChanged(() => FilterItemSource);
                UserDialog.HideDialog();
            });
        }

        #endregion

        #region Variables

        private ListViewItem DateRadioGroup;
        private ListViewItem FromDateDatePicker;
        private ListViewItem ToDateDatePicker;
        private ListViewItem SearchTextBox;
        ObservableCollection<TensionTable> _ListItemSource;
        /// <summary>
        /// Holds the most recent query. FiterSubmitClick replaces it wholesale, and OnUpdateMessage
        /// reuses it so a refresh after the details page keeps the current filter.
        /// </summary>
        private Dictionary<string, string> PostParameters = new Dictionary<string, string>();

        #endregion

        #region Properties

        /// <summary>
        /// Callers always assign a new collection rather than mutating this one, so the setter's
        /// notification is how the bound list sees new data.
        /// </summary>
        public ObservableCollection<TensionTable> ListItemSource
        {
            get => _ListItemSource;
            set
            {
                _ListItemSource = value;
                RaisePropertyChanged(() => ListItemSource);
            }
        }

        #endregion

        #region Command

        MvxCommand<TensionTable> m_SelectItemCommand;
        public ICommand SelectItemCommand
        {
            get
            {
                // Created once and cached. A tap while HttpBase reports no connection does
                // nothing.
                return m_SelectItemCommand ?? (m_SelectItemCommand = new MvxCommand<TensionTable>((obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        ExecuteSelectItemCommand(obj);
                    }
                }));
            }
        }

        /// <summary>
        /// Reacts only to messages from the details page; any other message is ignored and the
        /// subscription stays. A failed reload is swallowed, but the unsubscribe, the token reset
        /// and the dialog hide still run.
        /// </summary>
        async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage == Constants.TENSION_DETAILS)
            {
                UserDialog.ShowDialog(null);
                try
                {
                    await GetAllTensionData("GetAllTensionMasterData", PostParameters);
                }
                catch (Exception ex)
                {
                }
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
                // Clearing the token lets the next selection subscribe again.
                _token = null;
                UserDialog.HideDialog();
            }
        }

        /// <summary>
        /// A null value means no UpdateMessenger subscription is active.
        /// </summary>
        MvxSubscriptionToken _token;
        void ExecuteSelectItemCommand(TensionTable obj)
        {
            // Subscribing only when no token is held keeps repeated selections from stacking
            // handlers, so one message causes one reload.
            if ((_token == null))
            {
                _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async message => await OnUpdateMessage(message));
            }
            // The anonymous object carries the tension id and circle id as navigation parameters
            // for TensionDetailsViewModel.
            ShowViewModel<TensionDetailsViewModel>(new { tensionid = obj.TenId, circleid = obj.CircleID });
        }

        public IMvxCommand FiterSubmitCommand
        {
            get
            {
                // A new command is returned on each get; it runs only when connected.
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await FiterSubmitClick();
                    }
                });
            }
        }

        /// <summary>
        /// DateType takes the selected radio item's Value (0 or 1), and the dates take the pickers'
        /// Text in DATE_FORMAT. Search becomes "%" only when its Text is null; an empty string from
        /// ClearClick is sent as empty.
        /// </summary>
        async Task FiterSubmitClick()
        {
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("TensionId", "%");
            PostParameters.Add("CircleGroupId", "%");
            PostParameters.Add("CircleId", "%");
            PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("FinalStatus", "%");
            PostParameters.Add("Customer", "%");
            PostParameters.Add("Product", "%");
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
            PostParameters.Add("FromDate", FromDateDatePicker.Text);
            PostParameters.Add("ToDate", ToDateDatePicker.Text);
            PostParameters.Add("Search", SearchTextBox.Text ?? "%");

            UserDialog.ShowDialog(null);
            try
            {
                // The list is emptied before the fetch. GetAllTensionData leaves it untouched on
                // an empty or error response, so either case reaches the "No data found" alert
                // below.
                ListItemSource = new ObservableCollection<TensionTable>();
                await GetAllTensionData("GetAllTensionMasterData", PostParameters);
                if (ListItemSource.Count == 0)
                {
                    UserDialog.ShowAlert("No data found. Please try with other filter");
                }
            }
            catch (Exception ex)
            {
            }
            // The panel closes whether the fetch succeeded, found nothing or threw.
            FilterLayoutVisibility = false;
            UserDialog.HideDialog();
        }

        public IMvxCommand FilterBtnCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await FilterBtnClick();
                    }
                });
            }
        }

        /// <summary>
        /// Only opens the filter panel, and only when a connection is reported, because
        /// FilterBtnCommand checks that first.
        /// </summary>
        async Task FilterBtnClick()
        {
            FilterLayoutVisibility = true;
        }

        public IMvxCommand CancelFilterCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await CancelFilterClick();
                });
            }
        }

        async Task CancelFilterClick()
        {
            // Closes the panel without touching PostParameters or the filter rows, so the next
            // submit still reads whatever the rows hold.
            FilterLayoutVisibility = false;
        }

        public IMvxCommand ClearCommand { get { return new MvxCommand(ClearClick); } }

        /// <summary>
        /// Resets each row by its CellType. Radio and spinner rows go back to their first item,
        /// which requires a non-empty Items list. Any date row resets both pickers to the default
        /// 60-day window. Every other row has its text cleared.
        /// </summary>
        private void ClearClick()
        {
            foreach (var item in FilterItemSource)
            {
                if (item.CellType == CellTypes.LabelSpinner || item.CellType == CellTypes.RadioGroup)
                {
                    item.SelectedItem = item.Items[0];
                }
                else if (item.CellType == CellTypes.DatePicker)
                {
                    FromDateDatePicker.Text = DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Now.Date.AddDays(-60);
                    ToDateDatePicker.Text = DateTime.Now.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Now.Date;
                }
                else
                {
                    item.Text = string.Empty;
                }
            }
        }
        #endregion

        #region View Variables
        private ObservableCollection<ListViewItem> _FilterItemSource;

        public ObservableCollection<ListViewItem> FilterItemSource
        {
            get { return _FilterItemSource; }
            set
            {
                _FilterItemSource = value;
                RaisePropertyChanged(() => FilterItemSource);
            }
        }

        private bool _FilterLayoutVisibility;

        /// <summary>
        /// FilterBtnClick sets this to true; cancelling and submitting set it back to false.
        /// </summary>
        public bool FilterLayoutVisibility
        {
            set {
                _FilterLayoutVisibility = value;
                RaisePropertyChanged(() => FilterLayoutVisibility);
            }
            get { return _FilterLayoutVisibility; }
        }
        #endregion

        #region View Methods

        /// <summary>
        /// str names the endpoint passed to HttpBase. An empty response or one equal to
        /// ERROR_STRING is skipped without an alert, leaving ListItemSource as it was. A null
        /// deserialization result or a parse exception shows the ERROR_STRING alert instead.
        /// </summary>
        private async Task GetAllTensionData(string str, Dictionary<string, string> postParameters)
        {
            var response = await HttpBase.GetHttpResponse(str, postParameters);
            if (!string.IsNullOrEmpty(response) && response != Constants.ERROR_STRING)
            {
                try
                {
                    TensionListResponse objTensionList = JsonConvert.DeserializeObject<TensionListResponse>(response);
                    if (objTensionList != null)
                    {
                        // The Table rows become a new collection, assigned through the notifying
                        // setter.
                        ListItemSource = new ObservableCollection<TensionTable>(objTensionList.Table);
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

        #endregion
    }
}
