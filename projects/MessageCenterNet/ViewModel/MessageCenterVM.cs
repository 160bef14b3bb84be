using BrineLia;
using MessageCenterNet.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;

namespace MessageCenterNet.ViewModel
{
    /// <summary>
    /// Модель представления окна центра сообщений
    /// </summary>
    public class MessageCenterVM : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Конструктор (создаётся разметкой окна)
        /// </summary>
        public MessageCenterVM()
            : base(null)
        {
            Messages.Instance.PropertyChanged += Instance_PropertyChanged;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Показываемые сообщения
        /// </summary>
        public IList<Message> AllMessages { get { return Messages.Instance.AllMessages; } }

        /// <summary>
        /// Закрытие сообщения
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new BaseCommand(p =>
                {
                    var msg = p as Message;
                    if (msg != null)
                        Messages.Instance.Remove(msg);
                });
            }
        }

        /// <summary>
        /// Активация сообщения: запуск процесса сообщения и обратная связь отправителю, затем закрытие
        /// </summary>
        public ICommand ActivateCommand
        {
            get
            {
                return new BaseCommand(p =>
                {
                    var msg = p as Message;
                    if (msg != null)
                        Messages.Instance.Activate(msg);
                });
            }
        }
        #endregion Properties

        #region Methods
        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (syncContext != null && syncContext != SynchronizationContext.Current)
            {
                syncContext.Post(p => Instance_PropertyChanged(sender, e), null);
                return;
            }

            if (e.PropertyName == Notify.GetPropertyName(() => Messages.Instance.AllMessages))
                OnPropertyChanged(() => AllMessages);
        }

        public override void Dispose()
        {
            Messages.Instance.PropertyChanged -= Instance_PropertyChanged;
            base.Dispose();
        }
        #endregion Methods
    }
}
