/*
 * Read-only collection of bundle history events that can be appended to through Add.
 */
using System.Collections.Generic;


namespace WelroMex.New_Business.Types.Form.Bundle
{
    public interface IHistory : IReadOnlyCollection<IHistoryEvent>
    {
        void Add(IHistoryEvent events);
    }
}
