/*
 * One row of a proposal list, where setters on the incoming text fields also derive display state.
 * Owner, AssignTo, ProposalDueDate and ProposalStatusDate each switch a matching visibility flag
 * on or off depending on whether the value is empty. ProposalStatus picks an icon name and a color
 * string. Each setter touches only its own flag or display pair, so fields can arrive in any
 * order. ProposalListResponse wraps the rows under Table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Briletia
{
    public class ProposalTable
    {
        public int ProposalId { get; set; }
        public int TenId { get; set; }
        public string TenNo { get; set; }
        public string TenName { get; set; }
        string _Owner;
        /// <summary>
        /// Empty or null is shown as "---" and hides the owner. Setting "" makes the getter return
        /// "---" with OwnerVisibility false, while any other text is kept and shows it.
        /// </summary>
        public string Owner
        {
            get
            {
                return _Owner;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Owner = "---";
                    OwnerVisibility = false;
                }
                else
                {
                    _Owner = value;
                    OwnerVisibility = true;
                }

            }

        }
        public object FinalProposal { get; set; }
        public string ProposalNo { get; set; }
        public string Circle { get; set; }
        string _AssignTo;
        /// <summary>
        /// Unlike Owner, the raw value is stored even when empty, so a null AssignTo still reads
        /// back null; only ResposibleVisibility reflects emptiness.
        /// </summary>
        public string AssignTo
        {
            get
            {
                return _AssignTo;
            }
            set
            {
                _AssignTo = value;
                if (string.IsNullOrEmpty(value))
                {

                    ResposibleVisibility = false;
                }
                else
                {
                    ResposibleVisibility = true;
                }
               
            }

        }
        public string Proposal { get; set; }
        public int ProposalStatusId { get; set; }
        /// <summary>
        /// Quantity, UOM and Value are typed object, so either a number or text from the source
        /// fits without a declared type.
        /// </summary>
        public object Quantity { get; set; }
        public object UOM { get; set; }
        public object Value { get; set; }
        public string LoggedOn { get; set; }
       
        /// <summary>
        /// Both date flags start false and are turned on only when a non-empty date reaches its
        /// setter.
        /// </summary>
        bool _ProposalDueDateVisibility = false;
        public bool ProposalDueDateVisibility
        {
            get
            {
                return _ProposalDueDateVisibility;
            }
            set
            {
                _ProposalDueDateVisibility = value;
            }
        }
        bool _ProposalStatusDateVisibility = false;
        public bool ProposalStatusDateVisibility
        {
            get
            {
                return _ProposalStatusDateVisibility;
            }
            set
            {
                _ProposalStatusDateVisibility = value;
            }
        }

        /// <summary>
        /// Starts true, unlike the other flags, so a row whose Owner setter never runs still counts
        /// the owner as shown.
        /// </summary>
        bool _OwnerVisibility = true;
        public bool OwnerVisibility
        {
            get
            {
                return _OwnerVisibility;
            }
            set
            {
                _OwnerVisibility = value;
            }
        }
        bool _ResposibleVisibility = false;
        public bool ResposibleVisibility
        {
            get
            {
                return _ResposibleVisibility;
            }
            set
            {
                _ResposibleVisibility = value;
            }
        }
        string _ProposalDueDate;
        public string ProposalDueDate
        {
            get
            {
                return _ProposalDueDate;
            }
            set
            {
                _ProposalDueDate = value;
                if (string.IsNullOrEmpty(value))
                {
                    ProposalDueDateVisibility = false;
                }
                else
                {
                    ProposalDueDateVisibility = true;
                }

            }
        }
        string _ProposalStatusDate;
        public string ProposalStatusDate
        {
            get
            {
                return _ProposalStatusDate;
            }
            set
            {
                // Unlike ProposalDueDate, an empty status date is replaced by "---" as well as
                // hidden.
                if (string.IsNullOrEmpty(value))
                {
                    _ProposalStatusDate = "---";
                    ProposalStatusDateVisibility = false;
                }
                else
                {
                    _ProposalStatusDate = value;
                    ProposalStatusDateVisibility = true;
                }

            }
        }
        string _ProposalStatus;
        public string ProposalStatus
        {
            get
            {
                return _ProposalStatus;
            }
            set
            {
                // Example: "Done" sets ImageUrl to "done" and a color string used only by Done;
                // "Due", "Not Due" and "Dropped" share the other color. Matching is exact and
                // case-sensitive.
                _ProposalStatus = value;
                // A null status, or one outside these four, leaves ImageUrl and StatusColor at
                // their previous values.
                if (value == "Not Due")
                {
                    ImageUrl = "not_due";
                    StatusColor = "bd3627";
                }
                else if (value == "Due")
                {
                    ImageUrl = "due";
                    StatusColor = "bd3627";
                }
                else if (value == "Done")
                {
                    ImageUrl = "done";
                    StatusColor = "#69923e";
                }
                else if (value == "Dropped")
                {
                    ImageUrl = "dropped";
                    StatusColor = "bd3627";
                }
            }
        }
        /// <summary>
        /// Written by the ProposalStatus setter but also settable directly, so a later direct write
        /// overrides the derived value.
        /// </summary>
        string _StatusColor;
        public string StatusColor
        {
            get
            {
                return _StatusColor;
            }
            set
            {
                _StatusColor = value;
            }
        }
        string _ImageUrl;
        public string ImageUrl
        {
            get
            {
                return _ImageUrl;
            }
            set
            {
                _ImageUrl = value;
            }
        }
    }


    /// <summary>
    /// Wraps the list rows under Table.
    /// </summary>
    public class ProposalListResponse
    {
        public List<ProposalTable> Table { get; set; }
    }

}
