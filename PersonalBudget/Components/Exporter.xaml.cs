/*
 * Lets the user e-mail one table of the budget database as text. The constructor fills the page's
 * labels from localized resources. Each button's handler then passes Export its own label as the
 * subject, together with a selector that picks one table from an open context. Export reads the
 * rows into strings inside a short-lived context and closes it. Only after that does it either
 * report that there is nothing to send or open the phone's e-mail composer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PersonalBudget.Localization;

namespace PersonalBudget.Components
{
    public partial class Exporter : PhoneApplicationPage
    {
        public Exporter()
        {
            // The named controls exist only after this call, so the label assignments must follow
            // it.
            InitializeComponent();

            PageTitle.Text = AppResources.EXPORTERPAGE_TITLE;
            ExporterInfo.Text = AppResources.EXPORTERPAGE_INFO;
            ExportAccount.Content = AppResources.EXPORTERPAGE_ACCOUNT;
            ExportCategory.Content = AppResources.EXPORTERPAGE_CATEGORY;
            ExportExpense.Content = AppResources.EXPORTERPAGE_EXPENSE;
            ExportRevenue.Content = AppResources.EXPORTERPAGE_REVENUE;
            ExportSpending.Content = AppResources.EXPORTERPAGE_SPENDING;
        }

        private void ExportAccount_Click(object sender, RoutedEventArgs e)
        {
            Export(AppResources.EXPORTERPAGE_ACCOUNT, db => db.Accounts);
        }

        private void ExportCategory_Click(object sender, RoutedEventArgs e)
        {
            Export(AppResources.EXPORTERPAGE_CATEGORY, db => db.Categories);
        }

        private void ExportExpense_Click(object sender, RoutedEventArgs e)
        {
            // The expense button sends the Transactions table, while the spending button below
            // sends Spendings.
            Export(AppResources.EXPORTERPAGE_EXPENSE, db => db.Transactions);
        }

        private void ExportRevenue_Click(object sender, RoutedEventArgs e)
        {
            Export(AppResources.EXPORTERPAGE_REVENUE, db => db.Revenues);
        }

        private void ExportSpending_Click(object sender, RoutedEventArgs e)
        {
            Export(AppResources.EXPORTERPAGE_SPENDING, db => db.Spendings);
        }

        /// <summary>
        /// One line per row, from the entity's own ToString, sent as the body of an e-mail whose
        /// subject is the entry's title. The lines are built while the context is open, because
        /// ToString reads the linked account, category and item.
        /// </summary>
        private void Export(string subject, Func<TransactionDataContext, IEnumerable<object>> table)
        {
            List<string> lines;
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                // ToList runs the query here, before the context is disposed at the end of the
                // block.
                lines = table(db).Select(row => row.ToString()).ToList();
            }

            if (lines.Count == 0)
            {
                MessageBox.Show(AppResources.EXPORTERPAGE_NO_DATA);
                return;
            }

            EmailComposeTask email = new EmailComposeTask();
            email.Subject = subject;
            // New lines separate the rows rather than end them: two rows give one line break and
            // no trailing one.
            email.Body = string.Join(Environment.NewLine, lines);
            email.Show();
        }
    }
}
