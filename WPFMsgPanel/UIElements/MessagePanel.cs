/*
 * Stacks message elements vertically. Older messages can be put on top and newer ones at the
 * bottom.
 */
using System.Windows;
using System.Windows.Controls;
using WPFMsgPanel.Interface;
using WPFMsgPanel.Utilities;

namespace WPFMsgPanel.UIElements
{
    public class MessagePanel : StackPanel
    {
        public MessagePanel()
        {
            Orientation = Orientation.Vertical;
        }

        public bool AppendPreviousMessage(MessageBase message)
        {
            // Index 0 puts the message above every existing child. AppendNextMessage adds to the
            // end instead.
            Children.Insert(0, message);
            return true;
        }
        public bool AppendNextMessage(MessageBase element)
        {
            Children.Add(element);
            return true;
        }
    }
}
