/*
 * Creates a new expense category or edits an existing one, stored through TransactionDataContext.
 * OnNavigatedTo reads the query string first: it picks new or edit mode, loads the edited row into
 * the text boxes and sets the return page. The save handler then relies on isNew, editableCategory
 * and returnPage set there. Saving inserts a Category or updates the matching row, submits, sets
 * GlobalVariables.needUpdateCategoriesCollection and navigates to returnPage; cancel navigates
 * there without writing anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using PersonalBudget;
using System.ComponentModel;
using PersonalBudget.Localization;

namespace PersonalBudget
{
    public partial class EditCategoryRecord : PhoneApplicationPage
    {
        /// <summary>
        /// Starts true, and OnNavigatedTo only changes it when a "new" or "categoryid" value is
        /// given, so a first visit with neither stays in add mode.
        /// </summary>
        private bool isNew = true;
        /// <summary>
        /// Only its CategoryId is used when saving; the row to update is queried again in a fresh
        /// data context.
        /// </summary>
        private Category editableCategory;
        private string returnPage = String.Empty;

        public EditCategoryRecord()
        {
            InitializeComponent();
            LocalizeAppBar();
        }

        /// <summary>
        /// Relies on the button order in the page markup: index 0 gets the back caption and index 1
        /// the add caption.
        /// </summary>
        private void LocalizeAppBar()
        {
            ApplicationBarIconButton abButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            abButton.Text = AppResources.GLOBAL_ACTION_BACK;

            abButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;

            abButton.Text = AppResources.GLOBAL_ACTION_ADD;
        }

        private void abSave_Click(object sender, EventArgs e)
        {
            using (TransactionDataContext context = new TransactionDataContext())
            {
                // Creates the database on first use so the insert or query below has tables to
                // work against.
                if (!context.DatabaseExists())
                {
                    context.CreateDatabase();
                }

                if (isNew)
                {
                    // Add a new category record
                    Category newCategory = new Category { Description = CategoryDescription.Text, Name = CategoryName.Text };

                    context.Categories.InsertOnSubmit(newCategory);
                }
                else
                {
                    // Update an existing category
                    Category CategoryToEdit = (from c in context.Categories where c.CategoryId == editableCategory.CategoryId select c).Single();
                    
                    CategoryToEdit.Name = CategoryName.Text;
                    CategoryToEdit.Description = CategoryDescription.Text;
                }
                // Submit the changes to the database     
                context.SubmitChanges();
            }

            // Set after SubmitChanges, so a write that throws never marks the category list as
            // stale.
            GlobalVariables.needUpdateCategoriesCollection = true;

            ReturnToReference();
        }

        private void ResetFields()
        {
            this.CategoryDescription.Text = String.Empty;
            this.CategoryName.Text = String.Empty;
        }

        private void ReturnToReference()
        {
            this.NavigationService.Navigate(new Uri(returnPage, UriKind.Relative));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            TryGetReturnPage();

            string queryValue;

            // Boolean.TryParse leaves false on bad input, so this resets to add mode; for example
            // "new=yes" gives true, "new=false" gives edit mode, and a missing "new" keeps the
            // current value.
            if (this.NavigationContext.QueryString.TryGetValue("new", out queryValue) && !Boolean.TryParse(queryValue, out isNew))
                isNew = true;

            if (!isNew && this.NavigationContext.QueryString.TryGetValue("categoryid", out queryValue))
            {
                int categoryId;
                if (Int32.TryParse(queryValue, out categoryId))
                {
                    using (TransactionDataContext context = new TransactionDataContext())
                    {
                        // With no database there is nothing to edit, so the database is created
                        // and the page falls back to add mode.
                        if (!context.DatabaseExists())
                        {
                            context.CreateDatabase();
                            isNew = true;
                        }
                        else
                        {
                            // Single throws if the id is absent from the table.
                            editableCategory = context.GetTable<Category>().Single(t => t.CategoryId == categoryId);
                            FillTextBlocks();
                        }
                    }
                }
                else
                    isNew = true;
            }

            // The title reflects the final mode, after any fallback to add mode above.
            PageTitle.Text = (isNew) ? AppResources.EDITPAGE_TITLE_NEW_EXPENSE_GROUP : AppResources.EDITPAGE_TITLE_EDIT_EXPENSE_GROUP;
                
        }

        private void TryGetReturnPage()
        {
            // TryGetValue sets returnPage to null when the key is missing, so the reference page
            // is assigned as the default; tutorial links pass "/tutorial.xaml" here.
            if (!this.NavigationContext.QueryString.TryGetValue("returnpage", out returnPage))
                returnPage = "/editreference.xaml";
        }

        private void FillTextBlocks()
        {
            if (editableCategory != null)
            {
                CategoryName.Text = editableCategory.Name;
                CategoryDescription.Text = editableCategory.Description;
            }
        }

        /// <summary>
        /// Leaves without writing to the database or setting the update flag.
        /// </summary>
        private void abCancel_Click(object sender, EventArgs e)
        {
            ReturnToReference();
        }
    }
}
