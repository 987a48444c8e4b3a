/*
 * Lets the user pick the period and grouping for one of three expense reports, then opens the
 * matching report page. OnNavigatedTo reads the report type from the query string into the shared
 * GlobalVariables.ReportSettings. It then fills the period and grouping pickers and restores the
 * period saved for that type through Profile. Period_SelectionChanged turns each chosen period
 * into a date range on ReportSettings, enables the date pickers only for a custom range, and saves
 * the choice per report type. CreateReport_Click copies the custom dates and grouping into
 * ReportSettings and navigates to the table, graph or pie page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Runtime.Serialization;

using PersonalBudget.Localization;

namespace PersonalBudget.ReportPages
{
    public partial class ReportSettings : PhoneApplicationPage
    {
        /// <summary>
        /// Period choices, each an Item whose Value code (W, M, Y, C) drives
        /// Period_SelectionChanged. The list is filled once per page instance, so a return to this
        /// page keeps the list built for the first report type.
        /// </summary>
        List<Item> periods = new List<Item>();

        public ReportSettings()
        {
            InitializeComponent();

            // Assumes the first application bar button exists and is an icon button; otherwise the
            // cast yields null and the next line throws.
            ApplicationBarIconButton appbarApply = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appbarApply.Text = AppResources.GLOBAL_ACTION_OK;
        }

        protected override void OnNavigatedTo (System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo (e);

            // Hides the tray and its progress indicator, which CreateReport_Click turns on before
            // navigating away.
            Microsoft.Phone.Shell.SystemTray.IsVisible = trayPBar.IsVisible = false;

            string strReportType = GlobalVariables.ReportSettings.ReportType.ExpensesByGroups.ToString ();

            NavigationContext.QueryString.TryGetValue ("type", out strReportType);

            GlobalVariables.ReportSettings.ReportType _type;

            try
            {
                // The parse ignores case, so type=dynamicsofexpenses selects DynamicsOfExpenses.
                // An unknown name throws into the catch, which shows the message and skips all
                // picker setup below.
                _type = (GlobalVariables.ReportSettings.ReportType)Enum.Parse (
                    typeof (GlobalVariables.ReportSettings.ReportType), strReportType, true);

                GlobalVariables.ReportSettings.Type = _type;

                // Add all periods
                if (periods.Count == 0)
                {
                    periods.Add (new Item (AppResources.REPORT_GRAPH_WEEK, "W"));
                    periods.Add (new Item (AppResources.REPORT_GRAPH_MONTH, "M"));
                    periods.Add (new Item (AppResources.REPORT_GRAPH_YEAR, "Y"));

                    // Custom range is not offered for the dynamics report
                    if (GlobalVariables.ReportSettings.Type != GlobalVariables.ReportSettings.ReportType.DynamicsOfExpenses)
                        periods.Add (new Item (AppResources.REPORT_TABLE_CUSTOM.ToLower (), "C"));

                    // Grouping is enabled only for the structure report. Like the period list,
                    // this is set only on the first fill.
                    GroupBy.IsEnabled = GlobalVariables.ReportSettings.Type == GlobalVariables.ReportSettings.ReportType.StructureOfExpenses;
                }

                // Rebuilt on each visit; CreateReport_Click maps E to ByGroupsWithExpenses and G
                // to ByGroups.
                List<Item> groupsByList = new List<Item> ();
                groupsByList.Add (new Item (AppResources.EDITPAGE_EXPENSE, "E"));
                groupsByList.Add (new Item (AppResources.EDITREFERENCEPAGE_PANORAMAITEM_EXPENSE_GROUPS, "G")); 

                GroupBy.ItemsSource = groupsByList;

                SetSavedPeriod ();
            }
            catch (Exception exc)
            {
                MessageBox.Show (exc.Message);
            }
        }

        private void SetSavedPeriod ()
        {
            // Setting saved settings
            try
            {
                // The key depends on the report type, e.g. ReportPeriodStructureOfExpenses, and
                // matches the key Period_SelectionChanged writes.
                Item p = (Item)Profile.GetValue ("ReportPeriod" + GlobalVariables.ReportSettings.Type);
                // Bound once OnNavigatedTo has filled the list, and after the saved period is read:
                // binding selects the first item, whose handler saves it over the saved one.
                Period.ItemsSource = periods;
                // First throws when no item has the saved Value, and p.Value throws when p is
                // null; both cases reach the catch.
                Period.SelectedItem = Period.Items.OfType<Item> ().First (i => (i.Value == p.Value));
            }
            catch (System.Exception)
            {
                Period.ItemsSource = periods;
                // Falls back to week, which is always the first item added, so this First finds a
                // match.
                Period.SelectedItem = Period.Items.OfType<Item> ().First (i => (i.Value == "W"));
            }

            // Only a custom range lets the user edit dates; the other periods compute them.
            DateFrom.IsEnabled = ((Period.SelectedItem as Item).Value == "C");
            DateTo.IsEnabled = ((Period.SelectedItem as Item).Value == "C");
        }

        private void CreateReport_Click (object sender, EventArgs e)
        {
            // Shown here; OnNavigatedFrom and OnNavigatedTo hide it again.
            Microsoft.Phone.Shell.SystemTray.IsVisible = trayPBar.IsVisible = true; 
            // May be null! Because disabled in UI.
            try
            {
                // The pickers are enabled only for the custom period. For any other period, the
                // range that Period_SelectionChanged computed stays in ReportSettings.
                if (DateFrom.IsEnabled && DateTo.IsEnabled)
                {

                    GlobalVariables.ReportSettings.DateFrom = (DateTime) DateFrom.Value;

                    GlobalVariables.ReportSettings.DateTo = (DateTime) DateTo.Value;
                }

                // Define group by type...
                GlobalVariables.ReportSettings.GroupByType _groupType = GlobalVariables.ReportSettings.GroupByType.ByGroups;

                // A null selection throws here. The catch then shows the message and leaves
                // GroupBy unchanged, and navigation below still goes ahead.
                string _selItem = (GroupBy.SelectedItem as Item).Value;
                switch (_selItem)
                {
                    case "E":
                        _groupType = GlobalVariables.ReportSettings.GroupByType.ByGroupsWithExpenses;
                        break;
                    case "G":
                        _groupType = GlobalVariables.ReportSettings.GroupByType.ByGroups;
                        break;
                    // Any other code keeps the ByGroups default set above.
                    default:
                        break;
                }
                GlobalVariables.ReportSettings.GroupBy = _groupType;
            }
            catch (Exception exc)
            {
                MessageBox.Show (exc.Message);
            }

            // Select necessary page for report...
            string reportPage = "/ReportPages/table.xaml";

            // A type not listed here keeps the table page set above.
            switch (GlobalVariables.ReportSettings.Type)
            {
                case GlobalVariables.ReportSettings.ReportType.DynamicsOfExpenses:
                    reportPage = "/ReportPages/graph.xaml";
                    break;
                case GlobalVariables.ReportSettings.ReportType.StructureOfExpenses:
                    reportPage = "/ReportPages/pie.xaml";
                    break;
                case GlobalVariables.ReportSettings.ReportType.ExpensesByGroups:
                    reportPage = "/ReportPages/table.xaml";
                    break;
            }
            
            NavigationService.Navigate (new Uri (reportPage, UriKind.RelativeOrAbsolute));

        }

        private void Period_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            // Save selected period to settings
            Item p;

            // A pure deselection, with no added item, changes nothing.
            if (e.AddedItems.Count > 0)
            {
                // Saving current period
                p = e.AddedItems[0] as Item;

                GlobalVariables.ReportSettings.Period = p.Value;

                switch ((e.AddedItems[0] as Item).Value)
                {
                    case "W": // Selected default
                        // Week means seven days back from today, with both ends truncated to
                        // midnight by .Date.
                        GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddDays (-7).Date;
                        GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                        DateFrom.IsEnabled = false;
                        DateTo.IsEnabled = false;
                        break;
                    case "M":
                        // In trial mode the structure report is limited to a week. The user is
                        // told, the range is reset to the last seven days, and the previous item
                        // is selected again, which raises this handler once more for that item.
                        if ((GlobalVariables.ReportSettings.Type == GlobalVariables.ReportSettings.ReportType.StructureOfExpenses) && GlobalVariables.isTrial)
                        {
                            MessageBox.Show (Localization.AppResources.MESSAGE_INFO_WEEK_ONLY_AVAILABLE);

                            GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddDays (-7).Date;
                            GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                            Period.SelectedItem = e.RemovedItems[0];

                            // Saves week in place of the refused month.
                            p = new Item(AppResources.REPORT_GRAPH_WEEK, "W");
                        }
                        else
                        {
                            // AddMonths clamps the day, so on day 31 the range starts on the last
                            // day of the shorter previous month.
                            GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddMonths (-1).Date;
                            GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                            DateFrom.IsEnabled = false;
                            DateTo.IsEnabled = false;
                        }
                        break;
                    case "Y":
                        if ((GlobalVariables.ReportSettings.Type == GlobalVariables.ReportSettings.ReportType.StructureOfExpenses) && GlobalVariables.isTrial)
                        {
                            MessageBox.Show (Localization.AppResources.MESSAGE_INFO_WEEK_ONLY_AVAILABLE);
                            GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddDays (-7).Date;
                            GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                            Period.SelectedItem = e.RemovedItems[0];
                        }
                        else
                        {
                            // AddYears likewise moves a leap-day start to the 28th.
                            GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddYears (-1).Date;
                            GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                            DateFrom.IsEnabled = false;
                            DateTo.IsEnabled = false;
                        }
                        break;
                    case "C":
                        if ((GlobalVariables.ReportSettings.Type == GlobalVariables.ReportSettings.ReportType.StructureOfExpenses) && GlobalVariables.isTrial)
                        {
                            MessageBox.Show (Localization.AppResources.MESSAGE_INFO_WEEK_ONLY_AVAILABLE);
                            GlobalVariables.ReportSettings.DateFrom = DateTime.Now.AddDays (-7).Date;
                            GlobalVariables.ReportSettings.DateTo = DateTime.Now.Date;
                            Period.SelectedItem = e.RemovedItems[0];
                        }
                        else
                        {
                            // A custom range keeps the dates already in ReportSettings as the
                            // pickers' starting values.
                            DateFrom.IsEnabled = true;
                            DateTo.IsEnabled = true;
                        }
                        break;
                    default:
                        break;
                }
                // The pickers always show the current range, even for computed periods whose
                // pickers are disabled.
                DateFrom.Value = GlobalVariables.ReportSettings.DateFrom.Date;
                DateTo.Value = GlobalVariables.ReportSettings.DateTo.Date;

                // SetSavedPeriod reads this back on the next visit for the same report type.
                Profile.SetValue ("ReportPeriod" + GlobalVariables.ReportSettings.Type, p);

            }
        }

        protected override void OnNavigatedFrom (System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clears the tray progress that CreateReport_Click showed, before leaving the page.
            Microsoft.Phone.Shell.SystemTray.IsVisible = trayPBar.IsVisible = false;
            base.OnNavigatedFrom (e);
        }
    }

    /// <summary>
    /// A period or grouping choice: Name is the localized text shown, and Value is the short code
    /// that the page logic compares. DataContract and DataMember let DataContractSerializer
    /// serialize both properties.
    /// </summary>
    [DataContract]
    public class Item
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        public Item (string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

    }
}
