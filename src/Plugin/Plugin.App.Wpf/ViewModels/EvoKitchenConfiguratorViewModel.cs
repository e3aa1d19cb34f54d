/*
 * A WPF view model that edits the plugin's kitchen-server settings and switches the point between
 * normal, paused ("stop") and boosted modes. LoadConfig copies the stored config into the bound
 * properties and, when a token is stored, asks for a status refresh. SaveConfig builds a candidate
 * config, checks it with a status request through a newly resolved client, and stores it only on
 * HTTP 200. Flipping IsStopped or IsBoosted runs the matching start or cancel command, which calls
 * the control service and then refreshes status. UpdateStatus writes the server state back into
 * those same toggles, so it raises IsUpdatingFromServer first and the toggle handlers ignore
 * changes while that flag is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Autofac.Core;
using Clients.EvoKitchen.Interfaces;
using DynamicData.Binding;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Awesome.Worker;
using Clients.EvoKitchen.Models;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Routed through ReactiveUI's router: HostScreen supplies the window and UrlPathSegment names
    /// this view.
    /// </summary>
    public class EvoKitchenConfiguratorViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger
    {
        #region Properties

        [Reactive] public string Server { get; set; }
        /// <summary>
        /// Hours. They are multiplied by 60 before being sent to SetPause, and on refresh they are
        /// rebuilt from minutes by rounding up.
        /// </summary>
        [Reactive] public int StopHours { get; set; }
        [Reactive] public bool IsStopped { get; set; }
        [Reactive] public int BoostHours { get; set; }
        /// <summary>
        /// Speed ratio passed to SetBoost. A status refresh resets it to 0 unless the point is
        /// boosted.
        /// </summary>
        [Reactive] public float BoostRatio { get; set; }
        [Reactive] public bool IsBoosted { get; set; }
        /// <summary>
        /// Set to true only after a save whose status check returned 200. It is reset by LoadConfig
        /// and by the default branch of UpdateStatus.
        /// </summary>
        [Reactive] public bool IsConfigurated { get; set; }
        [Reactive] public string StopTime { get; set; }
        [Reactive] public string BoostTime { get; set; }
        [Reactive] public bool IsWaiting { get; set; }
        [Reactive] public bool AutomaticCookingEnabled { get; set; }
        [Reactive] public bool LocalDurationEnabled { get; set; }
        [Reactive] public int LocalDuration { get; set; }
        /// <summary>
        /// Cleared while an info notification is being shown, then restored once ShowNotification
        /// returns.
        /// </summary>
        [Reactive] public bool WindowActive { get; set; }
        [Reactive] public string SourceForCooking { get; set; }
        /// <summary>
        /// Null until LoadConfig runs. AddSource, RemoveSourceCommand and SaveConfig all
        /// dereference it, so LoadConfig has to run before any of them.
        /// </summary>
        [Reactive] public ObservableCollection<string> SourceForCookingList { get; set; }
        /// <summary>
        /// While true, the IsStopped and IsBoosted subscriptions in the constructor take no action,
        /// so values written by the server do not echo back as commands.
        /// </summary>
        [Reactive] public bool IsUpdatingFromServer { get; set; }

        #endregion

        #region Init

        /// <summary>
        /// Last config read by LoadConfig. SaveConfig builds a fresh object instead of reusing this
        /// one.
        /// </summary>
        private EvoKitchenConfig _config;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<EvoKitchenConfig> _configurationService;
        private readonly IControlService _controlService;
        private readonly IDialogService _dialogService;
        public IObservable<Boolean> CanSaveConfigObservable { get; }
        /// <summary>
        /// Owns the ThrownExceptions subscriptions and AddSourceCommand.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        public EvoKitchenConfiguratorViewModel(ILogger logger, IOperationService operationService, BaseConfigurationService<EvoKitchenConfig> configurationService, IScreen screen, IControlService controlService, IDialogService dialogService, IViewManager viewManager)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _logger = logger;
            _operationService = operationService;
            _controlService = controlService;
            _dialogService = dialogService;
            WindowActive = true;

            // Emits CanSaveConfig(Server) on every change of Server. This enables
            // SaveConfigCommand only when Server is non-empty.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.Server, CanSaveConfig);

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);
            UpdateStatusCommand = ReactiveCommand.CreateFromObservable(UpdateStatus);
            StartStopTimeCommand = ReactiveCommand.CreateFromObservable(StartStopTime);
            CancelStopTimeCommand = ReactiveCommand.CreateFromObservable(CancelStopTime);
            StartBoostTimeCommand = ReactiveCommand.CreateFromObservable(StartBoostTime);
            CancelBoostTimeCommand = ReactiveCommand.CreateFromObservable(CancelBoostTime);
            ShowAutomaticCookingInfoCommand = ReactiveCommand.CreateFromObservable(ShowAutomaticCookingInfo);
            ShowLocalDurationInfoCommand = ReactiveCommand.CreateFromObservable(ShowLocalDurationInfo);

            // Subscribing to ThrownExceptions keeps a failing command from reaching ReactiveUI's
            // default exception handler; each error is logged instead.
            var disposables = new CompositeDisposable();
            disposables.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(ShowAutomaticCookingInfoCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(ShowLocalDurationInfoCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(StartStopTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(CancelStopTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(StartBoostTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            disposables.Add(CancelBoostTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
            // This handler also clears IsUpdatingFromServer. If UpdateStatus throws, its final
            // reset never runs, and the toggles would otherwise stay muted.
            disposables.Add(UpdateStatusCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, "При обновлении статуса произошла непредвиденная ошибка: {ErrorMessage}", ex.Message);
                IsUpdatingFromServer = false;
            }));
            _disposables = disposables;

            // Removing a string that is not in the list leaves the list unchanged. Passing a null
            // canExecute keeps the command always enabled.
            RemoveSourceCommand = ReactiveCommand.Create<string>(item => { SourceForCookingList.Remove(item); }, null);
            // Enabled only while SourceForCooking holds non-whitespace text.
            AddSourceCommand = ReactiveCommand.CreateFromObservable(AddSource, this.WhenAnyValue(x => x.SourceForCooking)
                .Select(x => !string.IsNullOrWhiteSpace(x))).DisposeWith(_disposables);
            
            // Set before the subscriptions below, which fire at once with the initial false
            // values. Without it, that first emission would run the cancel commands. It stays true
            // until a status refresh finishes or fails.
            IsUpdatingFromServer = true;

            // Passing true makes the current value be delivered on subscribe as well as on later
            // changes.
            this.WhenValueChanged(x => x.IsStopped, true).Subscribe(stopped =>
            {
                if (IsUpdatingFromServer == false)
                {
                    // The command's task is started and not awaited, so this handler returns at
                    // once.
                    if (stopped)
                        StartStopTimeCommand.Execute().RunAsync(CancellationToken.None);
                    else
                        CancelStopTimeCommand.Execute().RunAsync(CancellationToken.None);
                }
            });
            
            this.WhenValueChanged(x => x.IsBoosted, true).Subscribe(boosted =>
            {
                if (IsUpdatingFromServer == false)
                {
                    if (boosted)
                        StartBoostTimeCommand.Execute().RunAsync(CancellationToken.None);
                    else
                        CancelBoostTimeCommand.Execute().RunAsync(CancellationToken.None);
                }
            });
        }

        #endregion

        #region IScreen implementation

        /// <summary>
        /// Throws if HostScreen is not an AppRouterScreen or has no View. SaveConfig and
        /// UpdateStatus both depend on this.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)!.View!.Dispatcher;
        public string UrlPathSegment => "EvoKitchenConfiguratorView";
        public IScreen HostScreen { get; }

        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> UpdateStatusCommand { get; }
        public ReactiveCommand<Unit, Unit> StartStopTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelStopTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> StartBoostTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelBoostTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowAutomaticCookingInfoCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowLocalDurationInfoCommand { get; }

        /// <summary>
        /// Expression-bodied, so each read of this property creates a new command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand =>
            ReactiveCommand.Create((HostScreen as AppRouterScreen)!.View!.Close);

        public IViewManager ViewManager { get; }
        public ReactiveCommand<string, Unit> RemoveSourceCommand { get; }
        public ReactiveCommand<Unit, Unit> AddSourceCommand { get; }

        /// <summary>
        /// Runs on the main-thread scheduler because it changes WindowActive and shows UI.
        /// </summary>
        public IObservable<Unit> ShowAutomaticCookingInfo()
        {
            return Observable.Start(() =>
            {
                WindowActive = false;
                _dialogService.ShowNotification("АВТОПЕРЕВОД В СТАТУС ГОТОВИТЬСЯ",
                    "При переводе кнопки в активный режим, заказы доставки и самовывоза из указанных источников, " +
                    "будут переводится в статус “Готовится” автоматически",
                    "ПОНЯТНО");
                WindowActive = true;
            }, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> ShowLocalDurationInfo()
        {
            return Observable.Start(() =>
            {
                WindowActive = false;
                _dialogService.ShowNotification("Использовать локальный duration",
                    "При переводе кнопки в активный режим, доступна функция введения времени по " +
                    "прошествии, которого перевод заказов самовывоза из указанных источников в " +
                    "статус “Готовится” будет производится автоматическим.",
                    "ПОНЯТНО");
                WindowActive = true;
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Converts hours to minutes: StopHours 2 becomes SetPause(120). The status refresh that
        /// follows replaces the local values with the server's view.
        /// </summary>
        public IObservable<Unit> StartStopTime()
        {
            return Observable.Start(() =>
            {
                _logger.Information("Stop setting worked");
                _controlService.SetPause(StopHours * 60);
                UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The body runs inside a Task.Factory.StartNew task rather than directly on the scheduler.
        /// Example: BoostHours 3 and BoostRatio 1.5 call SetBoost(180, 1.5).
        /// </summary>
        public IObservable<Unit> StartBoostTime()
        {
            return Observable.StartAsync(() =>
                Task.Factory.StartNew(() =>
                {
                    _logger.Information("Boost setting worked");
                    _controlService.SetBoost(BoostHours * 60, BoostRatio);
                    UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
                })
            , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Resumes the point, then refreshes. That refresh sets IsStopped again from the server's
        /// answer.
        /// </summary>
        public IObservable<Unit> CancelStopTime()
        {
            return Observable.StartAsync(() =>
                Task.Factory.StartNew(() =>
                {
                    _logger.Information("Resume setting worked");
                    _controlService.SetResume();
                    UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
                })
            , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Ends boost mode and then refreshes status in the same way as CancelStopTime.
        /// </summary>
        public IObservable<Unit> CancelBoostTime()
        {
            return Observable.StartAsync(() =>
                Task.Factory.StartNew(() =>
                {
                    _logger.Information("UnBoost setting worked");
                    _controlService.SetUnBoost();
                    UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
                })
            , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The toggle writes below reach the IsStopped and IsBoosted subscriptions. They only stay
        /// silent while IsUpdatingFromServer is still true.
        /// </summary>
        public IObservable<Unit> LoadConfig()
        {
            return Observable.Start(() =>
            {
                _config = _configurationService.Load();
                Server = _config.Server;
                IsStopped = false;
                IsBoosted = false;
                IsConfigurated = false;
                LocalDurationEnabled = _config.LocalDurationEnabled;
                LocalDuration = _config.LocalDuration;
                // A missing stored value defaults to enabled.
                AutomaticCookingEnabled = _config.AutomaticCookingEnabled ?? true;
                // Copies the stored list into a new collection, so edits stay local until
                // SaveConfig.
                SourceForCookingList = new ObservableCollection<string>(_config.SourcesForCooking);
                // A token is written only by SaveConfig, so the status is fetched only after a
                // config has been saved at least once.
                if (!string.IsNullOrEmpty(_config.Token))
                {
                    UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
                }
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Rejects only null or empty text; a whitespace-only server passes.
        /// </summary>
        internal bool CanSaveConfig(string server)
        {
            if (string.IsNullOrEmpty(server))
                return false;
            return true;
        }


        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() =>
                Task.Factory.StartNew(() =>
                {
                    // The token is the host terminal group's Id in string form, not a value
                    // entered by the user.
                    var config = new EvoKitchenConfig
                    {
                        Server = Server,
                        Token = _operationService.GetHostTerminalsGroup().Id.ToString(),
                        AutomaticCookingEnabled = AutomaticCookingEnabled,
                        SourcesForCooking = SourceForCookingList.ToList(),
                        LocalDurationEnabled = LocalDurationEnabled,
                        LocalDuration = LocalDuration
                    };

                    try
                    {
                        // The client is resolved with the unsaved candidate config, so the status
                        // request tests the values just entered.
                        var controlClient = Plugin.Sdk.Wpf.PluginContext.Container
                            .Resolve<IControlClient>(new NamedParameter("evoKitchenConfig", config));
                        var response = controlClient.GetStatus();
                        // Any status other than 200 leaves the stored config untouched and shows
                        // the connection error.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            _configurationService.Save(config);
                            IsConfigurated = true;
                            // The body runs inside a task, so the dialog and the window close are
                            // marshalled to the view's dispatcher.
                            Dispatcher.Invoke(() =>
                            {
                                _dialogService.ShowNotification("ПЛАГИН УСПЕШНО АКТИВИРОВАН", "", "ХОРОШО");
                                (HostScreen as AppRouterScreen)!.View!.Close();
                            });
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                                _dialogService.ShowNotification("ОШИБКА",
                                    "Не удалось отправить данные, проверьте подключение к интернету.",
                                    "НАЗАД"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while resolving the client or sending the request end here.
                        // Nothing is saved, and the exception message is shown to the user.
                        Dispatcher.Invoke(() =>
                            _dialogService.ShowNotification("ОШИБКА",
                                "Проверьте корректность введенных данных. Ошибка: " +
                                ex.Message, "Назад"));
                    }
                })
            , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The Dispatcher.Invoke runs when the command creates this observable, before the deferred
        /// body. This guarantees the flag is set before any toggle is written.
        /// </summary>
        private IObservable<Unit> UpdateStatus()
        {
            Dispatcher.Invoke(() => IsUpdatingFromServer = true);
            return Observable.Start(() =>
            {
                // The status is unpacked into the mode, the minutes left and the speed ratio.
                var (point, timeLeftMinutes, speedRatio) = _controlService.GetStatus();
                switch (point)
                {
                    case PointStatus.Normal:
                        IsStopped = false;
                        IsBoosted = false;
                        StopHours = 0;
                        BoostHours = 0;
                        BoostRatio = 0.0f;
                        break;
                    case PointStatus.Boosted:
                        StopHours = 0;
                        // Rounds minutes up to whole hours: 90 gives Ceiling(1.5) = 2, 61 gives 2,
                        // and 0 gives 0.
                        BoostHours = (int)Math.Ceiling(timeLeftMinutes / 60.0);
                        BoostRatio = speedRatio;
                        IsBoosted = true;
                        IsStopped = false;
                        break;
                    case PointStatus.Stopped:
                        BoostHours = 0;
                        StopHours = (int)Math.Ceiling(timeLeftMinutes / 60.0);
                        IsBoosted = false;
                        IsStopped = true;
                        BoostRatio = 0.0f;
                        break;
                    // Any unrecognised status resets every control and also clears IsConfigurated.
                    default:
                        IsStopped = false;
                        IsBoosted = false;
                        StopHours = 0;
                        BoostHours = 0;
                        BoostRatio = 0.0f;
                        IsConfigurated = false;
                        break;
                }

                // Reached only when nothing above throws; the failure path is reset by the
                // UpdateStatusCommand error handler.
                IsUpdatingFromServer = false;
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Duplicates are checked with string ==, which is ordinal and case-sensitive, so "Kitchen"
        /// and "kitchen" can both be added.
        /// </summary>
        public IObservable<Unit> AddSource()
        {
            return Observable.Start(() =>
            {
                if (!SourceForCookingList.Any(item => item == SourceForCooking))
                    SourceForCookingList.Add(SourceForCooking);
                // Clearing the input also disables AddSourceCommand until new text is typed.
                SourceForCooking = string.Empty;
            }, RxApp.MainThreadScheduler);
        }
        #endregion
    }
}
