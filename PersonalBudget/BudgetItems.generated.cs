/*
 * Maps four LINQ to SQL entities for the budget database: expense items, accounts, categories, and
 * transfers between two accounts. Each class is a table row whose setters raise PropertyChanging
 * before a real change and PropertyChanged after it, which lets the DataContext track edits for
 * SubmitChanges. An item points to its category through a CategoryId column paired with an
 * EntityRef. Each category holds its items in an EntitySet whose callbacks write that
 * back-reference, and a transfer holds two such references to accounts. The ToString overrides
 * join key fields with commas.
 */
namespace PersonalBudget
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// With no Name given, TableAttribute maps the class to a table named after the class, so
	/// renaming the class changes which table it reads and writes.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class TransactionItem : INotifyPropertyChanged, INotifyPropertyChanging
	{
		
		/// <summary>
		/// Row version column: LINQ to SQL compares it on update and delete to detect rows changed
		/// since they were read, and refreshes it after each submit, so no code here sets it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(IsVersion=true)]
		private global::System.Data.Linq.Binary _version;
		
		private int _itemId;
		
		private bool _isSpending;
		
		private string _description;
		
		private string _name;
		
		/// <summary>
		/// Foreign key column behind Category; a new item gets its value when Category is assigned
		/// a category, and it stays 0 until then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		internal int CategoryId;
		
		/// <summary>
		/// Storage named by the association attribute, so the mapping fills it when loading without
		/// going through the Category setter.
		/// </summary>
		private EntityRef<Category> _category;
	
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised after a field is written; the null check skips raising when no handler is
		/// attached.
		/// </summary>
		private void NotifyPropertyChanged(String propertyName)
		{
			if ((null != PropertyChanged))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised before a field is written, so a change tracker can record the old value first;
		/// every setter calls this before the assignment and NotifyPropertyChanged after it.
		/// </summary>
		private void NotifyPropertyChanging(String propertyName)
		{
			if ((null != PropertyChanging))
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Identity key made by the database: a new row keeps 0 until SubmitChanges inserts it,
		/// then AutoSync.OnInsert reads the generated number back into this property.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(AutoSync=AutoSync.OnInsert, DbType="INT NOT NULL Identity", IsPrimaryKey=true, IsDbGenerated=true, CanBeNull=false)]
		public int ItemId
		{
			get
			{
				return this._itemId;
			}
			set
			{
				// Assigning the value already held raises no events, so nothing is marked as
				// changed.
				if ((this._itemId != value))
				{
					this.NotifyPropertyChanging("ItemId");
					this._itemId = value;
					this.NotifyPropertyChanged("ItemId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public bool IsSpending
		{
			get
			{
				return this._isSpending;
			}
			set
			{
				if ((this._isSpending != value))
				{
					this.NotifyPropertyChanging("IsSpending");
					this._isSpending = value;
					this.NotifyPropertyChanged("IsSpending");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.NotifyPropertyChanging("Description");
					this._description = value;
					this.NotifyPropertyChanged("Description");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.NotifyPropertyChanging("Name");
					this._name = value;
					this.NotifyPropertyChanged("Name");
				}
			}
		}
		
		/// <summary>
		/// IsForeignKey marks this side as owning CategoryId; ThisKey and OtherKey link it to
		/// Category.CategoryId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_category", ThisKey="CategoryId", OtherKey="CategoryId", IsForeignKey=true)]
		public Category Category
		{
			get
			{
				return this._category.Entity;
			}
			set
			{
				// Unlike the scalar setters there is no equality check, so assigning the same
				// category still raises both events. A null value clears the reference but leaves
				// CategoryId at its previous number. Setting this does not add the item to the
				// category's Transactions set; adding through that set is what calls this setter,
				// via AttachTransaction.
				this.NotifyPropertyChanging("Category");
				this._category.Entity = value;
				if ((value != null))
				{
					this.CategoryId = value.CategoryId;
				}
				this.NotifyPropertyChanged("Category");
			}
		}

		/// <summary>
		/// Yields id,category name,name,description, e.g. 0,category 0,expense 1,description for
		/// expense 1; Category must be set, because its Name is read without a null check.
		/// </summary>
		public override string ToString(){

			string s = string.Empty;
		
            s = String.Format("{0},{1},{2},{3}",this.ItemId.ToString(),this.Category.Name, this.Name, this.Description);

			return s;

		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Account : INotifyPropertyChanged, INotifyPropertyChanging
	{
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(IsVersion=true)]
		private global::System.Data.Linq.Binary _version;
		
		private int _accountId;
		
		private string _name;
		
		private double _sum;
		
		private string _description;
	
		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged(String propertyName)
		{
			if ((null != PropertyChanged))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		private void NotifyPropertyChanging(String propertyName)
		{
			if ((null != PropertyChanging))
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Same identity pattern as ItemId: 0 before insert, the generated key after SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(AutoSync=AutoSync.OnInsert, DbType="INT NOT NULL Identity", IsPrimaryKey=true, IsDbGenerated=true, CanBeNull=false)]
		public int AccountId
		{
			get
			{
				return this._accountId;
			}
			set
			{
				if ((this._accountId != value))
				{
					this.NotifyPropertyChanging("AccountId");
					this._accountId = value;
					this.NotifyPropertyChanged("AccountId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.NotifyPropertyChanging("Name");
					this._name = value;
					this.NotifyPropertyChanged("Name");
				}
			}
		}
		
		/// <summary>
		/// Amount held as a double; the != test compares exact binary values, so results that
		/// differ only by floating-point rounding still count as a change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public double Sum
		{
			get
			{
				return this._sum;
			}
			set
			{
				if ((this._sum != value))
				{
					this.NotifyPropertyChanging("Sum");
					this._sum = value;
					this.NotifyPropertyChanged("Sum");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.NotifyPropertyChanging("Description");
					this._description = value;
					this.NotifyPropertyChanged("Description");
				}
			}
		}

		public override string ToString(){

			string s = string.Empty;
		
            // Sum.ToString() follows the current culture, so the decimal separator in this text
            // varies with the phone's locale, e.g. 12.5 or 12,5.
            s = String.Format("{0},{1},{2},{3}",this.AccountId.ToString(),this.Name, this.Sum.ToString(), this.Description);

			return s;

		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Category : INotifyPropertyChanged, INotifyPropertyChanging
	{
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(IsVersion=true)]
		private global::System.Data.Linq.Binary _version;
		
		private int _categoryId;
		
		private string _name;
		
		private string _description;
		
		/// <summary>
		/// Items whose CategoryId equals this category's key, loaded through the association below.
		/// </summary>
		private EntitySet<TransactionItem> _transactions;
		
		public Category()
		{
			// The two callbacks run when items are added to or removed from the set, including
			// through Assign, so each item's Category follows its membership.
			this._transactions = new EntitySet<TransactionItem>(new Action<TransactionItem>(this.AttachTransaction), new Action<TransactionItem>(this.DetachTransaction));
		}
	
		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged(String propertyName)
		{
			if ((null != PropertyChanged))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		private void NotifyPropertyChanging(String propertyName)
		{
			if ((null != PropertyChanging))
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(AutoSync=AutoSync.OnInsert, DbType="INT NOT NULL Identity", IsPrimaryKey=true, IsDbGenerated=true, CanBeNull=false)]
		public int CategoryId
		{
			get
			{
				return this._categoryId;
			}
			set
			{
				if ((this._categoryId != value))
				{
					this.NotifyPropertyChanging("CategoryId");
					this._categoryId = value;
					this.NotifyPropertyChanged("CategoryId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.NotifyPropertyChanging("Name");
					this._name = value;
					this.NotifyPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.NotifyPropertyChanging("Description");
					this._description = value;
					this.NotifyPropertyChanged("Description");
				}
			}
		}
		
		/// <summary>
		/// No IsForeignKey here: this is the one-to-many side, matching TransactionItem.CategoryId
		/// against this CategoryId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_transactions", ThisKey="CategoryId", OtherKey="CategoryId")]
		public EntitySet<TransactionItem> Transactions
		{
			get
			{
				return this._transactions;
			}
			set
			{
				// Assign replaces the set's contents instead of swapping the EntitySet object, so
				// the attach and detach callbacks from the constructor stay in force.
				this._transactions.Assign(value);
			}
		}
		
		/// <summary>
		/// Called by the EntitySet when an item is added; setting entity.Category also copies this
		/// CategoryId into the item's foreign key.
		/// </summary>
		private void AttachTransaction(TransactionItem entity)
		{
			this.NotifyPropertyChanging("TransactionItem");
			entity.Category = this;
		}
		
		/// <summary>
		/// Called when an item is removed; the item's Category becomes null while its CategoryId
		/// keeps the old number.
		/// </summary>
		private void DetachTransaction(TransactionItem entity)
		{
			this.NotifyPropertyChanging("TransactionItem");
			entity.Category = null;
		}

		public override string ToString(){

			string s = string.Empty;
		
            // Yields id,name,description, e.g. 1,category 1 followed by its description.
            s = String.Format("{0},{1},{2}",this.CategoryId.ToString(), this.Name, this.Description);

			return s;

		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Transfer : INotifyPropertyChanged, INotifyPropertyChanging
	{
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(IsVersion=true)]
		private global::System.Data.Linq.Binary _version;
		
		private int _transferId;
		
		private string _name;
		
		private double _sum;
		
		private System.DateTime _date;
		
		private string _description;
		
		/// <summary>
		/// Foreign keys for the source and destination accounts; each stays 0 until the matching
		/// Account property is given a non-null account.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		internal int FromAccountId;
		
		private EntityRef<Account> _fromAccount;
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		internal int ToAccountId;
		
		private EntityRef<Account> _toAccount;
	
		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged(String propertyName)
		{
			if ((null != PropertyChanged))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		private void NotifyPropertyChanging(String propertyName)
		{
			if ((null != PropertyChanging))
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(AutoSync=AutoSync.OnInsert, DbType="INT NOT NULL Identity", IsPrimaryKey=true, IsDbGenerated=true, CanBeNull=false)]
		public int TransferId
		{
			get
			{
				return this._transferId;
			}
			set
			{
				if ((this._transferId != value))
				{
					this.NotifyPropertyChanging("TransferId");
					this._transferId = value;
					this.NotifyPropertyChanged("TransferId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.NotifyPropertyChanging("Name");
					this._name = value;
					this.NotifyPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public double Sum
		{
			get
			{
				return this._sum;
			}
			set
			{
				if ((this._sum != value))
				{
					this.NotifyPropertyChanging("Sum");
					this._sum = value;
					this.NotifyPropertyChanged("Sum");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public System.DateTime Date
		{
			get
			{
				return this._date;
			}
			set
			{
				if ((this._date != value))
				{
					this.NotifyPropertyChanging("Date");
					this._date = value;
					this.NotifyPropertyChanged("Date");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute()]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.NotifyPropertyChanging("Description");
					this._description = value;
					this.NotifyPropertyChanged("Description");
				}
			}
		}
		
		/// <summary>
		/// Both associations point at Account.AccountId, so one transfer references two rows of the
		/// same table through separate key columns.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_fromAccount", ThisKey="FromAccountId", OtherKey="AccountId", IsForeignKey=true)]
		public Account FromAccount
		{
			get
			{
				return this._fromAccount.Entity;
			}
			set
			{
				// Assigning an account copies its current AccountId into FromAccountId; the same
				// steps apply to ToAccount below.
				this.NotifyPropertyChanging("FromAccount");
				this._fromAccount.Entity = value;
				if ((value != null))
				{
					this.FromAccountId = value.AccountId;
				}
				this.NotifyPropertyChanged("FromAccount");
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_toAccount", ThisKey="ToAccountId", OtherKey="AccountId", IsForeignKey=true)]
		public Account ToAccount
		{
			get
			{
				return this._toAccount.Entity;
			}
			set
			{
				this.NotifyPropertyChanging("ToAccount");
				this._toAccount.Entity = value;
				if ((value != null))
				{
					this.ToAccountId = value.AccountId;
				}
				this.NotifyPropertyChanged("ToAccount");
			}
		}

		public override string ToString()
		{
			string s = string.Empty;

			// Lists id,name,sum,description; the two accounts and the Date are not part of the
			// text.
			s = String.Format("{0},{1},{2},{3}", this.TransferId.ToString(), this.Name, this.Sum.ToString(), this.Description);

			return s;

		}
	}
}
