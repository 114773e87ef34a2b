/*
 * Shows a per-owner summary table of either tensions or proposals, with a filter panel that
 * narrows it. Init picks the mode, seeds default request parameters, then on a background task
 * loads lookup lists, builds the six-cell filter form and fetches the first table. Submitting the
 * filter rebuilds PostParameters from the cells and fetches again through GetTensionOwnerwiseData,
 * which replaces ListItemSource. Tapping a row subscribes to UpdateMessenger if not already
 * subscribed and opens the matching inbox view model with the row's owner, circle, group and date
 * range. The filter cells and PostParameters are shared state read by all of these paths, and the
 * cells only get their items once Init has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;


namespace Briletia
{
    public class TensionOwnerwiseViewModel : BaseViewModel
    {
        /// <summary>
        /// Mode flag set in Init; it chooses the endpoint, the view title, the owner cell's label
        /// and which inbox a row opens.
        /// </summary>
        bool IsProposalStatistics;
        /// <summary>
        /// Role ID fetched first in Init, because the group and owner lookups both need it.
        /// </summary>
        string roleID;
        ListViewItem GroupComboBox;
        ListViewItem CircleComboBox;
        ListViewItem FunctionalHeadComboBox;
        ListViewItem StatusComboBox;
        ListViewItem DateRadioGroup;
        ListViewItem FromDateDatePicker;
        ListViewItem ToDateDatePicker;
        ListViewItem TensionOwnerComboBox;
        /// <summary>
        /// Set true by the constructor so GroupListSelectionChanged ignores the first group
        /// selection event and reloads circles only on later ones.
        /// </summary>
        bool firstTimeLoad;

        /// <summary>
        /// Live UpdateMessenger subscription; created on the first row tap and cleared in
        /// OnUpdateMessage, so at most one subscription is held at a time.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Table rows; each fetch replaces the whole collection rather than editing it.
        /// </summary>
        private ObservableCollection<OwnerwiseTable> _ListItemSource;
        public ObservableCollection<OwnerwiseTable> ListItemSource
        {
            get { return _ListItemSource; }
            set { _ListItemSource = value; RaisePropertyChanged(() => ListItemSource); }
        }

        /// <summary>
        /// Cells of the filter form; filled once in Init and reset in place by ClearClick.
        /// </summary>
        private ObservableCollection<ListViewItem> _FilterItemSource;
        public ObservableCollection<ListViewItem> FilterItemSource
        {
            get { return _FilterItemSource; }
            set { _FilterItemSource = value; RaisePropertyChanged(() => FilterItemSource); }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; RaisePropertyChanged(() => Title); }
        }

        /// <summary>
        /// Label text set by Init from the mode: "Resp. Person-FH" for proposals, "Owner-FH" for
        /// tensions.
        /// </summary>
        private string _Content;
        public string Content
        {
            get { return _Content; }
            set { _Content = value; RaisePropertyChanged(() => Content); }
        }

        /// <summary>
        /// A new command is built on every get; the panel only opens when HttpBase reports a
        /// connection.
        /// </summary>
        public IMvxCommand FilterBtnCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected()){
                        await FilterBtnClick();
                    }

                });
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and just shows the filter panel.
        /// </summary>
        private async Task FilterBtnClick()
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

        private async Task CancelFilterClick()
        {
            FilterLayoutVisibility = false;

        }

        public IMvxCommand ClearCommand
        {
            get
            {
                return new MvxCommand(ClearClick);
            }
        }

        /// <summary>
        /// Resets every cell by its CellType: spinners and the radio group go back to their first
        /// item, so they need non-empty Items, date cells go back to the default range, and any
        /// other cell has its Text emptied.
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
                    // Both pickers are reset whenever any date cell is met, so the two date cells
                    // reset the same pair twice with the same result: from date 60 days before
                    // today, to date today.
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Today.Date;
                }else{
                    item.Text = string.Empty;
                }
            }
        }

        bool _FilterLayoutVisibility;
        public bool FilterLayoutVisibility
        {
            get { return _FilterLayoutVisibility; }
            set { _FilterLayoutVisibility = value; RaisePropertyChanged(() => FilterLayoutVisibility); }
        }

        /// <summary>
        /// Request body for the table endpoint, with keys CircleId, FunctionalHead, DateType,
        /// FromDate and ToDate; Init and FiterSubmitClick each replace it with a new dictionary.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();

        /// <summary>
        /// Creates the cells without items; their lists arrive in Init. Only the group cell has a
        /// selection command, and both date pickers are limited to two years either side of now.
        /// </summary>
        public TensionOwnerwiseViewModel()
        {
            

            firstTimeLoad = true;
            IsProposalStatistics = false;
            ListItemSource = new ObservableCollection<OwnerwiseTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();
            GroupComboBox = new ListViewItem { Index = 2, Title = "Group", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true, ListSelectionCommand = GroupListSelectionCommand };
            CircleComboBox = new ListViewItem { Index = 2, Title = "Circle", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            FunctionalHeadComboBox = new ListViewItem { Index = 2, Title = "Functional Head", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            TensionOwnerComboBox = new ListViewItem { Index = 3, DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            StatusComboBox = new ListViewItem { Index = 9, Title = "Status", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.LabelSpinner, IsEditable = true };
            DateRadioGroup = new ListViewItem { Index = 9, Title = "Date Category", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.RadioGroup, IsEditable = true };
            FromDateDatePicker = new ListViewItem { Index = 4, Title = "From Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
            ToDateDatePicker = new ListViewItem { Index = 5, Title = "To Date", DefaultCellType = CellTypes.LabelLabel, EditableCellType = CellTypes.DatePicker, IsEditable = true, MinDate = DateTime.Now.AddYears(-2), MaxDate = DateTime.Now.AddYears(2) };
        }

        /// <summary>
        /// Must run before the filter commands are used, since it loads the cells' Items and the
        /// first table.
        /// </summary>
        public void Init(bool isProposal)
        {
            IsProposalStatistics = isProposal;
            Content = isProposal ? "Resp. Person-FH" : "Owner-FH";

            if (IsProposalStatistics)
            {
                ViewTitle = Constants.PROPOSAL_OWNER_WISE;
                PostParameters = new Dictionary<string, string>();
                // Proposal mode starts CircleId at "%" and tension mode at an empty string; in
                // both modes the value is replaced by the list of loaded circles when any circles
                // load.
                PostParameters.Add("CircleId", "%");
                TensionOwnerComboBox.Title = "Responsibility";
                PostParameters.Add("FunctionalHead", "%");
                PostParameters.Add("DateType", "0");
                // Default range is 60 days back to today, the same range the date pickers and
                // ClearClick use.
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }
            else
            {
                ViewTitle = Constants.TENSION_OWNER_WISE;
                PostParameters = new Dictionary<string, string>();
                TensionOwnerComboBox.Title = "Tension Owner";
                PostParameters.Add("CircleId", "");
                PostParameters.Add("FunctionalHead", "%");
                PostParameters.Add("DateType", "0");
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }

            // Loading runs on a background task; the busy dialog shown here stays up until the
            // first table has been fetched.
            Task.Run(async () =>
            {
                UserDialog.ShowDialog(null);
                roleID = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID,"","","");
                StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus", true);
                GroupComboBox.Items = await HttpBase.GetGroups(roleID, "%", true);
                // Circles are loaded without a group filter here; GroupListSelectionChanged
                // reloads them for a chosen group.
                CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", "%", true);
                FunctionalHeadComboBox.Items = await HttpBase.GetFunctionalHeads(true);
                var circles = "";
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    // Joins every circle value except -1, e.g. values -1, 5 and 7 give "5,7", so
                    // the first fetch covers all listed circles.
                    circles = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
                    PostParameters["CircleId"] = circles;
                }
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID,Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%", true);
                // Preselects the owner whose value, with the "000" prefix, is the signed-in
                // user's global ID.
                var selectedItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                if (selectedItem != null)
                {
                    TensionOwnerComboBox.SelectedItem = selectedItem;
                }

                // Value 0 is Created Date and 1 is Due Date; the selected Value becomes the
                // DateType parameter on submit.
                DateRadioGroup.Items = new List<DropDownTable>();
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });
                DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                ToDateDatePicker.Date = DateTime.Today.Date;

                // Only these six cells make up the filter form; the status and owner spinners are
                // loaded but not added. The view is bound to the collection, so the rows are added
                // on the main thread.
                InvokeOnMainThread(() =>
                {
                    FilterItemSource.Add(FunctionalHeadComboBox);
                    FilterItemSource.Add(GroupComboBox);
                    FilterItemSource.Add(CircleComboBox);
                    FilterItemSource.Add(DateRadioGroup);
                    FilterItemSource.Add(FromDateDatePicker);
                    FilterItemSource.Add(ToDateDatePicker);
                });

                // On iOS, any spinner cell without a selection is given its first item, so the
                // submit path finds a SelectedItem to read.
                if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
                {
                    foreach (var filterItem in FilterItemSource)
                    {
                        if (filterItem.EditableCellType == CellTypes.LabelSpinner && filterItem.SelectedItem == null && filterItem.Items != null && filterItem.Items.Count > 0)
                        {
                            filterItem.SelectedItem = filterItem.Items[0];
                        }
                    }
                }
                // The first fetch uses the defaults seeded above, with CircleId possibly widened
                // to the joined circle list.
                await GetTensionOwnerwiseData(PostParameters);
                UserDialog.HideDialog();
                // Raised after the form is filled, since its cells are set off the UI thread.
                RaisePropertyChanged(() => FilterItemSource);
            });
        }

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
        /// Builds the parameters from the current cells; it reads SelectedItem.Value of the
        /// functional head and date category cells, so both need a selection. Dates are sent as the
        /// pickers' Text strings.
        /// </summary>
        private async Task FiterSubmitClick()
        {
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("CircleId", GetCircleValue());
            // GetOwnerValue turns a functional head value of 123 into "000123", and -1 or empty
            // into "%".
            PostParameters.Add("FunctionalHead", GetOwnerValue(FunctionalHeadComboBox.SelectedItem.Value.ToString()));
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
            PostParameters.Add("FromDate", FromDateDatePicker.Text);
            PostParameters.Add("ToDate", ToDateDatePicker.Text);

            UserDialog.ShowDialog(null);

            try
            {
                // Emptied first so that a fetch that leaves it untouched, such as an empty or
                // error response, still ends with Count 0 and shows the no-data alert.
                ListItemSource = new ObservableCollection<OwnerwiseTable>();
                await GetTensionOwnerwiseData(PostParameters);
                if (ListItemSource.Count == 0)
                {
                    UserDialog.ShowAlert("No data found. Please try with other filter");
                }
            }
            catch (Exception e)
            {

            }
            // Reached whether or not the fetch threw, so the panel closes and the busy dialog
            // hides in every case.
            FilterLayoutVisibility = false;
            UserDialog.HideDialog();
        }

        /// <summary>
        /// Gives a single circle ID when a real circle is selected; when -1 is selected or nothing
        /// is selected it joins all non -1 circles, e.g. "5,7"; with no circles loaded it gives
        /// "%".
        /// </summary>
        string GetCircleValue()
        {
            var filter = "%";

            if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value != -1)
            {
                filter = CircleComboBox.SelectedItem.Value.ToString();
            }
            else if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value == -1)
            {
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    filter = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
                }
            }
            else if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
            {
                filter = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
            }
            return filter;
        }

        /// <summary>
        /// Posts to the proposal or tension endpoint by mode. An empty or error-string response
        /// leaves ListItemSource unchanged without an alert; a null or unparsable body shows the
        /// error alert.
        /// </summary>
        private async Task GetTensionOwnerwiseData(Dictionary<string, string> postParameters)
        {
            var url = "";
            if (IsProposalStatistics)
            {
                url = "NllIs_Proposals_ResponsiblePersonWise_Data";
            }
            else
            {
                url = "NllIs_Tensions_Memberwise_Data";
            }
            var content = await HttpBase.GetHttpResponse(url, postParameters, null);
            if (!string.IsNullOrEmpty(content) && content != Constants.ERROR_STRING)
            {
                try
                {
                    var jsonObj = JsonConvert.DeserializeObject<OwnerwiseResponse>(content);
                    if (jsonObj != null)
                    {
                        // If the response has no Table, the collection constructor throws and the
                        // catch below shows the error alert.
                        ListItemSource = new ObservableCollection<OwnerwiseTable>(jsonObj.Table);
                        RaisePropertyChanged(() => ListItemSource);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }
                }
                catch (Exception e)
                {
                    UserDialog.ShowAlert(Constants.ERROR_STRING);
                }
            }
        }

        /// <summary>
        /// Wired into GroupComboBox by the constructor; it only reacts when HttpBase reports a
        /// connection.
        /// </summary>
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
        /// After the first call, reloads circles for the group in the cell's Text, with "-1"
        /// widened to "%", and selects the first circle so the circle filter matches the new group.
        /// </summary>
        private async Task GroupListSelectionChanged(ListViewItem item)
        {
            if (firstTimeLoad)
            {
                firstTimeLoad = false;
                return;
            }
            UserDialog.ShowDialog(null);

            CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", item.Text == "-1" ? "%" : item.Text, true);

            if ((CircleComboBox.Items != null && CircleComboBox.Items.Count > 0))
            {
                CircleComboBox.SelectedItem = CircleComboBox.Items[0];
            }
            UserDialog.HideDialog();
        }

        /// <summary>
        /// Maps empty text or "-1" to the "%" wildcard and passes any other text through unchanged.
        /// </summary>
        private string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "%";
            }
            if (text == "-1")
            {
                return "%";
            }
            return text;
        }

        /// <summary>
        /// Like GetValue but adds the "000" prefix to real values, the same prefix Init uses to
        /// match the signed-in user to an owner.
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "%";
            }
            if (text == "-1")
            {
                return "%";
            }
            return "000"+text;
        }

        /// <summary>
        /// Cached after first use, unlike the other commands, which are rebuilt on every get.
        /// </summary>
        MvxCommand<OwnerwiseTable> m_SelectItemCommand;
        public ICommand SelectItemCommand
        {
            get
            {
                return m_SelectItemCommand ?? (m_SelectItemCommand = new MvxCommand<OwnerwiseTable>((OwnerwiseTable obj) =>
                {
                    if (HttpBase.IsConnected()){
                        ExecuteSelectItemCommand(obj);
                    }

                }));
            }
        }

        /// <summary>
        /// Subscribes before navigating so an update sent back from the opened page is received
        /// here.
        /// </summary>
        private void ExecuteSelectItemCommand(OwnerwiseTable obj)
        {
            if (_token == null)
            {
                _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (UpdateMessenger message) =>
                {
                    await OnUpdateMessage(message);
                });
            }
            if (IsProposalStatistics)
            {
                // Proposal mode passes a single circle or "%" through GetCircleForProp, while
                // tension mode may pass a comma-joined list from GetCircleValue. Both send dates
                // from the pickers' Date values.
                ShowViewModel<ProposalInboxViewModel>(new { fromPage = Constants.PROPOSAL_OWNER_WISE, tensionOwner = obj.Globalid, circleId = GetCircleForProp(), circleGid = GetGroupValue(), fromDate = FromDateDatePicker.Date.ToString(Constants.DATE_FORMAT), toDate = ToDateDatePicker.Date.ToString(Constants.DATE_FORMAT) });
            }
            else
            {
                ShowViewModel<TensionInboxViewModel>(new { fromPage = Constants.TENSION_OWNER_WISE, tensionOwner = obj.Globalid, circleId = GetCircleValue(), circleGid = GetGroupValue(), fromDate = FromDateDatePicker.Date.ToString(Constants.DATE_FORMAT), toDate = ToDateDatePicker.Date.ToString(Constants.DATE_FORMAT) });
            }
        }

        /// <summary>
        /// Acts only on messages from the tension details page, then drops the subscription so the
        /// next row tap subscribes again.
        /// </summary>
        private async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage == Constants.TENSION_DETAILS)
            {
                UserDialog.ShowDialog(null);
                try
                {
                    HttpBase.IsConnected();
                }
                catch (Exception e)
                {
                }
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
                _token = null;
                UserDialog.HideDialog();
            }
        }

        /// <summary>
        /// Selected group ID, or "%" when nothing or the -1 entry is selected.
        /// </summary>
        private string GetGroupValue()
        {
            var filter = "%";
            if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem.Value != -1)
            {
                filter = GroupComboBox.SelectedItem.Value.ToString();
            }
            return filter;
        }

        /// <summary>
        /// Unlike GetCircleValue, never expands to a list of circles; no selection or the -1 entry
        /// gives "%".
        /// </summary>
        private string GetCircleForProp()
        {
            var filter = "%";
            if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value != -1)
            {
                filter = CircleComboBox.SelectedItem.Value.ToString();
            }
            return filter;
        }
    }
}
