/*
 * Role rows, each with a single Results string, collected under RoleResponse.Table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briletia
{
    public class RoleTable
    {
        public string Results { get; set; }
    }

    public class RoleResponse
    {
        public List<RoleTable> Table { get; set; }
    }

}
