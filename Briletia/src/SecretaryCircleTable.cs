/*
 * Per-circle summary rows give an item count for each of four statuses, plus a quantity and a
 * value for each status. The rows are listed under SecretaryCircleResponse.Table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briletia
{
    public class SecretaryCircleResponse
    {
        public List<SecretaryCircleTable> Table { get; set; }
    }

    public class SecretaryCircleTable
    {
        public int CirId { get; set; }
        public string Circle { get; set; }

        public string Secratery { get; set; }

        public int Total { get; set; }

        public int Due { get; set; }
        public int Done { get; set; }

        public int NotDue { get; set; }

        public int Dropped { get; set; }

        /// <summary>
        /// The incoming keys differ only by trailing dots, and the number of dots picks the status:
        /// none for Due, one for Done, two for NotDue and three for Dropped. These names must match
        /// the keys exactly.
        /// </summary>
        [JsonProperty(PropertyName = "Qty")]
        public double DueQty { get; set; }

        [JsonProperty(PropertyName = "Value")]
        public double DueValue { get; set; }

        [JsonProperty(PropertyName = "Qty.")]
        public double DoneQty { get; set; }

        [JsonProperty(PropertyName = "Value.")]
        public double DoneValue { get; set; }

        [JsonProperty(PropertyName = "Qty..")]
        public double NotDueQty { get; set; }

        [JsonProperty(PropertyName = "Value..")]
        public double NotDueValue { get; set; }

        [JsonProperty(PropertyName = "Qty...")]
        public double DroppedQty { get; set; }

        [JsonProperty(PropertyName = "Value...")]
        public double DroppedValue { get; set; }

    }
}
