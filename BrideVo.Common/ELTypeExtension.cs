/*
 * Adds Is, true when an ELType equals any listed value; an empty list gives false.
 */
using System.Linq;

namespace BrideVo.Common
{
    public static class ELTypeExtension
    {
        public static bool Is(this ELType type, params ELType[] types)
        {
            return types.Any(t => t.Equals(type));
        }
    }
}
