using System;

namespace Db.DbModels
{
    /// <summary>
    /// Customer feedback (table advice). Insert writes every property as a column.
    /// </summary>
    public class advice
    {
        public string av_id { get; set; }
        public string openid { get; set; }
        public int mc_id { get; set; }
        public string use_ask { get; set; }
        public DateTime ask_date { get; set; }
    }
}
