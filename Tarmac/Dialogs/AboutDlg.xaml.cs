using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Diagnostics;


namespace TalvaTo.Tarmac.Dialogs
{
    public sealed partial class AboutDlg : ContentDialog
    {
        public AboutDlg()
        {
            this.InitializeComponent();

            // The end year is read from the local clock each time the dialog is built, so the line
            // stays current without edits.
            textBlockCopyright.Text = $"Copyright © 2015 - {DateTime.Now.Year} BRIGHTWAVE LABS for TalvaTo Simulation Technology.";
        }


        private void hyperlinkButton_zalnevan_gmail_com_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true for a mailto or https address to go to its protocol
            // handler; otherwise Process.Start would try to run the string as an executable and
            // fail.
            Process.Start(new ProcessStartInfo()
            {
                Verb = "Open",
                FileName = $"mailto:developer.one@mail.example",
                UseShellExecute = true,
            });
        }

        private void hyperlinkButton_tore_taldalix_gmail_com_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo()
            {
                Verb = "Open",
                FileName = $"mailto:developer.two@mail.example",
                UseShellExecute = true,
            });
        }

        private void hyperlinkButton_post_lorvavo_no_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo()
            {
                Verb = "Open",
                FileName = $"mailto:contact@studio.example",
                UseShellExecute = true,
            });
        }

        private void hyperlinkButton_www_talvato_com_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo()
            {
                Verb = "Open",
                FileName = $"https://www.talvato.example",
                UseShellExecute = true,
            });
        }
    }
}
