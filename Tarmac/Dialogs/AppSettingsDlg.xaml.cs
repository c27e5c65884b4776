/*
 * Lets the user edit four application-wide options as checkboxes. The constructor copies the
 * current shared settings into the boxes. Only a primary button click writes the box states back,
 * saves them and applies the always-on-top choice to the owning window; closing any other way
 * leaves the settings unchanged.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalvaTo.Tarmac.Code.Settings;


namespace TalvaTo.Tarmac.Dialogs
{
    public sealed partial class AppSettingsDlg : ContentDialog
    {
        internal MainWindow Window { get; set; }


        internal AppSettingsDlg(MainWindow window)
        {
            Window = window;

            this.InitializeComponent();

            checkBoxTopMostWindow.IsChecked = TarmacAppSettings.Settings.TopMostWindow;
            checkBoxEnableBetaSoftware.IsChecked = TarmacAppSettings.Settings.EnableBetaSoftware;
            checkBoxEnableStartupMemory.IsChecked = TarmacAppSettings.Settings.EnableStartupMemory;
            checkBoxRunAtLogon.IsChecked = TarmacAppSettings.Settings.RunAtLogon;

            this.PrimaryButtonClick += AppSettingsDlg_PrimaryButtonClick;
        }

        private void AppSettingsDlg_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // IsChecked is a nullable bool, so an indeterminate box is stored as false.
            TarmacAppSettings.Settings.TopMostWindow = checkBoxTopMostWindow.IsChecked ?? false;
            TarmacAppSettings.Settings.EnableBetaSoftware = checkBoxEnableBetaSoftware.IsChecked ?? false;
            TarmacAppSettings.Settings.EnableStartupMemory = checkBoxEnableStartupMemory.IsChecked ?? false;
            TarmacAppSettings.Settings.RunAtLogon = checkBoxRunAtLogon.IsChecked ?? false;

            TarmacAppSettings.Save();

            // Applied immediately, so the window's topmost state matches the value just saved
            // without a restart.
            Window.SetTopMostWindow(TarmacAppSettings.Settings.TopMostWindow);
        }
    }
}
