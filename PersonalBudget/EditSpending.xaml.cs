/*
 * Creates or edits one spending record in the local LINQ to SQL database. The constructor loads
 * every category, expense item and account into memory and binds them to three list pickers, and
 * picking a category rebinds the expense picker to that category's items. OnNavigatedTo reads the
 * new, id, isplanned and returnpage query parameters and, when editing, fills the fields from the
 * stored record. The shared GlobalVariables.needUpdateDate flag decides whether stored values
 * overwrite what the user already changed, and GlobalVariables.capturedPhoto brings a photo back
 * from the camera page. Saving checks the pickers, parses the sum, moves money between account
 * balances, asks for confirmation when the date disagrees with the planned flag, then submits and
 * returns to the calling page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using System.Globalization;
using System.Text;
using PersonalBudget.Localization;

namespace PersonalBudget {
	public partial class EditSpending : PhoneApplicationPage {
		
		/// <summary>
		/// Backs the SpendingCategory picker and is filled by FillListPickerData.
		/// </summary>
		private List<Category> _categories;
		/// <summary>
		/// Expense items keyed by CategoryId; every loaded category gets an entry, even one with no
		/// items, so looking up any loaded category succeeds.
		/// </summary>
		private Dictionary<int, List<TransactionItem>> _expenses;
		
		/// <summary>
		/// Parsed from the "id" query parameter; the edit branch of abSave_Click uses it to find
		/// the record again.
		/// </summary>
		private int currentSpendingId;
		/// <summary>
		/// Read from "isplanned"; abSave_Click compares it with the chosen date to decide whether
		/// to warn.
		/// </summary>
		private bool isPlanned;

		/// <summary>
		/// The lazy creation means a binding never receives null, even if the constructor has not
		/// filled the list yet.
		/// </summary>
		public List<Category> Categories {
			get {
				if (_categories == null ){
					_categories = new List<Category>();
				}
				return _categories;
			}			
		}

		/// <summary>
		/// Uses the dictionary indexer, so an id that FillListPickerData did not load throws
		/// KeyNotFoundException rather than returning an empty list.
		/// </summary>
		public List<TransactionItem> Expenses(int categoryId) {
			if (_expenses == null) {
				_expenses = new Dictionary<int, List<TransactionItem>>();
			}			
			return _expenses[categoryId];		
		}

		private List<Account> _accounts;

		public List<Account> Accounts { 
			get {
				if (_accounts == null) {
					_accounts = new List<Account>();
				}
				return _accounts;
			}			
		}

		/// <summary>
		/// Starts true and turns false only when "new" parses as false; OnNavigatedTo sets it back
		/// to true when the id is missing or unparsable or no database exists.
		/// </summary>
		private bool isNew = true;

		/// <summary>
		/// Target of ReturnToMainPage, taken from "returnpage" or defaulting to the panorama main
		/// page.
		/// </summary>
		private string returnpage = String.Empty;

		/// <summary>
		/// FillListPickerData must run before the ItemsSource assignments so the pickers bind
		/// filled lists. The expense picker starts with the first category's items to match the
		/// category picker's first entry, and the handler is attached only after this first
		/// binding.
		/// </summary>
		public EditSpending() {
			InitializeComponent();

			FillListPickerData();
			LocalizeAppBar();

			SpendingCategory.ItemsSource = Categories;
			if (Categories.Any()) {
				SpendingExpense.ItemsSource = Expenses(Categories.FirstOrDefault().CategoryId);
			}			
			SpendingAccount.ItemsSource = Accounts;

			SpendingCategory.SelectionChanged += SpendingCategory_SelectionChanged;
		}

		/// <summary>
		/// Sets labels by position, so the order of buttons (back, OK, photo) and menu items
		/// (group, expense, account) in the page markup must match these indexes.
		/// </summary>
		private void LocalizeAppBar () {
			var appBarButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
			appBarButton.Text = PersonalBudget.Localization.AppResources.GLOBAL_ACTION_BACK;

			appBarButton = this.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
			appBarButton.Text = PersonalBudget.Localization.AppResources.GLOBAL_ACTION_OK;

			appBarButton = this.ApplicationBar.Buttons[2] as ApplicationBarIconButton;
			appBarButton.Text = PersonalBudget.Localization.AppResources.GLOBAL_ACTION_PHOTO;

			var appBarMenuItem = this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
			appBarMenuItem.Text = PersonalBudget.Localization.AppResources.EDITPAGE_APPBAR_MENU_ADD_GROUP;

			appBarMenuItem = this.ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
			appBarMenuItem.Text = PersonalBudget.Localization.AppResources.EDITPAGE_APPBAR_MENU_ADD_EXPENSE;

			appBarMenuItem = this.ApplicationBar.MenuItems[2] as ApplicationBarMenuItem;
			appBarMenuItem.Text = PersonalBudget.Localization.AppResources.EDITPAGE_APPBAR_MENU_ADD_ACCOUNT;
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
			base.OnNavigatedTo(e);
			// Only a fresh visit, not a return from a sub-page, raises the flag that lets
			// FillTextBlocks load stored values.
			if (e.NavigationMode == NavigationMode.New) {
				GlobalVariables.needUpdateDate = true;
			}

			isPlanned = IsPlannedSpending();

			// When "new" is present but not a boolean, TryParse writes false, so this line
			// restores true. Example: "new=false" gives edit mode and "new=abc" gives new mode.
			if (NavigationContext.QueryString.ContainsKey("new") && !bool.TryParse(NavigationContext.QueryString["new"], out isNew)) {
				isNew = true;
			}
			// A new spending starts on the current start date; coming back from the date picker's
			// page keeps the picked date.
			if (isNew && e.NavigationMode == NavigationMode.New) {
				this.SpendingDate.Value = GlobalVariables.currentStartDate;
			}

			// Edit mode needs a parsable id; otherwise the page falls back to creating a new
			// spending.
			if (!isNew) {
				if (NavigationContext.QueryString.ContainsKey("id")) {
					if (Int32.TryParse(NavigationContext.QueryString["id"], out currentSpendingId)) {
						using (var db = new TransactionDataContext()) {						
							// Without a database there is no record to edit, so the page creates
							// the database and switches to new mode.
							if (!db.DatabaseExists()) {
								isNew = true;
								db.CreateDatabase();
							}
							else {
								// Single throws if no spending has this id.
								var spending = db.GetTable<Spending>().Single(t => t.SpendingId == currentSpendingId);
								FillTextBlocks(spending);
							}
						}
					}
					else {
						isNew = true;
					}
				}
			}

			// TryGetValue leaves returnpage null when the key is missing, so the default replaces
			// it.
			if (TryParseReturnPage() == false) {
				this.returnpage = "/PanoramaMainPage.xaml";
			}

			// The title is chosen last, after every fallback above may have changed isNew.
			PageTitle.Text = this.isNew ? 
				PersonalBudget.Localization.AppResources.EDITPAGE_TITLE_NEW_SPENDING : 
				PersonalBudget.Localization.AppResources.EDITPAGE_TITLE_EDIT_SPENDING;
		}

		private bool TryParseReturnPage() {
			return NavigationContext.QueryString.TryGetValue("returnpage", out returnpage);
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {
			// Clears the shared photo each time the page is left, so one spending's photo is not
			// attached to a later one.
			GlobalVariables.capturedPhoto = null;
			base.OnNavigatedFrom(e);
		}

		/// <summary>
		/// search incoming query parameters and try parse them.
		/// Return false if there are no parameters or one of them has wrong value that could not be casted
		/// </summary>
		/// <returns></returns>
		private bool IsPlannedSpending() {
			// A missing key and a non-boolean value both give false. Example: "isplanned=True"
			// gives true and "isplanned=yes" gives false.
			bool result = false;
			if (NavigationContext.QueryString.ContainsKey("isplanned")) {
				if (!Boolean.TryParse(NavigationContext.QueryString["isplanned"], out result)) {
					result = false;
				}
			}
			else {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Index lookups use their own context before any control changes. The picker lists come
		/// from FillListPickerData, so a position found here selects the right row only if both
		/// queries enumerate rows in the same order.
		/// </summary>
		private void FillTextBlocks(Spending currentSpending) {
			int accountIdx;
			int categoryIndx;
			int expenseIdx;
			using (var db = new TransactionDataContext()) {
				accountIdx = GetAccountIndex(db, currentSpending.Account.AccountId);
				categoryIndx = GetCategoryIndex(db, currentSpending.Category);
				expenseIdx = GetExpenseIndex(db, currentSpending.Item.ItemId, currentSpending.Category);
			}			

			// The stored values are loaded once per visit (see the date below), so edits made
			// before a picker's or the camera's page opened are kept on the way back.
			if (GlobalVariables.needUpdateDate == true) {
				this.SpendingAccount.SelectedIndex = accountIdx;
				this.SpendingCategory.SelectedIndex = categoryIndx;
				this.SpendingExpense.SelectedIndex = expenseIdx;			

				// Shows the whole sum with a dot whatever the culture, e.g. 12.55 becomes "12.55"
				// rather than "12,55", so the save parser reads back the same amount.
				this.SpendingSum.Text = currentSpending.Sum.ToString(CultureInfo.InvariantCulture);
				this.SpendingDescrition.Text = currentSpending.Description;
			}

			// A photo is shown only when the primary camera is supported. A newly captured photo
			// wins over the one already stored.
			PhotoCamera camera = Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.Primary) ? new Microsoft.Devices.PhotoCamera(Microsoft.Devices.CameraType.Primary) : null;
			if (camera != null) {
				if (GlobalVariables.capturedPhoto != null) {
					this.SpendingPinedImage.Source = ConvertToImage(GlobalVariables.capturedPhoto.ToArray());
				}
				else if (currentSpending.Photo != null) {
					this.SpendingPinedImage.Source = ConvertToImage(currentSpending.Photo.ToArray<byte>());
				}
				// The camera was opened only for this check; releasing it lets the camera page use it.
				camera.Dispose();
			}

			// OnNavigatedTo sets this flag on a new visit. The stored date is loaded only then, so
			// coming back from a sub-page keeps the date the user changed.
			if (GlobalVariables.needUpdateDate == true) {
				this.SpendingDate.Value = currentSpending.Date;
				GlobalVariables.needUpdateDate = false;
			}

		}

		/// <summary>
		/// Wraps the encoded image bytes in a stream and lets SetSource decode them. It serves both
		/// the captured photo and the stored Photo column.
		/// </summary>
		public static WriteableBitmap ConvertToImage(byte[] inputBytes) {
			var ms = new System.IO.MemoryStream(inputBytes);
			var bitmap = new WriteableBitmap(400, 400);
			bitmap.SetSource(ms);
			return bitmap;
		}

		/// <summary>
		/// Returns the account's position in db.Accounts order, or 0 when it is absent, which
		/// selects the first account. Example: ids 5, 8, 9 and id 8 give 1.
		/// </summary>
		private int GetAccountIndex(TransactionDataContext db, int id) {
			int idx = 0;
			foreach (var item in db.Accounts.Select(t => t)) {
				if (item.AccountId != id) {
					idx++;
					continue;
				}
				return idx;
			}
			return 0;
		}

		/// <summary>
		/// Same position search over db.Categories, matched by CategoryId; a category that is not
		/// found gives 0.
		/// </summary>
		private int GetCategoryIndex(TransactionDataContext db, Category category) {
			int idx = 0;
			foreach (var item in db.Categories.Select(t => t)) {
				if (item.CategoryId != category.CategoryId) {
					idx++;
					continue;
				}
				return idx;
			}
			return 0;
		}

		/// <summary>
		/// Position within category.Transactions, which should line up with the list the expense
		/// picker shows once that category is selected.
		/// </summary>
		private int GetExpenseIndex(TransactionDataContext db, int id, Category category) {
			int idx = 0;
			foreach (var item in category.Transactions.Select(t => t)) {
				if (item.ItemId != id) {
					idx++;
					continue;
				}
				return idx;
			}
			return 0;
		}

		/// <summary>
		/// SelectedIndex is -1 when the selection is cleared; skipping that case avoids casting a
		/// null SelectedItem.
		/// </summary>
		private void SpendingCategory_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if ((sender as ListPicker).SelectedIndex != -1) {
				SpendingExpense.ItemsSource = Expenses(((sender as ListPicker).SelectedItem as Category).CategoryId);
			}
		}

		/// <summary>
		/// Categories are read first so every item's category already has a dictionary key; an item
		/// whose category is not in the list would throw. On first run the database is created, so
		/// all three lists start empty.
		/// </summary>
		private void FillListPickerData() {
			_categories = new List<Category>();
			_expenses = new Dictionary<int, List<TransactionItem>>();
			_accounts = new List<Account>();

			using (var db = new TransactionDataContext()) {
				if (!db.DatabaseExists()) {
					db.CreateDatabase();
				}

				var cats = from t in db.Categories select t;
				var exps = from t in db.Transactions select t;
				var accs = from t in db.Accounts select t;

				foreach (Category c in cats) {
					_categories.Add(c);
					_expenses.Add(c.CategoryId, new List<TransactionItem>());
				}

				foreach (TransactionItem t in exps) {
					_expenses[t.Category.CategoryId].Add(t);
				}

				foreach (Account a in accs) {
					_accounts.Add(a);
				}
			}
		}

		/// <summary>
		/// Validates the pickers, builds or updates the spending and adjusts balances. Changes
		/// reach the database only through SubmitChanges when confirmToSave holds.
		/// </summary>
		private void abSave_Click(object sender, EventArgs e) {

			var validationSuccess = true;
			var unfilledFields = new StringBuilder();
			using (var db = new TransactionDataContext()) {
				if (!db.DatabaseExists()) {
					db.CreateDatabase();
				}
				bool confirmToSave = true;
				// Collects the names of empty pickers for the prompt. Only the first two get a
				// trailing separator, so if all three are empty the text reads "account, category,
				// expense".
				if (SpendingAccount.SelectedIndex == -1) {
					unfilledFields.Append(PersonalBudget.Localization.AppResources.FIELDNAME_ACCOUNT + ", ");
					validationSuccess = false;
				}
				if (SpendingCategory.SelectedIndex == -1) {
					unfilledFields.Append(PersonalBudget.Localization.AppResources.FIELDNAME_CATEGORY + ", ");
					validationSuccess = false;
				}
				if (SpendingExpense.SelectedIndex == -1) {
					unfilledFields.Append(PersonalBudget.Localization.AppResources.FIELDNAME_EXPENSE);
					validationSuccess = false;
				}

				double sum;
				if (validationSuccess == true) {
					// Validation has passed, so the selections are not null; the -1 fallback would
					// match no row.
					var accountId = SpendingAccount.SelectedItem == null ? -1 : (SpendingAccount.SelectedItem as Account).AccountId;
					var categoryId = SpendingCategory.SelectedItem == null ? -1 : (SpendingCategory.SelectedItem as Category).CategoryId;
					var expenseId = SpendingExpense.SelectedItem == null ? -1 : (SpendingExpense.SelectedItem as TransactionItem).ItemId;
					// An empty sum counts as 0. Commas and minus signs become dots, so "12,5"
					// becomes 12.5 and "-3" becomes ".3", which parses as 0.3.
					var stringSum = string.IsNullOrEmpty(SpendingSum.Text) ? "0" : SpendingSum.Text.Replace(",", ".").Replace("-", ".");
					var itemToBeSaved = db.GetTable<TransactionItem>().Where(t => t.ItemId == expenseId).Select(t=>t).FirstOrDefault();
					// Single throws if the chosen account no longer exists.
					var currentAccount = db.GetTable<Account>().Single(t => t.AccountId == accountId);
					// If parsing fails nothing is written, confirmToSave stays true, and the page
					// still returns.
					if (Double.TryParse(stringSum, NumberStyles.Any, CultureInfo.InvariantCulture, out sum)) {
						if (isNew) {
							var newSpending = new Spending() {
								Account = db.Accounts.Where(t => t.AccountId == accountId).Select(t => t).FirstOrDefault(),
								Category = db.Categories.Where(t => t.CategoryId == categoryId).Select(t => t).FirstOrDefault(),
								Item = itemToBeSaved,
								Date = this.SpendingDate.Value.Value.Date,
								Description = this.SpendingDescrition.Text,
								Name = itemToBeSaved.Name,
								Sum = sum,
							};
							
							if (GlobalVariables.capturedPhoto != null) {
								newSpending.Photo = GlobalVariables.capturedPhoto.ToArray();
							}

							// Warns about a planned spending dated before today, or an actual
							// spending dated after today. Cancel keeps the user on the page.
							if (this.isPlanned == true && newSpending.Date.Date < DateTime.Now.Date.Date) {
								var res = MessageBox.Show(AppResources.MESSAGE_WARNING_SAVE_AS_FACT, "", MessageBoxButton.OKCancel);
								confirmToSave = res == MessageBoxResult.OK;
							}
							else if (this.isPlanned == false && newSpending.Date.Date > DateTime.Now.Date.Date) {
								var res = MessageBox.Show(AppResources.MESSAGE_WARNING_SAVE_AS_PLANNED, "", MessageBoxButton.OKCancel);
								confirmToSave = res == MessageBoxResult.OK;
							}

							// The balance change lives only in the tracked entity. It is persisted
							// by SubmitChanges below; if the user cancels, it is dropped together
							// with the context.
							currentAccount.Sum -= sum;

							if (confirmToSave) {
								db.Spendings.InsertOnSubmit(newSpending);
								db.SubmitChanges();
							}							
						}
						else {
							// Edit path: the record is reloaded in this context so its changes are
							// tracked and submitted.
							var current = db.GetTable<Spending>().Where(t => t.SpendingId == this.currentSpendingId).Select(t => t).FirstOrDefault();
							var oldAccount = db.GetTable<Account>().Single(t => t.AccountId == current.Account.AccountId);
							var oldSum = current.Sum;
							current.Category = db.GetTable<Category>().Single(t => t.CategoryId == categoryId);
							current.Account = db.GetTable<Account>().Single(t => t.AccountId == accountId);
							current.Date = this.SpendingDate.Value.Value.Date;
							current.Description = this.SpendingDescrition.Text;
							current.Name = itemToBeSaved.Name;
							current.Item = itemToBeSaved;
							current.Sum = sum;
							
							if (GlobalVariables.capturedPhoto != null) {
								current.Photo = GlobalVariables.capturedPhoto.ToArray();
							} 

							if (this.isPlanned == true && current.Date.Date < DateTime.Now.Date.Date) {
								var res = MessageBox.Show(AppResources.MESSAGE_WARNING_SAVE_AS_FACT, "", MessageBoxButton.OKCancel);
								confirmToSave = res == MessageBoxResult.OK;
							}
							else if (this.isPlanned == false && current.Date.Date > DateTime.Now.Date.Date) {
								var res = MessageBox.Show(AppResources.MESSAGE_WARNING_SAVE_AS_PLANNED, "", MessageBoxButton.OKCancel);
								confirmToSave = res == MessageBoxResult.OK;								
							}

							// Refunds the old amount to the old account, then charges the new
							// amount to the chosen one. If both are the same account, the context
							// returns one object. Example: balance 100, old 50, new 30 gives 150,
							// then 120.
							oldAccount.Sum += oldSum;
							currentAccount.Sum -= sum;

							if (confirmToSave) {
								db.SubmitChanges();
							}							
						}
					}
				}
				else {
					// With unfilled fields, OK leaves the page without saving and Cancel stays on
					// it.
					var res = MessageBox.Show(string.Format(PersonalBudget.Localization.AppResources.MESSAGE_CONFIRM_UNFILLED_FIELDS, unfilledFields.ToString()), "", MessageBoxButton.OKCancel);						
					confirmToSave = res == MessageBoxResult.OK;
				}

				// Both a confirmed save and a confirmed unfilled prompt lead back to the calling
				// page.
				if (confirmToSave) {
					ReturnToMainPage();
				}
			}
		}

		private void ResetFields() {
			SpendingDescrition.Text = String.Empty;

			SpendingAccount.SelectedIndex = SpendingAccount.SelectedIndex == -1 ? -1 : 0;
			SpendingCategory.SelectedIndex = SpendingCategory.SelectedIndex == -1 ? -1 : 0;
			SpendingExpense.SelectedIndex = SpendingExpense.SelectedIndex == -1 ? -1 : 0;

			SpendingDate.Value = DateTime.Now.Date;

			SpendingSum.Text = String.Empty;
		}

		private void abCancel_Click(object sender, EventArgs e) {
			ReturnToMainPage();
		}

		/// <summary>
		/// Raises the flag so the next fresh visit loads stored values again.
		/// </summary>
		private void ReturnToMainPage() {
			GlobalVariables.needUpdateDate = true;
			NavigationService.Navigate(new Uri(this.returnpage, UriKind.Relative));
		}

		private void AddGroup_Click(object sender, EventArgs e) {
			// Trial users may add a group only while fewer than 3 exist. Example: 2 allows it and
			// 3 shows the limit message.
			if (GlobalVariables.isTrial == true) {
				if (CanAddNewGroup() == true) {
					NavigationService.Navigate(new Uri("/editcategoryrecord.xaml?returnpage=/EditSpending.xaml", UriKind.Relative));
				}
				else {
					MessageBox.Show(PersonalBudget.Localization.AppResources.MESSAGE_INFO_MAX_GROUP_COUNT_FOR_TRIAL);
				}
			}
			else {
				NavigationService.Navigate(new Uri("/editcategoryrecord.xaml?returnpage=/EditSpending.xaml", UriKind.Relative));
			}
		}

		private void AddExpense_Click(object sender, EventArgs e) {
			if (GlobalVariables.isTrial == true) {
				if (CanAddNewExpense() == true) {
					NavigationService.Navigate(new Uri("/edittransactionrecord.xaml?returnpage=/EditSpending.xaml", UriKind.Relative));
				}
				else {
					MessageBox.Show(PersonalBudget.Localization.AppResources.MESSAGE_INFO_MAX_EXPENSE_COUNT_FOR_TRIAL);
				}
			}
			else {
				NavigationService.Navigate(new Uri("/edittransactionrecord.xaml?returnpage=/EditSpending.xaml", UriKind.Relative));
			}
		}

		private void AddAccount_Click(object sender, EventArgs e) {
			NavigationService.Navigate(new Uri("/EditAccount.xaml?returnpage=/EditSpending.xaml", UriKind.Relative));
		}
		
		/// <summary>
		/// On a device without a primary camera the button does nothing.
		/// </summary>
		private void Snapshot_Click(object sender, EventArgs e) {
			// Check to see if the camera is available on the device.
			if ((Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.Primary) == true)) {
				NavigationService.Navigate(new Uri("/camerapage.xaml", UriKind.Relative));				
			}
		}

		/// <summary>
		/// The trial limit allows a new expense item only while fewer than 12 exist in total.
		/// </summary>
		private bool CanAddNewExpense () {
			bool result = true;
			using (var db = new TransactionDataContext()) {
				result = db.Transactions.Count() < 12;
			}
			return result;
		} 

		private bool CanAddNewGroup () {
			bool result = true;
			using (var db = new TransactionDataContext()) {
				result = db.Categories.Count() < 3;
			}
			return result;
		} 
	}


}
