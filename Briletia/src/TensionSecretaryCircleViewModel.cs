/*
 * Backs a statistics screen that lists per-circle rows for either tensions or proposals, chosen by
 * Init's isProposal flag. Init loads the filter lookups on a background task, builds the filter
 * rows and then requests the table with default parameters. The filter panel's submit rebuilds the
 * same parameter dictionary from the user's choices and requests again. Selecting a secretary
 * reloads groups and circles, selecting a group reloads circles, and selecting a circle reloads
 * owners, each handler skipping its first event. Tapping a row opens the matching inbox and
 * subscribes once to update messages, dropping that subscription when the details page reports
 * back.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

using Newtonsoft.Json;
using System.Collections.Generic;
using Plugin.Connectivity;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;

namespace Briletia
{
    /// <summary>
    /// Holds its filter cells as fields so the selection handlers, the submit and the row tap can
    /// read and refill them directly, not through FilterItemSource.
    /// </summary>
    public class TensionSecretaryCircleViewModel : BaseViewModel
    {
        /// <summary>
        /// Chooses the mode: it picks the service name, the titles, whether AssignedTo is sent and
        /// which inbox a row tap opens. Init sets it.
        /// </summary>
        bool IsProposalStatistics;
        /// <summary>
        /// Fetched once in Init and reused by every owner reload in ListSelectionChanged.
        /// </summary>
        string roleID;

        ListViewItem SecretaryComboBox;
        ListViewItem GroupComboBox;
        ListViewItem CircleComboBox;
        ListViewItem StatusComboBox;
        ListViewItem DateRadioGroup;

        ListViewItem FromDateDatePicker;
        ListViewItem ToDateDatePicker;
        ListViewItem TensionOwnerComboBox;

        /// <summary>
        /// One flag for each of the three selection handlers (secretary, group, circle). The first
        /// selection event of each is swallowed and clears its flag. This keeps the spinners'
        /// initial selection during setup from firing service reloads.
        /// </summary>
        bool firstTimeLoad, firstTimeLoadGroup, firstTimeLoadCircle;
        /// <summary>
        /// Subscription to update messages. It is kept in a field so that ExecuteSelectItemCommand
        /// subscribes only while it is null and OnUpdateMessage can unsubscribe it.
        /// </summary>
        MvxSubscriptionToken _token;
        ObservableCollection<SecretaryCircleTable> _ListItemSource;

        public ObservableCollection<SecretaryCircleTable> ListItemSource
        {
            get { return _ListItemSource; }
            set { _ListItemSource = value; RaisePropertyChanged(() => ListItemSource); }
        }

        ObservableCollection<ListViewItem> _FilterItemSource;
        public ObservableCollection<ListViewItem> FilterItemSource
        {
            get { return _FilterItemSource; }
            set { _FilterItemSource = value; RaisePropertyChanged(() => FilterItemSource); }
        }

        string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; RaisePropertyChanged(() => Title); }
        }

        string _Content;
        public string Content
        {
            get { return _Content; }
            set { _Content = value; RaisePropertyChanged(() => Content); }
        }

        bool _FilterLayoutVisibility;
        public bool FilterLayoutVisibility
        {
            get { return _FilterLayoutVisibility; }
            set { _FilterLayoutVisibility = value; RaisePropertyChanged(() => FilterLayoutVisibility); }
        }

        /// <summary>
        /// A new command is built on each get. The panel opens only when HttpBase reports a
        /// connection.
        /// </summary>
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

        async Task FilterBtnClick()
        {
            try
            {
                FilterLayoutVisibility = true;
            }
            catch
            {
                // ignored
            }            
        }

        /// <summary>
        /// Unlike FilterBtnCommand, closing the panel does not check connectivity.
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
            try
            {
                FilterLayoutVisibility = false;
            }
            catch
            {
                // ignored
            }           
        }

        public IMvxCommand ClearCommand
        {
            get
            {
                return new MvxCommand(ClearClick);
            }
        }

        /// <summary>
        /// Resets every filter row to its default. This needs Items to be non-empty for spinner and
        /// radio rows, which Init guarantees for DateRadioGroup but only the services can guarantee
        /// for the rest.
        /// </summary>
        void ClearClick()
        {
            foreach (ListViewItem obj in FilterItemSource)
            {
                if (obj.CellType == CellTypes.LabelSpinner || obj.CellType == CellTypes.RadioGroup)
                {
                    obj.SelectedItem = obj.Items[0];
                }
                else if (obj.CellType == CellTypes.DatePicker)
                {
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Today.Date;
                }
                else
                {
                    obj.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Shared request parameters. Init and FiterSubmitClick each replace the whole dictionary
        /// rather than edit it, so no key from the other mode survives.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();

        public TensionSecretaryCircleViewModel()
        {
            firstTimeLoad = true;
            firstTimeLoadGroup = true;
            firstTimeLoadCircle = true;

            // IsProposalStatistics still holds its default false here, so the tension title is
            // always set first and Init overwrites it.
            ViewTitle = IsProposalStatistics ? Constants.PROPOSAL_SEC_CIR : Constants.TENSION_SEC_CIR;
            IsProposalStatistics = false;

            ListItemSource = new ObservableCollection<SecretaryCircleTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();

            // The three cascading spinners are wired to their selection commands here. Owner,
            // status, date category and the two date pickers get no command.
            SecretaryComboBox = new ListViewItem()
            {
                Index = 2,
                Title = "Secretary",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
                ListSelectionCommand = SecretaryListSelectionCommand
            };

            GroupComboBox = new ListViewItem()
            {
                Index = 2,
                Title = "Group",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
                ListSelectionCommand = GroupListSelectionCommand
            };

            CircleComboBox = new ListViewItem()
            {
                Index = 2,
                Title = "Circle",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true,
                ListSelectionCommand = ListSelectionCommand
            };

            TensionOwnerComboBox = new ListViewItem()
            {
                Index = 3,
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true
            };

            StatusComboBox = new ListViewItem()
            {
                Index = 9,
                Title = "Status",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner,
                IsEditable = true
            };

            DateRadioGroup = new ListViewItem()
            {
                Index = 9,
                Title = "Date Category",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.RadioGroup,
                IsEditable = true
            };

            // The pickers accept dates two years either side of construction time. The 60-day
            // default range set later always falls inside this window.
            FromDateDatePicker = new ListViewItem()
            {
                Index = 4,
                Title = "From Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                IsEditable = true,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2),
            };

            ToDateDatePicker = new ListViewItem()
            {
                Index = 5,
                Title = "To Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                IsEditable = true,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2),
            };
        }

        /// <summary>
        /// MvvmCross calls this after navigation and passes isProposal by name. The work is queued
        /// with Task.Run, so Init returns before any lookup or data has loaded.
        /// </summary>
        public void Init(bool isProposal)
        {
            IsProposalStatistics = isProposal;
            Content = "Sec-Circle";

            if (IsProposalStatistics)
            {
                ViewTitle = Constants.PROPOSAL_SEC_CIR;
                PostParameters = new Dictionary<string, string>();
                // Proposal mode starts with the wildcard circle and limits results to the
                // signed-in user through AssignedTo.
                PostParameters.Add("CircleId", "%");
                TensionOwnerComboBox.Title = "Responsibility";
                PostParameters.Add("AssignedTo", Constants.LoginResponseObj.Table[0].GLOBALID);
                PostParameters.Add("DateType", "0");
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }
            else
            {
                ViewTitle = Constants.TENSION_SEC_CIR;
                PostParameters = new Dictionary<string, string>();
                TensionOwnerComboBox.Title = "Tension Owner";
                // Tension mode starts with a fixed circle list. Either mode's CircleId is replaced
                // below once the circle lookup returns items.
                PostParameters.Add("CircleId", "1,2,3");
                PostParameters.Add("DateType", "0");
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }

            // The lookups are awaited one after another, and a failure in any of them skips the
            // rest, including the data request, and shows the error alert.
            Task.Run(async () =>
            {
                UserDialog.ShowDialog(null);

                try
                {
                    // Only the signed-in user's GLOBALID is passed, with the other three arguments
                    // left empty.
                    roleID = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, "", "", "");

                    StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus", true);

                    SecretaryComboBox.Items = await HttpBase.GetSecretaries(true);

                    GroupComboBox.Items = await HttpBase.GetGroups_Version1("100", "%", true);

                    CircleComboBox.Items = await HttpBase.GetCircles_Version1("100", "%", "%", "%", true);

                    string circleId = "";
                    if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                    {
                        // Sends every loaded circle except the one with value -1. For example,
                        // items valued -1, 5 and 9 give "5,9".
                        circleId = string.Join(",", CircleComboBox.Items.Where(o => { return o.Value != -1; }).Select(o => { return o.Value; }));
                        PostParameters["CircleId"] = circleId;
                    }

                    // Owners for the user's role and id, with wildcard circle and group.
                    // TensionOwnerComboBox.Items must not be null for the FirstOrDefault below.
                    TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%", true);

                    // Preselects the owner whose value, with the "000" prefix, is the user's
                    // GLOBALID.
                    var owner = this.TensionOwnerComboBox.Items.FirstOrDefault(o => { return Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value; });
                    if (owner != null)
                    {
                        TensionOwnerComboBox.SelectedItem = owner;
                    }

                    // Values 0 and 1 are the same values sent as DateType, and item 0 matches the
                    // "0" default in Init.
                    DateRadioGroup.Items = new List<DropDownTable>();
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Created Date", Value = 0 });
                    DateRadioGroup.Items.Add(new DropDownTable() { Text = "Due Date", Value = 1 });
                    DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                    // Sets the same 60-day default that Init put into PostParameters, so the rows
                    // shown and the first request agree.
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Today.Date;

                    // This order is the order the filter rows are shown in. TensionOwnerComboBox
                    // and StatusComboBox are loaded but never added. The view is bound to the
                    // collection, so the rows are added on the main thread.
                    InvokeOnMainThread(() =>
                    {
                        FilterItemSource.Add(SecretaryComboBox);
                        FilterItemSource.Add(GroupComboBox);
                        FilterItemSource.Add(CircleComboBox);
                        FilterItemSource.Add(DateRadioGroup);
                        FilterItemSource.Add(FromDateDatePicker);
                        FilterItemSource.Add(ToDateDatePicker);
                    });

                    // On iOS, any spinner in FilterItemSource that has items but no selection gets
                    // its first item. This loop reads the collection that the main-thread call
                    // above fills.
                    if (CrossDeviceInfo.Current.Platform == Platform.iOS)
                    {
                        foreach (ListViewItem item in FilterItemSource)
                        {
                            if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null && item.Items != null && item.Items.Count > 0)
                            {
                                item.SelectedItem = item.Items[0];
                            }
                        }
                    }

                    // The data request goes out last, after all filters are ready. Any exception
                    // shows the error alert, and the dialog is still hidden.
                    await GetTensionSecretaryCircleData(PostParameters);
                }
                catch
                {
                    UserDialog.ShowAlert(Constants.ERROR_STRING);
                }
                finally
                {
                    UserDialog.HideDialog();

                    // The filter cells were filled on a background task, so the binding is told
                    // to refresh as a whole.
                    RaisePropertyChanged(() => FilterItemSource);
                }
            });
        }

        /// <summary>
        /// Submits the filter panel, but only when HttpBase reports a connection.
        /// </summary>
        public IMvxCommand FiterSubmitCommand
        {
            get
            {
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
        /// Needs DateRadioGroup.SelectedItem to be set, which Init and ClearClick ensure. The dates
        /// are sent exactly as the pickers' Text shows them.
        /// </summary>
        async Task FiterSubmitClick()
        {
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("CircleId", GetCircleValue());
            // As in Init, proposal mode stays limited to the signed-in user.
            if (IsProposalStatistics)
                PostParameters.Add("AssignedTo", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
            PostParameters.Add("FromDate", FromDateDatePicker.Text);
            PostParameters.Add("ToDate", ToDateDatePicker.Text);

            UserDialog.ShowDialog(null);

            try
            {
                // Clearing first is needed because GetTensionSecretaryCircleData leaves the list
                // untouched on an empty response. Without it, old rows would stay and the no-data
                // alert would never show.
                ListItemSource = new ObservableCollection<SecretaryCircleTable>();
                await GetTensionSecretaryCircleData(PostParameters);            

                if (ListItemSource.Count == 0)
                {
                    UserDialog.ShowAlert("No data found. Please try with other filter");
                }
            }
            catch
            {
                // ignored
            }

            // Closing the panel and hiding the dialog happen after the catch, so they run whether
            // or not the request threw.
            FilterLayoutVisibility = false;

            UserDialog.HideDialog();
        }

        /// <summary>
        /// Resolves the CircleId parameter. A real selection sends its single value, for example
        /// "7". A missing selection or the -1 entry sends every loaded value except -1, such as
        /// "5,9". With no items it falls back to "%".
        /// </summary>
        string GetCircleValue()
        {
            string CircleId = "%";

            if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value != -1)
            {
                CircleId = CircleComboBox.SelectedItem.Value.ToString();
            }
            else if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value == -1)
            {
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    CircleId = string.Join(",", CircleComboBox.Items.Where(o => { return o.Value != -1; }).Select(o => { return o.Value; }));
                }
            }
            else
            {
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    CircleId = string.Join(",", CircleComboBox.Items.Where(o => { return o.Value != -1; }).Select(o => { return o.Value; }));
                }
            }

            return CircleId;
        }

        /// <summary>
        /// Only a real group selection is sent. A null selection or the -1 entry gives "%".
        /// </summary>
        string GetGroupValue()
        {
            string GroupId = "%";

            if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem.Value != -1)
            {
                GroupId = GroupComboBox.SelectedItem.Value.ToString();
            }

            return GroupId;
        }

        public IMvxCommand ListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await ListSelectionChanged(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Reloads owners for the chosen circle's text, with "-1" sent as "%", and then selects the
        /// first owner. The first call only clears firstTimeLoadCircle.
        /// </summary>
        async Task ListSelectionChanged(ListViewItem item)
        {
            if (!firstTimeLoadCircle)
            {
                UserDialog.ShowDialog(null);

                // The owner id argument here is "%", unlike Init, which passed the signed-in
                // user's GLOBALID.
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, "%", item.Text == "-1" ? "%" : item.Text, "%", true);

                if (TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 0)
                {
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
        /// The service name depends on the mode. An empty response, or one equal to
        /// Constants.ERROR_STRING, leaves the list untouched and shows no alert. Only a JSON failure or a
        /// null result shows the error alert.
        /// </summary>
        async Task GetTensionSecretaryCircleData(Dictionary<string, string> postParameters)
        {
            // Proposal and tension modes each call their own service, with the same parameter
            // dictionary and the same response shape.
            string url = "";

            if (IsProposalStatistics)
            {
                url = "NllIs_Proposals_Circle_Secrateries_Data";
            }
            else
            {
                url = "NllIs_TesnionStatics_BasedOnCircles";
            }

            var serviceResponse = await HttpBase.GetHttpResponse(url, postParameters);

            if (!string.IsNullOrEmpty(serviceResponse) && serviceResponse != Constants.ERROR_STRING)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<SecretaryCircleResponse>(serviceResponse);

                    if (response != null)
                    {
                        // A response whose Table is null makes this constructor throw, which the
                        // catch below turns into the error alert.
                        ListItemSource = new ObservableCollection<SecretaryCircleTable>(response.Table);
                        RaisePropertyChanged(() => ListItemSource);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }
                }
                catch
                {
                    UserDialog.ShowAlert(Constants.ERROR_STRING);
                }
            }
        }

        public IMvxCommand SecretaryListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await SecretaryListSelectionChanged(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Cascades from the secretary to its groups and circles. The first call only clears
        /// firstTimeLoad. Both lists switch to mode "101" and select their first item.
        /// </summary>
        async Task SecretaryListSelectionChanged(ListViewItem item)
        {
            if (!firstTimeLoad)
            {
                UserDialog.ShowDialog(null);

                // GetOwnerValue prefixes "000" to the secretary text, so "12" is sent as "00012",
                // while empty or "-1" becomes "%".
                GroupComboBox.Items = await HttpBase.GetGroups_Version1("101", GetOwnerValue(item.Text), true);

                if (GroupComboBox.Items != null && GroupComboBox.Items.Count > 0)
                {
                    GroupComboBox.SelectedItem = GroupComboBox.Items[0];
                }

                // This explicit "-1" check gives the same "%" result that GetOwnerValue would
                // already give.
                CircleComboBox.Items = await HttpBase.GetCircles_Version1("101", item.Text == "-1" ? "%" : GetOwnerValue(item.Text), "%", "%", true);

                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    CircleComboBox.SelectedItem = CircleComboBox.Items[0];
                }

                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoad = false;
            }
        }

        public IMvxCommand GroupListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await GroupListSelectionChanged(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Reloads circles for the chosen group and the current secretary, and then selects the
        /// first circle. The first call only clears firstTimeLoadGroup.
        /// </summary>
        async Task GroupListSelectionChanged(ListViewItem item)
        {
            if (!firstTimeLoadGroup)
            {
                UserDialog.ShowDialog(null);

                string ownerGLOBALID = "%";
                if (SecretaryComboBox.SelectedItem != null)
                    ownerGLOBALID = GetOwnerValue(SecretaryComboBox.SelectedItem.Value.ToString());

                // The group text goes into the fourth argument, with "-1" sent as "%". The third
                // argument stays "%".
                CircleComboBox.Items = await HttpBase.GetCircles_Version1("101", ownerGLOBALID, "%", item.Text == "-1" ? "%" : item.Text, true);

                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    CircleComboBox.SelectedItem = CircleComboBox.Items[0];
                }

                UserDialog.HideDialog();
            }
            else
            {
                firstTimeLoadGroup = false;
            }
        }

        /// <summary>
        /// Maps an empty, null or "-1" text to the wildcard "%" and returns any other text
        /// unchanged.
        /// </summary>
        string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "%";
            }
            else
            {
                if (text == "-1")
                {
                    return "%";
                }
                else
                {
                    return text;
                }
            }
        }

        /// <summary>
        /// Same mapping as GetValue, but a real id gets the "000" prefix that Init also uses to
        /// match owners against the user's GLOBALID.
        /// </summary>
        string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "%";
            }
            else
            {
                if (text == "-1")
                {
                    return "%";
                }
                else
                {
                    return "000" + text;
                }
            }
        }

        /// <summary>
        /// Cached so the list binding always gets the same command instance. The other commands in
        /// this class are rebuilt on each get.
        /// </summary>
        MvxCommand<SecretaryCircleTable> m_SelectItemCommand;
        public ICommand SelectItemCommand
        {
            get
            {
                return m_SelectItemCommand ?? (m_SelectItemCommand = new MvxCommand<SecretaryCircleTable>((SecretaryCircleTable obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        ExecuteSelectItemCommand(obj);
                    }
                }));
            }
        }

        /// <summary>
        /// Opens the matching inbox for the tapped row with the current group and dates. The owner
        /// is sent as "%", so all owners are included.
        /// </summary>
        void ExecuteSelectItemCommand(SecretaryCircleTable obj)
        {
            // The null check keeps repeated row taps from adding a second subscription. The token
            // is kept in a field because an MvvmCross messenger subscription lasts only while its
            // token is referenced.
            if (_token == null)
            {
                _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (message) =>
                {
                    await OnUpdateMessage(message);
                });
            }

            if (IsProposalStatistics)
            {
                // The row supplies only its circle id. The group comes from the live group
                // selection and the dates from the pickers' text, not from the last request.
                ShowViewModel<ProposalInboxViewModel>(new
                {
                    fromPage = Constants.PROPOSAL_SEC_CIR,
                    tensionOwner = "%",
                    circleId = obj.CirId,
                    circleGid = GetGroupValue(),
                    fromDate = FromDateDatePicker.Text,
                    toDate = ToDateDatePicker.Text
                });
            }
            else
            {
                ShowViewModel<TensionInboxViewModel>(new
                {
                    fromPage = Constants.TENSION_SEC_CIR,
                    tensionOwner = "%",
                    circleId = obj.CirId,
                    circleGid = GetGroupValue(),
                    fromDate = FromDateDatePicker.Text,
                    toDate = ToDateDatePicker.Text
                });
            }
        }

        /// <summary>
        /// Only a message from the tension details page matters. It drops the subscription and
        /// clears the token, so the next row tap subscribes again.
        /// </summary>
        async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage == Constants.TENSION_DETAILS)
            {
                UserDialog.ShowDialog(null);

                try
                {
                    HttpBase.IsConnected();
                }
                catch
                {

                }

                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
                _token = null;

                UserDialog.HideDialog();
            }
        }
    }
}
