/*
 * Shows and edits two reference lists kept in the local database behind TransactionDataContext:
 * categories, and the transaction items that belong to them. The constructor fills both lists,
 * binds the page to itself and sets the app bar labels. OnNavigatedTo reopens the MainPanorama
 * section that was last shown, works out which page the back button returns to, and reloads the
 * lists when a global flag asks for it. Context menu handlers pick delete or edit from the menu
 * header text. Edits navigate to editor pages with query parameters. A delete first checks for
 * dependent records and, after SubmitChanges, removes the row from the bound collection. In trial
 * mode, adding a record is capped by record counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Linq.Expressions;

namespace PersonalBudget
{
    public partial class EditReference : PhoneApplicationPage
    {
        /// <summary>
        /// UpdateCollections replaces this instance instead of clearing it. The Categories property
        /// raises no change notification, so the list boxes only see the new collection because
        /// UpdateCollections assigns their ItemsSource directly.
        /// </summary>
        private ObservableCollection<Category> _categories;
        public ObservableCollection<Category> Categories
        {
            get
            {
                return _categories;
            }
        }
        /// <summary>
        /// Holds the URI that the back button navigates to. OnNavigatedTo sets it from the
        /// "returnpage" query parameter, or to the main panorama page when that parameter is
        /// absent.
        /// </summary>
        private string returnpage = string.Empty;

        private ObservableCollection<TransactionItem> _expenses;
        public ObservableCollection<TransactionItem> Expenses
        {
            get
            {
                return _expenses;
            }
        }

        /// <summary>
        /// The DataContext is set to the page itself so XAML bindings can reach Categories and
        /// Expenses. The lists are loaded here, before the first navigation event.
        /// </summary>
        public EditReference()
        {
            InitializeComponent();
            _categories = new ObservableCollection<Category>();
            _expenses = new ObservableCollection<TransactionItem>();
            this.DataContext = this;
            UpdateCollections();
            LocalizeAppBar();
        }
        /// <summary>
        /// Expects the app bar to define at least two icon buttons: the first gets the back label
        /// and the second the add label.
        /// </summary>
        private void LocalizeAppBar()
        {
            ApplicationBarIconButton appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarButton.Text = AppResources.GLOBAL_ACTION_BACK;
            appBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            appBarButton.Text = AppResources.GLOBAL_ACTION_ADD;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The command is chosen from the lowercased menu header, so both the English and the
        /// Russian labels match, and any other header does nothing. The menu item's DataContext is
        /// the Category of the row that was pressed.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuCommand = ((sender as MenuItem).Header).ToString().ToLower();
            Category selectedCategory = (Category)((sender as MenuItem).DataContext);

            switch (menuCommand)
            {
                case "delete":
                case "удалить":
                    DeleteCategoryFromDB(selectedCategory);
                    break;

                case "edit":
                case "изменить":
                    EditCategory(selectedCategory);
                    break;
            }
        }

        private void EditCategory(Category selectedCategory)
        {
            // For example, a CategoryId of 7 gives
            // "/editcategoryrecord.xaml?categoryid=7&new=false".
            string param = String.Format("?categoryid={0}&new=false", selectedCategory.CategoryId);

            NavigationService.Navigate(new Uri("/editcategoryrecord.xaml" + param, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Deletes a category only when no transaction item refers to it and the user confirms. If
        /// the database does not exist yet, it is created and nothing is deleted. The row is
        /// removed from _categories only after SubmitChanges returns, which keeps the bound list
        /// matched to the database.
        /// </summary>
        private void DeleteCategoryFromDB(Category selectedCategory)
        {
            using (TransactionDataContext db = new TransactionDataContext())
            {
                //если БД не существует - создаем ее
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                else
                {
                    // Single expects exactly one row with this id.
                    var results = from t in db.Categories where t.CategoryId == selectedCategory.CategoryId select t;
                    var category = results.Single<Category>();
                    var items = from i in db.Transactions where i.Category.CategoryId == category.CategoryId select i;
                    // A category that transaction items still refer to is refused here with an
                    // error message, before any delete is attempted.
                    if (items.Count() > 0)
                    {
                        MessageBox.Show(String.Format(AppResources.MESSAGE_ERROR_USED_EXPENSE_GROUP, selectedCategory.Name));
                    }
                    else if (category != null)
                    {
                        try
                        {
                            var result = MessageBox.Show(String.Format(AppResources.MESSAGE_CONFIRM_DELETING_EXPENSE_GROUP, selectedCategory.Name), "", MessageBoxButton.OKCancel);
                            if (result == MessageBoxResult.OK)
                            {
                                db.Categories.DeleteOnSubmit(category);
                                db.SubmitChanges();
                                _categories.Remove(selectedCategory);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A foreign key violation is recognised only by the text of its
                            // message. Any other exception ends the method without a message, and
                            // the list is left unchanged.
                            if(ex.Message.Contains("The primary key value cannot be deleted because references to this key still exist."))
                            {
                                MessageBox.Show(String.Format(AppResources.MESSAGE_ERROR_USED_EXPENSE_GROUP, selectedCategory.Name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the section index that OnNavigatedFrom saved. A stored value of -1 is skipped,
        /// so the panorama keeps its default section.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //загружаем раздел последнего редактирования
            if (IsolatedStorageSettings.ApplicationSettings.Contains("reference_lastitem"))
            {
                if ((int)IsolatedStorageSettings.ApplicationSettings["reference_lastitem"] != -1)
                {
                    MainPanorama.SelectedIndex = (int)IsolatedStorageSettings.ApplicationSettings["reference_lastitem"];
                }
            }

            base.OnNavigatedTo(e);

            // When the key is missing, TryGetValue sets returnpage to null, so the default has to
            // be assigned after the call rather than before it.
            if (!TryParseReturnPage())
            {
                returnpage = "/PanoramaMainPage.xaml";
            }

            // The lists are reloaded only when GlobalVariables.needUpdateCategoriesCollection is
            // true. This page never resets the flag.
            if (GlobalVariables.needUpdateCategoriesCollection)
            {
                UpdateCollections();
            }
        }
        private bool TryParseReturnPage()
        {
            return NavigationContext.QueryString.TryGetValue("returnpage", out returnpage);
        }
        /// <summary>
        /// Saving the panorama index here lets the next visit reopen the same section.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings["reference_lastitem"] = MainPanorama.SelectedIndex;

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Rebuilds both collections from the database. On a database that was just created, both
        /// lists stay empty and ItemsSource is not reassigned.
        /// </summary>
        private void UpdateCollections()
        {
            _categories = new ObservableCollection<Category>();
            _expenses = new ObservableCollection<TransactionItem>();

            using (TransactionDataContext db = new TransactionDataContext())
            {
                //если БД не существует - создаем ее
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                else
                {
                    // These queries are deferred and only run in the foreach loops below, which is
                    // why the copying has to happen inside the using block while db is still open.
                    IEnumerable<Category> categories = from c in db.Categories select c;
                    IEnumerable<TransactionItem> expenses = from e in db.Transactions select e;

                    foreach (var item in categories)
                    {
                        _categories.Add(item);
                    }
                    foreach (var item in expenses)
                    {
                        _expenses.Add(item);
                    }

                    // Without these assignments the list boxes would keep showing the previous
                    // collection instances.
                    lbCategories.ItemsSource = Categories;
                    lbExpenses.ItemsSource = Expenses;
                }
            }
        }

        /// <summary>
        /// The editor page is chosen by the Name of the selected pivot item, "GroupReference" or
        /// "ItemReference", and any other name does nothing. In trial mode the same navigation
        /// first passes a count check.
        /// </summary>
        private void AddNewItem_Click(object sender, System.EventArgs e)
        {
            string currentItemName = (MainPanorama.SelectedItem as PivotItem).Name;
            
            if (GlobalVariables.isTrial == true)
            {
                switch (currentItemName)
                {
                    case "GroupReference":
                        if (CanAddNewGroup())
                        {
                            NavigationService.Navigate(new Uri("/editcategoryrecord.xaml?new=true", UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            MessageBox.Show(AppResources.MESSAGE_INFO_MAX_GROUP_COUNT_FOR_TRIAL);
                        }
                        break;
                    case "ItemReference":
                        if (CanAddNewExpense())
                        {
                            NavigationService.Navigate(new Uri("/edittransactionrecord.xaml?new=true", UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            MessageBox.Show(AppResources.MESSAGE_INFO_MAX_EXPENSE_COUNT_FOR_TRIAL);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (currentItemName)
                {
                    case "GroupReference":
                        NavigationService.Navigate(new Uri("/editcategoryrecord.xaml?new=true", UriKind.RelativeOrAbsolute));
                        break;
                    case "ItemReference":
                        NavigationService.Navigate(new Uri("/edittransactionrecord.xaml?new=true", UriKind.RelativeOrAbsolute));
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The trial cap is counted over all stored transaction items. With 11 items, 11 &lt; 12
        /// allows the add. With 12 items it is refused, so this path stops adding at 12.
        /// </summary>
        private bool CanAddNewExpense()
        {
            bool retVal = true;

            using (TransactionDataContext dataContext = new TransactionDataContext())
            {
                retVal = dataContext.Transactions.Count() < 12;
            }

            return retVal;
        }
        /// <summary>
        /// With 2 categories, 2 &lt; 3 allows the add. With 3 categories this path refuses it.
        /// </summary>
        private bool CanAddNewGroup()
        {
            bool retVal = true;

            using (TransactionDataContext dataContext = new TransactionDataContext())
            {
                retVal = dataContext.Categories.Count() < 3;
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same header-based routing as MenuItem_Click, here applied to transaction items.
        /// </summary>
        private void EditExpenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuCommand = ((sender as MenuItem).Header).ToString().ToLower();
            TransactionItem selectedExpense = (TransactionItem)((sender as MenuItem).DataContext);

            switch (menuCommand)
            {
                case "delete":
                case "удалить":
                    DeleteExpenseFromDB(selectedExpense);
                    break;

                case "edit":
                case "изменить":
                    EditExpense(selectedExpense);
                    break;
            }
        }

        private void EditExpense(TransactionItem selectedExpense)
        {
            // For example, an ItemId of 5 gives
            // "/edittransactionrecord.xaml?expenseid=5&new=false".
            string param = String.Format("?expenseid={0}&new=false", selectedExpense.ItemId);

            NavigationService.Navigate(new Uri("/edittransactionrecord.xaml" + param, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Spendings are checked before the confirmation, so an item still in use is refused
        /// without prompting. The delete itself uses its own context, and the row is removed from
        /// _expenses only after SubmitChanges succeeds.
        /// </summary>
        private void DeleteExpenseFromDB(TransactionItem selectedExpense)
        {
            if (!IsUsedExpense(selectedExpense))
            {
                var result = MessageBox.Show(String.Format(AppResources.MESSAGE_CONFIRM_DELETING_EXPENSE, selectedExpense.Name), "", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    using (TransactionDataContext db = new TransactionDataContext())
                    {
                        //если БД не существует - создаем ее
                        if (!db.DatabaseExists())
                        {
                            db.CreateDatabase();
                        }
                        else
                        {
                            var results = from t in db.Transactions where t.ItemId == selectedExpense.ItemId select t;
                            // Single expects exactly one row with this ItemId.
                            var expense = results.Single<TransactionItem>();
                            if (expense != null)
                            {
                                try
                                {
                                    db.Transactions.DeleteOnSubmit(expense);
                                    db.SubmitChanges();
                                    _expenses.Remove(selectedExpense);
                                }
                                catch (Exception ex)
                                {
                                    // A foreign key violation is recognised only by its message
                                    // text. Other exceptions end the method without a message, and
                                    // the list is left unchanged.
                                    if (ex.Message.Contains("The primary key value cannot be deleted because references to this key still exist."))
                                    {
                                        MessageBox.Show(String.Format(AppResources.MESSAGE_ERROR_USED_EXPENSE, selectedExpense.Name));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(String.Format(AppResources.MESSAGE_ERROR_USED_EXPENSE, selectedExpense.Name));
            }
        }
        /// <summary>
        /// An item counts as used when at least one spending row references its ItemId. The check
        /// opens and disposes its own short-lived context.
        /// </summary>
        private bool IsUsedExpense(TransactionItem selectedExpense)
        {
            bool retVal = false;
            using (TransactionDataContext db = new TransactionDataContext())
            {
                retVal = db.Spendings.Any(spending => spending.Item.ItemId == selectedExpense.ItemId);
            }
            return retVal;
        }

        /// <summary>
        /// This navigates forward to returnpage instead of going back through the journal, so the
        /// target page is added as a new entry on the back stack.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri(returnpage, UriKind.RelativeOrAbsolute));
        }
    }
}
