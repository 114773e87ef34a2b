/*
 * The text field of a form row. Given its row as DataContext it shows the row's Text and writes
 * what the user types back to it; on a date row it takes no typing and a tap opens a date picker
 * whose choice sets the row's Date (and so its Text).
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Briletia.Droid
{
    public class AcCustomDateTextView : EditText
    {
        private ListViewItem dataContext;

        public AcCustomDateTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TextChanged += (sender, e) =>
            {
                if (dataContext != null)
                {
                    dataContext.Text = Text;
                }
            };
            Click += (sender, e) => PickDate();
        }

        public ListViewItem DataContext
        {
            get { return dataContext; }
            set
            {
                if (dataContext != null)
                {
                    dataContext.PropertyChanged -= OnItemChanged;
                }
                dataContext = value;
                dataContext.PropertyChanged += OnItemChanged;
                Text = dataContext.Text;
                var isDate = dataContext.CellType == CellTypes.Date;
                Focusable = !isDate;
                if (isDate)
                {
                    Enabled = true;
                }
            }
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                Text = dataContext.Text;
            }
        }

        private void PickDate()
        {
            if (dataContext == null || dataContext.CellType != CellTypes.Date)
            {
                return;
            }
            var date = dataContext.Date == default(DateTime) ? DateTime.Today : dataContext.Date;
            new DatePickerDialog(Context, (sender, e) => dataContext.Date = e.Date, date.Year, date.Month - 1, date.Day).Show();
        }
    }
}
