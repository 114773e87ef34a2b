/*
 * Holds rows of a per-status statistics list, plus owner-wise summary rows. Each StatisticsTable
 * row exposes ButtonCommand for a view to bind. Pressing it hands the row itself to whatever
 * ICommand was placed in ViewClicked. Qty and Value are kept as strings that never read empty once
 * set.
 */
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace Briletia
{
    public class StatisticsTable
    {
        public int StatusId { get; set; }
        public string Status { get; set; }
        public string count { get; set; }
        string _Qty;
        /// <summary>
        /// Null or empty becomes "0", so a blank from the source shows as zero.
        /// </summary>
        public string Qty
        {
            get
            {
                return _Qty;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _Qty = "0";
                }
                else
                {
                    _Qty = value;
                }
            }

        }
        string _Value;
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _Value = "0";
                }
                else
                {
                    _Value = value;
                }
            }
        }

        public ICommand ViewClicked { get; set; }
        /// <summary>
        /// Sets both amounts to "0" up front, because a payload that omits a field never calls its
        /// setter, and the getter would otherwise return null.
        /// </summary>
        public StatisticsTable()
        {
            Qty = "0";
            Value = "0";

        }

        /// <summary>
        /// A fresh MvxCommand is built on each read, each one wrapping ButtonClick.
        /// </summary>
        public IMvxCommand ButtonCommand
        {
            get { return new MvvmCross.Core.ViewModels.MvxCommand(ButtonClick); }
        }
        /// <summary>
        /// Does nothing when ViewClicked was never assigned. Otherwise it passes this row as the
        /// command parameter, so one handler can serve every row.
        /// </summary>
        void ButtonClick()
        {
           
            if (ViewClicked != null)
            {
                
                ViewClicked.Execute(this);
            }
        }
    }


    public class StatisticsRespose
    {
        public List<StatisticsTable> Table { get; set; }
    }

    public class OwnerwiseResponse
    {
        public List<OwnerwiseTable> Table { get; set; }
    }

    public class OwnerwiseTable
    {
        public string FunctionalHead { get; set; }

        public string Globalid { get; set; }

        public string Name { get; set; }
        
        public int Total { get; set; }

        public int NotDue { get; set; }
        
        public double NotDueQty { get; set; }

        public double NotDueValue { get; set; }
        
        public int Due { get; set; }

        public double DueQty { get; set; }
        
        public double DueValue { get; set; }
        
        public int Done { get; set; }
        
        public double DoneQty { get; set; }
        
        public double DoneValue { get; set; }

        public int Dropped { get; set; }
        
        public double DroppedQty { get; set; }
        
        public double DroppedValue { get; set; }

    }

}
