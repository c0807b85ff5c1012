/*
 * Typed list of XSFreq with constructors for an empty list or a copy of a sequence.
 */
using System.Collections.Generic;

namespace BrideVo.Common
{
    /// <summary>
    /// 頻率集合
    /// </summary>
    public class XSFreqCollection : ListTemp<XSFreq>
    {
        public XSFreqCollection()
        {
        }

        public XSFreqCollection(IEnumerable<XSFreq> freqs)
            : base(freqs)
        {
        }
    }
}
