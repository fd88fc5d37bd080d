/*
 * PLC signal item entity: an integer key, an integer head id, and the name, data block, value,
 * value type, operator type, number and remark as text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// PLC信号项
    /// </summary>
    public class dt_plcinfodetail
    {
        [Key]
        public int plcdetail_id { get; set; }
        public int plcdetail_headid { get; set; }
        public string plcdetail_name { get; set; }
        public string plcdetail_db { get; set; }
        public string plcdetail_value { get; set; }
        public string plcdetail_valtype { get; set; }
        public string plcdetail_opratortype { get; set; }
        public string plcdetail_number { get; set; }
        public string plcdetail_remark { get; set; }
    }
}
