/*
 * Pins the behaviour of the data entities and DataUtils. It covers how setting a related object
 * copies its key, how detaching clears the link but not the key, the comma-separated ToString
 * lines that the export page sends, and the generated default categories and accounts.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace PersonalBudget.Tests
{
    public class EntityTests
    {
        private static readonly DateTime day = new DateTime(2024, 3, 5);

        [Fact]
        public void CategoryTransactionsAttachAndDetachItems()
        {
            Category category = new Category { CategoryId = 7, Name = "food" };
            TransactionItem item = new TransactionItem { Name = "bread" };

            category.Transactions.Add(item);
            Assert.Same(category, item.Category);
            Assert.Equal(7, item.CategoryId);

            // Removing the item clears its Category reference, yet CategoryId stays 7.
            category.Transactions.Remove(item);
            Assert.Null(item.Category);
            Assert.Equal(7, item.CategoryId);
        }

        [Fact]
        public void SpendingSettersCopyKeysAndNullKeepsThem()
        {
            Spending spending = new Spending
            {
                Category = new Category { CategoryId = 2 },
                Item = new TransactionItem { ItemId = 3 },
                Account = new Account { AccountId = 4 }
            };
            Assert.Equal(2, spending.CategoryId);
            Assert.Equal(3, spending.ItemId);
            Assert.Equal(4, spending.AccountId);

            // Null assignments skip the key copy, so the ids 2, 3 and 4 set above survive.
            spending.Category = null;
            spending.Item = null;
            spending.Account = null;
            Assert.Equal(2, spending.CategoryId);
            Assert.Equal(3, spending.ItemId);
            Assert.Equal(4, spending.AccountId);
        }

        [Fact]
        public void ToStringGivesCommaSeparatedLines()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the decimal point and the month/day/year date form, so
            // 12.5 prints as "12.5" and 5 March 2024 as "03/05/2024". The finally block restores
            // the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Account account = new Account { AccountId = 1, Name = "cash", Sum = 12.5, Description = "wallet" };
                Category category = new Category { CategoryId = 2, Name = "food", Description = "meals" };
                TransactionItem item = new TransactionItem { ItemId = 3, Category = category, Name = "bread", Description = "daily" };
                Spending spending = new Spending
                {
                    SpendingId = 4, Date = day, Category = category, Item = item, Account = account, Sum = 2.5, Description = "lunch"
                };
                Revenue revenue = new Revenue { RevenueId = 5, Date = day, Account = account, Sum = 100, Description = "salary" };
                Transfer transfer = new Transfer { TransferId = 6, Name = "cash to card", Sum = 20, Description = "save" };

                Assert.Equal("1,cash,12.5,wallet", account.ToString());
                Assert.Equal("2,food,meals", category.ToString());
                // The item's line carries its category's name, read through the Category set
                // above, between its own id and its own name.
                Assert.Equal("3,food,bread,daily", item.ToString());
                // Fields run id, date, category name, item name, account name, sum, description,
                // and 2.5 prints without trailing zeros.
                Assert.Equal("4,03/05/2024,food,bread,cash,2.5,lunch", spending.ToString());
                Assert.Equal("5,03/05/2024,cash,100,salary", revenue.ToString());
                Assert.Equal("6,cash to card,20,save", transfer.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SpendingToStringThrowsWithoutCategory()
        {
            Spending spending = new Spending { Item = new TransactionItem(), Account = new Account() };
            // ToString reads the category's name, so a Spending with no Category throws instead of
            // printing an empty field.
            Assert.Throws<NullReferenceException>(() => spending.ToString());
        }

        [Fact]
        public void DataUtilsGeneratesTrialCategoriesAndEmptyAccounts()
        {
            // With null, GenerateCategories returns as many categories as the trial maximum, named
            // from "category 0" upward.
            var categories = DataUtils.GenerateCategories(null);
            Assert.Equal(Constants.maxCountOfGroupsForTrial, categories.Count);
            for (int n = 0; n < categories.Count; n++)
                Assert.Equal("category " + n, categories[n].Name);

            var accounts = DataUtils.GenerateAccounts(null);
            // Three accounts are generated, each starting with a zero sum.
            Assert.Equal(3, accounts.Count);
            Assert.All(accounts, a => Assert.Equal(0, a.Sum));
        }
    }
}
