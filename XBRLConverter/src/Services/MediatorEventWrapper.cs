/*
 * Holds a subscriber only through a WeakReference, so registration in MediatorService does not
 * keep the subscriber alive. OnNotify forwards the message while the subscriber exists and
 * otherwise removes this wrapper from the service. The service's loop allows that removal because
 * it reads the next node before each call.
 */
namespace XBRLConverter.Services
{
    /// <summary>
    /// Proxy pattern here
    /// </summary>
    public sealed class MediatorEventWrapper
    {
        MediatorService eventSource;
        System.WeakReference wr;

        public MediatorEventWrapper(MediatorService eventSource, INotifyMe obj)
        {
            this.eventSource = eventSource;
            this.wr = new System.WeakReference(obj);
        }

        public void OnNotify(MessageType messageType, object messageData)
        {
            INotifyMe handlerObj = (INotifyMe)wr.Target;
            if (handlerObj != null)
                handlerObj.ProcessMediatorNotifications(messageType, messageData);
            else Deregister();
        }

        public void Deregister()
        {
            eventSource.Deregister(this);
        }
    }
}
