/*
 * Drives the main panorama of a budget app. It loads spendings, revenues, accounts and transfers
 * from the local LINQ to SQL database into private collections, and the public properties pass
 * filtered copies of those collections, plus their formatted totals, to the list boxes and text
 * blocks. Each list has a period code (T, Y, W or M) stored in Profile under its own key: the
 * picker handlers work out the date range, save it and rebind their list, and the getters read the
 * stored period again on every call. The constructor fills the pickers and selects the stored
 * periods before it attaches the handlers and loads data, and OnNavigatedTo reloads everything
 * each time the page is shown. Context-menu handlers delete rows, adjust the owning account's Sum
 * so balances stay consistent, and reload the affected collections, while add and edit actions
 * open separate pages with ids in the query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using Microsoft.Phone.Shell;
using System.Data.Linq;
using Microsoft.Phone.Scheduler;
using System.Text;
using Microsoft.Phone.Data.Linq;
using System.Collections.ObjectModel;
using PersonalBudget.Components;
using System.IO.IsolatedStorage;
using PersonalBudget.Localization;
using Microsoft.Phone.Tasks;
using System.Globalization;

namespace PersonalBudget
{
    public partial class PanoramaMainPage : PhoneApplicationPage
	{
        /// <summary>
        /// Backing stores filled by FillCollections. Spendings dated after today go to
        /// _plannedSpendings and the rest to _spendings. Except for Accounts, the public properties
        /// return filtered copies rather than these instances.
        /// </summary>
        private ObservableCollection<Account> _accounts = new ObservableCollection<Account>(); 
        private List<Spending> _spendings = new List<Spending>();
        private List<Revenue> _revenues = new List<Revenue>();
        private ObservableCollection<Spending> _plannedSpendings = new ObservableCollection<Spending>();
        private ObservableCollection<Transfer> _transfers = new ObservableCollection<Transfer>();
        private bool shown = false;

        /// <summary>
        /// Returns the live collection itself, first replacing a null field with an empty one. A
        /// list bound to it therefore sees later Add and Clear calls made by UpdateAccounts.
        /// </summary>
        public ObservableCollection<Account> Accounts
        {
            get 
            {
                if (_accounts == null)
                    _accounts = new ObservableCollection<Account>();
                return _accounts;
 
            }
        }

        /// <summary>
        /// Adds up every account's Sum and formats it with one decimal. "0.0" follows the current
        /// culture, so a comma separator is swapped for a dot: 1234.56 becomes "1234.6", and no
        /// accounts gives "0.0".
        /// </summary>
        public string AccountSum
        {
            get
            {
                double sum = 0;

                var sumColl = from t in _accounts
                              select t.Sum;

                foreach (var s in sumColl)
                    sum += s;
                return sum.ToString("0.0").Replace(",", ".");
            }
        }

        /// <summary>
        /// Filters _spendings by the period stored under SpendingPeriod, comparing whole dates so
        /// both ends are inclusive. T and Y are recomputed from the clock on each call and written
        /// back, so a page left open past midnight moves to the new day. W and M keep the start and
        /// end saved when they were chosen.
        /// </summary>
        public List<Spending> Spendings
        {
            get 
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try
                {
                    // If reading or casting the stored value fails, period still holds the
                    // today-to-today range built above, and the catch only sets its code.
                    period = (Period)Profile.GetValue("SpendingPeriod");
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                    Profile.SetValue("SpendingPeriod", period);
                }
                catch (Exception)
                {
                    period.str = "T";
                }
                // A null field is replaced by an empty list, so the filter returns an empty result
                // instead of throwing.
                if (_spendings == null)
                    _spendings = new List<Spending>();

                // Query variable 

                var queryResult =
                                 from t in _spendings.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date)
                                 select  t;

                // ToList hands back a fresh list, so the list box shows new data only when
                // ItemsSource is assigned from this property again.
                return queryResult.ToList();
            }
        }

        /// <summary>
        /// Repeats the period logic of Spendings rather than calling it, and sums Sum over the same
        /// range. With no matching entries Sum() is 0 and the text is "0.0".
        /// </summary>
        public string SpendingSum
        {
            get
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try
                {
                    period = (Period)Profile.GetValue("SpendingPeriod");
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                    Profile.SetValue("SpendingPeriod", period);
                }
                catch (Exception)
                {
                    period.str = "T";
                }
                double result = _spendings.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date).Select(t => t.Sum).Sum();

                return result.ToString("0.0").Replace(",", ".");
            }
        }

        /// <summary>
        /// Same scheme as Spendings with the RevenuePeriod key. _revenues also holds future-dated
        /// revenues, because FillCollections does not split them.
        /// </summary>
        public List<Revenue> Revenues
        {
            get
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try {
                    period = (Period)Profile.GetValue("RevenuePeriod");
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                    Profile.SetValue("RevenuePeriod", period);
                }
                catch (Exception) {
                    period.str = "T";
                }
                if (_revenues == null)
                    _revenues = new List<Revenue>();
                
                //Query variable
                var queryResult =
                    from rev in _revenues.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date)
                    select rev;

                return queryResult.ToList();
            }
        }

        /// <summary>
        /// Total of the revenues whose date falls inside the stored RevenuePeriod, formatted with a
        /// dot separator like the other sums.
        /// </summary>
        public string RevenueSum
        {
            get
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try
                {
                    period = (Period)Profile.GetValue("RevenuePeriod");
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                    Profile.SetValue("RevenuePeriod", period);
                }
                catch (Exception)
                {
                    period.str = "T";
                }
                double result = _revenues.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date).Select(t => t.Sum).Sum();
                return result.ToString("0.0").Replace(",", ".");
            }
        }
        /// <summary>
        /// Filters _plannedSpendings by PlanPeriod. That list holds only entries dated after today,
        /// so the T range (today) gives an empty result, while W and M can reach later days of the
        /// current week or month.
        /// </summary>
        public ObservableCollection<Spending> PlannedSpendings
        {
            get
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try {
                    period = (Period)Profile.GetValue("PlanPeriod");
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                    Profile.SetValue("PlanPeriod", period);
                }
                catch (Exception) {
                    period.str = "T";
                }
                if (_plannedSpendings == null)
                    _plannedSpendings = new ObservableCollection<Spending>();
                
                // A new collection is built on each call, so changes to _plannedSpendings reach
                // the list box only when this property is read again.
                ObservableCollection<Spending> result = new ObservableCollection<Spending>(
                    _plannedSpendings.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date));

                return result;
            }
        }

        /// <summary>
        /// Totals every entry in _plannedSpendings without applying PlanPeriod.
        /// </summary>
        public string PlannedSpendingsSum
        {
            get
            {
                double result = _plannedSpendings.Select(t => t.Sum).Sum();

                return result.ToString("0.0").Replace(",", ".");
            }
        }

        /// <summary>
        /// Filters _transfers by TransferPeriod. Unlike the other getters it does not write the
        /// recomputed period back to Profile; only PeriodTransfer_SelectionChanged saves it.
        /// </summary>
        public ObservableCollection<Transfer> Transfers
        {            
            get
            {
                Period period = new Period(DateTime.Now, DateTime.Now);
                try 
                {
                    // As for the other lists, "T" and "Y" are moved to the current day.
                    period = (Period)Profile.GetValue("TransferPeriod");                    
                    switch (period.str)
                    {
                        case "T":
                            period.start = period.end = DateTime.Now;
                            break;
                        case "Y":
                            // Y uses the day before now for both ends, so the date-only filter
                            // matches exactly one whole day.
                            period.start = period.end = DateTime.Now.AddDays(-1);
                            break;
                    }
                }
                catch (Exception) {
                    period.str = "T";
                }
                if (_transfers == null)
                    _transfers = new ObservableCollection<Transfer>();

                ObservableCollection<Transfer> result = new ObservableCollection<Transfer>(
                    _transfers.Where(t => t.Date.Date >= period.start.Date && t.Date.Date <= period.end.Date));
                
                return result;
            }
        }

        /// <summary>
        /// Order matters here. The pickers get their items, then SetPeriods selects the stored
        /// periods while no handler is attached, so startup neither recomputes nor saves any range.
        /// Only after that are the handlers wired, the data loaded and DataContext set.
        /// </summary>
        public PanoramaMainPage()
		{
			InitializeComponent();

            // periods start
            List<Item> p = new List<Item>();            
            // These one-letter codes are what each Period stores in str and what every switch on
            // this page compares against; the display text comes from localized resources.
            p.Add(new Item(AppResources.LP_PERIOD_YESTERDAY, "Y"));
            p.Add(new Item(AppResources.LP_PERIOD_TODAY, "T"));
            p.Add(new Item(AppResources.LP_PERIOD_WEEK, "W"));
            p.Add(new Item(AppResources.LP_PERIOD_MONTH, "M"));

            PeriodSpending.ItemsSource = p;
            PeriodIncomes.ItemsSource = p;
            PeriodTransfer.ItemsSource = p;
            // The plan picker leaves out Y because planned spendings lie after today. The query is
            // deferred but is enumerated when the picker reads its items.
            PeriodPlan.ItemsSource = from t in p where t.Value != "Y" select t;
            
            // set default period for each panorama item
            SetPeriods();
            
            PeriodSpending.SelectionChanged += new SelectionChangedEventHandler(Period_SelectionChanged);
            PeriodIncomes.SelectionChanged += new SelectionChangedEventHandler(PeriodIncomes_SelectionChanged);
            PeriodPlan.SelectionChanged += new SelectionChangedEventHandler(PeriodPlan_SelectionChanged);
            PeriodTransfer.SelectionChanged += new SelectionChangedEventHandler(PeriodTransfer_SelectionChanged);
            // periods end

            // get data start
            FillCollections();
            // get data end

            SetLabelsForAppBarButtons();

            // Set last, so bindings in the page first evaluate after the collections have been
            // filled.
            DataContext = this;
		}
        
        /// <summary>
        /// Selects, in each picker, the item whose code matches the stored Period. First throws
        /// when the key is missing, the cast fails or no item matches (for example a stored Y in
        /// the plan picker), and the catch then selects T. Only the selection changes; the stored
        /// Period is left as it is.
        /// </summary>
        private void SetPeriods(){
            // income's panorama start
            try
            {
                Period period = (Period)Profile.GetValue("RevenuePeriod");
                PeriodIncomes.SelectedItem =
                    PeriodIncomes.Items.OfType<Item>().First(i => i.Value == period.str);
            }
            catch (Exception)
            {
                PeriodIncomes.SelectedItem =
                    PeriodIncomes.Items.OfType<Item>().First(i => i.Value == "T");
            }

            // income's panorama end

            // plan's panorama start
            
            try
            {
                Period period = (Period)Profile.GetValue("PlanPeriod");
                PeriodPlan.SelectedItem =
                    PeriodPlan.Items.OfType<Item>().First(i => i.Value == period.str);
            }
            catch (Exception)
            {
                PeriodPlan.SelectedItem =
                    PeriodPlan.Items.OfType<Item>().First(i => i.Value == "T");
            }
            // plan's panorama end

            // spending's panorama start

            try
            {
                Period period = (Period)Profile.GetValue("SpendingPeriod");
                PeriodSpending.SelectedItem =
                    PeriodSpending.Items.OfType<Item>().First(i => i.Value == period.str);
            }
            catch (Exception)
            {
                PeriodSpending.SelectedItem =
                    PeriodSpending.Items.OfType<Item>().First(i => i.Value == "T");
            }
            
            // spending's panorama end

            //transfer's panorama start
            try
            {
                Period period = (Period)Profile.GetValue("TransferPeriod");
                PeriodTransfer.SelectedItem =
                    PeriodTransfer.Items.OfType<Item>().First(i => i.Value == period.str);
            }
            catch (Exception)
            {
                PeriodTransfer.SelectedItem =
                    PeriodTransfer.Items.OfType<Item>().First(i => i.Value == "T");
            }
            
            //transfer's panorama end
        }

        #region handler for selected period
       
        /// <summary>
        /// Turns the chosen code into a date range in GlobalVariables.planingPeriod, saves it under
        /// PlanPeriod with the code, and refreshes the sum and list. The refresh runs even when no
        /// item was added, for example when the selection is cleared.
        /// </summary>
        private void PeriodPlan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item period;
            DateTime now = DateTime.Now;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                period = (Item)e.AddedItems[0];
                switch (period.Value)
                {
                    case "T":
                        GlobalVariables.planingPeriod.start = now;
                        GlobalVariables.planingPeriod.end = now;
                        break;
                    case "Y":
                        GlobalVariables.planingPeriod.start = now.AddDays(-1);
                        GlobalVariables.planingPeriod.end = now.AddDays(-1);
                        break;
                    case "W":
                        // Weeks run Monday to Sunday. DayOfWeek counts Sunday as 0, so it is
                        // remapped to 7. On a Wednesday (3) the start is now minus 2 days, a
                        // Monday, and the end is six days later, a Sunday. On a Sunday (7) the
                        // start is six days back.
                        int offsetToFirstDay = (int)now.DayOfWeek;
                        if (offsetToFirstDay == 0)
                            offsetToFirstDay = 7;
                        DateTime FirstDayOfWeek = now.AddDays(-offsetToFirstDay + 1);
                        DateTime EndDayOfWeek = FirstDayOfWeek.AddDays(6);

                        GlobalVariables.planingPeriod.start = FirstDayOfWeek;
                        GlobalVariables.planingPeriod.end = EndDayOfWeek;
                        break;
                    case "M":
                        // The end is day 1 plus the month's length minus one: 1 + 29 gives day 30
                        // for a 30-day month. The start here is midnight while T, Y and W keep the
                        // current time, which the date-only filters ignore.
                        DateTime MonthStartDay = new DateTime(now.Year, now.Month, 1);
                        DateTime MonthEndDay = MonthStartDay.AddDays(DateTime.DaysInMonth(now.Year, now.Month) - 1);

                        GlobalVariables.planingPeriod.start = MonthStartDay;
                        GlobalVariables.planingPeriod.end = MonthEndDay;
                        break;
                }
                // The code is saved with start and end so the getters know whether to recompute
                // the range and SetPeriods can select the item again.
                Profile.SetValue("PlanPeriod", new Period(GlobalVariables.planingPeriod.start, GlobalVariables.planingPeriod.end, period.Value));
            }
            tbPlannedSpendingsSum.Text = PlannedSpendingsSum;
            lbPlannedSpendings.ItemsSource = PlannedSpendings;
        }

        /// <summary>
        /// Same range computation as the plan handler, writing GlobalVariables.transferPeriod and
        /// the TransferPeriod key. Only the transfer list is rebound, since no transfer total is
        /// shown.
        /// </summary>
        private void PeriodTransfer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item period;
            DateTime now = DateTime.Now;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                period = (Item)e.AddedItems[0];
                switch (period.Value)
                {
                    case "T":
                        GlobalVariables.transferPeriod.start = now;
                        GlobalVariables.transferPeriod.end = now;
                        break;
                    case "Y":
                        GlobalVariables.transferPeriod.start = now.AddDays(-1);
                        GlobalVariables.transferPeriod.end = now.AddDays(-1);
                        break;
                    case "W":
                        int offsetToFirstDay = (int)now.DayOfWeek;
                        if (offsetToFirstDay == 0)
                            offsetToFirstDay = 7;
                        DateTime FirstDayOfWeek = now.AddDays(-offsetToFirstDay + 1);
                        DateTime EndDayOfWeek = FirstDayOfWeek.AddDays(6);

                        GlobalVariables.transferPeriod.start = FirstDayOfWeek;
                        GlobalVariables.transferPeriod.end = EndDayOfWeek;
                        break;
                    case "M":
                        DateTime MonthStartDay = new DateTime(now.Year, now.Month, 1);
                        DateTime MonthEndDay = MonthStartDay.AddDays(DateTime.DaysInMonth(now.Year, now.Month) - 1);

                        GlobalVariables.transferPeriod.start = MonthStartDay;
                        GlobalVariables.transferPeriod.end = MonthEndDay;
                        break;
                }
                Profile.SetValue("TransferPeriod", new Period(GlobalVariables.transferPeriod.start, GlobalVariables.transferPeriod.end, period.Value));
            }
            lbTransfers.ItemsSource = Transfers;
        }

        /// <summary>
        /// Same computation for revenues: it fills GlobalVariables.incomingPeriod, saves
        /// RevenuePeriod, and refreshes tbRevenueSum and lbRevenues.
        /// </summary>
        private void PeriodIncomes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item period;
            DateTime now = DateTime.Now;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                period = (Item)e.AddedItems[0];
                switch (period.Value)
                {
                    case "T":
                        GlobalVariables.incomingPeriod.start = now;
                        GlobalVariables.incomingPeriod.end = now;
                        break;
                    case "Y":
                        GlobalVariables.incomingPeriod.start = now.AddDays(-1);
                        GlobalVariables.incomingPeriod.end = now.AddDays(-1);
                        break;
                    case "W":
                        int offsetToFirstDay = (int)now.DayOfWeek;
                        if (offsetToFirstDay == 0)
                            offsetToFirstDay = 7;
                        DateTime FirstDayOfWeek = now.AddDays(-offsetToFirstDay + 1);
                        DateTime EndDayOfWeek = FirstDayOfWeek.AddDays(6);

                        GlobalVariables.incomingPeriod.start = FirstDayOfWeek;
                        GlobalVariables.incomingPeriod.end = EndDayOfWeek;
                        break;
                    case "M":
                        DateTime MonthStartDay = new DateTime(now.Year, now.Month, 1);
                        DateTime MonthEndDay = MonthStartDay.AddDays(DateTime.DaysInMonth(now.Year, now.Month) - 1);

                        GlobalVariables.incomingPeriod.start = MonthStartDay;
                        GlobalVariables.incomingPeriod.end = MonthEndDay;
                        break;
                }
                Profile.SetValue("RevenuePeriod", new Period(GlobalVariables.incomingPeriod.start, GlobalVariables.incomingPeriod.end, period.Value));
            }
            tbRevenueSum.Text = RevenueSum;
            lbRevenues.ItemsSource = Revenues;
        }

        /// <summary>
        /// Handles the spending picker with GlobalVariables.spendingPeriod and the SpendingPeriod
        /// key. Unlike the other three handlers, it refreshes the sum and list only inside the
        /// branch, so an event with no added item changes nothing on screen.
        /// </summary>
        private void Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item period;
            DateTime now = DateTime.Now;
            if (e.AddedItems != null && e.AddedItems.Count > 0) 
            {                
                period = (Item)e.AddedItems[0];
                switch (period.Value){
                    case "T":
                        GlobalVariables.spendingPeriod.start = now;
                        GlobalVariables.spendingPeriod.end = now;
                        break;
                    case "Y":
                        GlobalVariables.spendingPeriod.start = now.AddDays(-1);
                        GlobalVariables.spendingPeriod.end = now.AddDays(-1);
                        break;
                    case "W":
                        int offsetToFirstDay = (int)now.DayOfWeek;
                        if (offsetToFirstDay == 0)
                            offsetToFirstDay = 7;
                        DateTime FirstDayOfWeek = now.AddDays(-offsetToFirstDay + 1);
                        DateTime EndDayOfWeek = FirstDayOfWeek.AddDays(6);

                        GlobalVariables.spendingPeriod.start = FirstDayOfWeek;
                        GlobalVariables.spendingPeriod.end = EndDayOfWeek;
                        break;
                    case "M":
                        DateTime MonthStartDay = new DateTime(now.Year, now.Month, 1);
                        DateTime MonthEndDay = MonthStartDay.AddDays(DateTime.DaysInMonth(now.Year, now.Month) - 1);

                        GlobalVariables.spendingPeriod.start = MonthStartDay;
                        GlobalVariables.spendingPeriod.end = MonthEndDay;
                        break;                    
                }
                Profile.SetValue("SpendingPeriod", new Period(GlobalVariables.spendingPeriod.start, GlobalVariables.spendingPeriod.end, period.Value));
                // Both refreshes read the Period just saved, so they have to come after SetValue.
                tbSpendingSum.Text = SpendingSum;
                lbSpendings.ItemsSource = Spendings;      
            }
        }
        #endregion

        #region Label for buttons

        /// <summary>
        /// Sets localized captions by position, so the indexes must match the order of the add
        /// button and the seven menu items declared for the application bar. An entry of another
        /// type makes the as cast yield null, and the Text assignment then throws.
        /// </summary>
        private void SetLabelsForAppBarButtons() {
            ApplicationBarIconButton mainBar = ApplicationBar.Buttons[0] as
                    ApplicationBarIconButton;
            mainBar.Text = AppResources.GLOBAL_ACTION_ADD;

            ApplicationBarMenuItem barMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_EDIT_REFERENCE;
            barMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_REPORTS;
            barMenuItem = ApplicationBar.MenuItems[2] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_TILES;
            barMenuItem =ApplicationBar.MenuItems[3] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_EXPORT;
            barMenuItem = ApplicationBar.MenuItems[4] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.SETTINGSPAGE_TITLE;
            barMenuItem = ApplicationBar.MenuItems[5] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_HELP;
            barMenuItem = ApplicationBar.MenuItems[6] as ApplicationBarMenuItem;
            barMenuItem.Text = AppResources.MAINPAGE_APPBAR_ABOUT;
        }
        #endregion

        #region data collections
        /// <summary>
        /// Replaces all five backing collections with empty ones and reloads them through one data
        /// context. A missing database is created and stamped with Constants.second_with_transfer
        /// directly; in that case the collections stay empty and no list is rebound here. An
        /// existing database is first upgraded by UpdateDatabaseSchema, and only then are its
        /// tables read.
        /// </summary>
        private void FillCollections()
        {
            _spendings = new List<Spending>();
            _revenues = new List<Revenue>();
            _accounts = new ObservableCollection<Account>();
            _plannedSpendings = new ObservableCollection<Spending>();
            _transfers = new ObservableCollection<Transfer>();
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();

                    DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
                    dbUpdater.DatabaseSchemaVersion = Constants.second_with_transfer;
                    dbUpdater.Execute();
                }
                else
                {
                    UpdateDatabaseSchema(db);
                    // Entries dated after today are planned, and today or earlier are actual.
                    // Comparing .Date ignores the time of day, so an entry at any hour today
                    // counts as actual.
                    foreach (var spending in db.Spendings.Select(t => t))
                        if (spending.Date.Date > DateTime.Now.Date.Date)
                            _plannedSpendings.Add(spending);
                        else
                            _spendings.Add(spending);
                    // Each list box is bound through its filtering property right after its source
                    // has been filled.
                    lbSpendings.ItemsSource = Spendings;
                    lbPlannedSpendings.ItemsSource = PlannedSpendings;
                    foreach (var revenue in db.Revenues.Select(t => t))
                        _revenues.Add(revenue);
                    lbRevenues.ItemsSource = Revenues;
                    foreach (var account in db.Accounts.Select(t => t))
                        _accounts.Add(account);
                    lbAccounts.ItemsSource = Accounts;
                    _transfers = new ObservableCollection<Transfer>(db.Transfers.Select(t => t));
                    lbTransfers.ItemsSource = Transfers;
                }
            }
        }

        /// <summary>
        /// Appends to the existing collections without clearing them, so calling it on filled
        /// collections duplicates entries. The object parameter is not read.
        /// </summary>
        private void FillSpendings(object obj)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                foreach (var spending in db.Spendings.Select(t => t))
                    if (spending.Date.Date > DateTime.Now.Date.Date)
                        _plannedSpendings.Add(spending);
                    else
                        _spendings.Add(spending);
            }
        }

        /// <summary>
        /// Appends every revenue to _revenues without clearing it first; the parameter is not read.
        /// </summary>
        private void FillRevenues(object obj)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {                

                foreach (var revenue in db.Revenues.Select(t => t))
                    _revenues.Add(revenue);
            }
        }

        /// <summary>
        /// Appends every account to _accounts without clearing it first; the parameter is not read.
        /// </summary>
        private void FillAccounts(object obj)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                foreach (var account in db.Accounts.Select(t => t))
                    _accounts.Add(account);
            }
        }
        #endregion

        #region database manipulations

        
        
        /// <summary>
        /// Upgrades an existing database step by step from its stored version. Version 0 gets the
        /// Photo column on Spending and is recorded as 1 before the Transfer table is added, so if
        /// the second step fails the next start resumes at case 1. Any other version falls through
        /// untouched. Failures appear as a message box and are not rethrown, so FillCollections
        /// goes on to read the tables.
        /// </summary>
        private void UpdateDatabaseSchema(TransactionDataContext db)
        {
            DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
            try
            {
                switch (dbUpdater.DatabaseSchemaVersion)
                {
                    case 0:
                        dbUpdater.AddColumn<Spending>("Photo");
                        dbUpdater.DatabaseSchemaVersion = 1;
                        dbUpdater.Execute();
                        dbUpdater.AddTable<Transfer>();
                        dbUpdater.DatabaseSchemaVersion = Constants.second_with_transfer;
                        dbUpdater.Execute();
                        break;
                    case 1:
                        dbUpdater.AddTable<Transfer>();
                        dbUpdater.DatabaseSchemaVersion = Constants.second_with_transfer;
                        dbUpdater.Execute();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Seeds sample data, filling each table only when it is empty. The order matters: expenses
        /// look up the food category by name, and spendings read categories, accounts and
        /// transaction items, so each group is submitted before the next is generated.
        /// </summary>
        private void GenerateData()
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                    db.CreateDatabase();

                if (!db.Accounts.Any())
                {
                    var accounts = GenerateAccounts(db);
                    db.Accounts.InsertAllOnSubmit(accounts);
                    db.SubmitChanges();
                }

                if (!db.Categories.Any())
                {
                    var categories = GenerateCategories(db);
                    db.Categories.InsertAllOnSubmit(categories);
                    db.SubmitChanges();
                }

                if (!db.Transactions.Any())
                {
                    var expenses = GenerateExpenses(db);
                    db.Transactions.InsertAllOnSubmit(expenses);
                    db.SubmitChanges();
                }

                if (!db.Spendings.Any())
                {
                    var spendings = GenerateSpendings(db);
                    db.Spendings.InsertAllOnSubmit(spendings);
                    db.SubmitChanges();
                }

                if (!db.Revenues.Any())
                {
                    var revenues = GenerateRevenues(db);
                    db.Revenues.InsertAllOnSubmit(revenues);
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Builds three unsaved transaction items under the category named food. When that category
        /// is not found, FirstOrDefault yields null and the items get no category. The caller
        /// inserts and submits them.
        /// </summary>
        public static List<TransactionItem> GenerateExpenses(TransactionDataContext db)
        {
            List<TransactionItem> result = new List<TransactionItem>();
            Category category = db.Categories.Where(t => t.Name == "food").Select(t => t).FirstOrDefault();
            
            TransactionItem meat = new TransactionItem
            {
                Category = category,
                Description = "duck, pig, cow",
                IsSpending = true,
                Name = "meat"
            };
            TransactionItem fruits = new TransactionItem
            {
                Category = category,
                Description = "apples, bananas, etc.",
                IsSpending = true,
                Name = "fruits"
            };
            TransactionItem vegetables = new TransactionItem
            {
                Category = category,
                Description = "all",
                IsSpending = true,
                Name = "vegetables"
            };
            result.Add(meat);
            result.Add(fruits);
            result.Add(vegetables);

            return result;
        }

        /// <summary>
        /// Returns three unsaved categories. The name food matters, because GenerateExpenses and
        /// GenerateSpendings find that category by it.
        /// </summary>
        public static List<Category> GenerateCategories(TransactionDataContext db)
        {
            List<Category> result = new List<Category>();
            Category foods = new Category
            {
                Description = "meat, fruits, vegetables, etc.",
                Name = "food"
            };

            Category transport = new Category
            { 
                Description = "taxi and other",
                Name = "transport"
            };

            Category clothes = new Category{
                 Description = "shoes, underwear, shirts, etc.",
                 Name = "clothes"
            };
            result.Add(foods);
            result.Add(transport);
            result.Add(clothes);
            
            return result;
        }

        /// <summary>
        /// Returns two unsaved accounts; the one named cash is looked up by GenerateSpendings.
        /// </summary>
        public static List<Account> GenerateAccounts(TransactionDataContext db)
        {
            List<Account> result = new List<Account>();

            Account mainCard = new Account 
            { 
                Name = "card",
                Description = "main card"
            };

            Account cash = new Account
            {
                Name = "cash",
                Description = "in my wallet"
            };

            result.Add(mainCard);
            result.Add(cash);

            return result;
        }

        /// <summary>
        /// For each category, creates count * 2 + 2 spendings cycling through that category's
        /// transaction items. For example, 3 items give 8 spendings dated from today back to seven
        /// days ago, using item i % 3. Categories without items are skipped.
        /// </summary>
        public static List<Spending> GenerateSpendings(TransactionDataContext db)
        {
            List<Spending> result = new List<Spending>();

            Category category = db.Categories.Where(t => t.Name == "food").Select(t => t).FirstOrDefault();
            Account account = db.Accounts.Where(t => t.Name == "cash").Select(t => t).FirstOrDefault();

            List<Account> accounts = db.Accounts.ToList<Account>();

            foreach (Category cat in db.Categories){
                // Seeding Random with the category id picks one account index in [0,
                // accounts.Count) per category, the same on every run for a given id. Floor leaves
                // the integer unchanged.
                double n = Math.Floor((double)new Random(cat.CategoryId + 1).Next(accounts.Count));
                List<TransactionItem> transactionItems = (from ti in db.Transactions where ti.Category.CategoryId == cat.CategoryId select ti).ToList();
                int count = transactionItems.Count;
                if (count == 0) continue;

                for (int i = 0; i < count * 2 + 2; i++)
                {
                    TransactionItem ti = transactionItems[i % count];
                    // The amount is the current second (0 to 59) times a random fraction times
                    // 12.5, rounded to one decimal. It therefore lies from 0 up to just below
                    // 737.5, and is 0 whenever the clock reads second 0.
                    Spending spending = new Spending
                    {
                        Account = accounts[Convert.ToInt32(n)],
                        Category = cat,
                        Date = DateTime.Now.AddDays(-i),
                        Description = cat.Name,
                        Item = ti,
                        Name = ti.Name,
                        Sum = Math.Round(DateTime.Now.Second * (new Random()).NextDouble() * 10 / 0.8, 1)
                    };
                    result.Add(spending);
                }
            }
            return result;
        }

        /// <summary>
        /// Makes 100 revenues on the first account, dated now plus (-1)^i * i days. i = 0, 1, 2, 3
        /// give offsets 0, -1, +2, -3, so odd entries lie in the past and even ones in the future.
        /// Amounts use the same formula as GenerateSpendings.
        /// </summary>
        public static List<Revenue> GenerateRevenues(TransactionDataContext db)
        {
            List<Revenue> result = new List<Revenue>();

            Account account = db.Accounts.FirstOrDefault();

            for (int i = 0; i < 100; i++)
            {
                var item = new Revenue
                {
                    Account = account,
                    Date = DateTime.Now.AddDays(Math.Pow(-1, i) * i),
                    Description = "test",
                    Name = "test",
                    Sum = Math.Round(DateTime.Now.Second * (new Random()).NextDouble() * 10 / 0.8, 1)
                };
                result.Add(item);
            }

            return result;
        }
        #endregion

        #region handlers for button AddNewEntry


        /// <summary>
        /// May first show the rating prompt, then opens the editor that matches the selected
        /// panorama item. The prompt appears only if the user has not rated and at least two days
        /// have passed since the stored date. Cancel restarts that wait; OK marks the app as rated
        /// and opens the store review page. A selected item whose Name matches no case opens
        /// nothing.
        /// </summary>
        private void AddNewItem_Click(object sender, EventArgs e)
        {
            if (!isUserRateApp() && itsTimeToShowRateDialog()){
                var resultMessage = MessageBox.Show(AppResources.MESSAGE_PLEASE_RATE, "", MessageBoxButton.OKCancel);
                if (resultMessage == MessageBoxResult.Cancel){
                    Profile.SetValue("LastShowRateDialogDate", DateTime.Now.Date);
                    Profile.SetValue(Constants.ProfileFields.isUserRateApp, false);
                }
                else{
                    Profile.SetValue(Constants.ProfileFields.isUserRateApp, true);
                    var marketPlaceReviewTask = new MarketplaceReviewTask();
                    marketPlaceReviewTask.Show();
                }
            }

            // The switch relies on the Name values given to the panorama items in the page's XAML.
            var selectedPivotItem = (Microsoft.Phone.Controls.PivotItem)MainPanorama.SelectedItem;
            switch (selectedPivotItem.Name)
            {
                case "SpendingPanoramaItem":
                    AddNewExpense(false);
                    break;
                case "RevenuesPanoramaItem":
                    AddNewRevenue();
                    break;
                case "AccountsPanoramaItem":
                    AddNewAccount();
                    break;
                case "PlannedSpendingsPanoramaItem":
                    AddNewPlannedSpending();
                    break;
                case "TransfersPanoramaItem":
                    AddNewTransfer();
                    break;
            }
        }

        /// <summary>
        /// Reads the stored rated flag and treats a missing key as not rated.
        /// </summary>
        private bool isUserRateApp()
        {
            bool result = false;
            object profileValue;
            if (Profile.TryGetValue(Constants.ProfileFields.isUserRateApp, out profileValue))
            {
                result = (bool)profileValue;
            }
            return result;
        }

        /// <summary>
        /// Compares calendar days, so a date stored on one day allows the prompt two days later
        /// whatever the hour. On the first call no date exists: it stores today and a false flag
        /// and returns false, so the prompt can first appear two days after first use.
        /// </summary>
        private bool itsTimeToShowRateDialog(){
            bool result = false;
            object profileValue;
            if (Profile.TryGetValue("LastShowRateDialogDate", out profileValue)){
                DateTime previousDateValue = (DateTime)profileValue;
                DateTime now = DateTime.Now;
                result = (now.Date - previousDateValue.Date).Days >= 2;
            }
            else{
                Profile.SetValue("LastShowRateDialogDate", DateTime.Now.Date);
                Profile.SetValue(Constants.ProfileFields.isUserRateApp, false);
            }
            return result;
        }

        /// <summary>
        /// Returns true at once if the stored flag says rated. Otherwise it returns the result of
        /// ShowRateMessage, which also saves that answer.
        /// </summary>
        private bool ShowRateMessageResult()
        {
            object isUserRateApp;

            if (Profile.TryGetValue(Constants.ProfileFields.isUserRateApp, out isUserRateApp))
            {
                if (!((bool)isUserRateApp))
                    isUserRateApp = ShowRateMessage();
            }
            else
                isUserRateApp = ShowRateMessage();
            return (bool)isUserRateApp;
        }

        /// <summary>
        /// Shows the prompt only when ItsTimeToShow allows. OK stores the rated flag and opens the
        /// review page, and Cancel stores false. When the prompt is not due, it returns false
        /// without touching Profile.
        /// </summary>
        private bool ShowRateMessage()
        {
            bool result = false;
            if (ItsTimeToShow())
            {
                var resultMessage = MessageBox.Show(AppResources.MESSAGE_PLEASE_RATE, "", MessageBoxButton.OKCancel);
                result = resultMessage == MessageBoxResult.OK;
                if (result)
                {
                    Profile.SetValue(Constants.ProfileFields.isUserRateApp, true);
                    MarketplaceReviewTask marketPlaceReviewTask = new MarketplaceReviewTask();
                    marketPlaceReviewTask.Show();
                }
                else
                    Profile.SetValue(Constants.ProfileFields.isUserRateApp, false);
            }
            return result;
        }

        /// <summary>
        /// Uses its own lastShownDate key and a gap of three days measured as elapsed time, so 2
        /// days 23 hours gives Days = 2 and false. The date is rewritten only when the result is
        /// true, and a missing key gives false without storing anything.
        /// </summary>
        private bool ItsTimeToShow()
        {
            object shown = false;
            if (Profile.TryGetValue(Constants.ProfileFields.lastShownDate, out shown))
            {
                shown = (DateTime.Now - (DateTime)shown).Days >= 3;
            }
            else
                shown = false;
            if ((bool)shown)
                Profile.SetValue(Constants.ProfileFields.lastShownDate, DateTime.Now);
            return (bool)shown;
        }

        /// <summary>
        /// Reloads the spending by id from the given context and returns its ToString text; First
        /// throws if no row has that id.
        /// </summary>
        public string Serialaize(TransactionDataContext db, Spending spending)
        {
            StringBuilder result;
            result = new StringBuilder();
            result.Append(db.Spendings.Where(t => t.SpendingId == spending.SpendingId).First().ToString());
            return result.ToString();
        }

        /// <summary>
        /// bool.ToString puts True or False into the query string that the edit page reads.
        /// </summary>
        private void AddNewExpense(bool isPlanned)
        {
            NavigationService.Navigate(new Uri("/EditSpending.xaml?isplanned=" + isPlanned.ToString(), UriKind.RelativeOrAbsolute));
        }

        private void AddNewRevenue(){
            NavigationService.Navigate(new Uri("/EditRevenue.xaml", UriKind.RelativeOrAbsolute));
        }

        private void AddNewAccount(){
            NavigationService.Navigate(new Uri("/EditAccount.xaml", UriKind.RelativeOrAbsolute));
        }

        private void AddNewPlannedSpending(){
            AddNewExpense(true);
        }

        private void AddNewTransfer()
        {
            NavigationService.Navigate(new Uri("/EditTransfer.xaml", UriKind.RelativeOrAbsolute));
        }
 
        #endregion

        #region handlers about button points

        private void EditReferenceAppBarMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/editreference.xaml", UriKind.RelativeOrAbsolute));
        }

        private void GoToAboutPage_Click(object sender, EventArgs e)
        {
            // The assembly;component form of the path points to a page inside a referenced
            // assembly.
            NavigationService.Navigate(new Uri("/YourLastAboutDialog;component/AboutPage.xaml", UriKind.Relative));
        }

        private void GoToHelpPage_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/tutorial.xaml", UriKind.RelativeOrAbsolute));
        }

        private void Reports_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/reports.xaml", UriKind.RelativeOrAbsolute));
        }

        private void Tiles_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/components/tiles.xaml", UriKind.RelativeOrAbsolute));
        }

        private void Export_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/components/exporter.xaml", UriKind.RelativeOrAbsolute));
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/settings/settingsmain.xaml", UriKind.RelativeOrAbsolute));
        }

        #endregion

        #region handlers for context menu item tapped for spending

        /// <summary>
        /// The menu item's DataContext is the spending of the tapped row. Its id is passed with
        /// isplanned=false so the editor opens an existing actual spending.
        /// </summary>
        private void EditSpendingMI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Spending selectedSpending = (Spending)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            NavigationService.Navigate(new Uri("/EditSpending.xaml?new=false&isplanned=false&id=" + selectedSpending.SpendingId, UriKind.RelativeOrAbsolute));
            
        }

        /// <summary>
        /// After confirmation, removes the spending and credits its amount back to its account in
        /// one SubmitChanges, then reloads spendings and accounts. The two labels are updated
        /// arithmetically rather than recomputed: a shown total of 50 and a deleted 12.5 give 37.5,
        /// and the account total rises by 12.5. If the database does not exist, it is only created.
        /// </summary>
        private void DeleteSpendingMI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_DELETING_SPENDING, ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Spending).Name), "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                using (TransactionDataContext db = new TransactionDataContext())
                {
                    if (!db.DatabaseExists())
                        db.CreateDatabase();
                    else
                    {
                        int deletingSpendingId = ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Spending).SpendingId;
                        double tb = 0;
                        // The label was written with a dot separator, so it is parsed with the
                        // invariant culture; if parsing fails, tb stays 0.
                        double.TryParse(tbSpendingSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out tb);
                        Spending deletingSpending = db.Spendings.Where(t => t.SpendingId == deletingSpendingId).Select(t => t).FirstOrDefault();
                        double extSum = deletingSpending.Sum;
                        Account account = db.Accounts.Where(t => t.AccountId == deletingSpending.Account.AccountId).First();
                        if (deletingSpending != null)
                        {
                            account.Sum = account.Sum + extSum;
                            db.Spendings.DeleteOnSubmit(deletingSpending);
                            // ContinueOnConflict makes LINQ to SQL attempt every pending change
                            // and report any conflicts together afterwards.
                            db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        UpdateSpendings(db);
                        UpdateAccounts(db);
                        // G formatting can show more than one decimal, unlike the "0.0" used by
                        // the sum properties.
                        tbSpendingSum.Text = (tb - extSum).ToString("G").Replace(",", ".");
                        tbAccountSum.Text = (double.Parse(tbAccountSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture) + extSum).ToString("G").Replace(",", ".");
                    }
                }
            }
        }
        
        /// <summary>
        /// Refills _spendings in place with entries dated today or earlier and rebinds through
        /// Spendings; _plannedSpendings is left alone.
        /// </summary>
        private void UpdateSpendings(TransactionDataContext db){
            _spendings.Clear();
            foreach (var spending in db.Spendings.Select(t => t)){
                if (spending.Date.Date <= DateTime.Now.Date.Date)
                    _spendings.Add(spending);
            }
            lbSpendings.ItemsSource = Spendings;
        }
        #endregion
        #region handlers for context menu item tapped for revenue

        /// <summary>
        /// Loads spendings dated from tomorrow's midnight on, the same set FillCollections treats
        /// as planned, into a new collection that replaces the old one, then rebinds through
        /// PlannedSpendings.
        /// </summary>
        private void UpdatePlanSpendings(TransactionDataContext db)
        {
            _plannedSpendings.Clear();
            _plannedSpendings = new ObservableCollection<Spending>(from spending in db.Spendings where spending.Date >= DateTime.Now.Date.AddDays(1) select spending);
            lbPlannedSpendings.ItemsSource = PlannedSpendings;
        }

        /// <summary>
        /// Refills the existing account collection in place, so any holder of it sees the change,
        /// then rebinds the list.
        /// </summary>
        private void UpdateAccounts(TransactionDataContext db)
        {
            _accounts.Clear();
            foreach (var account in db.Accounts.Select(t => t))
            {
                _accounts.Add(account);
            }
            lbAccounts.ItemsSource = Accounts;
        }


        /// <summary>
        /// The revenue editor takes the id under the revenueid key, not id.
        /// </summary>
        private void EditRevenueMI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Revenue selectedRevenue = (Revenue)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            NavigationService.Navigate(new Uri("/EditRevenue.xaml?new=false&revenueid=" + selectedRevenue.RevenueId, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Mirrors spending deletion with the opposite sign. The revenue's amount is taken off its
        /// account, and both the revenue label and the account total drop by it: 200 shown with 30
        /// deleted leaves 170.
        /// </summary>
        private void DeleteRevenueMI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           var result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_DELETING_REVENUE, ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Revenue).Name), "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                using (TransactionDataContext db = new TransactionDataContext())
                {
                    if (!db.DatabaseExists())
                        db.CreateDatabase();
                    else
                    {
                        double deletingSum, consumedSum;
                        int deletingRevenueId = ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Revenue).RevenueId;
                        Revenue deletingRevenue = db.Revenues.Where(t => t.RevenueId == deletingRevenueId).Select(t => t).FirstOrDefault();
                        deletingSum = 0; consumedSum = 0;
                        double.TryParse(tbRevenueSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out consumedSum);
                        Account account = db.Accounts.Where(t => t.AccountId == deletingRevenue.Account.AccountId).First();
                        if (deletingRevenue != null)
                        {
                            deletingSum = deletingRevenue.Sum;
                            account.Sum = account.Sum - deletingSum;
                            db.Revenues.DeleteOnSubmit(deletingRevenue);
                            db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        UpdateRevenues(db);                        
                        UpdateAccounts(db);
                        tbRevenueSum.Text = (consumedSum - deletingSum).ToString("G").Replace(",", ".");
                        tbAccountSum.Text = (double.Parse(tbAccountSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture) - deletingSum).ToString("G").Replace(",", ".");
                    }
                }
            }
        }

        /// <summary>
        /// Refills in place with all revenues, future-dated ones included, and rebinds through the
        /// Revenues filter.
        /// </summary>
        private void UpdateRevenues(TransactionDataContext db)
        {
            _revenues.Clear();
            foreach (var revenue in db.Revenues.Select(t => t))
            {
                _revenues.Add(revenue);
            }
            lbRevenues.ItemsSource = Revenues;
        }
        #endregion

        #region handlers for context menu by Account
        /// <summary>
        /// One handler serves both menu entries and tells them apart by the lower-cased header
        /// text, in English or Russian; any other header does nothing. Deletion is refused with a
        /// message while a spending or revenue still refers to the account.
        /// </summary>
        private void AccountEditMI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string menuCommand = (sender as Microsoft.Phone.Controls.MenuItem).Header.ToString().ToLower();
            Account selectedAccount = (Account)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            switch (menuCommand)
            {
                case "delete":
                case "удалить":
                    if (!AccountIsUsed(selectedAccount)) DeleteAccount(selectedAccount);
                    else
                        MessageBox.Show(string.Format(AppResources.MESSAGE_ERROR_USED_ACCOUNT, selectedAccount.Name));
                    break;
                case "edit":
                case "изменить":
                    EditAccount(selectedAccount);
                    break;
            }
        }

        private void EditAccount(Account selectedAccount)
        {
            NavigationService.Navigate(new Uri("/EditAccount.xaml?new=false&accountid=" + selectedAccount.AccountId, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// After confirmation, deletes the account, rebuilds the account list and lowers the
        /// displayed total by the deleted account's Sum: 500 with an account of 120 gives 380.
        /// </summary>
        private void DeleteAccount(Account selectedAccount)
        {
            var result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_DELETING_ACCOUNT, selectedAccount.Name), "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                using (TransactionDataContext db = new TransactionDataContext())
                {
                    if (!db.DatabaseExists())
                        db.CreateDatabase();
                    else
                    {
                        Account deletingAccount;
                        double deletingAccountSum, consumedAccountSum;
                        int deletingAccountId = selectedAccount.AccountId;
                        deletingAccount = db.Accounts.Where(t => t.AccountId == deletingAccountId).Select(t => t).FirstOrDefault();
                        deletingAccountSum = 0; consumedAccountSum = 0;
                        double.TryParse(tbAccountSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out consumedAccountSum);
                        if (deletingAccount != null)
                        {
                            deletingAccountSum = deletingAccount.Sum;
                            db.Accounts.DeleteOnSubmit(deletingAccount);
                            db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        // A new collection replaces the old one rather than being cleared, so the
                        // list box has to be rebound through Accounts below.
                        _accounts = new ObservableCollection<Account>();
                        foreach (var account in db.Accounts.Select(t => t)){
                            if (account != null)
                                _accounts.Add(account);
                        }
                        tbAccountSum.Text = (consumedAccountSum - deletingAccountSum).ToString("G").Replace(",", ".");
                        lbAccounts.ItemsSource = Accounts;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as it finds one spending or one revenue on the account. If the
        /// database does not exist it is created first, nothing can be found, and the result is
        /// false.
        /// </summary>
        private bool AccountIsUsed(Account selectedAccount){
            bool result = false;
            using (TransactionDataContext db = new TransactionDataContext()){
                if (!db.DatabaseExists())
                    db.CreateDatabase();
                Spending spd = db.Spendings.Where(t => t.Account.AccountId == selectedAccount.AccountId).Select(t => t).FirstOrDefault();
                if (spd != null)
                    return true;
                Revenue rvn = db.Revenues.Where(t => t.Account.AccountId == selectedAccount.AccountId).Select(t => t).FirstOrDefault();
                if (rvn != null)
                    return true;
            }
            return result;
        }

        #endregion
        #region handlers for context menu item tapped for planned spending

        /// <summary>
        /// Same steps as DeleteSpendingMI_Click, but works on the planned list and its sum label;
        /// the account is credited with the amount in the same way.
        /// </summary>
        private void PlannedSpending_Delete_MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_DELETING_SPENDING, ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Spending).Name), "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                using (TransactionDataContext db = new TransactionDataContext())
                {
                    if (!db.DatabaseExists())
                        db.CreateDatabase();
                    else
                    {
                        int deletingSpendingId = ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Spending).SpendingId;
                        double tb = 0;
                        double.TryParse(tbPlannedSpendingsSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out tb);
                        Spending deletingSpending = db.Spendings.Where(t => t.SpendingId == deletingSpendingId).Select(t => t).FirstOrDefault();
                        double extSum = deletingSpending.Sum;
                        Account account = db.Accounts.Where(t => t.AccountId == deletingSpending.Account.AccountId).First();
                        if (deletingSpending != null)
                        {
                            account.Sum = account.Sum + extSum;
                            db.Spendings.DeleteOnSubmit(deletingSpending);
                            db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        UpdatePlanSpendings(db);
                        UpdateAccounts(db);
                        tbPlannedSpendingsSum.Text = (tb - extSum).ToString("G").Replace(",", ".");
                        tbAccountSum.Text = (double.Parse(tbAccountSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture) + extSum).ToString("G").Replace(",", ".");
                    }
                }
            }
        }

        /// <summary>
        /// Passes isplanned=true so the editor treats the entry as a planned spending.
        /// </summary>
        private void PlannedSpending_Edit_MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Spending selectedSpending = (Spending)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            NavigationService.Navigate(new Uri("/EditSpending.xaml?new=false&isplanned=true&id=" + selectedSpending.SpendingId, UriKind.RelativeOrAbsolute));
                       
        }
        #endregion 

        #region handlers for context menu item tapped for transfer

        /// <summary>
        /// Undoes the transfer: its amount goes back to the source account and comes off the
        /// target, then the transfer is deleted and transfers and accounts are reloaded. The
        /// account total label is left as it is because the two changes cancel out. Single throws
        /// unless exactly one row matches, and that or any database error ends in a generic
        /// message.
        /// </summary>
        private void Transfer_Delete_MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Transfer selectedTransfer = (Transfer)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            var result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_DELETING_TRANSFER, selectedTransfer.FromAccount.Name, selectedTransfer.ToAccount.Name), "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                try
                {
                    using (TransactionDataContext db = new TransactionDataContext())
                    {
                        Transfer transfer = db.Transfers.Where(t => t.TransferId == selectedTransfer.TransferId).Single();
                        transfer.FromAccount.Sum += transfer.Sum;
                        transfer.ToAccount.Sum -= transfer.Sum;
                        
                        db.Transfers.DeleteOnSubmit(transfer);
                        db.SubmitChanges();
                        _transfers = new ObservableCollection<Transfer>(db.Transfers.Select(t => t).ToList<Transfer>());
                        lbTransfers.ItemsSource = Transfers;

                        UpdateAccounts(db);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(AppResources.UNEXPECTED_ERROR);
                }
            }
        }

        private void Transfer_Edit_MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Transfer selectedTransfer = (Transfer)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            NavigationService.Navigate(new Uri("/EditTransfer.xaml?new=false&id=" + selectedTransfer.TransferId, UriKind.RelativeOrAbsolute));
        }
        #endregion

        #region page states
        /// <summary>
        /// Empties the back stack whenever the page is left, then saves the selected panorama index
        /// for OnNavigatedTo. Each pass removes one entry in the condition and one in the body, and
        /// the loop ends when the condition call finds nothing left to remove.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                // Remove the back entries
                while (NavigationService.RemoveBackEntry() != null)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
            IsolatedStorageSettings.ApplicationSettings["main_lastitem"] = MainPanorama.SelectedIndex;
            
            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Restores the saved panorama index unless it is -1, meaning no selection, then reloads
        /// all data so changes made on edit pages appear. FillCollections already binds the lists
        /// when the database exists; the four assignments after it bind them again, which also
        /// covers a newly created database.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("main_lastitem") && ((int)IsolatedStorageSettings.ApplicationSettings["main_lastitem"]) != -1)
            {
                MainPanorama.SelectedIndex = (int)IsolatedStorageSettings.ApplicationSettings["main_lastitem"];
            }
            base.OnNavigatedTo(e);
            FillCollections();
            lbSpendings.ItemsSource = Spendings;
            lbRevenues.ItemsSource = Revenues;
            lbPlannedSpendings.ItemsSource = PlannedSpendings;
            lbTransfers.ItemsSource = Transfers;
        }
        #endregion

        #region other functions
        /// <summary>
        /// True when any spending dated today exists, planned or not.
        /// </summary>
        private bool IsExistsPlannedSpendingsForToday()
        {
            bool result;
            using (TransactionDataContext db = new TransactionDataContext()){
                result = db.Spendings.Where(t => t.Date.Date == DateTime.Now.Date.Date).Any();
            }

            return result;
        }
        /// <summary>
        /// Accepts a start date only if it is not after GlobalVariables.currentEndDate; otherwise
        /// it warns and restores the previous value. The sum labels are refreshed, but SpendingSum
        /// and RevenueSum take their ranges from the stored Periods, not from these dates.
        /// </summary>
        private void CurrentDate_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            DateTime value = (DateTime)(sender as DatePicker).Value;
            if (value.Date <= GlobalVariables.currentEndDate.Date)
            {
                GlobalVariables.currentStartDate = value;
                tbSpendingSum.Text = SpendingSum;
                tbRevenueSum.Text = RevenueSum;
            }
            else
            {
                MessageBox.Show(AppResources.MESSAGE_WARNING_START_DATE_MUST_BE_LESS_THEN_END_DATE);
                (sender as DatePicker).Value = e.OldDateTime;
            }
        }

        /// <summary>
        /// Accepts an end date only if it is not before GlobalVariables.currentStartDate; otherwise
        /// it warns and restores the previous value before refreshing nothing.
        /// </summary>
        private void CurrentDateEnd_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            DateTime value = (DateTime)(sender as DatePicker).Value;
            if (value.Date >= GlobalVariables.currentStartDate.Date)
            {
                GlobalVariables.currentEndDate = value;

                tbSpendingSum.Text = SpendingSum;
                tbRevenueSum.Text = RevenueSum;
            }
            else
            {
                MessageBox.Show(AppResources.MESSAGE_WARNING_END_DATE_MUST_BE_GRATER_THEN_START_DATE);
                (sender as DatePicker).Value = e.OldDateTime;
            }
        }
        #endregion
	}
}
