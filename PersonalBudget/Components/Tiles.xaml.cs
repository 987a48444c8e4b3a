/*
 * Lets the user pin secondary Start tiles that open the spending, revenue or transfer editor ready
 * for a new entry. Each tap handler searches ShellTile.ActiveTiles for a tile whose navigation URI
 * contains the editor's page path and creates a tile only when none matches. Otherwise it shows a
 * message that the tile already exists. The pinned URI carries new=true, which the editor reads to
 * start a new record rather than load one.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PersonalBudget.Localization;

namespace PersonalBudget.Components
{
    public partial class Tiles : PhoneApplicationPage
    {
        public Tiles()
        {
            InitializeComponent();
        }

        private void AddSpending_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The match is a substring test on the whole URI, so any pinned tile leading to
            // EditSpending.xaml, whatever its query string, counts as existing and blocks a second
            // one.
            if (!ShellTile.ActiveTiles.Where(
                t => t.NavigationUri.ToString().Contains("/EditSpending.xaml")).Select(t => t).Any())
            {
                // Создание вторичной плитки
                StandardTileData secondaryTile = new StandardTileData
                {
                    Title = AppResources.TILESPAGE_ADD_SPENDING,
                    BackgroundImage = new Uri("/images/tiles/add_spending.png", UriKind.Relative)
                };

                // Произведение закрепления вторичной плитки
                ShellTile.Create(
                    new Uri("/EditSpending.xaml?new=true", UriKind.Relative), secondaryTile);
            }
            else
            {
                // The existing tile is left as it is; nothing is replaced or updated.
                MessageBox.Show(AppResources.TILESPAGE_INFO_TILE_EXISTS);
            }
        }

        private void AddRevenue_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same check as for spending, keyed on the EditRevenue.xaml path.
            if (!ShellTile.ActiveTiles.Where(
                t => t.NavigationUri.ToString().Contains("/EditRevenue.xaml")).Select(t => t).Any())
            {
                // Создание вторичной плитки
                StandardTileData secondaryTile = new StandardTileData
                {
                    Title = AppResources.TILESPAGE_ADD_REVENUE,
                    BackgroundImage = new Uri("/images/tiles/add_revenue.png", UriKind.Relative)
                };

                // Произведение закрепления вторичной плитки
                ShellTile.Create(
                    new Uri("/EditRevenue.xaml?new=true", UriKind.Relative), secondaryTile);
            }
            else
            {
                MessageBox.Show(AppResources.TILESPAGE_INFO_TILE_EXISTS);
            }
        }

        private void AddTransfer_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same check again, keyed on the EditTransfer.xaml path.
            if (!ShellTile.ActiveTiles.Where(
                t => t.NavigationUri.ToString().Contains("/EditTransfer.xaml")).Select(t => t).Any())
            {
                // Создание вторичной плитки
                StandardTileData secondaryTile = new StandardTileData
                {
                    Title = AppResources.TILESPAGE_ADD_TRANSFER,
                    BackgroundImage = new Uri("/images/tiles/add_transfer.png", UriKind.Relative)
                };

                // Произведение закрепления вторичной плитки
                ShellTile.Create(
                    new Uri("/EditTransfer.xaml?new=true", UriKind.Relative), secondaryTile);
            }
            else
            {
                MessageBox.Show(AppResources.TILESPAGE_INFO_TILE_EXISTS);
            }
        }
    }
}
