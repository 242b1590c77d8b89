/*
 * One bundle history event: when it happened, its name and the user.
 */
using WelroMex.New_Business.Types.Form.Bundle.Containers.Zip;
using System;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    public interface IHistoryEvent
    {
        DateTime Timestamp { get; }

        string Name { get; }

        string User { get; }
    }
}
