/*
 * Plain data holder for an identifier, a name and a last-update timestamp.
 */
using System;

namespace ElneTia.Model
{
    public class AntManufacturerModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime Updated { get; set; }
    }
}
