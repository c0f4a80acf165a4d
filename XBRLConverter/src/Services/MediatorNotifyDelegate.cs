/*
 * Delegate type for callbacks that receive a MessageType and an untyped object payload.
 */
namespace XBRLConverter.Services
{
    public delegate void MediatorNotifyDelegate(MessageType messageType, object messageData);
}
