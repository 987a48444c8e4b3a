/*
 * Shows an eleven-step tutorial in English or Russian, chosen once from the current culture's
 * two-letter language code when the page is built. Every step hyperlink runs through one shared
 * click handler. It maps the link's name to a page path, treating the RU and EN twins alike. It
 * then opens that page with "new=true" and this tutorial as the return page, so edit pages start
 * empty and come back here. The back button reaches the panorama main page by a fresh navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;
using System.Globalization;

namespace PersonalBudget
{
    public partial class tutorial : PhoneApplicationPage
    {
        /// <summary>
        /// Read once at construction, so a culture change while the page lives is not picked up;
        /// "ru-RU" yields "ru" and "de-DE" yields "de".
        /// </summary>
        private string languageName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    
        public tutorial()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the Step elements it touches.
            HideIncorrectLangugeTutorial();
            // Caption is set in code so it follows AppResources for the current culture; index 0
            // is taken to be the back button.
            ApplicationBarIconButton abButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            abButton.Text = AppResources.GLOBAL_ACTION_BACK;
        }

        /// <summary>
        /// Only ever sets Visible, never Collapsed, so the other language's steps keep whatever
        /// visibility the page markup gives them. "en" and every unlisted language, such as "de",
        /// show the English steps; only "ru" shows the Russian ones.
        /// </summary>
        private void HideIncorrectLangugeTutorial()
        {
            switch (languageName)
            {
                case "en":
                    this.Step1EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step2EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step3EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step4EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step5EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step6EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step7EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step8EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step9EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step10EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step11EN.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "ru":
                    this.Step1RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step2RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step3RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step4RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step5RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step6RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step7RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step8RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step9RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step10RU.Visibility = System.Windows.Visibility.Visible;
                    this.Step11RU.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    this.Step1EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step2EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step3EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step4EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step5EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step6EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step7EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step8EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step9EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step10EN.Visibility = System.Windows.Visibility.Visible;
                    this.Step11EN.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string targetPageUri = String.Empty;
            // Mapping goes by the element name, so RU and EN links with the same stem lead to the
            // same page.
            string hyperlinkName = (sender as Hyperlink).Name;
        
            switch (hyperlinkName)
            {
                case "AddExpenseRU":
                case "AddExpenseEN":
                    targetPageUri = "/edittransactionrecord.xaml";
                    break;
                case "AddExpenseGroupRU":
                case "AddExpenseGroupEN":
                    targetPageUri = "/editcategoryrecord.xaml";
                    break;
                case "ReferenceRU":
                case "ReferenceEN":
                    targetPageUri = "/editreference.xaml";
                    break;
                case "RevenueRU":
                case "RevenueEN":
                    targetPageUri = "/EditRevenue.xaml";
                    break;
                case "SpendingRU":
                case "SpendingEN":
                // Both the spending and the plan-spending links open the same spending page.
                case "PlanSpendingRU":
                case "PlanSpendingEN":
                    targetPageUri = "/EditSpending.xaml";
                    break;
                case "AccountRU":
                case "AccountEN":
                    targetPageUri = "/EditAccount.xaml";
                    break;
                case "ReportRU":
                case "ReportEN":
                    targetPageUri = "/reports.xaml";
                    break;
                case "TableRU":
                case "TableEN":
                    targetPageUri = "/ReportPages/table.xaml";
                    break;
                case "GraphRU":
                case "GraphEN":
                    targetPageUri = "/ReportPages/graph.xaml";
                    break;
                case "TileRU":
                case "TileEN":
                    targetPageUri = "/components/tiles.xaml";
                    break;
                case "ExportRU":
                case "ExportEN":
                    targetPageUri = "/components/exporter.xaml";
                    break;
                case "AboutRU":
                case "AboutEN":
                    // A page from a referenced assembly, addressed by its component path; the
                    // query string is appended to it like any other target.
                    targetPageUri = "/YourLastAboutDialog;component/AboutPage.xaml";
                    break;
                case "HelpRU":
                case "HelpEN":
                    targetPageUri = "/tutorial.xaml";
                    break;
                case "TransferRU":
                case "TransferEN":
                    targetPageUri = "/EditTransfer.xaml";
                    break;
                // Names not listed above reopen this tutorial.
                default:
                    targetPageUri = "/tutorial.xaml";
                    break;
            }

            // Every target gets the same query. For example, AddExpenseGroupEN opens
            // "/editcategoryrecord.xaml?new=true&returnpage=/tutorial.xaml", which
            // EditCategoryRecord reads as add mode and returns here after saving or cancelling.
            this.NavigationService.Navigate(new Uri(targetPageUri + String.Format("?new=true&returnpage={0}", "/tutorial.xaml"), UriKind.Relative));


        }

        private void Back_Click(object sender, EventArgs e)
        {
            // Navigates forward to the main page by path instead of going back, so the tutorial
            // stays on the back stack.
            this.NavigationService.Navigate(new Uri("/PanoramaMainPage.xaml", UriKind.Relative));
        }
    }



}
