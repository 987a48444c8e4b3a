/*
 * Lets the user create a revenue entry or edit a stored one, crediting its amount to an account in
 * the local database. The constructor loads every account into Accounts for the account picker.
 * OnNavigatedTo reads the query string to choose new or edit mode and, when editing, copies the
 * stored entry into the controls. AddRevenue_Click writes the entry and adjusts account balances
 * in one SubmitChanges, then ReturnToMainPage navigates to the return page. The shared
 * GlobalVariables.needUpdateDate flag is set on each fresh navigation and on leaving, and cleared
 * once the stored date is shown, so returning from a picker's page keeps the user's input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Data.Linq;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;
using System.Globalization;

namespace PersonalBudget
{
    public partial class EditRevenue : PhoneApplicationPage
    {
        /// <summary>
        /// Backing list for the account picker; FillCollections replaces it with a fresh list on
        /// construction.
        /// </summary>
        private List<Account> _accounts;
        /// <summary>
        /// Creates the list on first read, so callers never get null.
        /// </summary>
        public List<Account> Accounts
        {
            get
            {
                if(_accounts == null)
                {
                    _accounts = new List<Account>();
                }
                return _accounts;
                
            }
        }

        /// <summary>
        /// Target of ReturnToMainPage, taken from the "returnpage" query value or set to the main
        /// page.
        /// </summary>
        private string returnpage = string.Empty;
        private Revenue editableRevenue = null;
        
        /// <summary>
        /// Starts as true and keeps its last value across visits when the query has no "new" key.
        /// </summary>
        private bool isNew = true;

        public EditRevenue()
        {
            InitializeComponent();
            FillCollections();
            LocalizeAppBar();
            RevenueAccount.ItemsSource = Accounts;
        }

        /// <summary>
        /// Works by position, so the bar must hold at least two icon buttons and one menu item in
        /// this order: back, OK, add account.
        /// </summary>
        private void LocalizeAppBar()
        {
            ApplicationBarIconButton btn = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            btn.Text = AppResources.GLOBAL_ACTION_BACK;
            btn = this.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            btn.Text = AppResources.GLOBAL_ACTION_OK;
            ApplicationBarMenuItem bmi = this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            bmi.Text = AppResources.EDITPAGE_APPBAR_MENU_ADD_ACCOUNT;
        }

        /// <summary>
        /// Creates the database first so the query also works on first launch; the list keeps the
        /// table's enumeration order, which GetSelectedIndex relies on to map an account to a
        /// picker index.
        /// </summary>
        private void FillCollections()
        {
            _accounts = new List<Account>();
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                var accQuery = from t in db.Accounts select t;
                foreach (var acc in accQuery)
                {
                    Accounts.Add(acc);
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a fresh navigation re-arms the flag; returning from a picker's page leaves it
            // as it was.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                GlobalVariables.needUpdateDate = true;
            string queryValue;
            if (this.NavigationContext.QueryString.TryGetValue("new", out queryValue))
            {
                // An unparsable value falls back to new mode.
                if (!bool.TryParse(queryValue, out isNew))
                {
                    isNew = true;
                }
            }
            // A new revenue starts on the current start date; coming back from the date picker's
            // page keeps the picked date.
            if (isNew && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                RevenueDate.Value = GlobalVariables.currentStartDate;

            if (!isNew)
            {
                if (this.NavigationContext.QueryString.TryGetValue("revenueid", out queryValue))
                {
                    int revenueId;
                    if (int.TryParse(queryValue, out revenueId))
                    {
                        using (TransactionDataContext db = new TransactionDataContext())
                        {
                            // Without a database there is no stored entry to edit, so the page
                            // switches to new mode.
                            if (!db.DatabaseExists())
                            {
                                isNew = true;
                                db.CreateDatabase();
                            }
                            else
                            {
                                // Single throws if no revenue has this id.
                                editableRevenue = (from t in db.GetTable<Revenue>() where t.RevenueId == revenueId select t).Single();

                                // The stored values are loaded once per visit, so edits made before
                                // the date or account picker's page opened are kept on the way back.
                                if (GlobalVariables.needUpdateDate)
                                    FillTextBlocks();
                            }
                        }
                    }
                    else
                    {
                        isNew = true;
                    }
                }
            }
            // TryGetValue sets returnpage to null when the key is missing, so the default has to
            // be assigned after the call.
            if (!TryParseReturnPage())
            {
                returnpage = @"/PanoramaMainPage.xaml";
            }
            PageTitle.Text = isNew ? AppResources.EDITPAGE_TITLE_NEW_REVENUE : AppResources.EDITPAGE_TITLE_EDIT_REVENUE;
        }

        private bool TryParseReturnPage()
        {
            return this.NavigationContext.QueryString.TryGetValue("returnpage", out returnpage);
        }

        private void FillTextBlocks()
        {
            if (editableRevenue != null)
            {
                RevenueAccount.SelectedIndex = GetSelectedIndex();
                RevenueDescription.Text = editableRevenue.Description;
                RevenueSum.Text = editableRevenue.Sum.ToString();
                // The date is copied from the stored entry only once per visit. The flag is reset
                // here and set again when the page is navigated to anew, so a date picked in the
                // DatePicker's own page is not overwritten when this page is shown again.
                if (GlobalVariables.needUpdateDate)
                {
                    RevenueDate.Value = editableRevenue.Date;
                    GlobalVariables.needUpdateDate = false;
                }
            }
        }

        /// <summary>
        /// Counts the accounts that come before the edited entry's account in an unordered query,
        /// which must match FillCollections' order; with accounts 3, 7, 9 and the entry on account
        /// 7 the result is 1. If no account matches, the count of all accounts is returned.
        /// </summary>
        private int GetSelectedIndex()
        {
            int count = 0;
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                foreach (var acc in from t in db.Accounts select t)
                {
                   
                    if (acc.AccountId == editableRevenue.Account.AccountId)
                    {
                        break;
                    }
                    else
                    {
                        count++;
                    }
                }
                
            }
            return count;
        }

        /// <summary>
        /// Saves the entry only when an account is selected and the amount parses; every read and
        /// write uses one data context, so all balance changes are submitted together.
        /// </summary>
        private void AddRevenue_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }

                if (RevenueAccount.SelectedIndex > -1)
                {
                    Revenue rev;
                    // LINQ to SQL returns the same tracked object for the same key within one
                    // context, so later lookups of this id refer to this very account.
                    Account account = (from t in db.Accounts
                                       where t.AccountId == ((Account)RevenueAccount.SelectedItem).AccountId
                                       select t).Single();
                    double sum = 0;

                    if (RevenueSum.Text != string.Empty)
                    {
                        // Commas and hyphens both become decimal points: "12,50" becomes 12.5, and
                        // "-5" becomes ".5", which parses as 0.5.
                        RevenueSum.Text = RevenueSum.Text.Replace(",", ".").Replace("-", ".");
                    }
                    // When parsing fails nothing is written, but result is still OK, so the page
                    // navigates back anyway.
                    if (double.TryParse(RevenueSum.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out sum))
                    {
                        if (isNew)
                        {
                            // A new entry simply raises the chosen account's balance by the
                            // amount.
                            account.Sum += sum;

                            rev = new Revenue()
                            {
                                Description = RevenueDescription.Text,
                                Account = (from t in db.Accounts
                                           where t.AccountId == ((Account)RevenueAccount.SelectedItem).AccountId
                                           select t).Single(),
                                Date = RevenueDate.Value.Value.Date,
                                Sum = sum,
                                Name = (from t in db.Accounts
                                        where t.AccountId == ((Account)RevenueAccount.SelectedItem).AccountId
                                        select t).Single().Name
                            };
                            db.Revenues.InsertOnSubmit(rev);
                        }
                        else
                        {
                            rev = (from t in db.Revenues where t.RevenueId == editableRevenue.RevenueId select t).Single();
                            rev.Description = RevenueDescription.Text;
                            // The old amount leaves the old account before the entry moves, and the
                            // new amount goes to the chosen one. On the same account this nets the
                            // difference: 100 changed to 150 adds 50.
                            rev.Account.Sum -= rev.Sum;
                            rev.Account = (from t in db.Accounts
                                           where t.AccountId == ((Account)RevenueAccount.SelectedItem).AccountId
                                           select t).Single();
                            // account and the new rev.Account are the same tracked instance, so
                            // this credits the newly chosen account.
                            account.Sum += sum;
                            rev.Sum = sum;
                            rev.Name = rev.Account.Name;
                            rev.Date = RevenueDate.Value.Value.Date;

                        }
                        db.SubmitChanges();
                        // Signals other pages that stored data changed.
                        GlobalVariables.needUpdateCategoriesCollection = true;
                    }
                }
                else
                {
                    // Choosing OK leaves the page without saving; Cancel keeps the user here to
                    // add an account.
                    result = MessageBox.Show(AppResources.MESSAGE_WARNING_ACCOUNT_NOT_EXISTS, "", MessageBoxButton.OKCancel);
                }

                if (result == MessageBoxResult.OK)
                {
                    ReturnToMainPage();
                }
            }
            
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            ReturnToMainPage();
        }

        /// <summary>
        /// Re-arms the flag so the next visit reloads the stored date instead of keeping the one
        /// shown now.
        /// </summary>
        private void ReturnToMainPage()
        {
            GlobalVariables.needUpdateDate = true;
            NavigationService.Navigate(new Uri(returnpage, UriKind.RelativeOrAbsolute));
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // Passes this page as the return target so the account editor comes back here
            // afterwards.
            NavigationService.Navigate(new Uri(@"/EditAccount.xaml?returnpage=/EditRevenue.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
