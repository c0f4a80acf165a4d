using System.Collections.Generic;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис рассылки сообщений зарегистрированным подписчикам
    /// </summary>
    public class MediatorService : IMediatorService
    {
        /// <summary>
        /// зарегистрированные подписчики на сообщения
        /// </summary>
        private object lockObject = new object();
        private LinkedList<MediatorEventWrapper> objects = new LinkedList<MediatorEventWrapper>();

        bool paused = false;

        /// <summary>
        /// приостановка сервиса
        /// </summary>
        public void PauseProcessing()
        {
            // While paused, Notify drops messages. They are not queued and are not delivered on
            // resume.
            paused = true;
        }

        /// <summary>
        /// возобновдение работы сервиса
        /// </summary>
        public void ResumeProcessing()
        {
            paused = false;
        }

        /// <summary>
        /// регистрация подписчика на сообщения
        /// </summary>
        public MediatorEventWrapper Register(INotifyMe obj)
        {
            // Subscribers are notified in registration order.
            var wrapper = new MediatorEventWrapper(this, obj);
            lock (lockObject)
            {
                objects.AddLast(wrapper);
            }
            return wrapper;
        }

        /// <summary>
        /// Рассылка сообщений
        /// </summary>
        public void Notify(MessageType messageType, object messageData = null)
        {
            if (!paused)
                OnNotifyEvent(messageType, messageData);
        }

        private void OnNotifyEvent(MessageType messageType, object messageData)
        {
            var node = objects.First;
            //используем циклы вместо foreach - нужно из за возможного удаления элементов
            while (node != null)
            {
                // The next node is taken before the call because the wrapper removes its own node
                // once its subscriber has been collected, and a handler may deregister itself.
                var nextNode = node.Next;
                node.Value.OnNotify(messageType, messageData);
                node = nextNode;
            }
        }

        /// <summary>
        /// Удаление подписчика
        /// </summary>
        public void Deregister(MediatorEventWrapper w)
        {
            lock (lockObject)
            {
                // Removing a wrapper that is not registered does nothing.
                objects.Remove(w);
            }
        }
    }
}
