/*
 * Creates or edits a transfer between two accounts stored through TransactionDataContext and keeps
 * both account balances in step with it. The constructor loads all accounts once into Accounts,
 * which backs both pickers. OnNavigatedTo reads the new, id and returnpage query values and, for
 * an existing transfer, fills the fields from the database, gated by
 * GlobalVariables.needUpdateDate so that coming back from a picker's page keeps the user's edits.
 * Saving first reverses and deletes the old transfer, then debits the source, credits the target
 * and inserts a new record. Cancel and a completed save both set needUpdateDate and navigate to
 * returnpage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using PersonalBudget.Localization;
using System.Globalization;

namespace PersonalBudget
{
    public partial class EditTransfer : PhoneApplicationPage
    {
        /// <summary>
        /// Id read from the query string; on save the record with this id is deleted and replaced
        /// by a new one.
        /// </summary>
        private int currentTransferId;

        /// <summary>
        /// When the query has no new key, isNew keeps its current value, which is true on a fresh
        /// page, so an id alone does not open an edit; the query must also carry new=false.
        /// </summary>
        bool isNew = true;
        string returnpage = string.Empty;

        private List<Account> _accounts;

        /// <summary>
        /// Never returns null; the constructor fills the list before the pickers bind to it.
        /// </summary>
        public List<Account> Accounts
        {
            get
            {
                if (_accounts == null)
                {
                    _accounts = new List<Account>();
                }
                return _accounts;
            }
        }

        public EditTransfer()
        {
            InitializeComponent();

            LocalizeAppBar();
            // Must run before ItemsSource is set, because it replaces _accounts with a new list;
            // binding first would leave both pickers on the old empty list.
            FillListPickers();

            this.TransferFromAccount.ItemsSource = Accounts;
            this.TransferToAccount.ItemsSource = Accounts;
        }

        private void LocalizeAppBar()
        {
            // Relies on the XAML button order: index 0 is back and index 1 is OK.
            ApplicationBarIconButton appbar = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appbar.Text = AppResources.GLOBAL_ACTION_BACK;

            appbar = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            appbar.Text = AppResources.GLOBAL_ACTION_OK;
        }

        private void FillListPickers()
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                _accounts = new List<Account>();
                // Creates the database on first use so the account query below runs against an
                // empty database and yields an empty list.
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                _accounts = db.Accounts.Select(t => t).ToList<Account>();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A fresh forward navigation re-arms needUpdateDate so stored values load; returning
            // from a picker's page leaves it false after FillTextBlocks has cleared it.
            if (e.NavigationMode == NavigationMode.New)
                GlobalVariables.needUpdateDate = true;

            #region Define if this transfer is New
            // "false" gives an edit and "true" a new transfer; any other text, such as "yes",
            // fails to parse and falls back to new.
            if (this.NavigationContext.QueryString.ContainsKey("new") && !Boolean.TryParse(NavigationContext.QueryString["new"], out isNew))
            {
                isNew = true;
            }
            // A new transfer starts on the current start date; coming back from the date picker's
            // page keeps the picked date.
            if (isNew && e.NavigationMode == NavigationMode.New)
                this.TransferDate.Value = GlobalVariables.currentStartDate;
            #endregion

            if (!isNew)
            {
                if (this.NavigationContext.QueryString.ContainsKey("id"))
                {
                    if (int.TryParse(NavigationContext.QueryString["id"], out currentTransferId))
                    {
                        using (TransactionDataContext db = new TransactionDataContext())
                        {
                            if (!db.DatabaseExists())
                            {
                                // With no database there is no transfer to load, so the page falls
                                // back to creating one.
                                isNew = true;
                                db.CreateDatabase();
                            }
                            else
                            {
                                // Single throws when no transfer, or more than one, has this id.
                                Transfer currentTransfer = db.GetTable<Transfer>().Single(t => t.TransferId == currentTransferId);
                                // The stored values are loaded once per visit, so edits made before
                                // a picker's page opened are kept on the way back.
                                if (GlobalVariables.needUpdateDate)
                                    FillTextBlocks(currentTransfer);
                            }
                        }
                    }
                    else
                    {
                        // An id that is not an integer also falls back to a new transfer.
                        isNew = true;
                    }
                }
            }

            // TryGetValue sets returnpage to null on a miss, so the default must be assigned here
            // before any navigation uses it.
            if (!TryParseReturnPage())
            {
                returnpage = "/PanoramaMainPage.xaml";
            }

            // Chosen after all the fallbacks above, so a failed load still shows the title for a
            // new entry.
            PageTitle.Text = isNew ? AppResources.EDITPAGE_TITLE_NEW_SPENDING : AppResources.EDITPAGE_TITLE_EDIT_SPENDING;
        }

        private bool TryParseReturnPage()
        {
            return this.NavigationContext.QueryString.TryGetValue("returnpage", out returnpage);
        }

        private void FillTextBlocks(Transfer currentTransfer)
        {
            // The stored date is copied once per visit, so a date picked in the DatePicker's own
            // page is kept when this page shows again.
            if (GlobalVariables.needUpdateDate)
            {
                this.TransferDate.Value = currentTransfer.Date;
                GlobalVariables.needUpdateDate = false;
            }
            this.TransferDescrition.Text = currentTransfer.Description;
            this.TransferSum.Text = currentTransfer.Sum.ToString();
            using (TransactionDataContext db = new TransactionDataContext())
            {
                // The index matches the picker only because both this count and the picker's list
                // come from the same db.Accounts enumeration order.
                TransferFromAccount.SelectedIndex = GetAccountIndex(db, currentTransfer.FromAccount.AccountId);
                TransferToAccount.SelectedIndex = GetAccountIndex(db, currentTransfer.ToAccount.AccountId);
            }
        }

        /// <summary>
        /// Returns the position of the account with this id in database enumeration order, or 0 when
        /// it is absent, which selects the first account. Example: ids 3, 7, 9 and id = 7 give 1.
        /// </summary>
        private int GetAccountIndex(TransactionDataContext db, int id)
        {
            int result = 0;
            foreach (Account item in db.Accounts.Select(t => t))
            {
                if (item.AccountId != id)
                {
                    result++;
                }
                else
                {
                    return result;
                }
            }
            // An id that is not found selects the first account instead of leaving the picker
            // empty.
            return 0;
        }

        private void abCancel_Click(object sender, EventArgs e)
        {
            ReturnToMainPage();
        }

        private void ReturnToMainPage()
        {
            // Re-arms the flag so the next visit to an editor loads stored values again.
            GlobalVariables.needUpdateDate = true;
            NavigationService.Navigate(new Uri(returnpage, UriKind.Relative));
        }

        private void abSave_Click(object sender, EventArgs e)
        {
            #region Getting data from page
            // SelectedIndex of -1 means no account is picked; -1 is then used as the marker
            // checked below.
            int fromAccId = (TransferFromAccount.SelectedIndex == -1) ? -1 : ((Account)TransferFromAccount.SelectedItem).AccountId;
            int toAccId = (TransferToAccount.SelectedIndex == -1) ? -1 : ((Account)TransferToAccount.SelectedItem).AccountId;
            DateTime transferDate = (DateTime)TransferDate.Value;
            // Commas and hyphens both become decimal points before parsing with the invariant
            // culture, for example "12,5" becomes "12.5" and parses as 12.5.
            string transferSumString = TransferSum.Text.Replace(',', '.').Replace('-', '.');
            #endregion

            // Both accounts must be picked; OK leaves without saving and Cancel stays to pick them.
            if (fromAccId == -1 || toAccId == -1)
            {
                if (MessageBox.Show(AppResources.MESSAGE_CONFIRM_UNFILLED_FIELDS, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    ReturnToMainPage();
                return;
            }

            double parsingResult;
            // A sum that does not parse ends the save silently, leaving the page open and the
            // database unchanged.
            if (!double.TryParse(transferSumString, NumberStyles.Number, CultureInfo.InvariantCulture, out parsingResult))
                return;

            Transfer newTransfer = new Transfer();
            using (TransactionDataContext db = new TransactionDataContext())
            {
                // remove current transfer - to update balance
                if (!isNew)
                {
                    // RemoveTransfer uses its own context and commits before the accounts are
                    // queried below, so acc and acc2 load with the restored balances. Example: A
                    // holds 100 after an old 50 transfer to B; removal brings A back to 150, and
                    // saving 30 leaves A at 120.
                    RemoveTransfer(currentTransferId);
                }

                #region Update balance on accounts
                Account acc = db.Accounts.Where(t => t.AccountId == fromAccId).Single<Account>();
                // Example: moving 30 from an account holding 100 to one holding 20 leaves them at
                // 70 and 50.
                acc.Sum -= parsingResult;

                Account acc2 = db.Accounts.Where(t => t.AccountId == toAccId).Single<Account>();
                acc2.Sum += parsingResult;
                #endregion

                // update transfer record
                #region Create new transfer record
                newTransfer.Sum = parsingResult;
                newTransfer.FromAccount = acc;
                newTransfer.ToAccount = acc2;
                newTransfer.Date = transferDate;
                newTransfer.Description = TransferDescrition.Text;
                // The name is built from the two account names, so renaming an account later does
                // not change it.
                newTransfer.Name = string.Format(AppResources.TRANSFER_FROM_TO, acc.Name, acc2.Name);
                #endregion

                db.Transfers.InsertOnSubmit(newTransfer);

                // A single submit commits both balance changes and the insert together, separate
                // from the removal committed earlier.
                db.SubmitChanges();
            }

            // return to main page
            ReturnToMainPage();
        }

        private void RemoveTransfer(int transferId)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                // update balance on accounts
                Transfer transferToRemove = db.Transfers.Where(t => t.TransferId == transferId).Single<Transfer>();
                // Reverses the original transfer: the source gets the sum back and the target
                // gives it up, before the record is deleted in the same submit.
                transferToRemove.FromAccount.Sum += transferToRemove.Sum;
                transferToRemove.ToAccount.Sum -= transferToRemove.Sum;

                // and remove record
                db.Transfers.DeleteOnSubmit(transferToRemove);

                db.SubmitChanges();
            }
        }
    }
}
