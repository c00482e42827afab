/*
 * A list of objects, where AddItem simply appends through Add.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    public class WObjects : List<IWObject>, IWObjects
    {
        public void AddItem(IWObject item)
        {
            Add(item);
        }
    }
}
