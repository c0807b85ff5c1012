// Stand-in for the notify center's C# wrapper (native, Windows-only): only the members NotifyCenterComponent uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NotifyCenterCSharpWrapper
{
    public class NotifyCenterCSharpData
    {
        public int nIndex;
        public List<string> listContent = new List<string>();
    }

    public class CNotifyCenterCSharpWrapper
    {
        private List<NotifyCenterCSharpData> m_listData = new List<NotifyCenterCSharpData>();
        private int m_nToken;

        public event Action<int, List<NotifyCenterCSharpData>> GetDataEvent;

        public void Init()
        {
        }

        public void UpdateListener(string strListener)
        {
        }

        //回傳序號 seqnoStart 到 seqnoEnd (-1 為最新) 的最後 count 筆
        public int GetLastData(int seqnoStart, int seqnoEnd, int count)
        {
            var listData = m_listData.Where(d => d.nIndex >= seqnoStart && (seqnoEnd < 0 || d.nIndex <= seqnoEnd)).ToList();
            GetDataEvent?.Invoke(++m_nToken, listData.Skip(Math.Max(0, listData.Count - count)).ToList());
            return m_nToken;
        }
    }
}
