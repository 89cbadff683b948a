/*
 * Code-behind for the regular-user login form. It builds the XAML controls and moves focus from
 * the user field to the password field.
 */
using System;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.RegularUserLogin
{
    public partial class RegularUserLoginPageView : ContentView
    {
        public RegularUserLoginPageView()
        {

            InitializeComponent();
        }

        /// <summary>
        /// When the user-name entry is completed, the cursor moves straight to PasswordEntry.
        /// </summary>
        private void RegularUserLoginEntry_OnCompleted(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }
    }
}
