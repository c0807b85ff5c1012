/*
 * Contracts for sources that return ExampleInfo messages and for content built by Generate.
 */
using WPFMsgPanel.Utilities;

namespace WPFMsgPanel.Interface
{
    public interface INotifyCenterComponent
    {
        ExampleInfo GetLastMessage();
        ExampleInfo GetForWardMessage();
    }

    public interface IMessageBase
    {
        bool Generate();
    }
}
