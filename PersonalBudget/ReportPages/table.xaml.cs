using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;

using PersonalBudget.Localization;

namespace PersonalBudget.ReportPages
{
    public partial class table : PhoneApplicationPage
    {
        /// <summary>
        /// Expenses by groups: like pie, the rows are built once, when the page is constructed, from
        /// the current report settings. Each row is a label and a sum, the shape pie's slices have.
        /// </summary>
        public table()
        {
            InitializeComponent();
            FromTB.Text = string.Format("{0} {1}", AppResources.REPORTSETTINGS_DATEFROM, GlobalVariables.ReportSettings.DateFrom.ToShortDateString());
            ToTB.Text = string.Format("{0} {1}", AppResources.REPORTSETTINGS_DATETO, GlobalVariables.ReportSettings.DateTo.ToShortDateString());

            List<pie.SpendingInfoPerDay> rows = new List<pie.SpendingInfoPerDay>();
            using (TransactionDataContext db = new TransactionDataContext())
            {
                // Date parts only, so both ends of the range are whole days, as in pie.
                var spendings = db.Spendings.Where(spending => (spending.Date.Date >= GlobalVariables.ReportSettings.DateFrom.Date)
                                                             && (spending.Date.Date <= GlobalVariables.ReportSettings.DateTo.Date)).ToList();
                // One row per category with its total; grouped with expenses, the category's items
                // follow it, indented, each with its own total.
                foreach (var category in spendings.GroupBy(spending => spending.Category.CategoryId))
                {
                    rows.Add(new pie.SpendingInfoPerDay { date = category.First().Category.Name, sum = category.Sum(t => t.Sum) });
                    if (GlobalVariables.ReportSettings.GroupBy == GlobalVariables.ReportSettings.GroupByType.ByGroupsWithExpenses)
                    {
                        foreach (var item in category.GroupBy(spending => spending.Item.ItemId))
                        {
                            rows.Add(new pie.SpendingInfoPerDay { date = "    " + item.First().Item.Name, sum = item.Sum(t => t.Sum) });
                        }
                    }
                }
                if (spendings.Any())
                    rows.Add(new pie.SpendingInfoPerDay { date = AppResources.REPORT_TOTAL_SUM, sum = spendings.Sum(t => t.Sum) });
                else
                    EmptyTB.Text = AppResources.REPORT_TABLE_EMPTY;
            }
            lbReport.ItemsSource = rows;
        }
    }
}
