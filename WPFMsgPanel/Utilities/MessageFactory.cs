/*
 * Creates one styled message card from an ExampleInfo, applying the shared border style and
 * running Generate before returning it.
 */
using WPFMsgPanel.UIElements;

namespace WPFMsgPanel.Utilities
{
    //product the message form
    public class MessageFactory
    {
        public MessageFactory()
        {
            
        }
        public static MessageBase CreateMessage(ExampleInfo info)
        {
            // type is fixed at 1, so the switch always takes the first case.
            int type = 1;
            MessageBase message = null;
            switch (type)
            {
                    case 1:
                    message = new NewsForm(info);
                    break;
                    case 2:
                    message = new WarnForm(info);
                    break;
            }
            // Guards the case where no branch matches, which leaves message null and returns null.
            if (message != null)
            {
                message.SetMessageBorderStyle(GenerateCenter.MessageBorderStyle());
                message.Generate();
            }
            return message;
        }
    }
}
