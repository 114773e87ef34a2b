/*
 * Drives a statistics screen that lists status rows for either tensions or proposals, fetched from
 * a server with a set of filter parameters. Init picks the mode and seeds PostParameters with
 * default filters covering the last 60 days. A background task then loads the group, circle, owner
 * and status lists, adds the filter rows on the main thread and fetches the first data set. The
 * group and circle selection commands reload the dependent circle and owner lists, and the submit
 * command rebuilds PostParameters from the filter rows and fetches again. Each returned row gets
 * ViewCommand, which opens an inbox view model with the same filter values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;

namespace Briletia
{
    public class TensionStatisticsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by Init. It picks the title, the owner parameter key ("AssignedTo" or "CircleTeam"),
        /// the server mapping name in GetStatisticsData and the inbox view model that ViewClick
        /// opens.
        /// </summary>
        bool IsProposalStatistics;
        /// <summary>
        /// Assigned "100" inside Init's background task before the group, circle and owner lookups;
        /// the selection handlers pass the literal "100" instead of reading this field.
        /// </summary>
        string roleID;
        /// <summary>
        /// Filter rows built in the constructor and filled with items in Init. The group row's
        /// ListSelectionCommand is GroupListSelectionCommand and the circle row's is
        /// ListSelectionCommand, so a pick in either reloads the lists that depend on it.
        /// </summary>
        ListViewItem GroupComboBox;
        ListViewItem CircleComboBox;
        ListViewItem StatusComboBox;
        ListViewItem DateRadioGroup;
        ListViewItem FromDateDatePicker;
        ListViewItem ToDateDatePicker;
        ListViewItem TensionOwnerComboBox;
        /// <summary>
        /// Shared by both selection handlers. Whichever handler runs first only clears it and
        /// returns, so the first selection event after construction, from either list, triggers no
        /// reload.
        /// </summary>
        bool firstTimeLoad;

        #region########100
        /// <summary>
        /// Only builds the row objects; their Items, their defaults and their place in
        /// FilterItemSource all come from Init.
        /// </summary>
        public TensionStatisticsViewModel()
        {
            firstTimeLoad = true;
            IsProposalStatistics = false;
            ListItemSource = new ObservableCollection<StatisticsTable>();
            FilterItemSource = new ObservableCollection<ListViewItem>();
            // ListSelectionCommand is read from a getter that builds a new command on each access,
            // so each row keeps the one instance it got here.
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
			// Has no Title here, because Init sets it to "Responsibility" or "Tension Owner"
			// depending on the mode.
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
                IsEditable = true,
            };
            // The picker range is fixed when the object is built: two years before and two years
            // after that moment, for both date rows.
            FromDateDatePicker = new ListViewItem()
            {
                Index = 4,
                Title = "From Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                IsEditable = true,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2)
            };
            ToDateDatePicker = new ListViewItem()
            {
                Index = 5,
                Title = "To Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                IsEditable = true,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2)
            };
        }

        /// <summary>
        /// Must run before the commands are used, since the filter rows get their items here. The
        /// method returns as soon as the background task is started, so the lists and the first
        /// data set arrive later.
        /// </summary>
        public void Init(bool isProposal)
        {
            IsProposalStatistics = isProposal;

            // Both modes send the same keys except the owner key, and both seed it with the
            // logged-in user's GLOBALID. If today is 10 March in a non-leap year, FromDate is 60
            // days back, 9 January, and ToDate is 10 March, both in DATE_FORMAT.
            if (IsProposalStatistics)
            {
                ViewTitle = Constants.PROPOSAL_STATISTICS;
                PostParameters = new Dictionary<string, string>();
                PostParameters.Add("CircleId", "%");
                TensionOwnerComboBox.Title = "Responsibility";
                PostParameters.Add("AssignedTo", Constants.LoginResponseObj.Table[0].GLOBALID);
                PostParameters.Add("DateType", "0");
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }
            else
            {
                ViewTitle = Constants.TENSION_STATISTICS;
                PostParameters = new Dictionary<string, string>();
                TensionOwnerComboBox.Title = "Tension Owner";
                PostParameters.Add("CircleId", "%");
				PostParameters.Add("CircleTeam", Constants.LoginResponseObj.Table[0].GLOBALID);
				PostParameters.Add("DateType", "0");
                PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
                PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));
            }

            #region ADD FILTER DATA
            // Runs on a thread pool thread. The dialog shown first stays up until the first
            // statistics fetch finishes, and the filter rows get their final lists before they are
            // added to FilterItemSource.
            Task.Run(async () =>
            {
                UserDialog.ShowDialog(null);
                roleID = "100";
                #region Status
                StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");
                #endregion
                #region Group
                GroupComboBox.Items = await HttpBase.GetGroups(roleID, "%");
                #endregion
                #region Circle
                CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", "%");
                string circleIds = "";
                if(CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    // Joins every circle value except -1. For items with values -1, 4 and 7 this
                    // gives "4,7", which replaces the "%" seeded above, so the first fetch covers
                    // the circles returned for this role.
                    circleIds = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
                    PostParameters["CircleId"] = circleIds;
                }
                #endregion
                #region CircleTeamOwner
                // Passes the user's GLOBALID as the second argument, while both selection handlers
                // pass "%" in that position.
                TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%");
                // Picks the owner whose value, with the "000" prefix, is the logged-in user's
                // GLOBALID. If there is no match, no owner is preselected.
                var selItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                if (selItem != null)
                    TensionOwnerComboBox.SelectedItem = selItem;
                #endregion
                #region Date Category

                // The values 0 and 1 match the "DateType" of "0" seeded in both branches, so
                // selecting the first item agrees with the first request.
                DateRadioGroup.Items = new List<DropDownTable>();
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
                DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });
                DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

                #endregion
                #region FromDate
                // Both Text and Date are set, because FiterSubmitClick and the proposal branch of
                // ViewClick read Text, while the tension branch reads Date.
                FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                #endregion
                #region toDate
                ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                ToDateDatePicker.Date = DateTime.Today.Date;
                #endregion
                // The view is bound to the collection, so the rows are added on the main thread.
                InvokeOnMainThread(() =>
                {
                    FilterItemSource.Add(GroupComboBox);
                    FilterItemSource.Add(CircleComboBox);
                    FilterItemSource.Add(TensionOwnerComboBox);
                    FilterItemSource.Add(DateRadioGroup);
                    FilterItemSource.Add(FromDateDatePicker);
                    FilterItemSource.Add(ToDateDatePicker);
                });
				// On iOS, any spinner row that still has no selection but does have items gets its
				// first item selected.
				if(CrossDeviceInfo.Current.Platform == Platform.iOS)
				{
					foreach(var o in FilterItemSource)
					{
						if(o.EditableCellType == CellTypes.LabelSpinner && o.SelectedItem == null && o.Items != null && o.Items.Count > 0)
						{
							o.SelectedItem = o.Items[0];
						}
					}
				}
                // The first fetch uses PostParameters as prepared above; it does not read the
                // filter rows.
                await GetStatisticsData(PostParameters);
                UserDialog.HideDialog();
                // Raised after the data load so the view refreshes the filter list once the row
                // selections above have been made.
                RaisePropertyChanged(() => FilterItemSource);
            });
            #endregion
        }
        #endregion

        #region ############101/102
        /// <summary>
        /// Builds a new command on each access. It opens the filter panel only when
        /// HttpBase.IsConnected returns true; otherwise the tap does nothing.
        /// </summary>
        public IMvxCommand FilterBtnCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand( async()=>
               {
                   if (HttpBase.IsConnected())
                    await FilterBtnClick();
               }
               );
            }
        }
        async Task FilterBtnClick()
        {
            FilterLayoutVisibility = true;
        }

        /// <summary>
        /// Hides the panel with no connection check and leaves the current selections and the
        /// listed data as they are.
        /// </summary>
        public IMvxCommand CancelFilterCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(async () =>
               {
                    await CancelFilterClick();
               }
               );
            }
        }
        async Task CancelFilterClick()
        {
            FilterLayoutVisibility = false;
        }
        #endregion

        #region ##########103
        public IMvxCommand ClearCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(ClearClick);
            }
        }
        /// <summary>
        /// Resets spinner and radio rows to their first item and both dates to the 60-day default;
        /// other rows get empty Text. Each spinner or radio row needs at least one item for
        /// Items[0]. No request is sent, so ListItemSource keeps its rows until the next submit.
        /// </summary>
        void ClearClick()
        {
            foreach (var item in FilterItemSource)
            {
                if (item.CellType == CellTypes.LabelSpinner || item.CellType == CellTypes.RadioGroup)
                {
                    item.SelectedItem = item.Items[0];
                }
                else if (item.CellType == CellTypes.DatePicker)
                {
                    // Any date row resets both pickers, so with two date rows both are reset
                    // twice, with the same values.
                    FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
                    FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);
                    ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
                    ToDateDatePicker.Date = DateTime.Today.Date;

                }
				else
					item.Text = string.Empty;
            }
        }
        #endregion

        #region ################104
        /// <summary>
        /// Runs the submit only when HttpBase.IsConnected returns true.
        /// </summary>
        public IMvxCommand FiterSubmitCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(async () =>
               {
                   if (HttpBase.IsConnected())
                    await FiterSubmitClick();
               }
               );
            }
        }
        /// <summary>
        /// Rebuilds PostParameters from scratch out of the filter rows. The owner comes from
        /// TensionOwnerComboBox.Text through GetOwnerValue: for example "42" becomes "00042", and
        /// "-1" or empty becomes "%".
        /// </summary>
        async Task FiterSubmitClick()
        {
            PostParameters = new Dictionary<string, string>();
            PostParameters.Add("CircleId", GetCircleValue());
            if (IsProposalStatistics)
            {
                PostParameters.Add("AssignedTo", GetOwnerValue(TensionOwnerComboBox.Text));
            }
            else
            {
                PostParameters.Add("CircleTeam", GetOwnerValue(TensionOwnerComboBox.Text));
            }
            PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString()); //0:Created Date,1:Due Date
            PostParameters.Add("FromDate", FromDateDatePicker.Text);//06 Feb 2021
            PostParameters.Add("ToDate", ToDateDatePicker.Text);//06 Feb 2021
            UserDialog.ShowDialog(null);
            try
            {
                // Cleared before the fetch, so a blank or error response, which GetStatisticsData
                // leaves unapplied, ends with an empty list and the "No data found" alert.
                ListItemSource = new ObservableCollection<StatisticsTable>();
                await GetStatisticsData(PostParameters);
                if (ListItemSource.Count == 0)
                {
                    UserDialog.ShowAlert("No data found. Please try with other filter");
                }
            }
            catch (Exception)
            {
            }
            // Runs whether or not the fetch threw, since the catch above absorbs any exception, so
            // the panel and the dialog are always closed.
            FilterLayoutVisibility = false;
            UserDialog.HideDialog();
        }

        /// <summary>
        /// Selected value 7 gives "7". A selected -1, or no selection, gives every other value
        /// joined, such as "4,7". With no selection and no items, or a selected -1 with no items,
        /// the result stays "%".
        /// </summary>
        private string GetCircleValue()
        {
            string val = "%";
            if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value != -1)
            {
                val = CircleComboBox.SelectedItem.Value.ToString();
            }
            else if (CircleComboBox.SelectedItem != null && CircleComboBox.SelectedItem.Value == -1)
            {
                if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
                {
                    val = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
                }
            }
            else if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
            {
                val = string.Join(",", CircleComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
            }
            return val;
        }

        /// <summary>
        /// Same as GetCircleValue, except that with no selection the result is "%" rather than the
        /// joined list. Used only for the circleGid navigation argument in ViewClick.
        /// </summary>
        private string GetGroupValue()
        {
            string val = "%";
            if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem.Value != -1)
            {
                val = GroupComboBox.SelectedItem.Value.ToString();
            }
            else if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem.Value == -1)
            {
                if (GroupComboBox.Items != null && GroupComboBox.Items.Count > 0)
                {
                    val = string.Join(",", GroupComboBox.Items.Where(o => o.Value != -1).Select(o => o.Value));
                }
            }
            return val;
        }
        #endregion

        #region ################Custom functions

        #region ###########201
        /// <summary>
        /// Bound to the circle row. It runs the reload only when HttpBase.IsConnected returns true.
        /// </summary>
        public IMvxCommand ListSelectionCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand<ListViewItem>(async (obj) =>
               {
                   if (HttpBase.IsConnected())
                       await ListSelectionChanged(obj);
               }
               );
            }
        }
        /// <summary>
        /// Reloads the owner list for the chosen circle and the current group. Then it preselects
        /// the user's own entry by the "000" match, or else the first owner. If the list comes back
        /// null or empty, the selection is left unchanged.
        /// </summary>
        async Task ListSelectionChanged(ListViewItem item)
        {
            if (firstTimeLoad)
            {
                firstTimeLoad = false;
                return;
            }
            UserDialog.ShowDialog(null);
            string groupId = "%";
            if(GroupComboBox.SelectedItem!= null)
            {
                if (GroupComboBox.SelectedItem.Value != -1)
                    groupId = GroupComboBox.SelectedItem.Value.ToString();
                else
                    groupId = "%";
            }

            // Circle text "-1" is sent as "%". The group id is "%" when there is no group
            // selection or the group value is -1.
            TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", (item.Text == "-1" ? "%" : item.Text), groupId);
            if(TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count >0)
            {
                var mySelfItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                if(mySelfItem!=null)
                    TensionOwnerComboBox.SelectedItem = mySelfItem;
                else
                    TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];
            }

            UserDialog.HideDialog();
        }
        #endregion

        #region 302
        /// <summary>
        /// Posts the parameters under a mapping name chosen by mode and deserializes the reply into
        /// StatisticsRespose. A blank reply or ERROR_STRING changes nothing and shows no alert. A
        /// null result or a parse exception shows the ERROR_STRING alert, and ListItemSource keeps
        /// whatever it held before.
        /// </summary>
        async Task GetStatisticsData(Dictionary<string, string> postParameters)
        {
            string postMappingName = "";
            if (IsProposalStatistics)
            {
                postMappingName = "NllIs_ProposalStatics";
            }
            else
            {
                postMappingName = "NllIs_TesnionStatics";
            }
            string json = await HttpBase.GetHttpResponse(postMappingName, postParameters);
            if (!string.IsNullOrEmpty(json) && json != Constants.ERROR_STRING)
            {
                try
                {
                    StatisticsRespose SRes = JsonConvert.DeserializeObject<StatisticsRespose>(json);
                    if (SRes != null)
                    {
                        // Replaces the collection rather than clearing it, so the view rebinds
                        // through the property setter.
                        ListItemSource = new ObservableCollection<StatisticsTable>(SRes.Table);
                        foreach (var p in ListItemSource)
                        {
                            // Each row gets its own new command instance from the getter, and that
                            // command opens the row's inbox.
                            p.ViewClicked = ViewCommand;
                        }
                        // A second notification after the setter's own, sent once every row has
                        // its ViewClicked command.
                        RaisePropertyChanged(() => ListItemSource);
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

        #region 203
        /// <summary>
        /// Bound to each statistics row through ViewClicked. It navigates only when
        /// HttpBase.IsConnected returns true.
        /// </summary>
        public IMvxCommand ViewCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand<StatisticsTable>(async (obj) =>
               {
                   if (HttpBase.IsConnected())
                       await ViewClick(obj);
               }
               );
            }
        }
        /// <summary>
        /// Opens the inbox for the row's StatusId, filtered by the same owner, circle, group and
        /// dates. The proposal branch sends the date rows' Text strings, and the tension branch
        /// formats their Date values with DATE_FORMAT.
        /// </summary>
        async Task ViewClick(StatisticsTable item)
        {
            if (IsProposalStatistics)
            {
                ShowViewModel<ProposalInboxViewModel>(new
                {
                    fromPage = Constants.PROPOSAL_STATISTICS,
                    finalStatus = item.StatusId.ToString(),
                    tensionOwner = GetOwnerValue(TensionOwnerComboBox.Text),
                    circleId = GetCircleValue(),
                    circleGid = GetGroupValue(),
                    fromDate = FromDateDatePicker.Text,
                    toDate = ToDateDatePicker.Text
                });
            }
            else
            {
                ShowViewModel<TensionInboxViewModel>(new
                {
                    fromPage = Constants.TENSION_STATISTICS,
                    finalStatus = item.StatusId.ToString(),
                    tensionOwner = GetOwnerValue(TensionOwnerComboBox.Text),
                    circleId = GetCircleValue(),
                    circleGid = GetGroupValue(),
                    fromDate = FromDateDatePicker.Date.ToString(Constants.DATE_FORMAT),
                    toDate = ToDateDatePicker.Date.ToString(Constants.DATE_FORMAT)
                });
            }
        } 
        #endregion

        #region 101
        /// <summary>
        /// Bound to the group row. It runs the reload only when HttpBase.IsConnected returns true.
        /// </summary>
        public IMvxCommand GroupListSelectionCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand<ListViewItem>(async (obj) =>
               {
                   if (HttpBase.IsConnected())
                       await GroupListSelectionChanged(obj);
               }
               );
            }
        }
        /// <summary>
        /// A group change reloads the circles and owners for that group, with "-1" sent as "%". It
        /// selects the first circle, then preselects the user's own owner entry, or else the first
        /// owner.
        /// </summary>
        async Task GroupListSelectionChanged(ListViewItem item)
        {
            if (firstTimeLoad)
            {
                firstTimeLoad = false;
                return;
            }
            UserDialog.ShowDialog(null);
            #region Circle
            // The group goes in the fourth argument of GetCircles, the same position Init fills
            // with "%".
            CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", item.Text == "-1" ? "%" : item.Text);
            if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
            {
                CircleComboBox.SelectedItem = CircleComboBox.Items[0];
            }
            // The group goes in the fourth argument of GetOwners, the same position
            // ListSelectionChanged uses for the group id. The circle argument stays "%".
            TensionOwnerComboBox.Items = await HttpBase.GetOwners("100", "%", "%", item.Text == "-1" ? "%" : item.Text);
            if (TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 0)
            {
                var mySelfItem = TensionOwnerComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
                if (mySelfItem != null)
                    TensionOwnerComboBox.SelectedItem = mySelfItem;
                else
                    TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];
            }
            #endregion
            UserDialog.HideDialog();
        }

        /// <summary>
        /// Maps null, empty or "-1" to "%" and returns any other text unchanged.
        /// </summary>
        private string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "%";
            else
            {
                if (text == "-1")
                    return "%";
                else
                    return text;
            }

        }

        /// <summary>
        /// Like GetValue, but it prefixes "000", mirroring the "000" + Value comparison used to
        /// find the user's own owner entry; "42" becomes "00042", and "-1" becomes "%".
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "%";
            else
            {
                if (text == "-1")
                    return "%";
                else
                    return "000" + text;
            }

        } 
        #endregion

        #endregion

        #region Bindable properities

        #region 204
        private ObservableCollection<StatisticsTable> _ListItemSource;
        /// <summary>
        /// The setter raises a change notification every time, even when the same instance is
        /// assigned again.
        /// </summary>
        public ObservableCollection<StatisticsTable> ListItemSource
        {
            get
            {
                return _ListItemSource;
            }
            set
            {
                _ListItemSource = value;
                RaisePropertyChanged(() => ListItemSource);
            }
        }
        #endregion 
        
        #region 205
        /// <summary>
        /// Bound by the view as the list of filter rows. Init adds to it on the main thread rather
        /// than replacing it.
        /// </summary>
        private ObservableCollection<ListViewItem> _FilterItemSource;
        public ObservableCollection<ListViewItem> FilterItemSource
        {
            get
            {
                return _FilterItemSource;
            }
            set
            {
                _FilterItemSource = value;
                RaisePropertyChanged(() => FilterItemSource);
            }
        }
        #endregion 
        
        #region 206
        private string _Title;
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        /// <summary>
        /// Set true by the filter command and false by cancel and by submit, whether or not the
        /// submit succeeded.
        /// </summary>
        private bool _FilterLayoutVisibility;
        public bool FilterLayoutVisibility
        {
            get
            {
                return _FilterLayoutVisibility;
            }
            set
            {
                _FilterLayoutVisibility = value;
                RaisePropertyChanged(() => FilterLayoutVisibility);
            }
        }
        #endregion 
        #region 207
        /// <summary>
        /// Replaced with a new dictionary by Init and by FiterSubmitClick. Init's background task
        /// then changes its "CircleId" entry in place before the first fetch.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();

        #endregion

        #endregion
    }
}
