/*
 * Maps a single income record to a LINQ to SQL table, with columns for identity, name, amount,
 * description and date plus a row version and a foreign key to its account. Each mapped property
 * setter raises PropertyChanging before and PropertyChanged after storing a new value, which lets
 * a DataContext track edits and lets bound UI refresh. The Account association is held in an
 * EntityRef and keeps the AccountId column in step when a non-null account is assigned. ToString
 * flattens one record into a comma-separated line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Linq.Expressions;

namespace PersonalBudget
{
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class Revenue : INotifyPropertyChanged, INotifyPropertyChanging
    {
        //*** PRIVATE FILEDS ***

        //database version
        [global::System.Data.Linq.Mapping.ColumnAttribute(IsVersion = true)]
        private global::System.Data.Linq.Binary _version;

        //id
        private int _revenueId;

        //name
        private string _name;

        //summ
        private double _sum;

        //descr
        private string _description;

        //date
        private DateTime _date;
        
        //account id (foreign key)
        [global::System.Data.Linq.Mapping.ColumnAttribute]
        internal int AccountId;

        //account class (EntityRef -n:1)
        private EntityRef<Account> _account;

        #region **** PROPERTIES ****

        /// <summary>
        /// The database generates the identity, and AutoSync.OnInsert copies it back into RevenueId
        /// after the insert is submitted, so a new object reads 0 until then.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(
            IsPrimaryKey = true, IsDbGenerated = true,
            DbType = "INT NOT NULL Identity", CanBeNull = false, 
            AutoSync = AutoSync.OnInsert
            )]
        public int RevenueId
        {
            get { return this._revenueId; }
            set 
            {
                // Equal values skip both notifications, so reassigning the same id does not mark
                // the entity as modified.
                if (this._revenueId != value)
                {
                    this.NotifyPropertyChanging("RevenueId");
                    this._revenueId = value;
                    this.NotifyPropertyChanged("RevenueId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute()]
        public string Name
        {
            get { return this._name; }
            set
            {
                if (this._name != value)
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
            get { return this._sum; }
            set
            {
                // Exact double comparison: only a value that compares unequal raises the
                // notifications, e.g. setting 100.0 over 100.0 raises nothing.
                if (this._sum != value)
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
            get { return this._description; }
            set
            {
                if (this._description != value)
                {
                    this.NotifyPropertyChanging("Description");
                    this._description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute()]
        public DateTime Date
        {
            get { return this._date; }
            set 
            {
                // DateTime equality compares ticks, so a change in the time of day alone still
                // counts as a change.
                if (this._date != value)
                {
                    this.NotifyPropertyChanging("Date");
                    this._date = value;
                    this.NotifyPropertyChanged("Date");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage = "_account", ThisKey = "AccountId",
            OtherKey = "AccountId", IsForeignKey = true)]
        public Account Account
        {
            get
            {
                return this._account.Entity;
            }
            set
            {
                // Unlike the other setters, this one raises both notifications on every
                // assignment, even when the same account is set again.
                this.NotifyPropertyChanging("Account");
                    this._account.Entity = value;
                    // Assigning null detaches the entity but leaves AccountId at its previous
                    // number.
                    if (value != null)
                    {
                        this.AccountId = value.AccountId;
                    }
                    this.NotifyPropertyChanged("Account");
            }
        }

        #endregion

        //*** EVENTS ***

        #region **** EVENTS+HANDLERS+EXTENTIONS ****

        #region INotifyPropertyChanged Members

        //OCCURS right after prop change
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanging Members

        //OCCURS right before prop change
        public event PropertyChangingEventHandler PropertyChanging;
        private void NotifyPropertyChanging(string propertyName)
        {
            // LINQ to SQL change tracking listens here to capture original values before a field
            // changes, which is why every setter calls this before writing.
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if ((handler != null))
            {
                handler(this, new PropertyChangingEventArgs(propertyName)); 
            }
        }
        #endregion
        #endregion

        //*** METHODS ***

        #region **** METHODS ****
        public override string ToString()
        {
            // Produces id, short date, account name, sum and description separated by commas. For
            // example, id 5, name "Salary", sum 1200 and description "bonus" give "5,", then the
            // short date, then ",Salary,1200,bonus". Date and number text follow the current
            // culture, and Account must be set because its Name is read.
            string s = string.Empty;
            s = string.Format("{0},{1},{2},{3},{4}",
                this.RevenueId.ToString(), this.Date.ToShortDateString(),
                this.Account.Name, this.Sum.ToString(),
                this.Description);
            return s;
        }
        #endregion
    }
}
