/*
 * One row of a tension list. Setting Status also picks an icon name and a color string, and an
 * empty DueDate reads as "---". The status mapping is the same as in ProposalTable.ProposalStatus,
 * so a change to one may need the same change in the other. TensionListResponse collects the rows
 * under Table.
 */
using System;
using System.Collections.Generic;

namespace Briletia
{
    public class TensionTable
    {
        public int TenId { get; set; }
        public string TenNo { get; set; }
        public string TenName { get; set; }
        public int CircleID { get; set; }
        public string Circle { get; set; }
        public string Owner { get; set; }
        public string DraftProposal { get; set; }
       
        string _DueDate;

        /// <summary>
        /// Null or empty is replaced by "---". The field starts null, so a row whose due date is
        /// never set still returns null.
        /// </summary>
        public string DueDate
        {
            get
            {
                return _DueDate;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _DueDate = "---";
                }
                else
                {
                    _DueDate = value;
                }
            }

        }
        /// <summary>
        /// FinalStatusDate, Quantity, UOM and Value are typed object and get no placeholder, unlike
        /// the string fields with setters.
        /// </summary>
        public object FinalStatusDate { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Written by the Status setter; a direct write after Status is set overrides the derived
        /// color.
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

        string _Status;
        /// <summary>
        /// Example: setting "Dropped" stores it and sets ImageUrl to "dropped", with the color
        /// shared by every state except Done.
        /// </summary>
        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                // A null or unknown status leaves ImageUrl and StatusColor unchanged.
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

        public string Customer { get; set; }
        public string Product { get; set; }
        public object Quantity { get; set; }
        public object UOM { get; set; }
        public object Value { get; set; }
    }

    public class TensionListResponse
    {
        public List<TensionTable> Table { get; set; }
    }

}
