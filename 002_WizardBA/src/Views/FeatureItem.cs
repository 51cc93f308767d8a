/*
 * Represents one node of the feature tree, with a title, a description, child nodes and a check
 * state. The check state's setter writes the user's choice into the shared feature selection view
 * model as "1" or "0". Every node built from the same view model writes to that one object, chosen
 * by the node's title.
 */
using System.Collections.ObjectModel;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// The feature item view contains the title, description and tree item hiearchy
    /// </summary>
    public class FeatureItem
    {
        // Check marks the default feature
        private bool isChecked = true;
        private FeatureSelectionViewModel viewModel;

        public FeatureItem(FeatureSelectionViewModel vm)
        {
            Items = new ObservableCollection<FeatureItem>();
            this.viewModel = vm;
        }

        public string Title { get; set; }
        public string Description { get; set; }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                // Only a real change is handled, so assigning the current value never touches the
                // view model.
                if (isChecked != value)
                {
                    isChecked = value;
                    switch (Title)
                    {
                        // SensorView is not selectable
                        case "SensorView":
                            // A node with the root's title is forced back to checked, so
                            // unchecking it is undone at once.
                            isChecked = true;
                            break;

                        // For all the other features raise the feature selection view model
                        case "Commissioning Tool":

                            // In quiet mode the view model's selection strings are left as they
                            // were.
                            if (!viewModel.Model.QuietMode)
                            {
                                viewModel.CommissioningSelected = isChecked ? "1" : "0";
                            }
                            break;
                        case "Plugins":

                            if (!viewModel.Model.QuietMode)
                            {
                                viewModel.PluginsSelected = isChecked ? "1" : "0";
                            }
                            break;
                        case "Transporter":

                            // The Transporter choice is recorded only when the OfflineInstall Burn
                            // variable is exactly "0". A value such as "1", or a missing one,
                            // leaves it unchanged.
                            if (viewModel.Model.GetBurnVariable("OfflineInstall") == "0")
                            {
                                if (!viewModel.Model.QuietMode)
                                {
                                    viewModel.TransporterSelected = isChecked ? "1" : "0";
                                }
                            }
                            break;
                    }
                }
            }
        }

        public ObservableCollection<FeatureItem> Items { get; set; }
    }
}
