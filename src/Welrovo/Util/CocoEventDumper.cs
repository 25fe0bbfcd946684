/*
 * Contract that takes an int-keyed listener-info map, then dumps it on request.
 */
using System.Collections.Generic;

namespace Welrovo.Util
{
    public interface CocoEventDumper
    {
        void Register(Dictionary<int, CocoEventListenerInfoManager> d);
        void Dump();
    }
}
