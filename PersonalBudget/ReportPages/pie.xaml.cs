/*
 * Shows a pie chart of spending totals between the report settings' DateFrom and DateTo, grouped
 * by category or by transaction item according to GlobalVariables.ReportSettings.GroupBy. The
 * nested Source list does all its work in its constructor: it loads the matching spendings, sums
 * them per id in a dictionary, then looks up a display name for each id and adds one label and sum
 * pair. The page constructor builds Source, fills the date range labels, and binds the chart's
 * first series to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;



using PersonalBudget.Localization;

namespace PersonalBudget.ReportPages
{
    public partial class pie : PhoneApplicationPage
    {
        public pie()
        {
            InitializeComponent();
            Source source = new Source();
            FromTB.Text = string.Format("{0} {1}",AppResources.REPORTSETTINGS_DATEFROM, GlobalVariables.ReportSettings.DateFrom.ToShortDateString());
            ToTB.Text = string.Format("{0} {1}",AppResources.REPORTSETTINGS_DATETO, GlobalVariables.ReportSettings.DateTo.ToShortDateString());
            (myChartWeek.Series[0] as System.Windows.Controls.DataVisualization.Charting.PieSeries).ItemsSource = source;
        }
        /// <summary>
        /// One pie slice: date holds the slice label, either a category name or an item name, and
        /// sum holds its total.
        /// </summary>
        public class SpendingInfoPerDay
        {
            public string date { get; set; }
            public double sum { get; set; }
        }
        public class Source : List<SpendingInfoPerDay>
        {
            public Source()
            {
                using (TransactionDataContext db = new TransactionDataContext())
                {
                        // Only the date parts are compared, so both bounds include their whole
                        // day. ToList materialises the rows before the grouping loop runs.
                        var spendings = db.Spendings.Where(spending => (spending.Date.Date >= GlobalVariables.ReportSettings.DateFrom.Date)
                                                                     && (spending.Date.Date <= GlobalVariables.ReportSettings.DateTo.Date)).ToList();
                        // Keyed by CategoryId or ItemId depending on the grouping. Example:
                        // spendings of 10 and 5 in category 3 leave aggregated[3] = 15.
                        Dictionary<int, double> aggregated = new Dictionary<int, double>();
                        foreach (var spending in spendings)
                        {
                            // The grouping setting is read again for every spending, and once more
                            // below, so it must not change while the list is built.
                            if (GlobalVariables.ReportSettings.GroupBy == GlobalVariables.ReportSettings.GroupByType.Categories)
                            {
                                if (aggregated.ContainsKey(spending.Category.CategoryId))
                                {
                                    aggregated[spending.Category.CategoryId] += spending.Sum;
                                }
                                else
                                {
                                    aggregated.Add(spending.Category.CategoryId, spending.Sum);
                                }
                            }
                            else
                                if (aggregated.ContainsKey(spending.Item.ItemId))
                                {
                                    aggregated[spending.Item.ItemId] += spending.Sum;
                                }
                                else
                                {
                                    aggregated.Add(spending.Item.ItemId, spending.Sum);
                                }
                        }
                        if (GlobalVariables.ReportSettings.GroupBy == GlobalVariables.ReportSettings.GroupByType.Categories)
                        {
                            foreach (var entry in aggregated)
                            {
                                SpendingInfoPerDay dayInfo = new SpendingInfoPerDay();
                                // Issues one query per slice to turn the category id back into its
                                // name; Single throws if the id is missing.
                                dayInfo.date = db.Categories.Where(x => x.CategoryId == entry.Key).Single().Name;
                                dayInfo.sum = entry.Value;
                                this.Add(dayInfo);
                            }
                        }
                        else
                            foreach (var entry in aggregated)
                            {
                                SpendingInfoPerDay dayInfo = new SpendingInfoPerDay();
                                // Item slices are labelled with the transaction item's Name,
                                // looked up the same way as category names.
                                dayInfo.date = db.Transactions.Where(x => x.ItemId == entry.Key).Single().Name;
                                dayInfo.sum = entry.Value;
                                this.Add(dayInfo);
                            }

                }
            }

        }
    }
}
