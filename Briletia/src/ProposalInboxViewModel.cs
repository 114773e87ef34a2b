/*
 * Loads a filterable list of proposals from an HTTP endpoint and manages the filter panel that
 * narrows it. Init picks the request from its arguments, then on a background task fills the
 * filter drop-downs, preselects the values it was given and loads the list. Opening a row shows
 * the details screen and subscribes to one UpdateMessenger message, which reloads the list with
 * the last PostParameters. Submitting the filter rebuilds PostParameters from the filter cells and
 * reloads through the master-data endpoint. Changing the group or circle drop-down refetches the
 * dependent circle and owner lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Plugin.DeviceInfo;

namespace Briletia
{
	public class ProposalInboxViewModel : BaseViewModel
	{
		#region Properties
		#region Fields
		/// <summary>
		/// Filter cells shared by Init, the submit and clear handlers and the selection handlers.
		/// Their Items and selections are filled in by Init.
		/// </summary>
		ListViewItem GroupComboBox;
		ListViewItem CircleComboBox;
		ListViewItem ResponsibilityComboBox;
		ListViewItem StatusComboBox;
		ListViewItem DateRadioGroup;
		ListViewItem FromDateDatePicker;
		ListViewItem ToDateDatePicker;
		ListViewItem SearchTextBox;
		/// <summary>
		/// Each flag starts true. The first selection change on the matching drop-down only clears
		/// its flag and fetches nothing.
		/// </summary>
		bool firstTimeLoad;
		bool firstTimeLoadCircle;

		string FinalStatus;
		ObservableCollection<ProposalTable> _ListItemSource;
		MvxCommand<ProposalTable> m_SelectItemCommand;
		ObservableCollection<ListViewItem> _FilterItemSource;
		bool _FilterLayoutVisibility;
		#endregion
		/// <summary>
		/// Setting this replaces the whole collection and raises a change notification, so bound
		/// lists rebind to the new instance.
		/// </summary>
		public ObservableCollection<ProposalTable> ListItemSource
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
		/// <summary>
		/// Built once and then reused. When HttpBase reports no connection, tapping a row does
		/// nothing.
		/// </summary>
		public ICommand SelectItemCommand
		{
			get
			{
				if (m_SelectItemCommand == null)
				{
					m_SelectItemCommand = new MvxCommand<ProposalTable>(obj =>
						{
							if (HttpBase.IsConnected())
							{
								ExecuteSelectItemCommand(obj);
							}
						});
				}
				return m_SelectItemCommand;
			}
		}
		/// <summary>
		/// Runs when the details screen sends an update. It reloads the list with the stored
		/// PostParameters, then unsubscribes. Any exception from the reload or the dialogs is
		/// swallowed, and the unsubscribe and HideDialog steps are skipped if an outer step throws.
		/// </summary>
		async Task OnUpdateMessage(UpdateMessenger obj)
		{
			try
			{
				if (obj.FromPage == Constants.SMART_PROPOSAL)
				{
					UserDialog.ShowDialog(null);
				}
				try
				{
					// FinalStatus is set only when Init received a status and cleared by a filter
					// submit, so a refresh repeats the endpoint the list was last loaded from:
					// reports when a status was passed, master data otherwise.
					if (string.IsNullOrEmpty(FinalStatus))
						await GetAllProposalData("GetAllProposalMasterData", PostParameters);
					else
						await GetAllProposalData("GetAllProposalForReports", PostParameters);
				}
				catch (Exception e)
				{
				}
				// Clearing the token lets the next row selection subscribe again, so at most one
				// subscription is live at a time.
				Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
				_token = null;
				UserDialog.HideDialog();
			}
			catch (Exception)
			{
			}
		}
		#region Methods & Functions

		/// <summary>
		/// Subscribes before navigating so an update sent from the details screen is not missed.
		/// </summary>
		void ExecuteSelectItemCommand(ProposalTable obj)
		{
			// A non-null token means a subscription from an earlier selection is still waiting for
			// its message, so no second one is added.
			if (_token == null)
				_token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (UpdateMessenger message) =>
					{
						await OnUpdateMessage(message);
					});
			// The details screen gets the row's circle name as its circle.
			ShowViewModel<ProposalDetailsViewModel>(new { tensionid = obj.TenId, circleid = obj.Circle, proposalid = obj.ProposalId });
		}
		/// <summary>
		/// A new command is created on each read. It does nothing while offline.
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
		/// Rebuilds PostParameters from the current filter cells, reloads through the master-data
		/// endpoint and closes the filter panel. An exception while reading a cell skips the load
		/// and leaves the dialog state unchanged.
		/// </summary>
		async Task FiterSubmitClick()
		{
			try
			{
				PostParameters = new Dictionary<string, string>();
				// These parameters suit the master-data query only, which a refresh then repeats.
				FinalStatus = null;
				PostParameters.Add("TensionName", "%");
				// Empty text or "-1" becomes the "%" wildcard. For example, "" gives "%" and "7"
				// stays "7".
				PostParameters.Add("CircleName", GetValue(CircleComboBox.Text));
				PostParameters.Add("CircleGroupId", GetValue(GroupComboBox.Text));
				PostParameters.Add("TensionOwner", GetOwnerValue(ResponsibilityComboBox.Text));
				PostParameters.Add("ProposalStatus", GetValue(StatusComboBox.Text));
				// Sends the selected radio value, which is 0 for "Created Date" and 1 for "Due
				// Date". This throws if no radio item is selected.
				PostParameters.Add("DateType", DateRadioGroup.SelectedItem.Value.ToString());
				PostParameters.Add("FromDate", FromDateDatePicker.Text);
				PostParameters.Add("ToDate", ToDateDatePicker.Text);
				// An empty search box sends "%", so any text matches.
				PostParameters.Add("Search", string.IsNullOrEmpty(SearchTextBox.Text) ? "%" : SearchTextBox.Text);

				UserDialog.ShowDialog(null);
				try
				{
					// The list is emptied first, so a failed or empty response leaves Count at 0
					// and the no-data alert appears.
					ListItemSource = new ObservableCollection<ProposalTable>();
					await GetAllProposalData("GetAllProposalMasterData", PostParameters);
					if (ListItemSource.Count == 0)
						UserDialog.ShowAlert("No data found. Please try with other filter");
				}
				catch (Exception)
				{
				}
				// Reached even when the load throws, because the inner catch swallows the
				// exception, so the panel always closes after a submit that got this far.
				FilterLayoutVisibility = false;
				UserDialog.HideDialog();
			}
			catch (Exception e)
			{
			}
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
		async Task FilterBtnClick()
		{
			try
			{
				// Only opens the filter panel. The cells keep the values from Init or from the
				// last edit.
				FilterLayoutVisibility = true;
			}
			catch (Exception)
			{
			}
		}
		public IMvxCommand CancelFilterCommand
		{
			get
			{
				return new MvxCommand(async () =>
					{
						if (HttpBase.IsConnected())
						{
							await CancelFilterClick();
						}
					});
			}
		}
		async Task CancelFilterClick()
		{
			try
			{
				FilterLayoutVisibility = false;
			}
			catch (Exception)
			{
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
		/// Resets each filter cell by its CellType. Spinner and radio cells go back to their first
		/// item, either date cell resets both pickers, and any other cell has its text emptied. It
		/// does not reload the list.
		/// </summary>
		void ClearClick()
		{
			foreach (var data in FilterItemSource)
			{
				if (data.CellType == CellTypes.LabelSpinner || data.CellType == CellTypes.RadioGroup)
				{
					// Requires each spinner and radio cell to have at least one item, or the
					// indexer throws.
					data.SelectedItem = data.Items[0];
				}
				else
					if (data.CellType == CellTypes.DatePicker)
				{
					// From goes to 60 days before today and To goes to today, both in text and as
					// a date.
					FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
					FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);

					ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
					ToDateDatePicker.Date = DateTime.Today.Date;
				}
				else
				{
					data.Text = string.Empty;
				}
			}
		}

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
		/// <summary>
		/// Subscription for the details screen's update message. It is null when no subscription is
		/// pending.
		/// </summary>
		MvxSubscriptionToken _token;
		/// <summary>
		/// The request body for the last load. Refreshes triggered by the update message reuse it.
		/// </summary>
		Dictionary<string, string> PostParameters = new Dictionary<string, string>();
		/// <summary>
		/// Builds the filter cell descriptors with titles, cell types and length or date limits.
		/// Their Items stay empty until Init fetches them. Only the group and circle cells get
		/// selection commands.
		/// </summary>
		public ProposalInboxViewModel()
		{
			firstTimeLoad = true;
			firstTimeLoadCircle = true;
			ViewTitle = Constants.PROPOSAL_INBOX;
			ListItemSource = new ObservableCollection<ProposalTable>();
			FilterItemSource = new ObservableCollection<ListViewItem>();
			FilterLayoutVisibility = false;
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
				ListSelectionCommand = ListSelectionCommand,
			};
			ResponsibilityComboBox = new ListViewItem
			{
				Index = 3,
				Title = "Responsibility",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.LabelSpinner,
				IsEditable = true,
			};
			StatusComboBox = new ListViewItem
			{
				Index = 9,
				Title = "Status",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.LabelSpinner,
				IsEditable = true,
			};
			DateRadioGroup = new ListViewItem
			{
				Index = 9,
				Title = "Date Category",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.RadioGroup,
				IsEditable = true,
			};
			FromDateDatePicker = new ListViewItem
			{
				Index = 4,
				Title = "From Date",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.DatePicker,
				IsEditable = true,
				MinDate = DateTime.Now.AddYears(-2),
				MaxDate = DateTime.Now.AddYears(2),
			};
			ToDateDatePicker = new ListViewItem
			{
				Index = 5,
				Title = "To Date",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.DatePicker,
				IsEditable = true,
				MinDate = DateTime.Now.AddYears(-2),
				MaxDate = DateTime.Now.AddYears(2),
			};
			SearchTextBox = new ListViewItem
			{
				Index = 1,
				Title = "Search (max 100)",
				DefaultCellType = CellTypes.LabelLabel,
				EditableCellType = CellTypes.LabelTextEdit,
				IsEditable = true,
				TextMaxLength = 100,
			};
		}
		#endregion
		/// <summary>
		/// Two paths. A non-empty finalStatus builds a reports request, with keys such as CircleId
		/// and AssignedTo, and stores the status. Otherwise a master-data request covers the
		/// current user's proposals from the last 60 days, or the passed circle, group, owner and
		/// dates when fromPage is one of the two proposal summary pages. Both paths then run the
		/// same background setup.
		/// </summary>
		public void Init(string fromPage, string finalStatus, string tensionOwner, string circleId, string circleGid, string fromDate, string toDate)
		{
			if (!string.IsNullOrEmpty(finalStatus))
			{
				FinalStatus = finalStatus;
				PostParameters = new Dictionary<string, string>();
				PostParameters.Add("GroupName", "%");
				PostParameters.Add("TensionName", "%");
				PostParameters.Add("CircleId", circleId);
				PostParameters.Add("AssignedTo", tensionOwner);
				PostParameters.Add("ProposalStatus", finalStatus);
				PostParameters.Add("DateType", "0");
				PostParameters.Add("FromDate", fromDate);
				PostParameters.Add("ToDate", toDate);
				PostParameters.Add("Search", SearchTextBox.Text);
				// Fire-and-forget. Init returns at once, and exceptions inside the task are not
				// observed here.
				_ = Task.Run(async () =>
				{
					// Without a logged-in user row, none of the setup runs: the drop-downs stay
					// empty and no list is loaded.
					if (Constants.LoginResponseObj != null && Constants.LoginResponseObj.Table != null && Constants.LoginResponseObj.Table.Count > 0)
					{
						UserDialog.ShowDialog(null);
						// The role id fetched for the user's GLOBALID scopes the groups request
						// below.
						var roleid = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, "0", "0", "0");

						{
							GroupComboBox.Items = await HttpBase.GetGroups(roleid, "%");

							if (!string.IsNullOrEmpty(circleGid) && circleGid != "%")
							{
								// Matching compares circleGid with each item's Value as a string.
								// For example, "12" selects the first item whose Value is 12. When
								// nothing matches, the selection stays unchanged.
								var SelectedGroup = GroupComboBox.Items.FirstOrDefault(o => circleGid.Equals(o.Value.ToString()));
								if (SelectedGroup != null)
									GroupComboBox.SelectedItem = SelectedGroup;
							}
						}
						{
							CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", "%");

							if (!string.IsNullOrEmpty(circleId) && circleId != "%")
							{
								var SelectedCircle = CircleComboBox.Items.FirstOrDefault(o => circleId.Equals(o.Value.ToString()));
								if (SelectedCircle != null)
									CircleComboBox.SelectedItem = SelectedCircle;
							}
						}

						{
							ResponsibilityComboBox.Items = await HttpBase.GetOwners("100", "%", "%", "%");

							if (string.IsNullOrEmpty(tensionOwner))
							{
								// The user's global id is the owner's value with the "000"
								// prefix that GetOwnerValue adds.
								var mySelfItem = ResponsibilityComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
								if (mySelfItem != null)
									ResponsibilityComboBox.SelectedItem = mySelfItem;
							}
							else if (!string.IsNullOrEmpty(tensionOwner) && tensionOwner != "%")
							{
								// An explicit owner is matched only with the "000" prefix. For
								// example, "00042" selects the item whose Value is 42. A "%" owner
								// leaves the selection unchanged.
								var SelectedTensionOwner = ResponsibilityComboBox.Items.FirstOrDefault(o => tensionOwner == "000" + o.Value);
								if (SelectedTensionOwner != null)
									ResponsibilityComboBox.SelectedItem = SelectedTensionOwner;
							}
						}

						{
							StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");

							if (!string.IsNullOrEmpty(finalStatus) && finalStatus != "")
							{
								// Contains lets a list of statuses match. For example, finalStatus
								// "2,3" contains "2", so the first item in list order whose Value
								// is 2 or 3 is selected.
								var SelectedStatus = StatusComboBox.Items.FirstOrDefault(o => finalStatus.Contains(o.Value.ToString()));
								if (SelectedStatus != null)
									StatusComboBox.SelectedItem = SelectedStatus;
							}
						}

						// The Value of each option is what FiterSubmitClick sends as DateType.
						DateRadioGroup.Items = new List<DropDownTable>();
						DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
						DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });

						DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

						FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
						FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);

						ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
						ToDateDatePicker.Date = DateTime.Today.Date;

						FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
						// A passed fromDate replaces only the text. The Date keeps the default set
						// above.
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
							FilterItemSource.Add(ResponsibilityComboBox);
							FilterItemSource.Add(StatusComboBox);
							FilterItemSource.Add(DateRadioGroup);
							FilterItemSource.Add(FromDateDatePicker);
							FilterItemSource.Add(ToDateDatePicker);
							FilterItemSource.Add(SearchTextBox);
						});

						// On iOS, each spinner still without a selection gets its first item, if
						// it has one.
						if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
						{
							foreach (ListViewItem item in FilterItemSource)
							{
								if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null)
								{
									if (item.Items != null && item.Items.Count > 0)
									{
										item.SelectedItem = item.Items[0];
									}
								}
							}
						}

						// Loads through the reports endpoint with the status-based parameters
						// built before the task started.
						await GetAllProposalData("GetAllProposalForReports", PostParameters);
						UserDialog.HideDialog();
						RaisePropertyChanged(() => FilterItemSource);
					}
				});
			}
			else
			{
				// Default request: every tension, circle, group and status of the logged-in user,
				// with created dates in the last 60 days.
				PostParameters = new Dictionary<string, string>();
				PostParameters.Add("TensionName", "%");
				PostParameters.Add("CircleName", "%");
				PostParameters.Add("CircleGroupId", "%");
				PostParameters.Add("TensionOwner", Constants.LoginResponseObj.Table[0].GLOBALID);
				PostParameters.Add("ProposalStatus", "%");
				PostParameters.Add("DateType", "0");
				PostParameters.Add("FromDate", DateTime.Now.Date.AddDays(-60).ToString(Constants.DATE_FORMAT));
				PostParameters.Add("ToDate", DateTime.Now.Date.ToString(Constants.DATE_FORMAT));

				// A null search box sends "%". An empty string is sent as it is.
				PostParameters.Add("Search", SearchTextBox.Text ?? "%");
				// These pages pass their own circle, dates, group and owner, which replace the
				// defaults one for one.
				if (fromPage == Constants.PROPOSAL_SEC_CIR || fromPage == Constants.PROPOSAL_OWNER_WISE)
				{
					PostParameters["TensionName"] = "%";
					PostParameters["CircleName"] = circleId;
					PostParameters["FromDate"] = fromDate;
					PostParameters["ToDate"] = toDate;
					PostParameters["CircleGroupId"] = circleGid;
					PostParameters["TensionOwner"] = tensionOwner;
				}
				_ = Task.Run(async () =>
				{
					if (Constants.LoginResponseObj != null && Constants.LoginResponseObj.Table != null && Constants.LoginResponseObj.Table.Count > 0)
					{
						UserDialog.ShowDialog(null);
						var roleid = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, "0", "0", "0");

						{
							GroupComboBox.Items = await HttpBase.GetGroups(roleid, "%");

							if (!string.IsNullOrEmpty(circleGid) && circleGid != "%")
							{
								var SelectedGroup = GroupComboBox.Items.FirstOrDefault(o => circleGid.Equals(o.Value.ToString()));
								if (SelectedGroup != null)
									GroupComboBox.SelectedItem = SelectedGroup;
							}
						}
						{
							CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", "%");

							if (!string.IsNullOrEmpty(circleId) && circleId != "%")
							{
								var SelectedCircle = CircleComboBox.Items.FirstOrDefault(o => circleId.Equals(o.Value.ToString()));
								if (SelectedCircle != null)
									CircleComboBox.SelectedItem = SelectedCircle;
							}
						}

						{
							ResponsibilityComboBox.Items = await HttpBase.GetOwners("100", "%", "%", "%");

							if (string.IsNullOrEmpty(tensionOwner))
							{
								var mySelfItem = ResponsibilityComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
								if (mySelfItem != null)
									ResponsibilityComboBox.SelectedItem = mySelfItem;
							}
							else if (!string.IsNullOrEmpty(tensionOwner) && tensionOwner != "%")
							{
								var SelectedTensionOwner = ResponsibilityComboBox.Items.FirstOrDefault(o => tensionOwner == "000" + o.Value);
								if (SelectedTensionOwner != null)
									ResponsibilityComboBox.SelectedItem = SelectedTensionOwner;
							}
						}

						{
							StatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");

							if (!string.IsNullOrEmpty(finalStatus) && finalStatus != "")
							{
								var SelectedStatus = StatusComboBox.Items.FirstOrDefault(o => finalStatus.Contains(o.Value.ToString()));
								if (SelectedStatus != null)
									StatusComboBox.SelectedItem = SelectedStatus;
							}
						}

						DateRadioGroup.Items = new List<DropDownTable>();
						DateRadioGroup.Items.Add(new DropDownTable { Text = "Created Date", Value = 0 });
						DateRadioGroup.Items.Add(new DropDownTable { Text = "Due Date", Value = 1 });

						DateRadioGroup.SelectedItem = DateRadioGroup.Items[0];

						FromDateDatePicker.Text = DateTime.Today.Date.AddDays(-60).ToString(Constants.DATE_FORMAT);
						FromDateDatePicker.Date = DateTime.Today.Date.AddDays(-60);

						ToDateDatePicker.Text = DateTime.Today.Date.ToString(Constants.DATE_FORMAT);
						ToDateDatePicker.Date = DateTime.Today.Date;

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
							FilterItemSource.Add(ResponsibilityComboBox);
							FilterItemSource.Add(StatusComboBox);
							FilterItemSource.Add(DateRadioGroup);
							FilterItemSource.Add(FromDateDatePicker);
							FilterItemSource.Add(ToDateDatePicker);
							FilterItemSource.Add(SearchTextBox);
						});

						if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
						{
							foreach (ListViewItem item in FilterItemSource)
							{
								if (item.EditableCellType == CellTypes.LabelSpinner && item.SelectedItem == null)
								{
									if (item.Items != null && item.Items.Count > 0)
									{
										item.SelectedItem = item.Items[0];
									}
								}
							}
						}
						// Loads the default or page-specific master-data request. The list is not
						// cleared first, so a failed response keeps the previous list.
						await GetAllProposalData("GetAllProposalMasterData", PostParameters);
						UserDialog.HideDialog();
						RaisePropertyChanged(() => FilterItemSource);
					}
				});
			}
		}
		/// <summary>
		/// Posts to the named endpoint and replaces ListItemSource with the rows in the Table. An
		/// empty response or one equal to ERROR_STRING changes nothing and shows no alert. A body
		/// that does not deserialize, deserializes to null or has no Table shows the ERROR_STRING
		/// alert instead.
		/// </summary>
		async Task GetAllProposalData(string str, Dictionary<string, string> postParameters)
		{
			var response = await HttpBase.GetHttpResponse(str, postParameters);
			if (!string.IsNullOrEmpty(response) && response != Constants.ERROR_STRING)
			{
				try
				{
					ProposalListResponse result = JsonConvert.DeserializeObject<ProposalListResponse>(response);
					if (result != null)
					{
						// The ObservableCollection constructor throws on a null Table, and the
						// catch below turns that into an alert.
						ListItemSource = new ObservableCollection<ProposalTable>(result.Table);
					}
					else
						UserDialog.ShowAlert(Constants.ERROR_STRING);
				}
				catch (Exception e)
				{
					UserDialog.ShowAlert(Constants.ERROR_STRING);
				}
			}
		}

		/// <summary>
		/// Maps the "no choice" inputs, empty text and "-1", to the "%" wildcard and passes any
		/// other text through unchanged.
		/// </summary>
		string GetValue(string text)
		{
			if (string.IsNullOrEmpty(text))
				return "%";
			if (text == "-1")
				return "%";
			return text;
		}
		/// <summary>
		/// Same wildcard rule, but real owner values get a "000" prefix. For example, "42" gives
		/// "00042". Init and the selection handlers compare owner values in this prefixed form.
		/// </summary>
		string GetOwnerValue(string text)
		{
			if (string.IsNullOrEmpty(text))
				return "%";
			if (text == "-1")
				return "%";
			return "000" + text;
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
		/// After a circle selection, refetches owners for that circle within the selected group. It
		/// preselects the logged-in user when listed, otherwise the first owner.
		/// </summary>
		async Task ListSelectionChanged(ListViewItem item)
		{
			if (!firstTimeLoadCircle)
			{
				UserDialog.ShowDialog(null);
				string groupId = "%";
				if (GroupComboBox.SelectedItem != null)
					groupId = GroupComboBox.SelectedItem.Value != -1 ? GroupComboBox.SelectedItem.Value.ToString() : "%";
				ResponsibilityComboBox.Items = await HttpBase.GetOwners("100", "%", (item.Text == "-1" ? "%" : item.Text), groupId);
				if (ResponsibilityComboBox.Items != null && ResponsibilityComboBox.Items.Count > 0)
				{
					// The user's GLOBALID equals an owner's value with "000" prepended. For
					// example, Value 42 matches GLOBALID "00042".
					var SelectedTensionOwner = ResponsibilityComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
					if (SelectedTensionOwner != null)
						ResponsibilityComboBox.SelectedItem = SelectedTensionOwner;
					else
						ResponsibilityComboBox.SelectedItem = ResponsibilityComboBox.Items[0];
				}
				UserDialog.HideDialog();
			}
			else
			{
				firstTimeLoadCircle = false;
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
		/// After a group selection, refetches circles and owners for that group. It selects the
		/// first circle, then the logged-in user as owner when listed, otherwise the first owner.
		/// </summary>
		async Task GroupListSelectionChanged(ListViewItem item)
		{
			if (!firstTimeLoad)
			{
				UserDialog.ShowDialog(null);

				// A group text of "-1" asks for circles in every group. Setting the circle
				// selection here may in turn run the circle handler.
				CircleComboBox.Items = await HttpBase.GetCircles("100", "%", "%", (item.Text == "-1" ? "%" : item.Text));
				if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
				{
					CircleComboBox.SelectedItem = CircleComboBox.Items[0];
				}

				ResponsibilityComboBox.Items = await HttpBase.GetOwners("100", "%", "%", (item.Text == "-1" ? "%" : item.Text));
				if (ResponsibilityComboBox.Items != null && ResponsibilityComboBox.Items.Count > 0)
				{
					var SelectedTensionOwner = ResponsibilityComboBox.Items.FirstOrDefault(o => Constants.LoginResponseObj.Table[0].GLOBALID == "000" + o.Value);
					if (SelectedTensionOwner != null)
						ResponsibilityComboBox.SelectedItem = SelectedTensionOwner;
					else
						ResponsibilityComboBox.SelectedItem = ResponsibilityComboBox.Items[0];
				}
				UserDialog.HideDialog();
			}
			else
			{
				firstTimeLoad = false;
			}
		}
		#endregion
	}
}
