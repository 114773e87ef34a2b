/*
 * Calls HttpBase directly against a TestService. xUnit makes a new class instance, and so a fresh
 * service, for each test, and stops it through Dispose. The tests check the shape of lookup lists,
 * that an inserted tension is read back through the list query, and the error text for an unknown
 * method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Briletia.Tests
{
    public class ServiceTests : System.IDisposable
    {
        readonly TestService service = new TestService();

        public void Dispose() => service.Dispose();

        [Fact]
        public async Task Lookups_put_their_placeholder_first_and_none_for_status()
        {
            var uom = await HttpBase.GetLibrary("UOM");
            Assert.Equal(new[] { "Select", "Nos", "Kg", "Litre" }, uom.Select(o => o.Text));
            // The placeholder carries -1 as its value, so it can't be taken for a real id.
            Assert.Equal(-1, uom[0].Value);
            // With true passed, the customer list opens with All instead of Select.
            Assert.Equal("All", (await HttpBase.GetCustomers(true))[0].Text);
            // The status lookup has no placeholder at all.
            Assert.Equal(new[] { "Not Due", "Due", "Done", "Dropped" }, (await HttpBase.GetLibrary("TensionStatus")).Select(o => o.Text));
            // A secretary's circles are only those of the circles he is secretary of.
            Assert.Equal(new[] { "Select", "Assembly Line", "Paint Shop" }, (await HttpBase.GetCircles("101", "0001002", "%", "%")).Select(o => o.Text));
            Assert.Equal("101", await HttpBase.GetRoleID("0001002"));
        }

        [Fact]
        public async Task A_new_tension_is_read_back_in_its_owners_list()
        {
            var created = await HttpBase.GetHttpResponse("InsertNewTension", new Dictionary<string, string>
            {
                ["TensionType"] = "1", ["TensionName"] = "Loose bolts", ["CircleId"] = "3", ["TensionOwner"] = "0001005",
                ["TensionDraftProposal"] = "", ["CreatedBy"] = "0001001", ["Quantity"] = "2", ["UOM"] = "1", ["Value"] = "0",
                ["Customer"] = "0", ["Product"] = "0", ["TensionDueDate"] = "0"
            });
            // The first insert in a fresh service gets TEN-0007.
            Assert.Contains("TEN-0007", created);

            var list = await HttpBase.GetHttpResponse("GetAllTensionMasterData", new Dictionary<string, string>
            {
                ["TensionId"] = "%", ["CircleGroupId"] = "%", ["CircleId"] = "%", ["TensionOwner"] = "0001005", ["FinalStatus"] = "%",
                ["Customer"] = "%", ["Product"] = "%", ["DateType"] = "0", ["FromDate"] = "", ["ToDate"] = "", ["Search"] = "bolt"
            });
            // The reply is JSON whose rows sit under Table.
            var rows = Newtonsoft.Json.JsonConvert.DeserializeObject<TensionListResponse>(list).Table;
            // The search text "bolt" matches part of the name, and only this one row.
            Assert.Equal("Loose bolts", Assert.Single(rows).TenName);
            // A new tension reads back as Not Due.
            Assert.Equal("Not Due", rows[0].Status);
        }

        [Fact]
        public async Task A_method_the_service_lacks_gives_the_fixed_error_text()
        {
            // An unknown method gives exactly Constants.ERROR_STRING, not a thrown exception.
            Assert.Equal(Constants.ERROR_STRING, await HttpBase.GetHttpResponse("NoSuchMethod", new Dictionary<string, string>()));
        }
    }
}
