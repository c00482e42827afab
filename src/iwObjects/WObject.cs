/*
 * Base object holding an ID and database, built empty or with both values at once.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    public class WObject : IWObject
    {
        public WObject()
        {
        }

        public WObject(string database, string id)
        {
            Database = database;
            ID = id;
        }

        public string ID { get; set; }
        public string Database { get; set; }
    }
}
