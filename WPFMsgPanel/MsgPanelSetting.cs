/*
 * Four on/off flags for the message kinds, handed to OnSettingChange.
 */
namespace WPFMsgPanel
{
    //訊息設定
    public class MsgPanelSetting
    {
        public bool ShowOrder { get; set; }
        public bool ShowDeal { get; set; }
        public bool ShowAlert { get; set; }
        public bool ShowBulletin { get; set; }
    }
}
