/*
 * Code-behind for the login form. It builds the XAML controls and moves focus from the user field
 * to the PIN or password entry.
 */
using System;
using PELBEDOR.Core.Portable;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.UserLogin
{
    public partial class UserLoginPageView : ContentView
    {
        public UserLoginPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completing the user entry moves focus to UnlockPinOrPasswordEntry, so the user can type
        /// the secret next without tapping.
        /// </summary>
        private void UserLoginEntry_OnCompleted(object sender, EventArgs e)
        {
            UnlockPinOrPasswordEntry.Focus();
        }
    }
}
