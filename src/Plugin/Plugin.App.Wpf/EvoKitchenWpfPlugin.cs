/*
 * Adds a WPF configurator to the plug-in. The constructor runs the base start, registers the
 * shared theme with Splat and adds a plug-ins menu button. The button's click is marshalled to a
 * dedicated STA dispatcher thread, where ShowConfigurator resolves the view and view model from
 * the container and shows them modally. Register adds those UI types to the container that the
 * base constructor builds. The field initializer starts the dispatcher thread before the base
 * constructor runs, and Dispose shuts that thread down before the container is disposed.
 */
using System.Threading;
using System.Windows.Threading;
using Autofac;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Splat;

namespace Plugin.App.Wpf
{
    /// <summary>
    /// The class that Front loads: the plug-in, with a button in Front's plug-ins menu that opens its configurator.
    /// </summary>
    public class EvoKitchenWpfPlugin : EvoKitchenPlugin
    {
        private readonly Dispatcher _dispatcher = StartUiThread();

        public EvoKitchenWpfPlugin(IOperationService operationService) : base(operationService)
        {
            Locator.CurrentMutable.RegisterConstant(new ResourceService());
            // Invoke is synchronous, so Front's calling thread waits until the configurator window
            // closes; ShowDialog doesn't return before that.
            operationService.AddButtonToPluginsMenu("EvoKitchen", viewManager => _dispatcher.Invoke(() => ShowConfigurator(viewManager)));
        }

        protected override void Register(ContainerBuilder builder)
        {
            builder.RegisterType<EvoKitchenConfiguratorViewModel>();
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<EvoKitchenConfiguratorView>().As<IViewFor<EvoKitchenConfiguratorViewModel>>();
        }

        private static void ShowConfigurator(IViewManager viewManager)
        {
            // Each click gets a new screen and window. The view model receives that screen and
            // Front's view manager as typed parameters, because both come from this click rather
            // than from the container.
            var screen = new AppRouterScreen();
            var view = PluginContext.Container.Resolve<IViewFor<EvoKitchenConfiguratorViewModel>>();
            view.ViewModel = PluginContext.Container.Resolve<EvoKitchenConfiguratorViewModel>(
                TypedParameter.From<IScreen>(screen), TypedParameter.From(viewManager));
            screen.Show(view);
        }

        /// <summary>
        /// The plug-in's own UI thread: ReactiveUI's main thread scheduler stays on it for every window.
        /// </summary>
        private static Dispatcher StartUiThread()
        {
            // The new thread stores its dispatcher before it signals, and Wait holds the caller
            // until then, so the returned dispatcher is set.
            Dispatcher dispatcher = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                }) { IsBackground = true };
                // WPF windows need an STA thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }

            return dispatcher;
        }

        public override void Dispose()
        {
            // InvokeShutdown ends Dispatcher.Run on the UI thread; after that the base class
            // disposes the container and its workers.
            _dispatcher.InvokeShutdown();
            base.Dispose();
        }
    }
}
