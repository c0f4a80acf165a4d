/*
 * Base view model that resolves shared application services through the service locator and
 * registers itself with the mediator for the object's lifetime. Field initializers run before the
 * constructor body, so _mediator is already resolved when the constructor registers; Dispose
 * deregisters the wrapper that registration returned.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using System;
using XBRLConverter.Services;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// Описывает базовый класс <see root="XBRLConverterViewModel"/> для библиотеки <see cref="GalaSoft.MvvmLight"/>.
    /// </summary>
    public class XBRLConverterBaseViewModel : ViewModelBase, IDisposable, INotifyMe
    {
        /// <summary>
        /// Обертка для подписки на медиатор
        /// </summary>
        protected MediatorEventWrapper eventWrapper;

        #region "Сервисы"

        /// <summary>
        /// Сервис конфигурации системы
        /// </summary>
        protected IConfigurationService _config = ServiceLocator.Current.GetInstance<IConfigurationService>();

        /// <summary>
        /// Сервис диалоговых окон
        /// </summary>
        protected IDialogService _dialog = ServiceLocator.Current.GetInstance<IDialogService>();

        /// <summary>
        /// Сервис для реализации схемы "Медиатор"
        /// </summary>
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();

        /// <summary>
        /// Each service is resolved once per view model instance, at construction.
        /// </summary>
        protected IDispatcherService _dispatcher = ServiceLocator.Current.GetInstance<IDispatcherService>();
        protected ILogService _log = ServiceLocator.Current.GetInstance<ILogService>();
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
        protected IContextHelpService _help = ServiceLocator.Current.GetInstance<IContextHelpService>();
        protected IPathService _path = ServiceLocator.Current.GetInstance<IPathService>();
        protected IPackageService _pkg = ServiceLocator.Current.GetInstance<IPackageService>();
        #endregion "Сервисы"

        public XBRLConverterBaseViewModel()
        {
            eventWrapper = _mediator.Register(this);
        }

        /// <summary>
        /// Empty by default; derived view models override it to handle the mediator message types
        /// they care about.
        /// </summary>
        public virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {

        }

        public void Dispose()
        {
            // The null-conditional call plus clearing the field make a second Dispose call a
            // no-op.
            eventWrapper?.Deregister();
            eventWrapper = null;
        }
    }
}
