/*
 * Holds detail rows for a single tension and for a proposal, and the two-part responses that carry
 * them. Each response holds a head list in Table and a second list in Table1.
 * ProposalDetailsResponse pairs TensionDetailsPropTable with ProposalDetailTable.
 * TensionDetailsResponse pairs TensionDetailTable with ProposalTable, so its proposal rows get
 * ProposalTable's derived icons and visibility flags. Setters replace empty quantities and dates
 * with a single space, and an empty UOM with the string "-1".
 */
using System.Collections.Generic;

namespace Briletia
{
    public class TensionDetailTable
    {
        public int TenId { get; set; }
        public int Group { get; set; }
        public string TensionNumber { get; set; }
        public string TensionName { get; set; }
        public int Circle { get; set; }
        public string TensionOwner { get; set; }
        string _Quantity;
        /// <summary>
        /// Null or empty becomes a single space instead of the "---" used by list rows. The backing
        /// field starts null, so the getter still returns null if the setter is never called.
        /// </summary>
        public string Quantity {
            get
            {
                return _Quantity;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _Quantity = " ";
                }
                else
                {
                    _Quantity = value;
                }
            }

        }
        string _UOM;
        /// <summary>
        /// An empty UOM is stored as "-1" rather than a space: setting "" reads back "-1", while a
        /// value such as "KG" is kept.
        /// </summary>
        public string UOM {
            get
            {
                return _UOM;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _UOM = "-1";
                }
                else
                {
                    _UOM = value;
                }
            }

        }
        public int StatusId { get; set; }
        /// <summary>
        /// Value has no placeholder, so an empty source value reads back as given.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Customer and Product are integers here, while TensionDetailsPropTable carries them as
        /// strings.
        /// </summary>
        public int Customer { get; set; }
        public int Product { get; set; }
        public string DraftProposal { get; set; }

        string _TensionDuedate;
        /// <summary>
        /// Both dates here follow the single-space rule, unlike TensionTable.DueDate, which uses
        /// "---".
        /// </summary>
        public string TensionDuedate {
            get
            {
                return _TensionDuedate;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _TensionDuedate = " ";
                }
                else
                {
                    _TensionDuedate = value;
                }
            }
        }
        string _ActualClosureDate;
        public string ActualClosureDate {
            get
            {
                return _ActualClosureDate;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _ActualClosureDate = " ";
                }
                else
                {
                    _ActualClosureDate = value;
                }
            }

        }
        public string Status { get; set; }
    }


    /// <summary>
    /// Holds proposal fields in a detail view. ProposalStatus is an integer here, whereas
    /// ProposalTable holds status as text and maps it to an icon.
    /// </summary>
    public class ProposalDetailTable
    {
        public string ProposalNo { get; set; }
        public string Proposal { get; set; }
        string _Quantity;
        public string Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _Quantity = " ";
                }
                else
                {
                    _Quantity = value;
                }
            }

        }
        string _UOM;
        public string UOM {
            get
            {
                return _UOM;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _UOM = "-1";
                }
                else
                {
                    _UOM = value;
                }
            }

        }
        public string Value { get; set; }
        public int CircleGid { get; set; }
        public string ProposalCircle { get; set; }
        public string ProposalAssignTo { get; set; }
        /// <summary>
        /// ProposalDueDate has no setter logic, so an empty value stays empty, while
        /// ProposalStatusDate below becomes a space.
        /// </summary>
        public string ProposalDueDate { get; set; }
        public int ProposalStatus { get; set; }
        string _ProposalStatusDate;
        public string ProposalStatusDate {
            get
            {
                return _ProposalStatusDate;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _ProposalStatusDate = " ";
                }
                else
                {
                    _ProposalStatusDate = value;
                }
            }
        }
    }
    /// <summary>
    /// Tension header for a proposal detail view, with owner, customer, product, circle and status
    /// as text. Only Quantity, UOM and the actual closure date get placeholders.
    /// </summary>
    public class TensionDetailsPropTable
    {
        public int TenId { get; set; }
        public string TensionNumber { get; set; }
        public string TensionName { get; set; }
        public string Owner { get; set; }
        public string Customer { get; set; }
        public string Product { get; set; }
        string _Quantity;
        public string Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _Quantity = " ";
                }
                else
                {
                    _Quantity = value;
                }
            }

        }
        string _UOM;
        public string UOM {
            get
            {
                return _UOM;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _UOM = "-1";
                }
                else
                {
                    _UOM = value;
                }
            }

        }
        public string Value { get; set; }
        public string DraftProposal { get; set; }
        public string TensionCircle { get; set; }
        /// <summary>
        /// TensionDuedate and TensionStatus are plain here, with no placeholder and no icon
        /// mapping.
        /// </summary>
        public string TensionDuedate { get; set; }
        public string TensionStatus { get; set; }
        public string CircleGroup { get; set; }
        string _TensionActualClosureDate;
        public string TensionActualClosureDate {
            get
            {
                return _TensionActualClosureDate;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _TensionActualClosureDate = " ";
                }
                else
                {
                    _TensionActualClosureDate = value;
                }
            }
        }
    }


    /// <summary>
    /// Table carries the tension header rows and Table1 the proposal rows. The two lists are filled
    /// independently, so one can be empty while the other is not.
    /// </summary>
    public class ProposalDetailsResponse
    {
        public List<TensionDetailsPropTable> Table { get; set; }
        public List<ProposalDetailTable> Table1 { get; set; }
    }

    public class TensionDetailsResponse
    {
        public List<TensionDetailTable> Table { get; set; }
        public List<ProposalTable> Table1 { get; set; }
    }


}
