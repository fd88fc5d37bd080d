/*
 * Location entity: an integer key, upper and lower codes, area, equipment type and location state,
 * all stored as text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 货位
    /// </summary>
    public class base_ware_location
    {
        [Key]
        public int id { get; set; }
        public string upper_code { get; set; }
        public string down_code { get; set; }
        public string area { get; set; }
        public string equipment_type { get; set; }
        public string location_state { get; set; }
    }
}
