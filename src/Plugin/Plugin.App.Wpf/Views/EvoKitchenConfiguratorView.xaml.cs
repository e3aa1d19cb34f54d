/*
 * Code-behind for a WPF user control that edits a configuration held by an
 * EvoKitchenConfiguratorViewModel. The constructor registers Activated to run on each activation
 * and applies a theme to the control's resources. Activated wires text boxes, check boxes, buttons
 * and visibility to view-model properties and commands, and adds most subscriptions to the
 * supplied CompositeDisposable so that deactivation tears them down. Inputs such as the stop,
 * boost and local-duration values bind both ways, while labels and visibility bind one way. When
 * the control loads, the load command is started and nothing waits for it to finish.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for EvoKitchenConfiguratorView.xaml
    /// </summary>
    public partial class EvoKitchenConfiguratorView : IViewFor<EvoKitchenConfiguratorViewModel>
    {
        public EvoKitchenConfiguratorView()
        {
            InitializeComponent();
            // Activated runs each time ReactiveUI activates the view, so the bindings are rebuilt
            // per activation rather than once here.
            this.WhenActivated(Activated);
            // Both null-conditional operators skip theming when no locator or no ResourceService
            // is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        
        /// <summary>
        /// Backing the view model with a dependency property lets WPF bindings and ReactiveUI's
        /// activation logic both observe changes to ViewModel.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register(
            nameof(ViewModel), 
            typeof(EvoKitchenConfiguratorViewModel), 
            typeof(EvoKitchenConfiguratorView));
        
        public EvoKitchenConfiguratorViewModel ViewModel
        {
            get => (EvoKitchenConfiguratorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        /// <summary>
        /// The explicit interface property casts on set, so assigning an object of another type
        /// throws InvalidCastException, while null passes through.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (EvoKitchenConfiguratorViewModel) value; }
        
        private void Activated(CompositeDisposable disposable)
        {
            _ = this.Bind(ViewModel, vm => vm.Server, v => v.ServerInput.Text ).DisposeWith(disposable);
            // The control's visibility follows WindowActive through TrueToVisibleConverter.
            _ = this.OneWayBind(ViewModel, vm => vm.WindowActive, v => v.Control.Visibility, new TrueToVisibleConverter()).DisposeWith(disposable);
            
            // Five commands drive the same WaitingPanel visibility, so the panel shows the latest
            // value emitted by any of them.
            _ = this.WhenAnyObservable(x => x.ViewModel.UpdateStatusCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, vmToViewConverterOverride: new TrueToVisibleConverter()).DisposeWith(disposable);
            _ = this.WhenAnyObservable(x => x.ViewModel.StartStopTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, vmToViewConverterOverride: new TrueToVisibleConverter()).DisposeWith(disposable);
            _ = this.WhenAnyObservable(x => x.ViewModel.CancelStopTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, vmToViewConverterOverride: new TrueToVisibleConverter()).DisposeWith(disposable);
            _ = this.WhenAnyObservable(x => x.ViewModel.StartBoostTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, vmToViewConverterOverride: new TrueToVisibleConverter()).DisposeWith(disposable);
            _ = this.WhenAnyObservable(x => x.ViewModel.CancelBoostTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, vmToViewConverterOverride: new TrueToVisibleConverter()).DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton).DisposeWith(disposable);
            // The whole control's visibility follows the save command's executing state through
            // TrueToHiddenConverter.
            this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, vmToViewConverterOverride: new TrueToHiddenConverter()).DisposeWith(disposable);
                
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.StopHours,
                view => view.StopTimeInput.Text).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.IsStopped,
                view => view.IsStoppedCheckBox.IsChecked).DisposeWith(disposable);
            
            // The check box caption is one of two upper-cased strings, chosen by IsStopped.
            _ = this.OneWayBind(ViewModel, 
                viewModel => viewModel.IsStopped, 
                view => view.IsStoppedCheckBox.ContentStringFormat,
                x => x ? "Снять точку со стопа".ToUpper() : "Поставить точку на стоп".ToUpper()).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.BoostHours,
                view => view.BoostTimeInput.Text).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.BoostRatio,
                view => view.BoostRatioInput.Text).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.IsBoosted,
                view => view.IsBoostedCheckBox.IsChecked).DisposeWith(disposable);
            
            // Like the stop caption above, one of two upper-cased strings is picked by IsBoosted.
            _ = this.OneWayBind(ViewModel, 
                viewModel => viewModel.IsBoosted, 
                view => view.IsBoostedCheckBox.ContentStringFormat,
                x => x ? "Снять точку с буста".ToUpper() : "Поставить точку на буст".ToUpper()).DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ShowAutomaticCookingInfoCommand, x => x.AutomaticCookingInfoButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.ShowLocalDurationInfoCommand, x => x.LocalDurationInfoButton).DisposeWith(disposable);
            
            _ = this.OneWayBind(ViewModel, 
                    viewModel => viewModel.SourceForCookingList, 
                    view => view.SourceForCookingList.ItemsSource)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.AddSourceCommand, x => x.AddSourceForCookingButton).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.AutomaticCookingEnabled,
                view => view.AutomaticCookingCheckBox.IsChecked).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.LocalDurationEnabled,
                view => view.LocalDurationCheckBox.IsChecked).DisposeWith(disposable);
            
            // With automatic cooking off, the local-duration check box is disabled. This binding
            // and the next are not added to the disposable.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.AutomaticCookingEnabled,
                view => view.LocalDurationCheckBox.IsEnabled);
            // When AutomaticCookingEnabled is false, the check box is forced unchecked; when true,
            // it keeps its current state.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.AutomaticCookingEnabled,
                view => view.LocalDurationCheckBox.IsChecked, x => x ? LocalDurationCheckBox.IsChecked : x);
            
            
            // Hidden rather than Collapsed keeps the input's layout space while local duration is
            // off.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.LocalDurationEnabled,
                view => view.LocalDurationInput.Visibility, x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
            
            // The view-to-model converter clamps the text to 0–240 and writes the clamped value
            // back into the box. For example, "300" becomes 240, "-5" becomes 0, and non-numeric
            // text such as "abc" becomes 0.
            this.Bind(ViewModel,
                viewModel => viewModel.LocalDuration,
                view => view.LocalDurationInput.Text,
                vmprop => vmprop.ToString(), 
                vprop =>
                {
                    if (int.TryParse(vprop, out var res))
                    {
                        if (res < 0)
                        {
                            LocalDurationInput.Text = "0";
                            return 0;
                        }

                        if (res > 240)
                        {
                            LocalDurationInput.Text = "240";
                            return 240;
                        }
                        
                        return res;
                    }
                    
                    LocalDurationInput.Text = "0";
                    return 0;
                } ).DisposeWith(disposable);
            
            _ = this.Bind(ViewModel, 
                viewModel => viewModel.SourceForCooking,
                view => view.SourceForCookingInput.Text).DisposeWith(disposable);
            
            // Collapsed removes the source border from layout entirely when automatic cooking is
            // off, unlike the Hidden local-duration input.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.AutomaticCookingEnabled,
                view => view.SourceForCookingBorder.Visibility,
                    x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed).DisposeWith(disposable);
            
            // The view model's ViewManager is bound both ways into each of the six input controls'
            // ViewManager property, here and in the five bindings below.
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.ServerInput.ViewManager).DisposeWith(disposable);
            
            
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.StopTimeInput.ViewManager).DisposeWith(disposable);
            
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.BoostTimeInput.ViewManager).DisposeWith(disposable);
            
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.BoostRatioInput.ViewManager).DisposeWith(disposable);
            
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.LocalDurationInput.ViewManager).DisposeWith(disposable);
            
            this.Bind(ViewModel, 
                viewModel => viewModel.ViewManager, 
                view => view.SourceForCookingInput.ViewManager).DisposeWith(disposable);
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Execute returns a cold observable, so RunAsync subscribes to start the load. Using
            // CancellationToken.None means the load is never cancelled from here.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
