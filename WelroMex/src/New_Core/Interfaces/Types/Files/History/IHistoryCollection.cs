/*
 * File history as a sequence of event nodes, plus the last event node.
 */
using System.Collections.Generic;

namespace WelroMex.New_Core.Interfaces.Types.Files.History
{
    public interface IHistoryCollection
    {
        IEnumerable<IHistoryNode<IHistoryEvent>> Events { get; }

        IHistoryNode<IHistoryEvent> LastEvent { get; }
    }
}
