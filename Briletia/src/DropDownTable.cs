/*
 * Drop-down rows pairing an integer Value with display Text and group fields, collected under
 * DropDownResponse.Table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briletia
{
    public class DropDownTable
    {
        public int dept { get; set; }
        public int Value { get; set; }
        public string Text { get; set; }
        public int GId { get; set; }
        public string GName { get; set; }
    }

    public class DropDownResponse
    {
        public List<DropDownTable> Table { get; set; }
    }

}
