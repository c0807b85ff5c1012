/*
 * Message-panel click actions, and callback signatures for click actions and read-state changes.
 */
namespace WPFMsgPanel
{
    public enum MsgPanelAction
    {
        Action_News = 1,
        Action_Alert = 2,
        Action_AlertSetting = 3
    }

    public delegate void ClickMsgDelegate(MsgPanelAction act);

    public delegate void ReadStateDelegate(bool bRead);
}
