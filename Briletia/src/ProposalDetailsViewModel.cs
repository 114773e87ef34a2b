/*
 * Loads one proposal and its parent tension into a two-list details screen, lets the user edit the
 * proposal, and posts the changes. Init resolves the circle name to its numeric ID, asks HttpBase
 * for the user's role, and fills the dropdown lists. It then reads getProposalDetailsByProposalId
 * and copies the first tension row and the first proposal row into the ListViewItem cells, adding
 * them to the two bound collections on the main thread. The role and the proposal status decide
 * which proposal cells become editable and whether the update button shows, and the circle and
 * group cells then get commands that reload dependent lists. PropUpdateClick validates the
 * proposal cells and posts them to UpdateProposalDetails, while PropCommentsClick hands the IDs to
 * CommentsViewModel through static Constants fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System.Globalization;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
namespace Briletia
{
    /// <summary>
    /// Screen state lives in ListViewItem cells kept in fields, so loading, the selection handlers
    /// and the update all read and write the same cell objects; the two ObservableCollections only
    /// decide which cells appear and in what order.
    /// </summary>
    public class ProposalDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// IDs for the loaded record. tensionID and proposalID come from Init. circleID is looked
        /// up from the circle name during Init and keeps its current value, 0 on a new instance,
        /// when no circle matches. proposalstatusid is copied from the loaded proposal for the
        /// comments screen.
        /// </summary>
        int tensionID, circleID, proposalID, proposalstatusid;
        /// <summary>
        /// Role returned by HttpBase.GetRoleID during Init and also stored in Constants.RoleID. It
        /// is compared as a string to choose the lists to fetch, which cells are editable, and who
        /// may set status "4".
        /// </summary>
        string roleID;
        /// <summary>
        /// Tension cells, filled once in Init and shown through TensionDetailsItemSource; after
        /// that, nothing in this class writes to them.
        /// </summary>
        private ListViewItem TensionNumberTextbox, TensionNameTextBox, GroupComboBox, CircleComboBox, TensionOwnerComboBox, CustomerComboBox, ProductComboBox, QuantityTextBox, UOMComboBox, ValueinLacTextBox, DraftProposalTextBox, TensionDuedateDatePicker, ActualClosureDateDatePicker, StatusTextBox;
        /// <summary>
        /// Proposal cells shown through ProposalDetailsItemSource. PropUpdateClick reads their Text
        /// and SelectedItem to build the update request, and the circle and group cells drive the
        /// dependent lists.
        /// </summary>
        private ListViewItem ProposalNoTextbox, ProposalTextbox, QuantityTextbox_Prop, UOMComboBox_Prop, ValueTextbox, ProposalCircleComboBox, ProposalGroupComboBox, ProposalAssignToComboBox, ProposalDueDateDatePicker, RemarksTextbox, ProposalStatusComboBox, ProposalStatusDateDatePicker;
        private ObservableCollection<ListViewItem> _TensionDetailsItemSource, _ProposalDetailsItemSource;
        /// <summary>
        /// Backing fields for the bound visibility flags; the PropUpdateBtnVisibility setter keeps
        /// _PropUpdateBtnVisibilityIOS as the inverse of _PropUpdateBtnVisibility.
        /// </summary>
        private bool _UpdateBtnVisibility, _PropUpdateBtnVisibilityIOS, _PropUpdateBtnVisibility;

        public int SelectedTabIndex { get; set; }
        /// <summary>
        /// A new command is built on each read of this property; Init reads it once and attaches
        /// that instance to the proposal circle cell. The handler does nothing when
        /// HttpBase.IsConnected returns false.
        /// </summary>
        public IMvxCommand ListSelectionCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand<ListViewItem>(async obj =>
                {
                    if (HttpBase.IsConnected())
                        await ListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// Reloads the responsibility list for the circle picked in the proposal circle cell,
        /// filtered by the current proposal group. A null item or the "-1" entry empties the list
        /// instead of fetching, and the busy dialog brackets the work.
        /// </summary>
        private async Task ListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog();

            if (item != null && item.Text != "-1")
            {
                // item.Text is sent as the circle filter and GetGroupValue supplies the group, so
                // circle "7" with no group chosen asks for owners with circle "7" and group "%".
                ProposalAssignToComboBox.Items = await HttpBase.GetOwners(roleID, "%", item.Text == "-1" ? "%" : item.Text, GetGroupValue());
                // When owners come back, the first one is selected; a null or empty result leaves
                // SelectedItem as it was.
                if (ProposalAssignToComboBox.Items != null && ProposalAssignToComboBox.Items.Count > 0)
                    ProposalAssignToComboBox.SelectedItem = ProposalAssignToComboBox.Items[0];
            }
            else
            {
                // An empty list clears the choices without leaving Items null.
                ProposalAssignToComboBox.Items = new List<DropDownTable>();
            }

            UserDialog.HideDialog();
        }

        /// <summary>
        /// Turns the proposal group selection into filter text: no selection or the "-1" entry
        /// gives "%", otherwise the selected Value as a string, e.g. Value 12 gives "12".
        /// </summary>
        private string GetGroupValue()
        {
            string groupId = "%";
            if (ProposalGroupComboBox.SelectedItem != null)
            {
                if (ProposalGroupComboBox.SelectedItem.Value != -1)
                    groupId = ProposalGroupComboBox.SelectedItem.Value.ToString();
            }
            return groupId;
        }

        /// <summary>
        /// Same pattern as ListSelectionCommand; Init attaches this one to the proposal group cell
        /// after loading.
        /// </summary>
        public IMvxCommand GrpListSelectionCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand<ListViewItem>(async obj =>
                {
                    if (HttpBase.IsConnected())
                        await GrpListSelectionChanged(obj);
                });
            }
        }

        /// <summary>
        /// Reloads the proposal circle list for the picked group, then selects its first entry.
        /// Role "100" passes "%" as the second argument, and roles "101" and "103" pass the user's
        /// GLOBALID from the login response. Any other role fetches nothing, but the existing list
        /// still gets its first entry selected.
        /// </summary>
        private async Task GrpListSelectionChanged(ListViewItem item)
        {
            UserDialog.ShowDialog();

            if (roleID == "100")
            {
                // A group of "-1" is sent as "%", the same value Init uses when it loads the
                // unfiltered circle list.
                ProposalCircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", item.Text == "-1" ? "%" : item.Text);
            }
            else if (roleID == "101" || roleID == "103")
            {
                ProposalCircleComboBox.Items = await HttpBase.GetCircles(roleID, Constants.LoginResponseObj.Table[0].GLOBALID, "%", item.Text == "-1" ? "%" : item.Text);
            }

            // A null or empty result leaves the previous selection in place.
            if (ProposalCircleComboBox.Items != null && ProposalCircleComboBox.Items.Count > 0)
                ProposalCircleComboBox.SelectedItem = ProposalCircleComboBox.Items[0];

            UserDialog.HideDialog();
        }

        /// <summary>
        /// Builds every cell once with its title and its cell types for display and edit mode;
        /// values and lists arrive later in Init. It also resets the three Comments_ fields in
        /// Constants to 0, so the comments screen sees no IDs until PropCommentsClick sets them.
        /// </summary>
        public ProposalDetailsViewModel() : base()
        {
            // The same constant titles the proposal text cell and tags the update message
            // published by PropUpdateClick.
            ViewTitle = Constants.SMART_PROPOSAL;

            TensionDetailsItemSource = new ObservableCollection<ListViewItem>();
            ProposalDetailsItemSource = new ObservableCollection<ListViewItem>();

            // Both start hidden. Setting PropUpdateBtnVisibility to false also sets
            // PropUpdateBtnVisibilityIOS to true through its setter.
            UpdateBtnVisibility = false;
            PropUpdateBtnVisibility = false;

            Constants.Comments_TensionID = 0;
            Constants.Comments_ProposalID = 0;
            Constants.Comments_ProposalStatusID = 0;

            // Index values here are not unique (Group and Circle both use 2); the collections hold
            // the cells in the order of the Add calls in Init.
            TensionNumberTextbox = new ListViewItem
            {
                Index = 0,
                Title = "Tension No",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEdit

            };

            TensionNameTextBox = new ListViewItem
            {
                Index = 1,
                Title = "Tension Name",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelTextEdit

            };

            GroupComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Group",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };

            CircleComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Circle",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };

            TensionOwnerComboBox = new ListViewItem
            {
                Index = 3,
                Title = "Tension Owner",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };
            // The owner cell gets an empty list here because Init adds the single owner entry with
            // Items.Add rather than replacing the list.
            TensionOwnerComboBox.Items = new List<DropDownTable>();

            CustomerComboBox = new ListViewItem
            {
                Index = 4,
                Title = "Customer",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };

            ProductComboBox = new ListViewItem
            {
                Index = 5,
                Title = "Product",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };

            QuantityTextBox = new ListViewItem
            {
                Index = 6,
                Title = "Quantity",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEdit

            };

            UOMComboBox = new ListViewItem
            {
                Index = 7,
                Title = "UOM",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            ValueinLacTextBox = new ListViewItem
            {
                Index = 8,
                Title = "Value in Lac",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal

            };

            DraftProposalTextBox = new ListViewItem
            {
                Index = 9,
                Title = "Draft Proposal",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelTextEdit

            };

            TensionDuedateDatePicker = new ListViewItem
            {
                Index = 10,
                Title = "Due Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker

            };

            ActualClosureDateDatePicker = new ListViewItem
            {
                Index = 11,
                Title = "Actual Closure Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker

            };

            StatusTextBox = new ListViewItem
            {
                Index = 12,
                Title = "Status",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEdit

            };

            ProposalNoTextbox = new ListViewItem
            {
                Index = 0,
                Title = "Proposal No",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEdit


            };

            // The proposal text is capped at 250 characters through TextMaxLength. PropUpdateClick
            // refuses an empty text.
            ProposalTextbox = new ListViewItem
            {
                Index = 1,
                Title = Constants.SMART_PROPOSAL,
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                TextMaxLength = 250

            };

            ProposalCircleComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Circle",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };
            ProposalGroupComboBox = new ListViewItem
            {
                Index = 2,
                Title = "Group",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            // Proposal quantity edits as a decimal, unlike the tension quantity cell, and
            // PropUpdateClick checks it with ValidationUtility.IsDecimal before posting.
            QuantityTextbox_Prop = new ListViewItem
            {
                Index = 6,
                Title = "Quantity",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal


            };

            UOMComboBox_Prop = new ListViewItem
            {
                Index = 3,
                Title = "UOM",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };

            ValueTextbox = new ListViewItem
            {
                Index = 4,
                Title = "Value in Lac",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelTextEditDecimal


            };

            ProposalAssignToComboBox = new ListViewItem
            {
                Index = 5,
                Title = "Resposibility",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner

            };

            // Code that reads Items before the owner fetch completes sees an empty list instead of
            // null.
            ProposalAssignToComboBox.Items = new List<DropDownTable>();

            // MaxDate is taken from TensionDuedateDatePicker.Date while that cell has no date
            // loaded yet; Init later replaces it with the parsed tension due date. MinDate is two
            // years before the moment the view model is built.
            ProposalDueDateDatePicker = new ListViewItem
            {

                Index = 7,
                Title = "Proposal Due Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.DatePicker,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = TensionDuedateDatePicker.Date
            };

            // EditableCellType is LabelLabel, so this cell stays a plain label even when Init
            // marks it editable; its text comes from the loaded ProposalStatusDate.
            ProposalStatusDateDatePicker = new ListViewItem
            {

                Index = 8,
                Title = "Actual Closure Date",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelLabel,
                MinDate = DateTime.Now.AddYears(-2),
                MaxDate = DateTime.Now.AddYears(2)
            };
            // Init also finds this cell by this exact title when it decides editability for role
            // "103", so changing the title changes that rule.
            RemarksTextbox = new ListViewItem
            {
                Index = 9,
                Title = "Remarks (max 100)",
                DefaultCellType = CellTypes.LabelMultiLine,
                EditableCellType = CellTypes.LabelMultiLineTextEdit,
                TextMaxLength = 100

            };

            // Status choices are loaded from the "TensionStatus" library in Init, and the loaded
            // proposal's status is selected by Value.
            ProposalStatusComboBox = new ListViewItem
            {
                Index = 10,
                Title = "Status",
                DefaultCellType = CellTypes.LabelLabel,
                EditableCellType = CellTypes.LabelSpinner
            };
        }

        /// <summary>
        /// Reassigning raises PropertyChanged. Init keeps the instance created in the constructor,
        /// only adds items to it, and then raises the change by hand.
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

        public ObservableCollection<ListViewItem> ProposalDetailsItemSource
        {
            get { return _ProposalDetailsItemSource; }
            set
            {
                _ProposalDetailsItemSource = value;
                RaisePropertyChanged(() => ProposalDetailsItemSource);
            }
        }

        /// <summary>
        /// A tensionid of 0 skips loading and leaves both collections empty. circleid is a circle
        /// name, not a number: it is saved in Constants.Comments_CircleID and matched against the
        /// Text of the full circle list to find the numeric circleID.
        /// </summary>
        public void Init(int tensionid, string circleid, int proposalid)
        {
            if (tensionid != 0)
            {
                tensionID = tensionid;
                proposalID = proposalid;
                Constants.Comments_CircleID = circleid;
                var currentCircleText = circleid;

                // Init returns before any data arrives. Cell values are set from this background
                // task, and only the collection Adds are sent to the main thread. HideDialog
                // follows the outer try, so the dialog is hidden whether loading succeeded or
                // ended in the generic alert.
                Task.Run(async () =>
                {
                    UserDialog.ShowDialog();

                    // These two IDs form the body of the details request sent later in this block.
                    Dictionary<string, string> PostParameters = new Dictionary<string, string>();
                    PostParameters.Add("TensionId", tensionID.ToString());
                    PostParameters.Add("ProposalId", proposalID.ToString());

                    try
                    {
                        // The role-"100" circle list with every filter "%" is used only to resolve
                        // the name; e.g. circleid "North" finds the entry whose Text is "North"
                        // and takes its Value.
                        var circleCollection = await HttpBase.GetCircles("100", "%", "%", "%");
                        var getCircleOBJ = circleCollection.FirstOrDefault(o => o.Text == currentCircleText);
                        if (getCircleOBJ != null)
                        {
                            circleID = getCircleOBJ.Value;
                        }

                        // The role request uses the resolved circleID, so the name lookup must
                        // come first.
                        var role = await HttpBase.GetRoleID(Constants.LoginResponseObj.Table[0].GLOBALID, circleID.ToString(), tensionID.ToString(), proposalID.ToString());

                        Constants.RoleID = roleID = role;

                        // All three role groups below make the same three calls, so the circle,
                        // group and responsibility lists are filled alike for each listed role,
                        // and a role outside them leaves those lists unset. Failures here are
                        // swallowed, and loading continues with whatever lists were assigned.
                        try
                        {

                            //Start: tension Ownership

                            if (roleID == "100")
                            {
                                ProposalCircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", "%");
                                ProposalGroupComboBox.Items = await HttpBase.GetGroups(roleID, "%");

                                // Owners are filtered by the tension's resolved circle, with "%"
                                // for group.
                                ProposalAssignToComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleID.ToString(), "%");

                            }
                            if (roleID == "101" || roleID == "103")
                            {
                                ProposalCircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", "%");

                                ProposalGroupComboBox.Items = await HttpBase.GetGroups(roleID, "%");

                                ProposalAssignToComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleID.ToString(), "%");
                            }
                            if (roleID == "102" || roleID == "105" || roleID == "104" || roleID == "106")
                            {
                                ProposalCircleComboBox.Items = await HttpBase.GetCircles(roleID, "%", "%", "%");

                                ProposalGroupComboBox.Items = await HttpBase.GetGroups(roleID, "%");

                                ProposalAssignToComboBox.Items = await HttpBase.GetOwners(roleID, "%", circleID.ToString(), "%");
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // These lists must exist before the details are parsed, because the loaded
                        // values are matched against their entries to pick selected items.
                        CustomerComboBox.Items = await HttpBase.GetCustomers();

                        ProductComboBox.Items = await HttpBase.GetProducts();

                        UOMComboBox.Items = await HttpBase.GetLibrary("UOM");

                        ProposalStatusComboBox.Items = await HttpBase.GetLibrary("TensionStatus");

                        // The details request posts TensionId and ProposalId. An empty reply or
                        // Constants.ERROR_STRING shows the error alert and skips filling the
                        // cells, but the property change notices below still run.
                        string reply = await HttpBase.GetHttpResponse("getProposalDetailsByProposalId", PostParameters, null);
                        if (!string.IsNullOrEmpty(reply) && reply != Constants.ERROR_STRING)
                        {
                            try
                            {
                                var result = JsonConvert.DeserializeObject<ProposalDetailsResponse>(reply);
                                if (result != null)
                                {
                                    // Only the first tension row is used; an empty Table throws
                                    // and lands in the catch that shows the error alert.
                                    var currentTension = result.Table[0];

                                    #region "Tension Details"

                                    // The owner is shown as a single entry without a Value, so
                                    // this cell only displays the name.
                                    TensionOwnerComboBox.Items.Add(new DropDownTable { Text = currentTension.Owner });
                                    TensionOwnerComboBox.SubTitle = currentTension.Owner;

                                    TensionNumberTextbox.Text = currentTension.TensionNumber;
                                    TensionNameTextBox.Text = currentTension.TensionName;

                                    try
                                    {
                                        // Tension circle and group are single-entry lists built
                                        // from the returned names with GId 0, and the selection
                                        // picks that same entry.
                                        CircleComboBox.Items = new List<DropDownTable> { new DropDownTable { GId = 0, Text = currentTension.TensionCircle } };
                                        CircleComboBox.SelectedItem = CircleComboBox.Items.FirstOrDefault(o => o.Text == currentTension.TensionCircle);

                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // Customer and product are matched by display text; a name
                                    // missing from the fetched list leaves SelectedItem null.
                                    CustomerComboBox.SelectedItem = CustomerComboBox.Items.FirstOrDefault(o => o.Text == currentTension.Customer);
                                    ProductComboBox.SelectedItem = ProductComboBox.Items.FirstOrDefault(o => o.Text == currentTension.Product);

                                    QuantityTextBox.Text = currentTension.Quantity;

                                    // UOM is matched by the item's numeric Value written as a
                                    // string, e.g. a tension UOM of "3" selects the item with
                                    // Value 3. With no match the first UOM entry is used, and an
                                    // empty UOM list throws into the error alert.
                                    var uomItem = UOMComboBox.Items.FirstOrDefault(o => o.Value.ToString() == currentTension.UOM);
                                    if (uomItem == null)
                                        uomItem = UOMComboBox.Items[0];

                                    UOMComboBox.SelectedItem = uomItem;
                                    ValueinLacTextBox.Text = currentTension.Value;
                                    DraftProposalTextBox.Text = currentTension.DraftProposal;    //Draft Proposal
                                    TensionDuedateDatePicker.Text = currentTension.TensionDuedate;

                                    // The tension due date caps the proposal due date, so the
                                    // tension fields must be filled before this line. The date is
                                    // parsed with InvariantCulture, like the proposal dates below.
                                    // A text that isn't in "dd MMM yyyy" form throws here and ends
                                    // in the generic alert.
                                    ProposalDueDateDatePicker.MaxDate = DateTime.ParseExact(TensionDuedateDatePicker.Text, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);

                                    // Closure date and status are kept as text only; unlike the
                                    // due date, neither is parsed.
                                    ActualClosureDateDatePicker.Text = currentTension.TensionActualClosureDate;
                                    StatusTextBox.Text = currentTension.TensionStatus;

                                    try
                                    {
                                        GroupComboBox.Items = new List<DropDownTable> { new DropDownTable { GId = 0, Text = currentTension.CircleGroup } };
                                        GroupComboBox.SelectedItem = GroupComboBox.Items.FirstOrDefault(o => o.Text == currentTension.CircleGroup);

                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // The Adds run on the main thread because the collections are
                                    // bound to the view, and the order of the calls is the row
                                    // order of the tension list.
                                    InvokeOnMainThread(() =>
                                    {
                                        TensionDetailsItemSource.Add(TensionNumberTextbox);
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
                                    });

                                    #endregion

                                    #region "ProposalDetails"

                                    // Proposal cells are filled only when a proposal row exists;
                                    // with none, ProposalDetailsItemSource stays empty and the
                                    // update button stays hidden.
                                    if (null != result.Table1)
                                    {
                                        if (result.Table1.Count > 0)
                                        {
                                            var currentProposal = result.Table1[0];

                                            // The proposal UOM cell gets its own List holding the
                                            // same DropDownTable objects as the tension UOM cell,
                                            // so its selection can differ without sharing the
                                            // list.
                                            UOMComboBox_Prop.Items = new List<DropDownTable>(UOMComboBox.Items);
                                            // ProposalAssignTo holds the GLOBALID, which is the
                                            // owner's Value with the "000" prefix that
                                            // GetOwnerValue adds, e.g. "00042" for 42.
                                            var ProposalAssignTo = ProposalAssignToComboBox.Items.FirstOrDefault(o => currentProposal.ProposalAssignTo == "000" + o.Value);


                                            // When the assigned owner is not in the fetched list,
                                            // the first owner is selected instead; a null or empty
                                            // owner list leaves SelectedItem unset.
                                            if (ProposalAssignTo == null)
                                            {
                                                if (ProposalAssignToComboBox.Items != null && ProposalAssignToComboBox.Items.Count > 0)
                                                    ProposalAssignToComboBox.SelectedItem = ProposalAssignToComboBox.Items[0];
                                            }
                                            else
                                            {
                                                ProposalAssignToComboBox.SelectedItem = ProposalAssignTo;
                                            }


                                            ProposalNoTextbox.Text = currentProposal.ProposalNo;
                                            ProposalTextbox.Text = currentProposal.Proposal;
                                            QuantityTextbox_Prop.Text = currentProposal.Quantity;
                                            // The circle is matched by name but the group by
                                            // numeric Value against CircleGid; an unmatched value
                                            // leaves that cell without a selection.
                                            ProposalCircleComboBox.SelectedItem = ProposalCircleComboBox.Items.FirstOrDefault(o => o.Text == currentProposal.ProposalCircle);
                                            ProposalGroupComboBox.SelectedItem = ProposalGroupComboBox.Items.FirstOrDefault(o => o.Value == currentProposal.CircleGid);

                                            // The due date is parsed only when non-blank, with
                                            // Constants.DATE_FORMAT and InvariantCulture, so a
                                            // text in another form throws into the error alert.
                                            ProposalDueDateDatePicker.Text = currentProposal.ProposalDueDate;
                                            if (!string.IsNullOrEmpty(ProposalDueDateDatePicker.Text.Trim()))
                                            {
                                                ProposalDueDateDatePicker.Date = DateTime.ParseExact(ProposalDueDateDatePicker.Text, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                            }
                                            // Status is matched by numeric Value, and the same
                                            // number is later stored in proposalstatusid.
                                            ProposalStatusComboBox.SelectedItem = ProposalStatusComboBox.Items.FirstOrDefault(
                                                o => o.Value == currentProposal.ProposalStatus);

                                            // A null status date becomes an empty string so the
                                            // Trim check runs on a string, and the date is parsed
                                            // only when text is present.
                                            ProposalStatusDateDatePicker.Text = currentProposal.ProposalStatusDate == null ? string.Empty : currentProposal.ProposalStatusDate;
                                            if (!string.IsNullOrEmpty(ProposalStatusDateDatePicker.Text.Trim()))
                                            {
                                                ProposalStatusDateDatePicker.Date = DateTime.ParseExact(ProposalStatusDateDatePicker.Text, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                            }

                                            // Same UOM lookup as for the tension. The fallback
                                            // reads UOMComboBox.Items[0], which is the same object
                                            // as UOMComboBox_Prop.Items[0] because the list was
                                            // copied from it.
                                            var proposalUomItem = UOMComboBox_Prop.Items.FirstOrDefault(o => o.Value.ToString() == currentProposal.UOM);
                                            if (proposalUomItem == null)
                                                proposalUomItem = UOMComboBox.Items[0];
                                            UOMComboBox_Prop.SelectedItem = proposalUomItem;
                                            ValueTextbox.Text = currentProposal.Value;


                                            // This block also decides editability, so it runs
                                            // after every proposal cell has its value.
                                            InvokeOnMainThread(() =>
                                            {
                                                ProposalDetailsItemSource.Add(ProposalNoTextbox);
                                                ProposalDetailsItemSource.Add(ProposalTextbox);
                                                ProposalDetailsItemSource.Add(ProposalGroupComboBox);
                                                ProposalDetailsItemSource.Add(ProposalCircleComboBox);

                                                ProposalDetailsItemSource.Add(ProposalAssignToComboBox);
                                                ProposalDetailsItemSource.Add(QuantityTextbox_Prop);
                                                ProposalDetailsItemSource.Add(UOMComboBox_Prop);
                                                ProposalDetailsItemSource.Add(ValueTextbox);
                                                ProposalDetailsItemSource.Add(ProposalDueDateDatePicker);
                                                ProposalDetailsItemSource.Add(RemarksTextbox);
                                                ProposalDetailsItemSource.Add(ProposalStatusComboBox);

                                                ProposalDetailsItemSource.Add(ProposalStatusDateDatePicker);

                                                // isOpen is decided from the loaded status just
                                                // below.
                                                bool isOpen = false;

                                                // Stored for PropCommentsClick, which passes it on
                                                // through Constants.Comments_ProposalStatusID.
                                                proposalstatusid = currentProposal.ProposalStatus;
                                                // Status 3 or 4 sets isOpen to false, so no cell is
                                                // made editable and the update button is hidden; any
                                                // other status goes through the role rules.
                                                if (currentProposal.ProposalStatus == 3 || currentProposal.ProposalStatus == 4)
                                                {
                                                    isOpen = false;
                                                }
                                                else
                                                {
                                                    isOpen = true;
                                                }
                                                if (isOpen)
                                                {
                                                    //Start: PO owner is not allowed to make change in AssignedTo and ResponsibleOwner Section
                                                    foreach (var item in ProposalDetailsItemSource)
                                                    {
                                                        // Cells are found by Title, and "Proposal No" is
                                                        // never made editable. Role "103" may edit only
                                                        // "Status" and "Remarks (max 100)", roles "100" and
                                                        // "101" may edit every other cell, and any other
                                                        // role changes nothing and leaves the button as it
                                                        // was.
                                                        if (item.Title != "Proposal No")
                                                        {
                                                            if (roleID == "103")
                                                            {
                                                                if (item.Title.Equals("Status") || item.Title.Equals("Remarks (max 100)"))
                                                                {
                                                                    item.IsEditable = true;
                                                                    // The button is shown once an editable cell is
                                                                    // found, so for role "103" it depends on those two
                                                                    // titles being present.
                                                                    PropUpdateBtnVisibility = true;
                                                                }
                                                                else
                                                                {
                                                                    item.IsEditable = false;
                                                                }
                                                            }
                                                            else if (roleID == "100" || roleID == "101")
                                                            {
                                                                item.IsEditable = true;
                                                                PropUpdateBtnVisibility = true;
                                                            }
                                                        }
                                                    }
                                                    //End: PO owner is not allowed to make change in AssignedTo and ResponsibleOwner Section
                                                }
                                                else
                                                {
                                                    // Setting false here also sets
                                                    // PropUpdateBtnVisibilityIOS to true.
                                                    PropUpdateBtnVisibility = false;
                                                }
                                            });


                                        }
                                    }
                                    //End: Proposal Details

                                    #endregion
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
                        else
                        {
                            UserDialog.ShowAlert(Constants.ERROR_STRING);
                        }
                        // Raised after every load attempt, successful or not, so bindings re-read
                        // both collections and the button flag.
                        this.RaisePropertyChanged(() => ProposalDetailsItemSource);
                        this.RaisePropertyChanged(() => TensionDetailsItemSource);
                        this.RaisePropertyChanged(() => PropUpdateBtnVisibility);
                    }
                    catch (Exception)
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }
                    // The selection commands are attached only after loading, whether it succeeded
                    // or not, so the SelectedItem assignments made during loading happen before
                    // these cells have commands.
                    ProposalCircleComboBox.ListSelectionCommand = ListSelectionCommand;
                    ProposalGroupComboBox.ListSelectionCommand = GrpListSelectionCommand;
                    UserDialog.HideDialog();
                });
            }
        }

        public bool UpdateBtnVisibility
        {
            get { return _UpdateBtnVisibility; }
            set
            {
                _UpdateBtnVisibility = value;
                RaisePropertyChanged(() => UpdateBtnVisibility);
            }
        }

        public IMvxCommand UpdateCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await UpdateClick();
                });
            }
        }

        private async Task UpdateClick()
        {
        }

        public bool PropUpdateBtnVisibilityIOS
        {
            get { return _PropUpdateBtnVisibilityIOS; }
            set
            {
                _PropUpdateBtnVisibilityIOS = value;
                RaisePropertyChanged(() => PropUpdateBtnVisibilityIOS);
            }
        }

        /// <summary>
        /// Setting this also sets PropUpdateBtnVisibilityIOS to the opposite value, e.g. true here
        /// makes the iOS flag false, and both raise PropertyChanged.
        /// </summary>
        public bool PropUpdateBtnVisibility
        {
            get { return _PropUpdateBtnVisibility; }
            set
            {
                _PropUpdateBtnVisibility = value;
                PropUpdateBtnVisibilityIOS = !_PropUpdateBtnVisibility;
                RaisePropertyChanged(() => PropUpdateBtnVisibility);
            }
        }

        /// <summary>
        /// Runs the proposal update only when HttpBase.IsConnected returns true.
        /// </summary>
        public IMvxCommand PropUpdateCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await PropUpdateClick();
                });
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure shows its alert and stops before
        /// any dialog or request. All fields are then posted as strings to UpdateProposalDetails. A
        /// reply of "1" counts as success; an empty reply, Constants.ERROR_STRING or any other
        /// reply shows Constants.FAILED_PPROPOSAL_UPDATE.
        /// </summary>
        private async Task PropUpdateClick()
        {
            if (string.IsNullOrEmpty(ProposalTextbox.Text))
            {
                UserDialog.ShowAlert("please enter valid Proposal");
                return;
            }
            // These checks read the proposal-side fields that the request below posts.
            // ProposalCircleComboBox and ProposalAssignToComboBox must have a SelectedItem, or
            // this throws.
            if (ProposalCircleComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Circle");
                return;
            }

            if (ProposalAssignToComboBox.SelectedItem.Value == -1)
            {
                UserDialog.ShowAlert("please select Resposible");
                return;
            }

            // Both decimal cells must pass ValidationUtility.IsDecimal before their text is
            // posted.
            if (!ValidationUtility.IsDecimal(QuantityTextbox_Prop.Text))
            {
                UserDialog.ShowAlert(Constants.QUANTITY_ERROR);
                return;
            }

            if (!ValidationUtility.IsDecimal(ValueTextbox.Text))
            {
                UserDialog.ShowAlert(Constants.VALUE_ERROR);
                return;
            }

            // The status is read from the cell's Text, and "4" is refused for roles other than
            // "100" and "101" with the alert below.
            if (ProposalStatusComboBox.Text == "4" && roleID != "101" && roleID != "100")
            {
                UserDialog.ShowAlert("Only Secretary can drop the Proposal.");
                return;
            }

            // Remarks are required on every update and are posted as typed, without going through
            // GetValue.
            if (string.IsNullOrEmpty(RemarksTextbox.Text))
            {
                UserDialog.ShowAlert("please enter Remarks");
                return;
            }

            Dictionary<string, string> PostParameters = new Dictionary<string, string>();
            PostParameters.Add("TensionId", tensionID.ToString());
            PostParameters.Add("ProposalId", proposalID.ToString());
            // GetValue turns empty text or "-1" into "0". AssignedTo goes through GetOwnerValue,
            // which adds the same "000" prefix Init expects when it matches the loaded
            // ProposalAssignTo.
            PostParameters.Add("CircleId", GetValue(ProposalCircleComboBox.Text));
            PostParameters.Add("AssignedTo", GetOwnerValue(ProposalAssignToComboBox.Text));
            PostParameters.Add("Quantity", GetValue(QuantityTextbox_Prop.Text));
            PostParameters.Add("UOM", GetValue(UOMComboBox_Prop.Text));
            PostParameters.Add("Value", GetValue(ValueTextbox.Text));
            PostParameters.Add("ProposalStatus", GetValue(ProposalStatusComboBox.Text));
            PostParameters.Add("ProposalDuedate", GetValue(ProposalDueDateDatePicker.Text));

            PostParameters.Add("SuggestedProposal", GetValue(ProposalTextbox.Text));

            // UpdatedBy is the user's GLOBALID from the login response, and RoleId is the role
            // fetched in Init.
            PostParameters.Add("UpdatedBy", Constants.LoginResponseObj.Table[0].GLOBALID);
            PostParameters.Add("RoleId", roleID);
            PostParameters.Add("ProposalRemarks", RemarksTextbox.Text);

            UserDialog.ShowDialog();

            var result = await HttpBase.GetHttpResponse("UpdateProposalDetails", PostParameters, null);
            if (!string.IsNullOrEmpty(result))
            {
                if (result != Constants.ERROR_STRING)
                {
                    if (result == "1")
                    {
                        // On success, the code navigates with a "pop" hint, shows the alert, and
                        // publishes an UpdateMessenger tagged Constants.SMART_PROPOSAL to
                        // IMvxMessenger subscribers.
                        this.ShowViewModel<ProposalDetailsViewModel>(new { pop = "pop" });
                        UserDialog.ShowAlert("Smart Proposal updated");
                        UpdateMessenger updateMessenger = new UpdateMessenger(this, Constants.SMART_PROPOSAL);
                        Mvx.Resolve<IMvxMessenger>().Publish(updateMessenger);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.FAILED_PPROPOSAL_UPDATE);
                    }

                }
                else
                {
                    UserDialog.ShowAlert(Constants.FAILED_PPROPOSAL_UPDATE);
                }
            }
            else
            {
                UserDialog.ShowAlert(Constants.FAILED_PPROPOSAL_UPDATE);
            }
            // Reached after each reply branch, so the dialog opened before the request is closed.
            UserDialog.HideDialog();
        }

        public IMvxCommand PropCommentsCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await PropCommentsClick();
                });
            }
        }

        /// <summary>
        /// Hands the IDs to the comments screen through static Constants fields, then opens
        /// CommentsViewModel. proposalstatusid stays 0 unless a proposal row was loaded.
        /// </summary>
        private async Task PropCommentsClick()
        {
            Constants.Comments_TensionID = tensionID;
            Constants.Comments_ProposalID = proposalID;
            Constants.Comments_ProposalStatusID = proposalstatusid;
            ShowViewModel<CommentsViewModel>();
        }

        /// <summary>
        /// Maps empty text and "-1" to "0" and returns any other text unchanged, e.g. "" gives "0",
        /// "-1" gives "0" and "12.5" gives "12.5".
        /// </summary>
        private string GetValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "0";
            if (text == "-1")
                return "0";
            return text;
        }

        /// <summary>
        /// Handles empty text and "-1" as GetValue does, and otherwise prefixes "000": "42" gives
        /// "00042", and "-1" gives "0".
        /// </summary>
        private string GetOwnerValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "0";
            if (text == "-1")
                return "0";

            return "000" + text;
        }
    }
}
