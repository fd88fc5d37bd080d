/*
 * PLC entity: an integer key with a name, type, IP address, remark and down field, all stored as
 * text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// PLC
    /// </summary>
    public class dt_plcinfohead
    {
        [Key]
        public int plcinfo_id { get; set; }
        public string plcinfo_name { get; set; }
        public string plcinfo_type { get; set; }
        public string plcinfo_ip { get; set; }
        public string plcinfo_remark { get; set; }
        public string plcinfo_down { get; set; }
    }
}
