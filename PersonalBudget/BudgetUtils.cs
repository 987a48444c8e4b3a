/*
 * Holds app-wide constants, shared mutable state and sample-data helpers, and defines the LINQ to
 * SQL context for the phone database. Constants supplies page URIs, setting keys, trial limits and
 * the database file name from which TransactionDataContext builds its connection string.
 * GlobalVariables and its ReportSettings are static fields that pages read and write across
 * navigations. Period pairs a start date with an end date in a serializable form. DataUtils builds
 * sample categories, accounts, expenses and spendings from what the context already holds, and
 * returns them in lists without inserting them.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PersonalBudget;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Data.Linq.Mapping;
using System.ComponentModel;
using System.Runtime.Serialization;
using Microsoft.Phone.Tasks;

namespace PersonalBudget
{
    public static class Constants
    {
		public const string dbName = "personalbudgetdb.sdf";
		/// <summary>
		/// Written into the connection string as Max Database Size, which SQL Server Compact reads
		/// in megabytes.
		/// </summary>
		public const int maxDBSize = 64;
		/// <summary>
		/// Custom date pattern: dd is the two-digit day and MMMM the full month name in the current
		/// culture, e.g. 05 March.
		/// </summary>
		public const string detailDateFormat = "dd MMMM";

        /// <summary>
        /// Navigation URIs relative to the app package; the about page uses the Assembly;component/
        /// form, which loads XAML from a referenced assembly.
        /// </summary>
        public const string main_page = "/mainpage.xaml";
        public const string rsa_page = "/mymainpage.xaml";
        public const string editreference_page = "/editreference.xaml";
        public const string editcategory_page = "/editcategoryrecord.xaml";
        public const string edittransaction_page = "/edittransactionrecord.xaml";
        public const string mainpanorama_page = "/PanoramaMainPage.xaml";
        public const string editspending_page = "/EditSpending.xaml";
        public const string editrevenue_page = "/EditRevenue.xaml";
        public const string editaccount_page = "/EditAccount.xaml";
        public const string editrevenuecategory_page = "/EditRevenueCategory.xaml";
        public const string currentperiod_page = "/CurrentPeriod.xaml";
        public const string reports_page = "/reports.xaml";
        public const string tablereport_page = "/ReportPages/table.xaml";
        public const string graphreport_page = "/ReportPages/graph.xaml";
        public const string piereport_page = "/ReportPages/pie.xaml";
        public const string reportsettings_page = "/ReportPages/ReportSettings.xaml";
        public const string camera_page = "/camerapage.xaml";
        public const string tiles_page = "/components/tiles.xaml";
        public const string exporter_page = "/components/exporter.xaml";
        public const string tutorial_page = "/tutorial.xaml";
        public const string about_page = "/YourLastAboutDialog;component/AboutPage.xaml";
        public const string edittransfer_page = "/EditTransfer.xaml";
        public const string settingsMainPage = "/settings/settingsmain.xaml";
        public const string settingsClearPage = "/settings/settingsclear.xaml";

		public const string appsettings_lastitem_report_table = "report_table_lastitem";
		public const string appsettings_lastitem_main = "main_lastitem";
		public const string appsettings_lastitem_reference = "reference_lastitem";

		/// <summary>
		/// GenerateCategories also uses the group limit, so the sample data holds exactly three
		/// categories.
		/// </summary>
		public const int maxCountOfGroupsForTrial = 3;
		public const int maxCountOfExpennseForTrial = 12;

        public const int first_without_photo = 1;
        public const int second_with_transfer = 2;

        public static class ProfileFields
        {
            public static string isRateMessageShown = "IS_RATE_MESSAGE_SHOWN";
            public static string isUserRateApp = "RATE_MESSAGE_RESULT";
            public static string lastShownDate = "LAST_SHOWN_DATE";
        }

    }

    public static class GlobalVariables
    {
        public static bool needUpdateCategoriesCollection = false;
        /// <summary>
        /// IsTrial() is called once, when GlobalVariables is first used; isTrial keeps that result
        /// unless code assigns to it.
        /// </summary>
        private static LicenseInformation li = new LicenseInformation();
        public static bool isTrial = li.IsTrial();

        /// <summary>
        /// Both dates hold the moment the class initializes, so the range is empty until a page
        /// sets them.
        /// </summary>
        public static DateTime currentStartDate = DateTime.Now;
        public static DateTime currentEndDate = DateTime.Now;
        public static bool needUpdateDate = true;
        /// <summary>
        /// The photo last taken on the camera page; it is null until something assigns it.
        /// </summary>
        public static System.Data.Linq.Binary capturedPhoto = null;

        /// <summary>
        /// Each period is built with the single-date constructor, so start equals end at
        /// initialization.
        /// </summary>
        public static Period spendingPeriod = new Period(DateTime.Now);
        public static Period incomingPeriod = new Period(DateTime.Now);
        public static Period planingPeriod = new Period(DateTime.Now);
        public static Period transferPeriod = new Period(DateTime.Now);

        public static class ReportSettings
        {
            /// <summary>
            /// The report pages name each type and grouping by what it shows; reports.xaml.cs passes the
            /// short names (type=graph|table|pie), so both names stand for one value.
            /// </summary>
            public enum ReportType { graph, table, pie, DynamicsOfExpenses = graph, ExpensesByGroups = table, StructureOfExpenses = pie }
            /// <summary>
            /// Like ReportType, several names share one value: ByGroups and Categories equal
            /// category, and ByGroupsWithExpenses equals expense. Parsing any alias gives the same
            /// value, but ToString on that value may return any of its names.
            /// </summary>
            public enum GroupByType { category, expense, ByGroups = category, Categories = category, ByGroupsWithExpenses = expense }

            /// <summary>
            /// Static auto-properties shared by the report pages; until assigned, Type is graph,
            /// GroupBy is category, both dates are DateTime.MinValue and Period is null.
            /// </summary>
            public static ReportType Type { get; set; }
            public static DateTime DateFrom { get; set; }
            public static DateTime DateTo { get; set; }
            public static GroupByType GroupBy { get; set; }
            public static string Period { get; set; }
        }
    }
	
	/// <summary>
	/// Only DataMember fields are serialized: start, end and str, while dateTime is left out.
	/// </summary>
	[DataContract]
	public class Period
	{
		[DataMember]
		public DateTime start;
		[DataMember]
		public DateTime end;
		[DataMember]
		public string str;
		DateTime dateTime;
		
		public Period(DateTime s, DateTime e)
		{
			start = s;
			end = e;
		}
		
		public Period(DateTime s, DateTime e, string _str)
		{
			start = s;
			end = e;
			str = _str;
		}
		
		/// <summary>
		/// Single-instant period: start and end hold the same value and str stays null.
		/// </summary>
		public Period(DateTime s)
		{
			start = end = s;
		}
	}

    public class DataUtils
    {
        /// <summary>
        /// Makes three expense items for each category already stored, so three categories give
        /// nine items named expense 0 to expense 2; setting Category also fills each item's
        /// CategoryId.
        /// </summary>
        public static List<TransactionItem> GenerateExpenses(TransactionDataContext db)
        {
            List<TransactionItem> items = new List<TransactionItem>();
            foreach (var category in db.Categories.Select(t => t))
            {
                for (int n = 0; n < 3; n++)
                {
                    TransactionItem item = new TransactionItem() 
                    { 
                        Category = category, Description = "description for expense " + n.ToString(), IsSpending = true, Name = "expense " + n.ToString()
                    };
                    items.Add(item);
                }
            }
            return items;
        }

        public static List<Category> GenerateCategories(TransactionDataContext db)
        {
            List<Category> items = new List<Category>();
            // Builds maxCountOfGroupsForTrial categories numbered from 0; their keys stay 0 until
            // they are inserted and submitted.
            for (int n = 0; n < Constants.maxCountOfGroupsForTrial; n++)
            {
                Category category = new Category() { Description = "descrition for category " + n.ToString(), Name = "category " + n.ToString() };
                items.Add(category);
            }
            return items;
        }

        public static List<Account> GenerateAccounts(TransactionDataContext db)
        {
            List<Account> items = new List<Account>();
            for (int n = 0; n < 3; n++)
            {
                Account account = new Account() { Name = "account " + n.ToString(), Description = "descrition for account " + n.ToString() };
                items.Add(account);
            }
            return items;
        }
        /// <summary>
        /// For every stored category and each of its items, adds three spendings, so 3 categories
        /// with 3 items each give 27. All of them use the first account, or null when no account
        /// exists.
        /// </summary>
        public static List<Spending> GenerateSpendings(TransactionDataContext db)
        {
            List<Spending> items = new List<Spending>();
            foreach (var category in db.Categories.Select(t => t))
            {
                foreach (var t in category.Transactions.Select(t => t))
                {
                    for (int n = 0; n < 3; n++)
                    {
                        Spending spending = new Spending()
                        {
                            Account = db.Accounts.FirstOrDefault(),
                            Category = category,
                            Date = DateTime.Now,
                            Description = "desc for spending " + n.ToString(),
                            Item = t,
                            Name = t.Name,
                            
                            
                        };
                        // Sample amount taken from the current second: second 30 gives about 37.5,
                        // and seconds 0 to 59 span 0 up to about 73.8 after rounding to one
                        // decimal.
                        spending.Sum = Math.Round(DateTime.Now.Second / 0.8, 1);
                        items.Add(spending);
                    }
                }
            }

            return items;
        }
    }
	
	public class TransactionDataContext : DataContext
	{
		/// <summary>
		/// Expands to Data Source=isostore:/personalbudgetdb.sdf; Max Database Size=64, which
		/// places the file in the app's isolated storage.
		/// </summary>
		public static string connectionString = string.Format("Data Source=isostore:/{0}; Max Database Size={1}", Constants.dbName, Constants.maxDBSize.ToString());
		public TransactionDataContext(string connectionString) : base(connectionString) { }
		public TransactionDataContext() : base(TransactionDataContext.connectionString) { }
		
		/// <summary>
		/// The DataContext base constructor fills these public Table fields, one for each mapped
		/// entity class; queries and inserts go through them.
		/// </summary>
		public Table<TransactionItem> Transactions;
		public Table<Category> Categories;
		public Table<Spending> Spendings;
		public Table<Revenue> Revenues;
		public Table<Account> Accounts;
		public Table<Transfer> Transfers;
	}
}
