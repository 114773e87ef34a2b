/*
 * Shows one tension as a list of editable rows plus its proposals, loads it from the server and
 * sends edits back. Init runs once with the tension and circle ids. On a background task it
 * fetches the user's role, fills each dropdown's options for that role, loads the tension, selects
 * the matching options, and then on the main thread adds the rows and decides which of them can be
 * edited. UpdateClick validates the row values and posts them. CreatePropClick and
 * ExecuteSelectItemCommand open proposal pages after subscribing to UpdateMessenger, and a message
 * back from those pages triggers ReloadData, which refills the same rows and works out editability
 * again. Circle and group selections reload the owner and circle option lists through the row
 * commands attached at the end of loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;

namespace Briletia
{
    public class TensionDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Unlike the other bound properties, SelectedTabIndex raises no change notification, so
        /// assigning it from code does not reach a bound view.
        /// </summary>
        int _SelectedTabIndex;

        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set { _SelectedTabIndex = value; }
        }

        /// <summary>
        /// roleID is fetched in Init and gates both which option lists are loaded and which rows
        /// may be edited. tensionID and circleID keep the Init arguments and are passed on when a
        /// new proposal is opened.
        /// </summary>
        string roleID, tensionID, circleID;

        ObservableCollection<ListViewItem> _TensionDetailsItemSource;

        /// <summary>
        /// Rows of the tension form, added once by Init on the main thread. Replacing the
        /// collection raises notification through this setter; rows added to the existing
        /// collection rely on ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<ListViewItem> TensionDetailsItemSource
        {
            get { return _TensionDetailsItemSource; }
            set
            {
                _TensionDetailsItemSource = value;
                RaisePropertyChanged(() => TensionDetailsItemSource);
            }
        }

        /// <summary>
        /// Holds the tension's proposals from Table1. Init and ReloadData replace the whole
        /// collection through this setter, and only when the response has at least one proposal.
        /// </summary>
        ObservableCollection<ProposalTable> _TensionDetailsSPItemSource;

        public ObservableCollection<ProposalTable> TensionDetailsSPItemSource
        {
            get { return _TensionDetailsSPItemSource; }
            set
            {
                _TensionDetailsSPItemSource = value;
                RaisePropertyChanged(() => TensionDetailsSPItemSource);
            }
        }

        /// <summary>
        /// These row objects are created once in the constructor and reused. Init adds them to
        /// TensionDetailsItemSource, and ReloadData only updates their text, selections and
        /// IsEditable flags.
        /// </summary>
        ListViewItem TenIdTextbox, TensionNameTextBox, GroupComboBox, CircleComboBox, TensionOwnerComboBox, CustomerComboBox, ProductComboBox, QuantityTextBox, UOMComboBox, ValueinLacTextBox, DraftProposalTextBox,
            TensionDuedateDatePicker, ActualClosureDateDatePicker, StatusTextBox;

        /// <summary>
        /// This is the request body for getTensionDetailsByTenId and holds only TensionId. Init
        /// builds it and ReloadData sends it again, so ReloadData depends on Init having run with a
        /// non-null tension id.
        /// </summary>
        Dictionary<string, string> PostParameters = new Dictionary<string, string>();

        bool _UpdateBtnVisibility;

        /// <summary>
        /// Each set also writes UpdateBtnVisibilityIOS as the negation, so assigning this property
        /// keeps the pair opposite. For example, false here makes the iOS flag true.
        /// </summary>
        public bool UpdateBtnVisibility
        {
            get { return _UpdateBtnVisibility; }
            set
            {
                _UpdateBtnVisibility = value;
                UpdateBtnVisibilityIOS = !_UpdateBtnVisibility;
                RaisePropertyChanged(() => UpdateBtnVisibility);
            }
        }

        bool _CreateBtnVisibility;

        /// <summary>
        /// Paired with CreateBtnVisibilityIOS in the same way that UpdateBtnVisibility is paired
        /// with its iOS flag.
        /// </summary>
        public bool CreateBtnVisibility
        {
            get { return _CreateBtnVisibility; }
            set
            {
                _CreateBtnVisibility = value;
                CreateBtnVisibilityIOS = !_CreateBtnVisibility;
                RaisePropertyChanged(() => CreateBtnVisibility);
            }
        }

        bool _CreateBtnVisibilityIOS;

        public bool CreateBtnVisibilityIOS
        {
            get { return _CreateBtnVisibilityIOS; }
            set
            {
                _CreateBtnVisibilityIOS = value;
                RaisePropertyChanged(() => CreateBtnVisibilityIOS);
            }
        }

        bool _UpdateBtnVisibilityIOS;

        public bool UpdateBtnVisibilityIOS
        {
            get { return _UpdateBtnVisibilityIOS; }
            set
            {
                _UpdateBtnVisibilityIOS = value;
                RaisePropertyChanged(() => UpdateBtnVisibilityIOS);
            }
        }

        /// <summary>
        /// Set true when the latest load returned no proposals and false when it returned some.
        /// </summary>
        bool _NoPropVisibility;

        public bool NoPropVisibility
        {
            get { return _NoPropVisibility; }
            set
            {
                _NoPropVisibility = value;
                RaisePropertyChanged(() => NoPropVisibility);
            }
        }


        bool _CreatePropLayoutVisibility;

        public bool CreatePropLayoutVisibility
        {
            get { return _CreatePropLayoutVisibility; }
            set
            {
                _CreatePropLayoutVisibility = value;
                RaisePropertyChanged(() => CreatePropLayoutVisibility);
            }
        }

        /// <summary>
        /// _token is the UpdateMessenger subscription and is null while there is none.
        /// CreatePropClick and ExecuteSelectItemCommand subscribe only when it is null.
        /// OnUpdateMessage unsubscribes and clears it after a proposal page reports back. Holding
        /// the token in this field keeps the MvvmCross messenger subscription alive.
        /// </summary>
        MvxSubscriptionToken _token;

        /// <summary>
        /// Builds every row with its title, a cell type for display and a cell type for editing.
        /// Nothing is added to TensionDetailsItemSource here; Init does that once data has loaded.
        /// Both buttons start hidden, and editability is left to Init.
        /// </summary>
        public TensionDetailsViewModel()
        {
            ViewTitle = Constants.TENSION_DETAILS;

            UpdateBtnVisibility = false;

            CreatePropLayoutVisibility = false;

            CreateBtnVisibility = false;

            TensionDetailsItemSource = new ObservableCollection<ListViewItem>();

            TensionDetailsSPItemSource = new ObservableCollection<ProposalTable>();

            TenIdTextbox = new ListViewItem()
            {
                Index = 0,
                Title = "Tension ID",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEdit
            };

            // TextMaxLength caps the tension name at 250 characters and the draft proposal at
            // 1000. Multi-line rows switch from a multi-line label to a multi-line text edit when
            // editable.
            TensionNameTextBox = new ListViewItem()
            {
                Index = 1,
                Title = "Tension Name",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                TextMaxLength = 250
            };

            CircleComboBox = new ListViewItem()
            {
                Index = 2,
                Title = "Circle",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            GroupComboBox = new ListViewItem()
            {
                Index = 2,
                Title = "Group",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            TensionOwnerComboBox = new ListViewItem()
            {
                Index = 3,
                Title = "Tension Owner",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelSpinner
            };

            CustomerComboBox = new ListViewItem()
            {
                Index = 4,
                Title = "Customer",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            ProductComboBox = new ListViewItem()
            {
                Index = 5,
                Title = "Product",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            QuantityTextBox = new ListViewItem()
            {
                Index = 6,
                Title = "Quantity",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal
            };

            UOMComboBox = new ListViewItem()
            {
                Index = 7,
                Title = "UOM",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            ValueinLacTextBox = new ListViewItem()
            {
                Index = 8,
                Title = "Value in Lac",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal
            };

            DraftProposalTextBox = new ListViewItem()
            {
                Index = 9,
                Title = "Draft Proposal (max 1000)",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                TextMaxLength = 1000

            };

            // The allowed due dates run from two years before to two years after the moment this
            // view model was built, not the tension's stored date.
            TensionDuedateDatePicker = new ListViewItem()
            {
                Index = 10,
                Title = "Due Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2)
            };

            // Both cell types are LabelLabel, so the closure date row uses a label cell whether or
            // not it is marked editable.
            ActualClosureDateDatePicker = new ListViewItem()
            {
                Index = 11,
                Title = "Closure Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelLabel,

            };

            StatusTextBox = new ListViewItem()
            {
                Index = 12,
                Title = "Status",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            // Starts the owner list empty, so the owner lookups in Init and ReloadData have a list
            // to search even when none of Init's role branches loads owners.
            TensionOwnerComboBox.Items = new List<DropDownTable>();
        }

        public IMvxCommand UpdateCommand
        {
            get
            {
                // A new command is built on each read. When HttpBase.IsConnected reports no
                // connection, the tap does nothing and shows no message.
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await UpdateClick();
                    }
                });
            }
        }

        /// <summary>
        /// Checks, in this order, for a non-empty name, a chosen circle, a chosen owner, and
        /// decimal quantity and value. The first failed check shows its alert and nothing is sent.
        /// A selected Value of -1 counts as nothing chosen. The busy dialog is shown only after all
        /// checks pass, and it is hidden after every server outcome.
        /// </summary>
        private async Task UpdateClick()
        {
            if (!String.IsNullOrEmpty(TensionNameTextBox.Text))
            {
                if (CircleComboBox.SelectedItem.Value != -1)
                {
                    if (TensionOwnerComboBox.SelectedItem.Value != -1)
                    {
                        if (ValidationUtility.IsDecimal(QuantityTextBox.Text))
                        {
                            if (ValidationUtility.IsDecimal(ValueinLacTextBox.Text))
                            {
                                // Most values go through GetValue, so empty text or -1 is sent as
                                // "0". TensionOwner and CreatedBy both go through GetOwnerValue
                                // and carry the same "000"-prefixed owner. A null draft proposal
                                // is sent as an empty string instead of "0".
                                var data = new Dictionary<string, string>();

                                data.Add("TensionId", GetValue(TenIdTextbox.Text));
                                data.Add("TensionName", GetValue(TensionNameTextBox.Text));
                                data.Add("CircleId", GetValue(CircleComboBox.Text));
                                data.Add("TensionOwner", GetOwnerValue(TensionOwnerComboBox.Text));
                                data.Add("Quantity", GetValue(QuantityTextBox.Text));
                                data.Add("UOM", GetValue(UOMComboBox.Text));
                                data.Add("Value", GetValue(ValueinLacTextBox.Text));
                                data.Add("Customer", GetValue(CustomerComboBox.Text));
                                data.Add("Product", GetValue(ProductComboBox.Text));
                                data.Add("TensionDraftProposal", DraftProposalTextBox.Text == null ? "" : DraftProposalTextBox.Text);
                                data.Add("FinalStatus", GetValue(StatusTextBox.Text));
                                data.Add("CreatedBy", GetOwnerValue(TensionOwnerComboBox.Text));
                                data.Add("TensionDueDate", GetValue(TensionDuedateDatePicker.Text));

                                UserDialog.ShowDialog(null);

                                var result = await HttpBase.GetHttpResponse("UpdateTensionStatus", data);

                                // The update counts as failed when the response is empty, equals
                                // Constants.ERROR_STRING, fails to parse as NewTenReponse, or
                                // parses to null. Each of these cases shows FAILED_TENSION_UPDATE.
                                if (!String.IsNullOrEmpty(result) && result != Constants.ERROR_STRING)
                                {
                                    try
                                    {
                                        var updatepropresult = JsonConvert.DeserializeObject<NewTenReponse>(result);

                                        if (updatepropresult != null)
                                        {
                                            ShowViewModel<TensionDetailsViewModel>(new
                                            {
                                                tensionId = "pop"
                                            });
                                            UserDialog.ShowAlert("Tension Updated Successfully");
                                            // Published with FromPage set to TENSION_DETAILS.
                                            // OnUpdateMessage in this class reacts only to
                                            // ADD_PROPOSAL and SMART_PROPOSAL, so this message
                                            // does not make this instance reload itself.
                                            UpdateMessenger obj = new UpdateMessenger(this, Constants.TENSION_DETAILS);

                                            Mvx.Resolve<IMvxMessenger>().Publish(obj);
                                        }
                                        else
                                        {
                                            UserDialog.ShowAlert(Constants.FAILED_TENSION_UPDATE);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        UserDialog.ShowAlert(Constants.FAILED_TENSION_UPDATE);
                                    }
                                }
                                else
                                {
                                    UserDialog.ShowAlert(Constants.FAILED_TENSION_UPDATE);
                                }

                                UserDialog.HideDialog();
                            }
                            else
                            {
                                UserDialog.ShowAlert(Constants.VALUE_ERROR);
                            }
                        }
                        else
                        {
                            UserDialog.ShowAlert(Constants.QUANTITY_ERROR);
                        }
                    }
                    else
                    {
                        UserDialog.ShowAlert("please select Tension Owner");
                    }
                }
                else
                {
                    UserDialog.ShowAlert("please select Circle");
                }
            }
            else
            {
                UserDialog.ShowAlert("please enter valid Tension Name");
            }
        }

        /// <summary>
        /// Returns the selected group's Value as text, or "%" when no group is selected or the
        /// selection has Value -1; "%" is the same placeholder Init passes in its other filter
        /// slots. For example, a group with Value 7 gives "7".
        /// </summary>
        private string GetGroupValue()
        {
            var result = "%";

            if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem.Value != -1)
            {
                result = GroupComboBox.SelectedItem.Value.ToString();
            }

            return result;
        }

        /// <summary>
        /// Refreshes the rows already added by Init, after a proposal page reports back. Unlike
        /// Init, it reloads no option lists and adds no rows. It hides both buttons first, so they
        /// reappear only if the rules below allow it. It treats a tension as closed by the status
        /// text Dropped or Done, not by the option Value.
        /// </summary>
        private async Task ReloadData()
        {
            UpdateBtnVisibility = false;

            CreateBtnVisibility = false;

            var result = await HttpBase.GetHttpResponse("getTensionDetailsByTenId", PostParameters);

            if (!String.IsNullOrEmpty(result) && result != Constants.ERROR_STRING)
            {
                try
                {
                    // The circle row's command is detached while its selection is restored. It is
                    // attached again, together with the group row's command, in the main-thread
                    // block at the end.
                    CircleComboBox.ListSelectionCommand = null;

                    var tensiondetailsresult = JsonConvert.DeserializeObject<TensionDetailsResponse>(result);

                    if (tensiondetailsresult != null)
                    {
                        // Only the first entry of Table is read as the tension; Table1 holds its
                        // proposals.
                        var currentTension = tensiondetailsresult.Table[0];

                        // The owner is matched when the stored owner text is the item's Value
                        // with the "000" prefix. If nothing matches, the list is replaced by one
                        // selected entry carrying the stored owner, so it still shows and an
                        // update keeps it.
                        var tensionowner = TensionOwnerComboBox.Items.FirstOrDefault(o => currentTension.TensionOwner == "000" + o.Value);

                        if (tensionowner == null)
                        {
                            TensionOwnerComboBox.Items.Clear();

                            TensionOwnerComboBox.Items.Add(new DropDownTable { Text = currentTension.TensionOwner, Value = int.Parse(currentTension.TensionOwner) });

                            TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];

                            TensionOwnerComboBox.SubTitle = currentTension.TensionOwner;
                        }
                        else
                        {
                            TensionOwnerComboBox.SelectedItem = tensionowner;
                        }


                        TenIdTextbox.Text = currentTension.TenId.ToString();

                        TensionNameTextBox.Text = currentTension.TensionName;

                        // FirstOrDefault leaves a row's selection null when the stored id is not
                        // among the loaded options, for example a circle that is outside the
                        // role's list.
                        GroupComboBox.SelectedItem = GroupComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Group);

                        CircleComboBox.SelectedItem = CircleComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Circle);

                        CustomerComboBox.SelectedItem = CustomerComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Customer);

                        ProductComboBox.SelectedItem = ProductComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Product);

                        QuantityTextBox.Text = currentTension.Quantity;

                        // UOM is matched by comparing each option's Value, as text, with the
                        // stored UOM. When nothing matches, the first option is selected, so the
                        // row is never left without a selection.
                        var selecteditem = UOMComboBox.Items.FirstOrDefault(o => o.Value.ToString() == currentTension.UOM);

                        if (selecteditem == null)
                        {
                            selecteditem = UOMComboBox.Items[0];
                        }

                        UOMComboBox.SelectedItem = selecteditem;

                        ValueinLacTextBox.Text = currentTension.Value;

                        DraftProposalTextBox.Text = currentTension.DraftProposal;

                        TensionDuedateDatePicker.Text = currentTension.TensionDuedate;

                        ActualClosureDateDatePicker.Text = currentTension.ActualClosureDate;

                        StatusTextBox.SelectedItem = StatusTextBox.Items.FirstOrDefault(o => o.Text == currentTension.Status);


                        //Check for Proposal related details

                        if (tensiondetailsresult.Table1 != null && tensiondetailsresult.Table1.Count > 0)
                        {
                            NoPropVisibility = false;

                            TensionDetailsSPItemSource = new ObservableCollection<ProposalTable>(tensiondetailsresult.Table1);
                        }
                        else
                        {
                            NoPropVisibility = true;
                        }

                        // For a status other than Dropped or Done, the Status row stays editable
                        // unless some proposal is Not Due or Due. Only roles 100, 101 and 104 get
                        // editable rows or buttons, and the Tension ID row is never touched. For
                        // example, role 101 with an open status and one proposal that is Due:
                        // Status is locked, the other rows are locked because a proposal exists,
                        // Update stays hidden and Create is shown.
                        InvokeOnMainThread(() =>
                        {
                            bool CallBackEditEnableFlag = true;//for enable/disable while no proposal added to tension

                            bool enableFlag = false;

                            if (currentTension.Status == "Dropped" || currentTension.Status == "Done")
                            {
                                enableFlag = false;
                            }
                            else
                            {
                                enableFlag = true;

                                foreach (var item in TensionDetailsSPItemSource)
                                {
                                    if (item.ProposalStatus == "Not Due" || item.ProposalStatus == "Due")
                                    {
                                        CallBackEditEnableFlag = false;
                                        break;
                                    }
                                }
                            }

                            if (enableFlag)
                            {
                                foreach (var item in TensionDetailsItemSource)
                                {
                                    if (item.Title != "Tension ID")
                                    {
                                        if (roleID == "100" || roleID == "101" || roleID == "104")
                                        {
                                            if (item.Title.Equals("Status"))
                                            {
                                                item.IsEditable = CallBackEditEnableFlag;

                                                if (CallBackEditEnableFlag)
                                                {
                                                    UpdateBtnVisibility = true;
                                                }
                                            }
                                            else
                                            {
                                                // As on the first load, the other fields stay
                                                // editable only while the tension has no proposals.
                                                item.IsEditable = TensionDetailsSPItemSource.Count == 0;
                                                // Each non-Status row overwrites
                                                // UpdateBtnVisibility, so the last rows in order
                                                // settle the result. The Status row comes last in
                                                // Init's order and sets the flag true when Status is
                                                // editable; otherwise the value left by the
                                                // closure-date row stands.
                                                UpdateBtnVisibility = item.IsEditable;
                                            }

                                            CreateBtnVisibility = true;
                                        }
                                    }
                                }
                            }

                            CircleComboBox.ListSelectionCommand = ListSelectionCommand;

                            GroupComboBox.ListSelectionCommand = GrpListSelectionCommand;

                        });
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
            else
            {
                UserDialog.ShowAlert(Constants.ERROR_STRING);
            }
        }

        /// <summary>
        /// Like UpdateCommand, this builds a new command on each read and does nothing while
        /// offline.
        /// </summary>
        public IMvxCommand CreatePropCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await CreatePropClick();
                    }
                });
            }
        }

        /// <summary>
        /// Handles messages only from the add-proposal and smart-proposal pages; any other message
        /// is ignored and leaves the subscription in place. Exceptions from ReloadData are
        /// swallowed, so the unsubscribe and HideDialog still run. After one handled message the
        /// token is dropped, so a later proposal page is listened to only if it is opened through
        /// CreatePropClick or ExecuteSelectItemCommand.
        /// </summary>
        private async Task OnUpdateMessage(UpdateMessenger obj)
        {
            if (obj.FromPage == Constants.ADD_PROPOSAL || obj.FromPage == Constants.SMART_PROPOSAL)
            {
                UserDialog.ShowDialog(null);

                try
                {
                    if (HttpBase.IsConnected())
                    {
                        await ReloadData();
                    }
                }
                catch (Exception) { }

                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);

                _token = null;

                UserDialog.HideDialog();
            }
        }

        private async Task CreatePropClick()
        {
            // Subscribes only when no subscription is held, so opening proposal pages repeatedly
            // does not stack handlers.
            if (_token == null)
            {
                _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (message) =>
                {
                    await OnUpdateMessage(message);
                });
            }

            // The circle name passed on is whatever the circle row's subtitle currently shows.
            ShowViewModel<NewProposalViewModel>(new
            {
                tenid = tensionID,
                circleid = circleID,
                date = TensionDuedateDatePicker.Text,
                circlename = CircleComboBox.SubTitle
            });
        }

        public IMvxCommand NewPropCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await NewPropClick();
                });
            }
        }

        private async Task NewPropClick()
        {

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

        private async Task CloseClick()
        {

        }


        MvxCommand<ProposalTable> m_SelectItemCommand;


        /// <summary>
        /// The command is created on first read and cached in m_SelectItemCommand, unlike the other
        /// commands here. A tap while offline is ignored.
        /// </summary>
        public ICommand SelectItemCommand
        {
            get
            {
                return m_SelectItemCommand ?? (m_SelectItemCommand = new MvxCommand<ProposalTable>(obj =>
                {
                    if (HttpBase.IsConnected())
                    {
                        ExecuteSelectItemCommand(obj);
                    }
                }));
            }
        }

        /// <summary>
        /// Opens the tapped proposal using the tension, circle and proposal ids from the proposal
        /// row, not this view model's Init arguments.
        /// </summary>
        private void ExecuteSelectItemCommand(ProposalTable obj)
        {
            if (_token == null)
            {
                _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (message) =>
                {
                    await OnUpdateMessage(message);
                });
            }

            ShowViewModel<ProposalDetailsViewModel>(new
            {
                tensionid = obj.TenId,
                circleid = obj.Circle,
                proposalid = obj.ProposalId
            });
        }

        /// <summary>
        /// MvvmCross passes the navigation parameters to Init by name. A null tensionid leaves the
        /// view model empty and makes no request. The rest runs inside Task.Run, so Init returns
        /// before any data has loaded, and changes to the row collection go through
        /// InvokeOnMainThread.
        /// </summary>
        public void Init(string tensionid, string circleid)
        {
            if (tensionid != null)
            {
                tensionID = tensionid;

                circleID = circleid;

                PostParameters = new Dictionary<string, string>();

                PostParameters.Add("TensionId", tensionID);

                Task.Run(async () =>
                {
                    UserDialog.ShowDialog(null);

                    // The role is fetched for the logged-in user's GLOBALID together with this
                    // circle and tension.
                    roleID = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, circleID, tensionID, "");

                    // Role 100 loads all groups and circles. Roles 101 and 104 filter groups and
                    // circles by the user's GLOBALID. Roles 102, 105 and 106 load circles for this
                    // tension's circle only. Each branch loads owners for the tension's circle.
                    // Any other role loads none of these three lists.
                    if (roleID == "100")
                    {
                        GroupComboBox.Items = await HttpBase.GetGroups(roleID, "%", false);

                        CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", "%");

                        TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleid, "%");
                    }

                    if (roleID == "101" || roleID == "104")
                    {
                        GroupComboBox.Items = await HttpBase.GetGroups(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, false);

                        CircleComboBox.Items = await HttpBase.GetCircles(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", "%");

                        TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleid, "%");
                    }

                    if (roleID == "102" || roleID == "105" || roleID == "106")
                    {
                        GroupComboBox.Items = await HttpBase.GetGroups(roleID, "%", false);

                        CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", circleid, "%");

                        TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleid, "%");
                    }

                    // Customers, products, UOM and status options are loaded for every role.
                    CustomerComboBox.Items = await HttpBase.GetCustomers(false);

                    ProductComboBox.Items = await HttpBase.GetProducts(false);

                    UOMComboBox.Items = await HttpBase.GetLibrary("UOM", false);

                    StatusTextBox.Items = await HttpBase.GetLibrary("TensionStatus", false);

                    // The tension is fetched only after all the option lists, so its stored values
                    // can be matched to loaded options below.
                    var result = await HttpBase.GetHttpResponse("getTensionDetailsByTenId", PostParameters);

                    if (!String.IsNullOrEmpty(result) && result != Constants.ERROR_STRING)
                    {
                        try
                        {
                            var tensiondetailsresult = JsonConvert.DeserializeObject<TensionDetailsResponse>(result);

                            if (tensiondetailsresult != null)
                            {
                                var currentTension = tensiondetailsresult.Table[0];

                                TenIdTextbox.Text = currentTension.TenId.ToString();

                                TensionNameTextBox.Text = currentTension.TensionName;

                                CircleComboBox.SelectedItem = CircleComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Circle);

                                GroupComboBox.SelectedItem = GroupComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Group);

                                // Uses the same owner matching and fallback as ReloadData. For
                                // example, a stored owner "0001234" matches an option with Value
                                // 1234. If no option matches, the list becomes a single option
                                // with Text "0001234" and Value 1234.
                                var tensionowner = TensionOwnerComboBox.Items.FirstOrDefault(o => currentTension.TensionOwner == "000" + o.Value);

                                if (tensionowner == null)
                                {
                                    TensionOwnerComboBox.Items.Clear();

                                    TensionOwnerComboBox.Items.Add(new DropDownTable { Text = currentTension.TensionOwner, Value = int.Parse(currentTension.TensionOwner) });

                                    TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];

                                    TensionOwnerComboBox.SubTitle = currentTension.TensionOwner;
                                }
                                else
                                {
                                    TensionOwnerComboBox.SelectedItem = tensionowner;
                                }

                                CustomerComboBox.SelectedItem = CustomerComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Customer);

                                ProductComboBox.SelectedItem = ProductComboBox.Items.FirstOrDefault(o => o.Value == currentTension.Product);

                                QuantityTextBox.Text = currentTension.Quantity;

                                // The same UOM rule as in ReloadData: the match is by Value as
                                // text, and the first option is used when nothing matches.
                                var selecteditem = UOMComboBox.Items.FirstOrDefault(o => o.Value.ToString() == currentTension.UOM);

                                if (selecteditem == null)
                                {
                                    selecteditem = UOMComboBox.Items[0];
                                }

                                UOMComboBox.SelectedItem = selecteditem;

                                ValueinLacTextBox.Text = currentTension.Value;

                                DraftProposalTextBox.Text = currentTension.DraftProposal;

                                TensionDuedateDatePicker.Text = currentTension.TensionDuedate;

                                ActualClosureDateDatePicker.Text = currentTension.ActualClosureDate;

                                // Status is matched here by option text, while the editability
                                // check below reads the matched option's Value.
                                StatusTextBox.SelectedItem = StatusTextBox.Items.FirstOrDefault(o => o.Text == currentTension.Status);


                                //Check for Proposal related details

                                if (tensiondetailsresult.Table1 != null && tensiondetailsresult.Table1.Count > 0)
                                {
                                    NoPropVisibility = false;

                                    TensionDetailsSPItemSource = new ObservableCollection<ProposalTable>(tensiondetailsresult.Table1);
                                }
                                else
                                {
                                    NoPropVisibility = true;
                                }

                                // The rows are added only here, in this fixed order with Status
                                // last. ReloadData's editability loop runs over these same rows.
                                InvokeOnMainThread(() =>
                                {
                                    TensionDetailsItemSource.Add(TenIdTextbox);

                                    TensionDetailsItemSource.Add(TensionNameTextBox);

                                    TensionDetailsItemSource.Add(GroupComboBox);

                                    TensionDetailsItemSource.Add(CircleComboBox);

                                    TensionDetailsItemSource.Add(TensionOwnerComboBox);

                                    TensionDetailsItemSource.Add(CustomerComboBox);

                                    TensionDetailsItemSource.Add(ProductComboBox);

                                    TensionDetailsItemSource.Add(QuantityTextBox);

                                    TensionDetailsItemSource.Add(UOMComboBox);

                                    TensionDetailsItemSource.Add(ValueinLacTextBox);

                                    TensionDetailsItemSource.Add(DraftProposalTextBox);

                                    TensionDetailsItemSource.Add(TensionDuedateDatePicker);

                                    TensionDetailsItemSource.Add(ActualClosureDateDatePicker);

                                    TensionDetailsItemSource.Add(StatusTextBox);

                                    bool CallBackEditEnableFlag = true;//for enable/disable while no proposal added to tension

                                    bool ownerEditableFlag = false;

                                    // The status is judged by its list Value here, while
                                    // ReloadData judges it by text. A status missing from the list
                                    // leaves SelectedItem null and counts as open, as it does there.
                                    if (StatusTextBox.SelectedItem?.Value == 3 || StatusTextBox.SelectedItem?.Value == 4)
                                    {
                                        ownerEditableFlag = false;
                                        CallBackEditEnableFlag = false;
                                        CreateBtnVisibility = false;
                                    }
                                    else
                                    {
                                        CreateBtnVisibility = true;

                                        ownerEditableFlag = true;

                                        // When there are any proposals, every row except Status is
                                        // locked. Status stays editable only while no proposal is
                                        // Not Due or Due. For example, two proposals that are both
                                        // in other states give a count of 0, so Status is editable
                                        // and Update shows.
                                        if (TensionDetailsSPItemSource.Count > 0)
                                        {
                                            ownerEditableFlag = false;

                                            int count = TensionDetailsSPItemSource.Where(p => p.ProposalStatus == "Not Due" || p.ProposalStatus == "Due").Count();

                                            if (count > 0)
                                            {
                                                ownerEditableFlag = false;
                                                CallBackEditEnableFlag = false;
                                            }
                                            else
                                            {
                                                ownerEditableFlag = false;
                                                CallBackEditEnableFlag = true;
                                            }
                                        }
                                    }

                                    // Only roles 100, 101 and 104 get editable rows. For any other
                                    // role, Create is turned off for each row visited, which
                                    // overrides the true set above. The Tension ID row is skipped,
                                    // so its IsEditable is never set here.
                                    foreach (var item in TensionDetailsItemSource)
                                    {
                                        if (item.Title != "Tension ID")
                                        {
                                            if (roleID == "100" || roleID == "101" || roleID == "104")
                                            {
                                                if (item.Title.Equals("Status"))
                                                {
                                                    item.IsEditable = CallBackEditEnableFlag;

                                                    if (CallBackEditEnableFlag)
                                                    {
                                                        UpdateBtnVisibility = true;
                                                        CreateBtnVisibility = true;
                                                    }
                                                }
                                                else
                                                {
                                                    item.IsEditable = ownerEditableFlag;

                                                    UpdateBtnVisibility = ownerEditableFlag;
                                                }
                                            }
                                            else
                                            {
                                                CreateBtnVisibility = false;
                                            }
                                        }
                                    }

                                    CircleComboBox.ListSelectionCommand = ListSelectionCommand;

                                    GroupComboBox.ListSelectionCommand = GrpListSelectionCommand;

                                    RaisePropertyChanged(() => TensionDetailsItemSource);
                                });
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
                    else
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }

                    // Both button flags are raised once more at the end of the background task on
                    // every path, including the error paths, before the busy dialog is hidden.
                    RaisePropertyChanged(() => UpdateBtnVisibility);

                    RaisePropertyChanged(() => CreateBtnVisibility);

                    UserDialog.HideDialog();
                });
            }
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
        /// Reloads owners for the chosen circle and the current group. A circle row text of "-1"
        /// becomes "%", and the group filter comes from GetGroupValue. The first returned owner is
        /// then selected; a null or empty result leaves the owner selection unchanged.
        /// </summary>
        private async Task ListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog(null);

            TensionOwnerComboBox.Items = await HttpBase.GetOwners(roleID, "%", item.Text == "-1" ? "%" : item.Text, GetGroupValue(), false);

            if (TensionOwnerComboBox.Items != null && TensionOwnerComboBox.Items.Count > 0)
            {
                TensionOwnerComboBox.SelectedItem = TensionOwnerComboBox.Items[0];
            }

            UserDialog.HideDialog();
        }

        public IMvxCommand GrpListSelectionCommand
        {
            get
            {
                return new MvxCommand<ListViewItem>(async (obj) =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await GrpListSelectionChanged(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Reloads circles for the chosen group, again mapping "-1" to "%". Only roles 100, 101 and
        /// 104 reload the list. For other roles the existing circle list is kept, and its first
        /// entry is still selected when it has any.
        /// </summary>
        private async Task GrpListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog(null);

            if (roleID == "100")
            {
                CircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%",  item.Text == "-1" ? "%" : item.Text);
            }
            else if (roleID == "101" || roleID == "104")
            {
                CircleComboBox.Items = await HttpBase.GetCircles(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", item.Text == "-1" ? "%" : item.Text);
            }

            if (CircleComboBox.Items != null && CircleComboBox.Items.Count > 0)
            {
                CircleComboBox.SelectedItem = CircleComboBox.Items[0];
            }

            UserDialog.HideDialog();
        }

        /// <summary>
        /// Turns empty or placeholder input into "0" for the update request. Null, "" and "-1" all
        /// give "0"; anything else, for example "12.5", passes through unchanged.
        /// </summary>
        private string GetValue(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "0";
            }
            else
            {
                if (text == "-1")
                {
                    return "0";
                }
                else
                {
                    return text;
                }
            }
        }

        /// <summary>
        /// Applies the same mapping as GetValue, except that real values get the "000" prefix that
        /// stored owners carry. For example, "1234" becomes "0001234", the same form that Init and
        /// ReloadData match owner options against.
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "0";
            }
            else
            {
                if (text == "-1")
                {
                    return "0";
                }
                else
                {
                    return "000" + text;
                }
            }
        }
    }
}
