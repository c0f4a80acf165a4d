using System;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Используется для определения возможных сообщений, отправляемых объектом Mediator
    /// </summary>
    [Flags]
    public enum MessageType
    {
        /// <summary>
        /// Each message has its own fixed number; keep existing numbers unchanged when adding new
        /// ones.
        /// </summary>
        PackageLoaded = 0,
        PackageSetNull = 1,
        PackageModified = 2,
        TableCellValueChanged = 3,
        TreeCellValueChanged = 4,
        TableSMCreated = 5,
        TableReportSelected = 6,
        TreeHypecubeSelected = 7,
        AzisZSelected = 8,
        TableChanged = 9,
        TaxonomyInfoLoaded = 10,
        BusyStatusChanged = 11,
        OpenDimensionMemberChanged = 12,
        OpenDimensionMembersChanged = 13,
        OpenDimensionMemberCreated = 14,
        OpenDimensionMemberDeleted = 15,
        TableTupleCreated = 16,
        TableTupleDeleted = 17,

        TableFilterReset = 18,
        TableFilterMembersChanged = 19,
        TableFilterApplied = 20,
        TableFilterRejected = 21,

        TreeFilterReset = 22,
        TreeFilterMembersChanged = 23,
        TreeFilterApplied = 24,
        TreeFilterRejected = 25,
        TreePeriodVisibleChanged = 26,

        TreeItemExpandChanged = 27,
        FootnoteEdited = 28,
        FootnoteDeleted= 29,
        UserEnterModeChanged= 30,

        /// <summary>
        /// Sent on data file load as a request to refresh data; separate from DataFileLoaded below.
        /// </summary>
        DataFileLoadedCallRefreshData = 31,

        DataFileLoaded = 32,
        DataFileLoadedError =33,
        PeriodParametersChanged =34,
        TableSearchCanceled=35,
        InstanceLoaded=36,
        InstanceCreated=37,
        PackageUnitCreated=38,
        PackageUnitDeleted=39,
        /// <summary>
        /// The name begins with a Cyrillic letter, so code typed with a Latin C will not match this
        /// member.
        /// </summary>
        СurrentValueClassChanged =40,
        DecimalsUnitsChanged=41,

        CustomFilterChanged=42,
        DefaultFilterChanged=43,

        TreePeriodCreated=44,
        TreePeriodChanged=45,
        TreePeriodDeleted=46,
    }

    /// <summary>
    /// Высылаемое объектом Mediator сообщение имеет тип, полученный из перечисления
    ///  MessageType, с OPTIONAL предоставленный объект для передачи данных в сообщении
    /// </summary>
    public interface IMediatorService
    {
        /// <summary>
        /// Register an object with the Mediator
        /// </summary>
        /// <param name="obj">obj must be an INotifyMe</param>
        /// <returns></returns>
        MediatorEventWrapper Register(INotifyMe obj);

        /// <summary>
        /// Notify other colleagues that an event has taken place
        /// </summary>
        /// <param name="messageType">The type of event that has taken place</param>
        void Notify(MessageType messageType, object messageData = null);

        /// <summary>
        /// Call ResumeProcessing after each PauseProcessing when the batched work is done.
        /// </summary>
        void PauseProcessing();
        void ResumeProcessing();
    }

    /// <summary>
    /// StoryboardMediator colleagues must implement this interface
    /// </summary>
    public interface INotifyMe
    {
        /// <summary>
        /// messageData is optional, so receivers must handle null for message types that carry no
        /// data.
        /// </summary>
        void ProcessMediatorNotifications(MessageType messageType, object messageData = null);
    }
}
