/*
 * Drives a filterable list of tensions: it builds the filter controls, loads the list from the
 * server, and reloads it after the detail page reports a change. One dictionary, PostParameters,
 * is the request body for every list fetch. The constructor seeds it with defaults, Init may
 * overwrite some entries from navigation arguments, and the submit command rebuilds it from the
 * filter controls. Init fills the controls' option lists off the UI thread, then publishes them
 * through FilterItemSource and fetches the first page. GetAllTensionData is the single path that
 * turns a server reply into ListItemSource, and ReloadData reuses the last PostParameters.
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
using MvvmCross.Platform.IoC;
using Plugin.DeviceInfo.Abstractions;
using Plugin.DeviceInfo;
using Newtonsoft.Json;

namespace Briletia
{
    public class TensionInboxViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the owner id passed to Init; it is only assigned in the code shown.
        /// </summary>
        private string tenOwner;
        #region Declarations
        /// <summary>
        /// Filter controls kept as fields so the submit, clear and selection handlers can read and
        /// change them directly, while FilterItemSource exposes the same instances to the view.
        /// </summary>
        ListViewItem GroupComboBox, CircleComboBox, TensionOwnerComboBox, StatusComboBox, CustomerComboBox,
                    ProductComboBox, DateRadioGroup, FromDateDatePicker, ToDateDatePicker, SearchTextBox;
        /// <summary>
        /// Messenger subscription for detail-page updates; null means not subscribed, so
        /// ExecuteSelectItemCommand subscribes at most once until OnUpdateMessage clears it.
        /// </summary>
        MvxSubscriptionToken _token;
        /// <summary>
        /// Start true so the first selection callback on the group and circle controls only clears
        /// the flag instead of reloading dependent lists.
        /// </summary>
        bool firstTimeLoad, firstTimeLoadCircle;
        /// <summary>
        /// Set only when Init receives a non-empty finalStatus; ReloadData then queries
        /// GetAllTensionForReports instead of GetAllTensionMasterData.
        /// </summary>
        string FinalStatus;
        /// <summary>
        /// Request body shared by Init, FiterSubmitClick and ReloadData; a reload resends whatever
        /// was stored last.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();
        #endregion

        #region
        /// <summary>
        /// Needs Constants.LoginResponseObj.Table to hold at least one row, because the default
        /// owner is read from its first entry.
        /// </summary>
        public TensionInboxViewModel()
        {
            firstTimeLoad = true;
            firstTimeLoadCircle = true;
            ViewTitle = Constants.TENSION_INBOX;

            ListItemSource = new ObservableCollection<TensionTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();
            FilterLayoutVisibility = false;

            // The code sends "%" for every filter with no specific choice, except the owner, which
            // defaults to the signed-in user.
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("TensionId", "%");
            PostParameters.Add("CircleId", "%");
            PostParameters.Add("CircleGroupId", "%");
            PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("FinalStatus", "%");
            PostParameters.Add("Customer", "%");
            PostParameters.Add("Product", "%");
            PostParameters.Add("DateType", "0");
            // The default date window runs from 60 days before today up to today, formatted with
            // Constants.DATE_FORMAT.
            PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
            PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            PostParameters.Add("Search", "%");

            // Only the group and circle controls get selection commands; their getters run here,
            // so each control holds a command created at construction time.
            GroupComboBox = new ListViewItem() { Index = 2, Title = "Group", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true, ListSelectionCommand = GroupListSelectionCommand };
            CircleComboBox = new ListViewItem() { Index = 2, Title = "Circle", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true, ListSelectionCommand = ListSelectionCommand };
            TensionOwnerComboBox = new ListViewItem() { Index = 3, Title = "Tension Owner", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            StatusComboBox = new ListViewItem() { Index = 9, Title = "Status", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            CustomerComboBox = new ListViewItem() { Index = 4, Title = "Customer", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            ProductComboBox = new ListViewItem() { Index = 5, Title = "Product", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            DateRadioGroup = new ListViewItem() { Index = 9, Title = "Date Category", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.RadioGroup, IsEditable = true };
            // Both date pickers accept dates from two years before to two years after the moment
            // the view model is built.
            FromDateDatePicker = new ListViewItem() { Index = 4, Title = "From Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
            ToDateDatePicker = new ListViewItem() { Index = 5, Title = "To Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
            SearchTextBox = new ListViewItem() { Index = 1, Title = "Search (max 100)", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelTextEdit, IsEditable = true, TextMaxLength = 100 };
        }
        #endregion

        #region  Public Properties
        /// <summary>
        /// The tension rows shown in the list; fetches replace the whole collection rather than
        /// adding to it, and the setter raises the change.
        /// </summary>
        ObservableCollection<TensionTable> _ListItemSource = new ObservableCollection<TensionTable>();
        public ObservableCollection<TensionTable> ListItemSource
        {
            get { return _ListItemSource; }
            set { _ListItemSource = value; RaisePropertyChanged(() => ListItemSource); }
        }


        /// <summary>
        /// Filter controls in display order; Init replaces this on the main thread once every
        /// option list is loaded.
        /// </summary>
        ObservableCollection<ListViewItem> _FilterItemSource = new ObservableCollection<ListViewItem>();
        public ObservableCollection<ListViewItem> FilterItemSource
        {
            get { return _FilterItemSource; }
            set { _FilterItemSource = value; RaisePropertyChanged(() => FilterItemSource); }
        }


        /// <summary>
        /// Whether the filter panel is shown; the filter button sets it, and submit and cancel
        /// clear it.
        /// </summary>
        bool _FilterLayoutVisibility = false;
        public bool FilterLayoutVisibility
        {
            get { return _FilterLayoutVisibility; }
            set { _FilterLayoutVisibility = value; RaisePropertyChanged(() => FilterLayoutVisibility); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Does nothing while HttpBase.IsConnected reports no connection; a new command object is
        /// built on every get.
        /// </summary>
        public IMvxCommand FiterSubmitCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await FiterSubmitClick();
                });
            }
        }


        /// <summary>
        /// Rebuilds PostParameters from the controls. Each spinner's Text goes through GetValue, so
        /// empty or "-1" becomes "%", and the owner goes through GetOwnerValue, which adds the
        /// "000" prefix.
        /// </summary>
        async Task FiterSubmitClick()
        {
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("TensionId", "%");
            PostParameters.Add("CircleId", GetValue(CircleComboBox.Text));
            PostParameters.Add("CircleGroupId", GetValue(GroupComboBox.Text));
            PostParameters.Add("TensionOwner", GetOwnerValue(TensionOwnerComboBox.Text));
            PostParameters.Add("FinalStatus", GetValue(StatusComboBox.Text));
            PostParameters.Add("Customer", GetValue(CustomerComboBox.Text));
            PostParameters.Add("Product", GetValue(ProductComboBox.Text));
            // Needs DateRadioGroup to have a selected item, which Init sets to "Created Date"
            // (value 0); the value is sent as "0" or "1".
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
            // Both dates are sent as the pickers' Text, so they keep whatever format that Text
            // holds.
            PostParameters.Add("FromDate", FromDateDatePicker.Text);
            PostParameters.Add("ToDate", ToDateDatePicker.Text);
            PostParameters.Add("Search", string.IsNullOrEmpty(SearchTextBox.Text) ? "%" : SearchTextBox.Text);

            UserDialog.ShowDialog();
            try
            {
                // The list is emptied before the fetch, so the count check below sees only the new
                // result, including when the reply is empty or an error and nothing is loaded.
                ListItemSource = new ObservableCollection<TensionTable>();
                await GetAllTensionData("GetAllTensionMasterData", PostParameters);

                if (ListItemSource.Count == 0)
                    UserDialog.ShowAlert("No data found. Please try with other filter");
            }
            catch (Exception ex)
            {
            }

            // The panel closes and the progress dialog hides whether or not the fetch threw.
            FilterLayoutVisibility = false;
            UserDialog.HideDialog();
        }



        /// <summary>
        /// Only opens the filter panel, and only when a connection is reported.
        /// </summary>
        public IMvxCommand FilterBtnCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await FilterBtnClick();
                });
            }
        }
        async Task FilterBtnClick()
        {
            try { FilterLayoutVisibility = true; } catch (Exception ex) { }
        }


        /// <summary>
        /// Unlike the other commands, cancel does not check the connection.
        /// </summary>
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
            try { FilterLayoutVisibility = false; } catch (Exception ex) { }
        }


        /// <summary>
        /// Runs synchronously and sends no request; the list changes only on the next submit.
        /// </summary>
        public IMvxCommand ClearCommand
        {
            get
            {
                return new MvxCommand(ClearClick);
            }
        }
        /// <summary>
        /// Resets each control by its CellType. Spinners and radio groups go back to their first
        /// option, so each needs at least one item, or indexing Items[0] throws.
        /// </summary>
        void ClearClick()
        {
            foreach (ListViewItem item in FilterItemSource)
            {
                if (item.CellType == CellTypes.LabelSpinner || item.CellType == CellTypes.RadioGroup)
                {
                    item.SelectedItem = item.Items[0];
                }
                else if (item.CellType == CellTypes.DatePicker)
                {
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
        #endregion

        #region Select item
        /// <summary>
        /// Cached after the first get, unlike the other commands, so bindings share one instance.
        /// </summary>
        MvxCommand<TensionTable> m_SelectItemCommand;
        public ICommand SelectItemCommand
        {
            get
            {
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
        /// Subscribes to UpdateMessenger before navigating, so the detail page's update message is
        /// handled here. The token check keeps repeated taps from adding subscriptions.
        /// </summary>
        void ExecuteSelectItemCommand(TensionTable obj)
        {
            if (_token == null)
                _token =
                    Mvx.Resolve<IMvxMessenger>()
                       .Subscribe<UpdateMessenger>(async (message) =>
                       {
                           await OnUpdateMessage(message);
                       });

            // Passes the row's TenId and CircleID as the tensionid and circleid navigation
            // parameters of TensionDetailsViewModel.
            ShowViewModel<TensionDetailsViewModel>(new { tensionid = obj.TenId, circleid = obj.CircleID });
        }

        /// <summary>
        /// Acts only on messages whose FromPage is TENSION_DETAILS; other messages leave the
        /// subscription in place.
        /// </summary>
        async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage == Constants.TENSION_DETAILS)
            {
                UserDialog.ShowDialog();
                try
                {
                    if (HttpBase.IsConnected())
                    {
                        // ReloadData resends the stored PostParameters, so the list comes back
                        // with the same filters that were active before opening the detail page.
                        await ReloadData();
                    }
                }
                catch (Exception ex) { }

                // Unsubscribes and clears the token after a single handled update, so the next row
                // tap subscribes again.
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
                _token = null;
                UserDialog.HideDialog();
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Called with navigation arguments. A non-empty finalStatus selects the report path;
        /// otherwise fromPage picks between a dashboard report and the default master-data list.
        /// Both paths load the option lists on a background task and then fetch.
        /// </summary>
        public void Init(string fromPage, string finalStatus, string tensionOwner, string circleId, string circleGid, string fromDate, string toDate)
        {
            tenOwner = tensionOwner;
            #region Dialog is coming from Tension Detail/ Production / Casting

            if (!string.IsNullOrEmpty(finalStatus))
            {
                // Storing FinalStatus here also makes later ReloadData calls use
                // GetAllTensionForReports.
                FinalStatus = finalStatus;

                // The arguments replace the constructor defaults, so a null or empty argument is
                // sent as is rather than as "%".
                PostParameters["TensionOwner"] = tensionOwner;
                PostParameters["FinalStatus"] = finalStatus;
                PostParameters["CircleId"] = circleId;
                PostParameters["CircleGroupId"] = circleGid;
                PostParameters["FromDate"] = fromDate;
                PostParameters["ToDate"] = toDate;

                // Runs without being awaited, so Init returns before the options and list are
                // loaded; the progress dialog covers the wait.
                Task.Run(async () =>
                {
                    UserDialog.ShowDialog();

                    // The group options depend on the signed-in user's role, looked up from their
                    // GLOBALID first.
                    GroupComboBox.Items = await HttpBase.GetGroups(await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID), "%");
                    // Preselects the group whose Value, as text, equals circleGid; with no match
                    // the selection is left as it was.
                    if (!string.IsNullOrEmpty(circleGid) && circleGid != "%")
                    {
                        var defaultGroupSelectedItem = GroupComboBox.Items.FirstOrDefault(o => circleGid.Equals(o.Value.ToString()));
                        if (defaultGroupSelectedItem != null)
                            GroupComboBox.SelectedItem = defaultGroupSelectedItem;
                    }

                    CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", "%");
                    if (!string.IsNullOrEmpty(circleId) && circleId != "%")
                    {
                        var defaultCircleSelectedItem = CircleComboBox.Items.FirstOrDefault(o => circleId.Equals(o.Value.ToString()));
                        if (defaultCircleSelectedItem != null)
                            CircleComboBox.SelectedItem = defaultCircleSelectedItem;
                    }

                    TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", "%", "%");
                    if (!string.IsNullOrEmpty(tensionOwner) && tensionOwner != "%")
                    {
                        // The incoming owner id carries the "000" prefix, like the signed-in
                        // user's GLOBALID.
                        var defaultOwnerSelectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => tensionOwner == "000" + o.Value);
                        if (defaultOwnerSelectedItem != null)
                            TensionOwnerComboBox.SelectedItem = defaultOwnerSelectedItem;
                    }

                    StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");
                    // Only this report path preselects a status; the other branch of Init leaves
                    // the status unselected.
                    if (!string.IsNullOrEmpty(finalStatus) && finalStatus != "")
                    {
                        var defaultStatusSelectedItem = StatusComboBox.Items.FirstOrDefault(o => o.Value.ToString() == finalStatus);
                        if (defaultStatusSelectedItem != null)
                            StatusComboBox.SelectedItem = defaultStatusSelectedItem;
                    }

                    CustomerComboBox.Items = await HttpBase.GetCustomers();
                    ProductComboBox.Items = await HttpBase.GetProducts();

                    DateRadioGroup.Items = new List<DropDownTable>();
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Created Date", Value = 0 });
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Due Date", Value = 1 });
                    DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                    // Text first gets the 60-day default and is then replaced by fromDate when
                    // given. Date is set only when no fromDate is given, so a passed date changes
                    // Text alone.
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);

                    if (!string.IsNullOrEmpty(fromDate) && fromDate != "")
                    {
                        FromDateDatePicker.Text = fromDate;
                    }
                    else
                    {
                        FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    }

                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);

                    if (!string.IsNullOrEmpty(toDate) && toDate != "")
                    {
                        ToDateDatePicker.Text = toDate;
                    }
                    else
                    {
                        ToDateDatePicker.Date = DateTime.Today.Date;
                    }

                    // The view is bound to this collection, so it is built on the main thread.
                    InvokeOnMainThread(() =>
                    {
                        FilterItemSource = new ObservableCollection<ListViewItem>();
                        FilterItemSource.Add(GroupComboBox);
                        FilterItemSource.Add(CircleComboBox);
                        FilterItemSource.Add(TensionOwnerComboBox);
                        FilterItemSource.Add(StatusComboBox);
                        FilterItemSource.Add(CustomerComboBox);
                        FilterItemSource.Add(ProductComboBox);
                        FilterItemSource.Add(DateRadioGroup);
                        FilterItemSource.Add(FromDateDatePicker);
                        FilterItemSource.Add(ToDateDatePicker);
                        FilterItemSource.Add(SearchTextBox);
                    });

                    // On iOS, any spinner that still has no selection gets its first option. This
                    // loop reads FilterItemSource, which the main-thread block above replaces.
                    if (CrossDeviceInfo.Current.Platform == Platform.iOS)
                    {
                        foreach (var o in FilterItemSource)
                        {
                            if (o.EditableCellType == CellTypes.LabelSpinner && o.SelectedItem == null && o.Items != null && o.Items.Count > 0)
                            {
                                o.SelectedItem = o.Items[0];
                            }
                        }
                    }

                    // This path always asks for report data, matching the FinalStatus stored
                    // above.
                    await GetAllTensionData("GetAllTensionForReports", PostParameters);

                    UserDialog.HideDialog();

                    // Raised again after the selections above, so views bound to FilterItemSource
                    // show them.
                    RaisePropertyChanged(() => FilterItemSource);
                });
            }
            #endregion
            else
            {
                // Endpoint name for the first fetch, chosen below by the page that opened this
                // view.
                var APIURL = "";
                #region Dialog is coming from Dashboard -> Tension Secretary, Circle wise / Owner Wise Tensions

                // Dashboard entry: the arguments become filters and the status is forced to "%".
                // FinalStatus stays unset, so a later ReloadData queries GetAllTensionMasterData
                // with these same parameters.
                if (fromPage == Constants.TENSION_SEC_CIR || fromPage == Constants.TENSION_OWNER_WISE)
                {
                    PostParameters["TensionOwner"] = tensionOwner;
                    PostParameters["FinalStatus"] = "%";
                    PostParameters["CircleGroupId"] = circleGid;
                    PostParameters["CircleId"] = circleId;
                    PostParameters["FromDate"] = fromDate;
                    PostParameters["ToDate"] = toDate;

                    APIURL = "GetAllTensionForReports";
                }
                #endregion
                else // Normal case
                {
                    // Default entry keeps the constructor's parameters: the signed-in user as
                    // owner, and the last 60 days.
                    APIURL = "GetAllTensionMasterData";
                }


                Task.Run(async () =>
                {
                    UserDialog.ShowDialog();

                    GroupComboBox.Items = await HttpBase.GetGroups(await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID), "%");
                    if (!string.IsNullOrEmpty(circleGid) && circleGid != "%")
                    {
                        var defaultGroupSelectedItem = GroupComboBox.Items.FirstOrDefault(o => circleGid.Equals(o.Value.ToString()));
                        if (defaultGroupSelectedItem != null)
                            GroupComboBox.SelectedItem = defaultGroupSelectedItem;
                    }

                    CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", "%");
                    if (!string.IsNullOrEmpty(circleId) && circleId != "%")
                    {
                        var defaultCircleSelectedItem = CircleComboBox.Items.FirstOrDefault(o => circleId.Equals(o.Value.ToString()));
                        if (defaultCircleSelectedItem != null)
                            CircleComboBox.SelectedItem = defaultCircleSelectedItem;
                    }

                    TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", "%", "%");
                    // With no owner argument, the signed-in user is preselected when their entry
                    // is in the list; "%" selects nothing.
                    if (string.IsNullOrEmpty(tensionOwner))
                    {
                        // The signed-in user's GLOBALID is the owner's value with the "000"
                        // prefix that GetOwnerValue adds when submitting.
                        var defaultOwnerSelectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                        if (defaultOwnerSelectedItem != null)
                            TensionOwnerComboBox.SelectedItem = defaultOwnerSelectedItem;
                    }
                    else if (!string.IsNullOrEmpty(tensionOwner) && tensionOwner != "%")
                    {
                        var defaultOwnerSelectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => tensionOwner == "000" + o.Value);
                        if (defaultOwnerSelectedItem != null)
                            TensionOwnerComboBox.SelectedItem = defaultOwnerSelectedItem;
                    }

                    StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");

                    CustomerComboBox.Items = await HttpBase.GetCustomers();
                    ProductComboBox.Items = await HttpBase.GetProducts();

                    DateRadioGroup.Items = new List<DropDownTable>();
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Created Date", Value = 0 });
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Due Date", Value = 1 });
                    DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);

                    if (!string.IsNullOrEmpty(fromDate) && fromDate != "")
                    {
                        FromDateDatePicker.Text = fromDate;
                    }
                    else
                    {
                        FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    }

                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);

                    if (!string.IsNullOrEmpty(toDate) && toDate != "")
                    {
                        ToDateDatePicker.Text = toDate;
                    }
                    else
                    {
                        ToDateDatePicker.Date = DateTime.Today.Date;
                    }

                    // The view is bound to this collection, so it is built on the main thread.
                    InvokeOnMainThread(() =>
                    {
                        FilterItemSource = new ObservableCollection<ListViewItem>();
                        FilterItemSource.Add(GroupComboBox);
                        FilterItemSource.Add(CircleComboBox);
                        FilterItemSource.Add(TensionOwnerComboBox);
                        FilterItemSource.Add(StatusComboBox);
                        FilterItemSource.Add(CustomerComboBox);
                        FilterItemSource.Add(ProductComboBox);
                        FilterItemSource.Add(DateRadioGroup);
                        FilterItemSource.Add(FromDateDatePicker);
                        FilterItemSource.Add(ToDateDatePicker);
                        FilterItemSource.Add(SearchTextBox);
                    });

                    if (CrossDeviceInfo.Current.Platform == Platform.iOS)
                    {
                        foreach (var o in FilterItemSource)
                        {
                            if (o.EditableCellType == CellTypes.LabelSpinner && o.SelectedItem == null && o.Items != null && o.Items.Count > 0)
                            {
                                o.SelectedItem = o.Items[0];
                            }
                        }
                    }

                    await GetAllTensionData(APIURL, PostParameters);

                    UserDialog.HideDialog();

                    RaisePropertyChanged(() => FilterItemSource);
                });
            }
        }
        #endregion

        #region Data method
        /// <summary>
        /// Sends postParameters to the endpoint named by str. An empty reply or
        /// Constants.ERROR_STRING leaves ListItemSource untouched and shows nothing; a null parse
        /// result or a parse exception shows the error alert.
        /// </summary>
        async Task GetAllTensionData(string str, Dictionary<string, string> postParameters)
        {
            var resultData = await HttpBase.GetHttpResponse(str, postParameters);

            if (!string.IsNullOrEmpty(resultData) && resultData != Constants.ERROR_STRING)
            {
                try
                {
                    var data = JsonConvert.DeserializeObject<TensionListResponse>(resultData);

                    if (data != null)
                    {
                        // Replaces the list with the reply's Table rows.
                        ListItemSource = new ObservableCollection<TensionTable>(data.Table);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }
                }
                catch (Exception ex)
                {
                    UserDialog.ShowAlert(Constants.ERROR_STRING);
                }
            }
        }

        /// <summary>
        /// Does nothing when PostParameters is null or empty; otherwise clears the list and
        /// refetches with the stored parameters.
        /// </summary>
        public async Task ReloadData()
        {
            if (PostParameters != null && PostParameters.Count > 0)
            {
                // A FinalStatus kept from Init marks a report-style list, so the same endpoint is
                // used again.
                if (!string.IsNullOrEmpty(FinalStatus))
                {
                    UserDialog.ShowDialog();
                    ListItemSource = new ObservableCollection<TensionTable>();
                    await GetAllTensionData("GetAllTensionForReports", PostParameters);
                    UserDialog.HideDialog();
                }
                else
                {
                    UserDialog.ShowDialog();
                    ListItemSource = new ObservableCollection<TensionTable>();
                    await GetAllTensionData("GetAllTensionMasterData", PostParameters);
                    UserDialog.HideDialog();
                }
            }
        }
        #endregion

        #region List Item select
        /// <summary>
        /// Bound to the circle control; it does nothing while offline, and a new command object is
        /// built on every get.
        /// </summary>
        public IMvxCommand ListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                        await ListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// Refreshes the owner list after a circle change. The first call after construction only
        /// clears firstTimeLoadCircle, so the initial selection does not trigger a reload.
        /// </summary>
        async Task ListSelectionChanged(ListViewItem item)
        {
            if (!firstTimeLoadCircle)
            {
                UserDialog.ShowDialog();

                string _groupid = "%";
                if (GroupComboBox.SelectedItem != null)
                {
                    // A selected group whose Value is -1 is sent as "%"; otherwise its numeric
                    // Value is sent as text.
                    _groupid = GroupComboBox.SelectedItem.Value == -1 ? "%" : GroupComboBox.SelectedItem.Value.ToString();
                }

                // The item's Text is passed as the third argument to GetOwners, with "-1" becoming
                // "%".
                TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", item.Text == "-1" ? "%" : item.Text, _groupid);
                if ((TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 0))
                {
                    // The signed-in user is preselected when present, matched through the "000"
                    // prefix; otherwise the first owner is selected.
                    var defaultOwnerSelectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                    if (defaultOwnerSelectedItem != null)
                        TensionOwnerComboBox.SelectedItem = defaultOwnerSelectedItem;
                    else
                        TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];
                }

                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoadCircle = false;
            }
        }


        /// <summary>
        /// Bound to the group control; a group change refreshes both the circle and owner lists.
        /// </summary>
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
        /// The first call only clears firstTimeLoad. Later calls reload circles for the chosen
        /// group and select the first one, then reload owners for that group.
        /// </summary>
        async Task GroupListSelectionChanged(ListViewItem item)
        {
            if (!firstTimeLoad)
            {
                UserDialog.ShowDialog();

                CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", item.Text == "-1" ? "%" : item.Text);
                if ((CircleComboBox.Items != null && CircleComboBox.Items.Count > 0))
                {
                    CircleComboBox.SelectedItem = CircleComboBox.Items[0];
                }

                // Owners are filtered by group only, with "%" for the circle argument, so they do
                // not follow the circle that was just selected.
                TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", "%", item.Text == "-1" ? "%" : item.Text);
                if ((TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 0))
                {
                    var defaultOwnerSelectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                    if (defaultOwnerSelectedItem != null)
                        TensionOwnerComboBox.SelectedItem = defaultOwnerSelectedItem;
                    else
                        TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];
                }

                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoad = false;
            }
        }
        #endregion

        /// <summary>
        /// Turns a control's text into a request value: null, empty or "-1" becomes "%", anything
        /// else passes through. For example "-1" gives "%" and "42" gives "42".
        /// </summary>
        private string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "%";
            else if (text == "-1")
                return "%";
            else
                return text;
        }

        /// <summary>
        /// Same rule as GetValue, but a real value gets the "000" prefix, so "57" becomes "00057",
        /// the form compared with GLOBALID elsewhere.
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "%";
            else if (text == "-1")
                return "%";
            else
                return "000" + text;
        }
    }
}
