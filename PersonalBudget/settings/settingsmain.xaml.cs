using System;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using PersonalBudget.Localization;
using ReportType = PersonalBudget.GlobalVariables.ReportSettings.ReportType;

namespace PersonalBudget.Settings
{
    public partial class SettingsMain : PhoneApplicationPage
    {
        public SettingsMain()
        {
            InitializeComponent();

            PageTitle.Text = AppResources.SETTINGSPAGE_TITLE;
            ClearSettings.Content = AppResources.SETTINGSPAGE_CLEAR_SETTINGS;
            ClearSettingsHint.Text = AppResources.SETTINGSPAGE_CLEAR_SETTINGS_HINT;
        }

        /// <summary>
        /// Removes the remembered periods and pivot items, so that each page falls back to the
        /// default its code has for a missing value. Cancel changes nothing.
        /// </summary>
        private void ClearSettings_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(AppResources.SETTINGSPAGE_CLEAR_APPROVE, "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            IsolatedStorageSettings store = IsolatedStorageSettings.ApplicationSettings;
            store.Remove("SpendingPeriod");
            store.Remove("RevenuePeriod");
            store.Remove("PlanPeriod");
            store.Remove("TransferPeriod");
            // The report settings page keeps one period per report type, under "ReportPeriod" and
            // the type's name.
            foreach (ReportType type in new[] { ReportType.graph, ReportType.table, ReportType.pie })
            {
                store.Remove("ReportPeriod" + type);
            }
            store.Remove(Constants.appsettings_lastitem_main);
            store.Remove(Constants.appsettings_lastitem_reference);
            store.Save();
        }
    }
}
