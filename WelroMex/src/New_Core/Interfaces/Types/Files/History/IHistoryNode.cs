/*
 * One history entry with an optional timestamp, its event, the user and comments; it is covariant
 * in the event type.
 */
using System;

namespace WelroMex.New_Core.Interfaces.Types.Files.History
{
    public interface IHistoryNode<out TEvent>
        where TEvent : IHistoryEvent
    {
        DateTime? Timestamp { get; }
        
        TEvent Event { get; }
        
        string User { get; }
        
        string Comments { get; }
    }
}
