/*
 * Lets the user create or edit a spending transaction item (name, description and category) and
 * then navigates to a return page. The constructor loads every category into the picker.
 * OnNavigatedTo reads the "new", "expenseid" and "returnpage" query values to choose between
 * insert and update mode, and prefills the fields when editing. Saving and prefilling each open
 * their own TransactionDataContext and create the database if it is missing. A successful save
 * raises GlobalVariables.needUpdateCategoriesCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;

namespace PersonalBudget
{
    public partial class EditTransactionRecord : PhoneApplicationPage
    {
        private List<Category> categories;

        /// <summary>
        /// Creates an empty list on first access, so the picker gets a non-null source even when
        /// FillCategories found no categories and left the field null.
        /// </summary>
        public List<Category> Categories
        {
            get
            {
                if (categories == null)
                {
                    categories = new List<Category>();
                }
                return categories;
            }
        }
        /// <summary>
        /// Stays true unless the "new" query value parses as false.
        /// </summary>
        private bool isNew = true;
        /// <summary>
        /// ItemId of the transaction being edited, parsed from the "expenseid" query value.
        /// </summary>
        private int editingExpenseId;
        /// <summary>
        /// Filled by TryGetReturnPage in OnNavigatedTo; ReturnToReference relies on it having run
        /// first.
        /// </summary>
        private string returnPage = string.Empty;

        public EditTransactionRecord()
        {
            InitializeComponent();
            // Must run before ItemsSource is bound, because it replaces the backing list; binding
            // first would leave the picker on the old empty list.
            FillCategories();
            LocalizeAppBar();
            ExpenseCategory.ItemsSource = Categories;

        }

        private void LocalizeAppBar()
        {
            // Relies on the XAML declaring the back button at index 0 and the OK button at index
            // 1.
            ApplicationBarIconButton button = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            button.Text = AppResources.GLOBAL_ACTION_BACK;
            button = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            button.Text = AppResources.GLOBAL_ACTION_OK;
        }
        private void FillCategories()
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                var categoriesDb = from c in db.Categories
                                   select c;
                // With no rows the field is left untouched, and the Categories getter falls back
                // to an empty list.
                if (categoriesDb.Any())
                {
                    categories = new List<Category>();
                    foreach (var c in categoriesDb)
                    {
                        categories.Add(c);
                    }
                }
            }
        }

        private void abCancel_Click(object sender, EventArgs e)
        {
            ReturnToReference();
        }

        private void abSave_Click(object sender, EventArgs e)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                MessageBoxResult result = MessageBoxResult.OK;
                // An index of -1 means no category is chosen, so nothing is written.
                if (ExpenseCategory.SelectedIndex != -1)
                {
                    TransactionItem transaction;
                    // The selected Category came from the context used in FillCategories, so only
                    // its id is kept and the entity is fetched again from this context below.
                    int categoryId = ((Category)ExpenseCategory.SelectedItem).CategoryId;
                    if (isNew)
                    {
                        transaction = new TransactionItem()
                        {
                            Description = ExpenseDescription.Text,
                            Name = ExpenseName.Text,
                            Category = db.Categories.Where(t => t.CategoryId == categoryId).Single(),
                            IsSpending = true
                        };
                        db.Transactions.InsertOnSubmit(transaction);
                    }
                    else
                    {
                        // Single throws if no row has this ItemId.
                        transaction = db.Transactions.Where(t => t.ItemId == editingExpenseId).Single();
                        transaction.Name = ExpenseName.Text;
                        transaction.Description = ExpenseDescription.Text;
                        transaction.Category = db.Categories.Where(t => t.CategoryId == categoryId).Single();
                    }
                    db.SubmitChanges();
                    // Set only after SubmitChanges returns, so a failed save leaves the flag
                    // unchanged.
                    GlobalVariables.needUpdateCategoriesCollection=true;
                }
                else
                {
                    // OK leaves the page without saving; Cancel keeps the user here to pick a
                    // category.
                    result = MessageBox.Show(string.Format(AppResources.MESSAGE_CONFIRM_UNFILLED_FIELDS, AppResources.FIELDNAME_CATEGORY), "", MessageBoxButton.OKCancel);
                }
                if (result == MessageBoxResult.OK)
                {
                    ReturnToReference();
                }

            }
        }
        private void ResetFields()
        {

            // Keeps an empty selection empty and moves any existing selection to the first
            // category.
            ExpenseCategory.SelectedIndex = ExpenseCategory.SelectedIndex == -1 ? -1 : 0;
            ExpenseDescription.Text = string.Empty;
            ExpenseName.Text = string.Empty;
            
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
            base.OnNavigatedTo(e);
            TryGetReturnPage();
            string queryValue;
            if (NavigationContext.QueryString.TryGetValue("new", out queryValue))
            {
                // TryParse writes false on failure, so without this reset a malformed value such
                // as "yes" would switch the page to edit mode.
                if (!Boolean.TryParse(queryValue, out isNew))
                {
                    isNew = true;
                }
            }
            if (!isNew)
            {
                if (NavigationContext.QueryString.TryGetValue("expenseid",
                                                              out queryValue))
                {
                    // A non-numeric id falls back to create mode, and the fields stay blank.
                    if (!int.TryParse(queryValue, out this.editingExpenseId))
                    {
                        isNew = true;
                    }
                    else
                    {
                        FillTextBox();
                    }
                }
            }
            PageTitle.Text = isNew ? AppResources.EDITPAGE_TITLE_NEW_EXPENSE : AppResources.EDITPAGE_TITLE_EDIT_EXPENSE;
            
        }

        private void FillTextBox()
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                else
                {
                    // Single throws if the id matches no row.
                    var transaction = db.Transactions.Where(t => t.ItemId == this.editingExpenseId).Single();
                    var categories = from t in db.Categories
                                    select t;
                    int index=0;
                    // Walks the categories in query order to turn the id into a picker index.
                    // Example: ids 4, 7, 9 with the transaction in category 7 give index 1. This
                    // assumes the same order as the list loaded in FillCategories.
                    foreach (var c in categories)
                    {
                        if (c.CategoryId == transaction.Category.CategoryId)
                        {
                            break;
                        }
                        index++;
                    }
                    ExpenseCategory.SelectedIndex = index;
                    ExpenseDescription.Text = transaction.Description;
                    ExpenseName.Text = transaction.Name;
                }
            }
        }

        private void TryGetReturnPage()
        {
            // TryGetValue sets the field to null when the key is absent, so the default page is
            // assigned explicitly.
            if (!NavigationContext.QueryString.TryGetValue("returnpage", out returnPage))
            {
                returnPage = "/editreference.xaml";
            }
        }
        private void ReturnToReference()
        {
            NavigationService.Navigate(new Uri(returnPage, UriKind.RelativeOrAbsolute));
        }
    }
}
