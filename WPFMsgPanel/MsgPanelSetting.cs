namespace WPFMsgPanel
{
    //訊息設定
    public class MsgPanelSetting
    {
        public bool ShowOrder { get; set; }
        private bool ShowDeal { get; set; }
        private bool ShowAlert { get; set; }
        private bool ShowBulletin { get; set; }
    }
}
