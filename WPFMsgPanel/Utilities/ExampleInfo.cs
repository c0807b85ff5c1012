/*
 * Carries the texts of one message; the forms read only listContent, which by default holds three
 * placeholder strings used for the measuring sample.
 */
using System.Collections.Generic;

namespace WPFMsgPanel.Utilities
{
    //訊息提示模板
    public class ExampleInfo
    {
        public List<string> listContent { get; set; }
        public string Header { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        
        public ExampleInfo()
        {
            listContent = new List<string> { "標題標題標題", "日期日期日期", "內容內容內容" };
        }
    }
}
