/*
 * Carries one ic_t_check_mass row for DBContext; flow_id has no AutoIncrement mark, so Insert
 * writes its value, which is 0 when unset.
 */
using System;

namespace Db.DbModels
{
    public class ic_t_check_mass
    {
        public int flow_id { get; set; }

        public string sheet_no { get; set; }

        public string item_no { get; set; }

        public string mark { get; set; }

        public string img_url1 { get; set; }

        public string img_url2 { get; set; }

        public string img_url3 { get; set; }

        public DateTime create_time { get; set; }

        public string oper_id { get; set; }
    }
}
