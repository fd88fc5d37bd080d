/*
 * Stock entity keyed by a Guid. location_id is nullable, so a stock row can exist without a
 * location. Next to MaterialStatus it keeps four separate status texts, three free remarks, and
 * nullable audit users and times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 库存
    /// </summary>
    public class bill_group_stock
    {
        [Key]
        public Guid stock_id { get; set; }
        public int? location_id { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
        public string MaterialStatus { get; set; }
        public string TB_Status { get; set; }
        public string GY_Status { get; set; }
        public string QX_Status { get; set; }
        public string FQ_Status { get; set; }
        public int first_tb { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        public string Remark3 { get; set; }
        public string created_user { get; set; }
        public DateTime? created_time { get; set; }
        public string updated_user { get; set; }
        public DateTime? updated_time { get; set; }
    }
}
