/*
 * Lets the user create a new account or edit an existing one, then saves it with
 * TransactionDataContext. OnNavigatedTo reads the query string first and sets three fields: the
 * page to go back to, whether the account is new, and, when editing, the account loaded from the
 * database. The text boxes show that account's name and description. The Save button later reads
 * these fields to either insert a new Account or update the stored one. Both Save and Cancel end
 * by navigating to the stored return page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;
using System.ComponentModel;

namespace PersonalBudget
{
    public partial class EditAccount : PhoneApplicationPage
    {
        /// <summary>
        /// Признак создания нового счёта
        /// </summary>
        bool isNew = true;
        /// <summary>
        /// Set only when OnNavigatedTo loads an existing account; abSave_Click uses its AccountId
        /// to find the row again.
        /// </summary>
        Account editableAccount;
        string returnPage = string.Empty;

        public EditAccount()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the ApplicationBar buttons are created
            // from the XAML.
            LocalizeAppBar();
        }

        /// <summary>
        /// Localize applicationBar
        /// </summary>
        private void LocalizeAppBar()
        {
            ApplicationBarIconButton appBarButton;
            // Relies on the XAML button order: index 0 is Back and index 1 is OK.
            appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarButton.Text = AppResources.GLOBAL_ACTION_BACK;
            appBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            appBarButton.Text = AppResources.GLOBAL_ACTION_OK;
        }


        /// <summary>
        /// Вызывается, когда происходит переход к этой странице.  Задача переопределенного
        /// метода заключается в использовании параметра навигации запроса для
        /// заполнения страницы.
        /// </summary>
        /// <param name="e">Данные события, описывающие, как была достигнута эта страница.  
        /// Это свойство обычно используется для настройки страницы на подходящий 
        /// модель.
        /// </param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string queryValue;
            int accountId;

            TryGetReturnPage();

            if (NavigationContext.QueryString.TryGetValue("new", out queryValue))
            {
                // A failed Boolean.TryParse writes false to isNew, so it is set back to true; for
                // example "new=yes" is treated as a new account.
                if (!Boolean.TryParse(queryValue, out isNew)) 
                    isNew = true;
            }
            // If the query has no "new" key, isNew keeps its current value, which is true on a
            // fresh page.
            if (!isNew)
                    if (NavigationContext.QueryString.TryGetValue("accountid", out queryValue))
                    {
                        // A non-numeric accountid sends the page back to new-account mode.
                        if (Int32.TryParse(queryValue, out accountId))
                        {

                            using (TransactionDataContext db = new TransactionDataContext())
                            {
                                // With no database there is no account to load, so the page
                                // creates the database and switches to new-account mode.
                                if (!db.DatabaseExists())
                                {
                                    db.CreateDatabase();
                                    isNew = true;
                                }
                                else
                                {
                                    // Single needs exactly one row with this id and throws if
                                    // there is none or more than one.
                                    editableAccount = (from t in db.Accounts
                                                       where t.AccountId == accountId
                                                       select t).Single();
                                    FillTextBlocks();
                                }
                            }
                             
                        }
                        else
                            isNew = true;
                         
                    }

            // The title is set after all the fallbacks above, so it matches the final value of
            // isNew.
            PageTitle.Text = isNew ? AppResources.EDITPAGE_TITLE_NEW_ACCOUNT : AppResources.EDITPAGE_TITLE_EDIT_ACCOUNT;
        }


        /// <summary>
        /// Получить URI страницы для возврата.
        /// В случае его отстутствия в строке запроса, задать возврат на
        /// главную страницу.
        /// </summary>
        private void TryGetReturnPage()
        {
            // When the key is missing, TryGetValue leaves returnPage null, so the main panorama
            // page is used instead.
            if (!NavigationContext.QueryString.TryGetValue("returnpage", out returnPage))
                returnPage = "/PanoramaMainPage.xaml";
        }


        /// <summary>
        /// Fill TextBlocks on page by values from user-created account
        /// </summary>
        private void FillTextBlocks()
        {
            if (editableAccount != null)
            {
                AccountDescription.Text = editableAccount.Description;
                AccountName.Text = editableAccount.Name;
            }
        }


        private void abSave_Click(object sender, EventArgs e)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }

                if (isNew)
                {
                    var newAccount = new Account()
                    {
                        Description = AccountDescription.Text,
                        Name = AccountName.Text
                    };
                    db.Accounts.InsertOnSubmit(newAccount);
                }
                else
                {
                    // The row is read again in this context so that SubmitChanges tracks and saves
                    // the edits; editableAccount came from a context that is already disposed.
                    var account = (from t in db.Accounts
                                   where t.AccountId == editableAccount.AccountId
                                   select t).Single();

                    account.Description = AccountDescription.Text;
                    account.Name = AccountName.Text;
                }

                db.SubmitChanges();
                // Sets the shared flag so that code reading needUpdateCategoriesCollection reloads
                // its data.
                GlobalVariables.needUpdateCategoriesCollection = true;
                ReturnToMainPage();
            }
        }

        private void abCancel_Click(object sender, EventArgs e)
        {
            ReturnToMainPage();
        }

        
        /// <summary>
        /// Переход на страницу 
        /// </summary>
        private void ReturnToMainPage()
        {
            // RelativeOrAbsolute accepts either form of the returnpage value taken from the query
            // string.
            NavigationService.Navigate(new Uri(returnPage, UriKind.RelativeOrAbsolute));
        }
        
    }
}
