using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;

using PersonalBudget.Localization;

namespace PersonalBudget.ReportPages
{
    public partial class graph : PhoneApplicationPage
    {
        /// <summary>
        /// Dynamics of expenses: spendings and revenues summed per day over the report range, built
        /// once, when the page is constructed, as pie does.
        /// </summary>
        public graph()
        {
            InitializeComponent();
            FromTB.Text = string.Format("{0} {1}", AppResources.REPORTSETTINGS_DATEFROM, GlobalVariables.ReportSettings.DateFrom.ToShortDateString());
            ToTB.Text = string.Format("{0} {1}", AppResources.REPORTSETTINGS_DATETO, GlobalVariables.ReportSettings.DateTo.ToShortDateString());
            LS_SpendingsPerDay.Title = AppResources.REPORT_GRAPH_LEGEND;
            LS_RevenuesPerDay.Title = AppResources.REPORT_GRAPH_LEGEND_REVENUE_SERIES;

            using (TransactionDataContext db = new TransactionDataContext())
            {
                // Date parts only, so both ends of the range are whole days, as in pie.
                var spendings = db.Spendings.Where(spending => (spending.Date.Date >= GlobalVariables.ReportSettings.DateFrom.Date)
                                                             && (spending.Date.Date <= GlobalVariables.ReportSettings.DateTo.Date)).ToList();
                var revenues = db.Revenues.Where(revenue => (revenue.Date.Date >= GlobalVariables.ReportSettings.DateFrom.Date)
                                                          && (revenue.Date.Date <= GlobalVariables.ReportSettings.DateTo.Date)).ToList();
                LS_SpendingsPerDay.ItemsSource = SumsPerDay(spendings.Select(t => new KeyValuePair<DateTime, double>(t.Date, t.Sum)));
                LS_RevenuesPerDay.ItemsSource = SumsPerDay(revenues.Select(t => new KeyValuePair<DateTime, double>(t.Date, t.Sum)));
            }
        }

        /// <summary>
        /// One point per day that has entries, in date order: the short date is the label.
        /// </summary>
        private static List<pie.SpendingInfoPerDay> SumsPerDay(IEnumerable<KeyValuePair<DateTime, double>> entries)
        {
            return entries.GroupBy(t => t.Key.Date).OrderBy(day => day.Key)
                .Select(day => new pie.SpendingInfoPerDay { date = day.Key.ToShortDateString(), sum = day.Sum(t => t.Value) })
                .ToList();
        }
    }
}
