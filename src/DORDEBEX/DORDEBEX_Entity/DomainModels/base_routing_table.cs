/*
 * Route entity: an integer key with a start code and an end code.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 路由：起点到终点
    /// </summary>
    public class base_routing_table
    {
        [Key]
        public int id { get; set; }
        public string route_began { get; set; }
        public string route_end { get; set; }
    }
}
