/*
 * Shows three report links that all open ReportSettings.xaml; the type value in each query string
 * (table, graph or pie) tells that page which kind of report to set up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace PersonalBudget
{
    public partial class reports : PhoneApplicationPage
    {
        public reports()
        {
            InitializeComponent();
            TableReportLink.NavigateUri = new Uri("/ReportPages/ReportSettings.xaml?type=table", UriKind.RelativeOrAbsolute);
            GraphReportLink.NavigateUri = new Uri("/ReportPages/ReportSettings.xaml?type=graph", UriKind.RelativeOrAbsolute);
            PieReportLink.NavigateUri = new Uri("/ReportPages/ReportSettings.xaml?type=pie", UriKind.RelativeOrAbsolute);
        }
    }
}
