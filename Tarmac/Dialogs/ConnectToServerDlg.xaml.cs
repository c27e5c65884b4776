/*
 * Dialog whose code only loads its XAML-defined layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;


namespace TalvaTo.Tarmac.Dialogs
{
    public sealed partial class ConnectToServerDlg : ContentDialog
    {
        public ConnectToServerDlg()
        {
            this.InitializeComponent();
        }
    }
}
