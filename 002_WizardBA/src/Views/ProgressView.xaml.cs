/*
 * Binds the progress page to its view model, setting DataContext before InitializeComponent so
 * bindings resolve as the XAML loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for Progress.xaml
    /// </summary>
    public partial class ProgressView : Page
    {
        public ProgressViewModel viewModel;

        public ProgressView(ProgressViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            viewModel = vm;
        }
    }
}
