/*
 * Reply holder carrying a single Results string and nothing else.
 */
using Newtonsoft.Json;

namespace Briletia
{
    public class NewTenReponse
    {
        public string Results { get; set; }
    }

}
