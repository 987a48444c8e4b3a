/*
 * Opens the platform store's detail page for a fixed content identifier, one handler per tappable
 * entry in the control. Each handler builds its own MarketplaceDetailTask, sets its identifier and
 * calls Show, and the handlers share no state. The constructor only loads the layout defined in
 * XAML, which is where these handlers are attached to the tap events.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Input;

namespace PersonalBudget
{
    public partial class Apps : UserControl
    {
        public Apps()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A new task object is created on every tap and is not kept afterwards. Show hands control
        /// to the store page, so the app can be deactivated while that page is open.
        /// </summary>
        private void MMCi_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask app = new MarketplaceDetailTask();
            app.ContentIdentifier = "00000000-0000-0000-0000-000000000001";
            app.Show();
        }
        private void DNTi_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask app = new MarketplaceDetailTask();
            app.ContentIdentifier = "00000000-0000-0000-0000-000000000002";
            app.Show();
        }
        private void IWCi_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask app = new MarketplaceDetailTask();
            app.ContentIdentifier = "00000000-0000-0000-0000-000000000003";
            app.Show();
        }
#region RU
        /// <summary>
        /// The two handlers in the RU region follow the same pattern as those above and differ only
        /// in the identifier they pass.
        /// </summary>
        private void IBi_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask app = new MarketplaceDetailTask();
            app.ContentIdentifier = "00000000-0000-0000-0000-000000000004";
            app.Show();
        }
        private void MDAi_Tap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask app = new MarketplaceDetailTask();
            app.ContentIdentifier = "00000000-0000-0000-0000-000000000005";
            app.Show();
        }
#endregion
    }
}
