/*
 * Hosts the wizard's main window and controls its title-bar close button through the Win32 system
 * menu. Once the native window exists, the SourceInitialized handler stores its handle in the
 * model and fetches the system menu. Until that happens, DisableCloseButton and EnableCloseButton
 * do nothing. Closing asks the user to confirm before the bootstrapper's dispatcher is shut down,
 * and the first render creates the site information page.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : Window
    {
        private InstallViewModel viewModel;
        /// <summary>
        /// Tracks the close item's state so EnableMenuItem is called only on a real change.
        /// </summary>
        private bool CloseButtonEnabled { get; set; }

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private IntPtr menuHandle;
        private IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// MF_BYCOMMAND and MF_ENABLED are both zero, so passing MF_GRAYED alone still addresses
        /// the item by command ID, and passing MF_ENABLED clears the grayed state.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_ENABLED = 0x00000000;

        public InstallView(InstallViewModel vm)
        {
            InitializeComponent(); // Initializes the xaml

            SourceInitialized += MainWindow_SourceInitialized;

            viewModel = vm;

            DataContext = viewModel;

            CloseButtonEnabled = true;
        }

        public void DisableCloseButton()
        {
            if (menuHandle == IntPtr.Zero)
                return;
            if (CloseButtonEnabled == true)
            {
                EnableMenuItem(menuHandle, SC_CLOSE, MF_GRAYED);
                CloseButtonEnabled = false;
            }
        }

        public void EnableCloseButton()
        {
            if (menuHandle == IntPtr.Zero)
                return;
            if (CloseButtonEnabled == false)
            {
                EnableMenuItem(menuHandle, SC_CLOSE, MF_ENABLED);
                CloseButtonEnabled = true;
            }
        }

        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            _windowHandle = new WindowInteropHelper(this).Handle;
            viewModel.Model.WindowHandle = _windowHandle;
            // Passing false for bRevert returns the window's current menu handle for later changes
            // instead of resetting the menu.
            menuHandle = GetSystemMenu(_windowHandle, false);
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            string message = "Are you sure you want to cancel the setup?";
            bool result = viewModel.InstallationPrompt(message, "Exit Setup", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            // A true answer from the prompt keeps the window open; any other answer lets it close
            // and stops the bootstrapper's dispatcher loop.
            if (result)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
                WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
            }

        }
        private void Main_ContentRendered(object sender, EventArgs e)
        {
            // The view model is created before the view that is built on it.
            viewModel.CreateSiteInfoViewModel();
            viewModel.CreateSiteInfoView();
        }
    }
}
